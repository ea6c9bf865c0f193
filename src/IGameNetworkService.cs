using System;

/// <summary>
/// The online service: sign-in, achievements and leaderboards, and two-player matches whose
/// packets go to the other player.
/// </summary>
public interface IGameNetworkService
{
    event Action<IGameNetworkService> AuthenticationChanged;
    // Both devices are in the match and run the same version.
    event Action GameStarted;
    event Action<GameNetworkPacket> PacketReceived;
    // This device has left the match.
    event Action Disconnected;
    // The other player has left or lost the connection.
    event Action PlayerDisconnected;
    event Action<string> JoinGameFailed;

    bool IsSignedIn { get; }
    bool IsMatchHost { get; }
    bool IsAllPlayersReady { get; }
    GameNetworkPlayer LocalPlayer { get; }
    GameNetworkPlayer RemotePlayer { get; }

    void Init();
    void SignIn();
    void SignOut();
    void ShowAchievements();
    void ShowLeaderboards();
    void StartQuickGame();
    void InvitePlayers();
    void ShowInvitations();
    void LeaveGame();
    void Send(PacketType packetType);
    void Send(GameNetworkPacket packet);
    GameNetworkPlayer GetPlayer(int playerID);
    void UnlockAchievement(Achievement achievement);
}
