using System.Collections;
using System.Linq;
using UnityEngine;

/// <summary>
/// Start on the online setup screen (no first-commit root script does it). The match host's PlayerReady
/// means it pressed Start. The other side, once both pressed Start, loads the battle and sends its
/// PlayerReady only when the battle has loaded there; the host then loads, and its StartGame (sent when
/// its own battle has loaded, Game.OnLoadBattlegroundComplete) always finds the other side's GameController.
/// Both load the custom game's default battleground, as nothing in the setup chooses one.
/// </summary>
public class MultiplayerSetup : MonoBehaviour
{
    const int BattlegroundId = 0;

    UIButton _start;
    bool _loading;

    void Start()
    {
        _start = FindObjectsOfType<UIButton>().FirstOrDefault(b => b.name == "Start");
        if (Game.GameMode != GameMode.Multiplayer || _start == null)
        {
            enabled = false;
            return;
        }
        _start.onClick.Clear();
        _start.onClick.Add(new EventDelegate(Ready));
    }

    void Ready()
    {
        Game.Network.LocalPlayer.IsReady = true;
        _start.gameObject.SetActive(false);
        if (Game.Network.IsMatchHost) SendReady();
    }

    void Update()
    {
        var network = Game.Network;
        var remote = network.RemotePlayer;
        if (_loading || !network.LocalPlayer.IsReady || remote == null || !remote.IsReady) return;
        _loading = true;
        if (network.IsMatchHost) Game.LoadBattleground(BattlegroundId);
        else TaskManager.StartTask(LoadThenReady());
    }

    static IEnumerator LoadThenReady()
    {
        Game.LoadBattleground(BattlegroundId);
        while (Game.IsLoading) yield return null;
        SendReady();
    }

    static void SendReady()
    {
        var packet = new GameNetworkPacket(PacketType.PlayerReady);
        packet.Write(true);
        Game.Network.Send(packet);
    }
}
