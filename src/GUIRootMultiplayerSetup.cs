using System.Collections;
using UnityEngine;

/// <summary>
/// Start on the online setup screen. The match host's PlayerReady means it pressed Start. The other
/// side, once both pressed Start, loads the battle and sends its PlayerReady only when the battle has
/// loaded there; the host then loads, and its StartGame (sent when its own battle has loaded,
/// Game.OnLoadBattlegroundComplete) always finds the other side's GameController.
/// </summary>
public class GUIRootMultiplayerSetup : MonoBehaviour
{
    // No packet carries a battleground and Game.BattlegroundId is each copy's own saved choice, so
    // both copies load the custom game's default one.
    private const int BattlegroundId = 0;

    public UIButton StartButton;

    private bool _loading;

    public void Start()
    {
        if (Game.GameMode != GameMode.Multiplayer)
        {
            enabled = false;
            return;
        }
        StartButton.onClick.Clear();
        StartButton.onClick.Add(new EventDelegate(BTN_Start));
    }

    public void BTN_Start()
    {
        Game.Network.LocalPlayer.IsReady = true;
        StartButton.gameObject.SetActive(false);
        if (Game.Network.IsMatchHost) SendReady();
    }

    public void Update()
    {
        if (_loading || !Game.Network.IsAllPlayersReady) return;
        _loading = true;
        if (Game.Network.IsMatchHost) Game.LoadBattleground(BattlegroundId);
        else TaskManager.StartTask(LoadThenReady());
    }

    private static IEnumerator LoadThenReady()
    {
        Game.LoadBattleground(BattlegroundId);
        while (Game.IsLoading) yield return null;
        SendReady();
    }

    private static void SendReady()
    {
        var packet = new GameNetworkPacket(PacketType.PlayerReady);
        packet.Write(true);
        Game.Network.Send(packet);
    }
}
