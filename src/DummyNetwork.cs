using System;

/// <summary>
/// The network service of a build without Google Play: never signed in and never in a match, so
/// nothing is sent and no event is ever raised. The local player is a default one (PlayerID 0).
/// </summary>
public class DummyNetwork : IGameNetworkService
{
    public event Action<IGameNetworkService> AuthenticationChanged;
    public event Action GameStarted;
    public event Action<GameNetworkPacket> PacketReceived;
    public event Action Disconnected;
    public event Action PlayerDisconnected;
    public event Action<string> JoinGameFailed;

    private readonly GameNetworkPlayer _localPlayer = new GameNetworkPlayer();

    public bool IsSignedIn { get { return false; } }
    public bool IsMatchHost { get { return false; } }
    public bool IsAllPlayersReady { get { return false; } }
    public GameNetworkPlayer LocalPlayer { get { return _localPlayer; } }
    public GameNetworkPlayer RemotePlayer { get { return null; } }

    public void Init() { }
    public void SignIn() { }
    public void SignOut() { }
    public void ShowAchievements() { }
    public void ShowLeaderboards() { }
    public void StartQuickGame() { }
    public void InvitePlayers() { }
    public void ShowInvitations() { }
    public void LeaveGame() { }
    public void Send(PacketType packetType) { }
    public void Send(GameNetworkPacket packet) { }
    public GameNetworkPlayer GetPlayer(int playerID) { return null; }
    public void UnlockAchievement(Achievement achievement) { }
}
