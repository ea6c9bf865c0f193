/*
 * Adapts the Google Play connection, real-time multiplayer and achievements plugin to
 * IGameNetworkService for two-player matches. Init subscribes private handlers to the plugin's
 * static events. Those handlers maintain the local player record and the ordered player list, and
 * translate plugin callbacks into this class's events. When peers connect, StartGame numbers the
 * players and sends the local name and build version. The game only starts once OnDataReceived
 * gets a peer's version that matches exactly. Every outgoing packet is one type byte followed by
 * its payload, sent reliably to all participants.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text;


public class GooglePlayGames : IGameNetworkService
{
    public event Action<IGameNetworkService> AuthenticationChanged;
    public event Action GameStarted;
    public event Action<GameNetworkPacket> PacketReceived;
    public event Action Disconnected;
    public event Action PlayerDisconnected;
    public event Action<string> JoinGameFailed;

    private const string ACHIEVEMENT_A_NEW_BEGINNING = "YOUR_ACHIEVEMENT_ID_A_NEW_BEGINNING";
    private const string ACHIEVEMENT_BROTHER_CAN_YOU_HEAR_ME = "YOUR_ACHIEVEMENT_ID_BROTHER_CAN_YOU_HEAR_ME";
    private const string ACHIEVEMENT_THE_PATH_THAT_DIVIDES = "YOUR_ACHIEVEMENT_ID_THE_PATH_THAT_DIVIDES";
    private const string ACHIEVEMENT_HYMN_OF_A_THOUSAND_VOICES = "YOUR_ACHIEVEMENT_ID_HYMN_OF_A_THOUSAND_VOICES";
    private const string ACHIEVEMENT_THE_ROAD_TO_REVOLUTION = "YOUR_ACHIEVEMENT_ID_THE_ROAD_TO_REVOLUTION";

    /// <summary>
    /// Replaced by a new object on each sign-in and sign-out rather than edited in place;
    /// IsMatchHost and StartGame read its PlayerID.
    /// </summary>
    private GameNetworkPlayer _localPlayer;
    /// <summary>
    /// During a match, holds the local player plus one entry per remote participant; StartGame
    /// rebuilds it and OnLeftRoom empties it.
    /// </summary>
    private readonly List<GameNetworkPlayer> _players;

    public GooglePlayGames()
    {
        _localPlayer = new GameNetworkPlayer();
        _players = new List<GameNetworkPlayer>();
    }

    public string ServiceName
    {
        get
        {
            return "Google+";
        }
    }

    public bool IsInitialized
    {
        get
        {
            // Reports only whether the connection singleton exists, not whether Init has
            // subscribed the handlers.
            return GooglePlayConnection.HasInstance;
        }
    }

    public bool IsSignedIn
    {
        get
        {
            return GooglePlayConnection.Instance.IsConnected;
        }
    }

    public bool IsInMatch
    {
        get
        {
            // A match counts as running only while the current room's status is active, so
            // waiting-room and left states report false.
            return GooglePlayRTM.Instance.currentRoom.status == GP_RTM_RoomStatus.ROOM_STATUS_ACTIVE;
        }
    }

    public bool IsMatchHost
    {
        get
        {
            // Player number 1 goes to the participant whose id sorts first in StartGame, so
            // exactly one side of a match sees itself as host.
            return IsInMatch && _localPlayer.PlayerID == 1;
        }
    }

    public GameNetworkPlayer LocalPlayer
    {
        get
        {
            return _localPlayer;
        }
    }

    public GameNetworkPlayer RemotePlayer
    {
        get
        {
            if(_players != null)
                return _players.FirstOrDefault(p => p != LocalPlayer);
            else return null;
        }
    }

    public List<GameNetworkPlayer> Players
    {
        get
        {
            return _players;
        }
    }

    public bool IsAllPlayersReady
    {
        get
        {
            // The local player is in the list too, so its own readiness counts.
            return IsInMatch && _players.All(p => p.IsReady);
        }
    }

    public void Init()
    {
        // When the connection singleton already exists, none of the subscriptions below run, so
        // handlers are not added a second time.
        if (IsInitialized)
        {
            Debug.LogWarning("GooglePlayGames::Init - already initialized!");
            return;
        }

        GooglePlayConnection.ActionPlayerConnected += OnPlayerConnected;
        GooglePlayConnection.ActionPlayerDisconnected += OnPlayerDisconnected;
        GooglePlayConnection.ActionConnectionResultReceived += OnConnectionResult;

        GooglePlayRTM.ActionPeerDeclined += OnPeerDeclined;
        GooglePlayRTM.ActionPeerLeft += OnPeerLeft;
        GooglePlayRTM.ActionPeersDisconnected += OnPeersDisconnected;
        GooglePlayRTM.ActionPeersConnected += OnPeersConnected;
        GooglePlayRTM.ActionDataRecieved += OnDataReceived;
        GooglePlayRTM.ActionRoomCreated += OnCreatedRoom;
        GooglePlayRTM.ActionJoinedRoom += OnJoinedRoom;
        GooglePlayRTM.ActionLeftRoom += OnLeftRoom;
        GooglePlayRTM.ActionInvitationReceived += OnInvitationReceived;
        GooglePlayRTM.ActionWatingRoomIntentClosed += OnWaitingRoomDismissed;

        // If already connected, the handler is called directly to build the local player and raise
        // AuthenticationChanged, instead of requesting a new connection.
        if (GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED)
        {
            OnPlayerConnected();
        }
        else
        {
            GooglePlayConnection.Instance.Connect();
        }
    }

    public void SignIn()
    {
        // Connects only from the fully disconnected state; any other state leaves the request
        // ignored.
        if (GooglePlayConnection.State == GPConnectionState.STATE_DISCONNECTED)
        {
            GooglePlayConnection.Instance.Connect();
        }
    }

    public void SignOut()
    {
        if (GooglePlayConnection.State == GPConnectionState.STATE_CONNECTED)
        {
            GooglePlayConnection.Instance.Disconnect();
        }
    }

    public void ShowAchievements()
    {
        GooglePlayManager.Instance.ShowAchievementsUI();
    }

    public void ShowLeaderboards()
    {
        GooglePlayManager.Instance.ShowLeaderBoardsUI();
    }

    public void StartQuickGame()
    {
        GooglePlayRTM.Instance.FindMatch(1, 1);
    }

    public void InvitePlayers()
    {
        GooglePlayRTM.Instance.OpenInvitationBoxUI(1, 1);
    }

    public void ShowInvitations()
    {
        GooglePlayRTM.Instance.OpenInvitationInBoxUI();
    }

    public void LeaveGame()
    {
        GooglePlayRTM.Instance.LeaveRoom();
    }

    public void Send(PacketType packetType)
    {
        // With no payload, the packet on the wire is the single type byte.
        Send(packetType, null);
    }

    public void Send(GameNetworkPacket packet)
    {
        Send(packet.Type, packet.GetBytes());
    }

    public GameNetworkPlayer GetPlayer(int playerID)
    {
        if(_players != null)
            return _players.FirstOrDefault(p => p.PlayerID == playerID);
        else return null;
    }

    public void UnlockAchievement(Achievement achievement)
    {
        // Unlocks are silently dropped while signed out, and enum values without a case do
        // nothing.
        if (!IsSignedIn) return;

        switch (achievement)
        {
            case Achievement.ANewBeginning:
                GooglePlayManager.Instance.UnlockAchievementById(ACHIEVEMENT_A_NEW_BEGINNING);
                break;

            case Achievement.BrotherCanYouHearMe:
                GooglePlayManager.Instance.UnlockAchievementById(ACHIEVEMENT_BROTHER_CAN_YOU_HEAR_ME);
                break;

            case Achievement.ThePathThatDivides:
                GooglePlayManager.Instance.UnlockAchievementById(ACHIEVEMENT_THE_PATH_THAT_DIVIDES);
                break;

            case Achievement.HymnOfAThousandVoices:
                GooglePlayManager.Instance.UnlockAchievementById(ACHIEVEMENT_HYMN_OF_A_THOUSAND_VOICES);
                break;

            case Achievement.TheRoadToRevolution:
                GooglePlayManager.Instance.UnlockAchievementById(ACHIEVEMENT_THE_ROAD_TO_REVOLUTION);
                break;
        }
    }

    public void ResetAchievements()
    {
        //NOTE: Reseting achievements not supported
    }

    private void Send(PacketType type, byte[] parameters)
    {
        // Example: a three-byte payload gives a four-byte buffer, with the type at index 0 and the
        // payload at indexes 1 to 3.
        int bytesCount = parameters != null ? parameters.Length : 0;
        var bytes = new byte[bytesCount + 1];

        bytes[0] = (byte)type;
        if (parameters != null && parameters.Length > 0) parameters.CopyTo(bytes, 1);

        GooglePlayRTM.Instance.SendDataToAll(bytes, GP_RTM_PackageType.RELIABLE);
    }

    private void StartGame()
    {
        _players.Clear();
        _players.Add(_localPlayer);

        var room = GooglePlayRTM.Instance.currentRoom;
        var participants = room.participants;
        // Sorts the room's own list in place by ordinal id, so both devices derive the same
        // numbering from the same participants.
        participants.Sort(delegate (GP_Participant p1, GP_Participant p2)
        {
            return string.Compare(p1.id, p2.id, StringComparison.Ordinal);
        });

        for (int i = 0; i < participants.Count; ++i)
        {
            var p = participants[i];
            // The local participant is matched by player id, while remote players are keyed by
            // participant id, which is the id OnDataReceived uses to find a sender.
            if (p.playerId == _localPlayer.ID)
            {
                // Numbers are 1-based sort positions: with participant ids "a" and "b", "a"
                // becomes player 1 and host.
                _localPlayer.PlayerID = i + 1;
            }
            else
            {
                var player = new GameNetworkPlayer(p.id, i + 1, p.DisplayName);
                _players.Add(player);
            }
        }
        _localPlayer.IsReady = false;

        // The name goes out before the version; the peer's handling of the GameVersion packet
        // decides whether its game starts.
        this.Send(PacketType.UserName, Encoding.UTF8.GetBytes(_localPlayer.UserName));

        var packet = new GameNetworkPacket(PacketType.GameVersion);
        packet.Write(BuildInfo.MajorVersion);
        packet.Write(BuildInfo.MinorVersion);
        this.Send(packet);
    }

    private void OnConnectionResult(GooglePlayConnectionResult result)
    {
        if (Debug.isDebugBuild) Debug.Log(result.code.ToString());
    }

    private void OnPlayerConnected()
    {
        if (Debug.isDebugBuild) Debug.Log("OnPlayerConnected");

        if(IsSignedIn)
        {
            var player = GooglePlayManager.Instance.player;
            
            // strip to first name
            var nameSplit = player.name.Trim().Split(new[] { ' ' });
            // Example: a name of "Sam Lee" is shown as "Sam"; because Split always returns at
            // least one element, index 0 exists even for a name with no spaces.
            var displayName = nameSplit[0];

            var previousPlayer = _localPlayer;
            _localPlayer = new GameNetworkPlayer(player.playerId, displayName, player.name.Trim());

            // A sign-in during a running match takes the old local player's place and number in
            // the match, and sends the new name to the peer right away.
            if(IsInMatch)
            {
                _localPlayer.PlayerID = previousPlayer.PlayerID;
                _localPlayer.IsReady = previousPlayer.IsReady;
                int index = _players.IndexOf(previousPlayer);
                if (index >= 0) _players[index] = _localPlayer;
                Send(PacketType.UserName, Encoding.UTF8.GetBytes(_localPlayer.UserName));
            }
        }

        if (AuthenticationChanged != null)
        {
            AuthenticationChanged(this);
        }
    }

    private void OnPlayerDisconnected()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("OnPlayerDisconnected");
        }
        // After sign-out, a blank default player stands in, so LocalPlayer is never null.
        _localPlayer = new GameNetworkPlayer();
        if (AuthenticationChanged != null)
        {
            AuthenticationChanged(this);
        }
    }

    private void OnPeerDeclined(string[] participantsids)
    {
        if (Debug.isDebugBuild) Debug.Log("OnPeerDeclined");
        // A declined invitation ends the room attempt for this side as well.
        LeaveGame();
    }

    private void OnPeerLeft(string[] participantsids)
    {
        if (Debug.isDebugBuild) Debug.Log("OnPeerLeft");
        // Listeners hear about the lost peer before the room is left; OnLeftRoom then raises
        // Disconnected.
        PlayerDisconnected();
        LeaveGame();
    }

    private void OnPeersDisconnected(string[] participantsids)
    {
        if (Debug.isDebugBuild) Debug.Log("OnPeersDisconnected");
        // Unlike OnPeerLeft, this only reports the lost peer and stays in the room.
        PlayerDisconnected();
    }

    private void OnPeersConnected(string[] participantsids)
    {
        if (Debug.isDebugBuild) Debug.Log("OnPeersConnected");
        StartGame();
    }

    private void OnCreatedRoom(GP_GamesStatusCodes status)
    {
        if (Debug.isDebugBuild) Debug.Log("OnCreatedRoom: " + status);

        if (status == GP_GamesStatusCodes.STATUS_OK)
        {
            // A successfully created room continues in the plugin's waiting room; closing it is
            // handled by OnWaitingRoomDismissed.
            GooglePlayRTM.Instance.ShowWaitingRoomIntent();
        }
        else
        {
            JoinGameFailed(status.ToString());
        }
    }

    private void OnJoinedRoom(GP_GamesStatusCodes status)
    {
        if (Debug.isDebugBuild) Debug.Log("OnJoinedRoom: " + status);

        if (status != GP_GamesStatusCodes.STATUS_OK)
        {
            JoinGameFailed(status.ToString());
        }
    }

    private void OnLeftRoom(GP_RTM_Result result)
    {
        if (Debug.isDebugBuild) Debug.Log("OnLeftRoom: " + result.status);

        _players.Clear();
        Disconnected();
    }

    private void OnDataReceived(GP_RTM_Network_Package package)
    {
        // A packet needs at least its type byte; anything shorter is dropped before indexing.
        if (package.buffer == null || package.buffer.Length < 1)
        {
            if (Debug.isDebugBuild) Debug.LogWarning("OnRealTimeMessageReceived: empty packet ignored");
            return;
        }

        // The sender is null if the participant id isn't in the list, for example before StartGame
        // has run.
        var sender = _players.Find(p => p.ID == package.participantId);

        var type = (PacketType)package.buffer[0];
        // Example: a 9-byte buffer gives type buffer[0] and an 8-byte payload; a 1-byte buffer
        // gives an empty payload and skips the copy.
        var bytes = new byte[package.buffer.Length - 1];
        if(package.buffer.Length > 1) Array.Copy(package.buffer, 1, bytes, 0, bytes.Length);

        if (Debug.isDebugBuild) Debug.Log("OnRealTimeMessageReceived: " + type + " len: " + package.buffer.Length);

        var packet = new GameNetworkPacket(type, bytes, sender);
        if (packet.Type == PacketType.GameVersion)
        {
            // The reads follow the write order in StartGame: major version first, then minor.
            var majorVersion = packet.ReadInt();
            var minorVersion = packet.ReadInt();

            // Example: local 1.2 and peer 1.3 asks for an update; local 1.3 and peer 1.2 reports a
            // mismatch; both cases leave the room, and only 1.2 against 1.2 starts the game.
            if(BuildInfo.MajorVersion < majorVersion || (BuildInfo.MajorVersion == majorVersion && BuildInfo.MinorVersion < minorVersion))
            {
                GUINativeDialog.Show(Localization.Get("UPDATE_REQUIRED_HEADER"), Localization.Get("UPDATE_REQUIRED_BODY"), Game.LoadMenu);
                LeaveGame();
            }
            else if (BuildInfo.MajorVersion != majorVersion || BuildInfo.MinorVersion != minorVersion)
            {
                GUINativeDialog.Show(Localization.Get("VERSION_MISMATCH_HEADER"), Localization.Get("VERSION_MISMATCH_BODY"), Game.LoadMenu);
                LeaveGame();
            }
            else if (GameStarted != null)
            {
                GameStarted();
            }

            return;
        }

        // Any packet type other than GameVersion goes to PacketReceived with its type byte
        // removed.
        PacketReceived(packet);
    }

    void OnInvitationReceived(GP_Invite invite)
    {
        if (Debug.isDebugBuild) Debug.Log("Invitation received, ID: " + invite.Id + ", Name: " + invite.Participant.DisplayName);

        var message = string.Format(Localization.Get("INVITATION_SENDER"), invite.Participant.DisplayName);

        GUINativeDialog.Show(Localization.Get("INVITATION_RECEIVED"), message, Localization.Get("INVITATION_ACCEPT"), Localization.Get("INVITATION_DISMISS"), delegate ()
        {
            // Accepting while a game is running first loads the menu, then joins the invited room.
            if (Game.Controller != null) Game.LoadMenu();
            GooglePlayRTM.Instance.AcceptInvitation(invite.Id);
        }, delegate ()
        {
            GooglePlayRTM.Instance.DeclineInvitation(invite.Id);
        });
    }

    void OnWaitingRoomDismissed(AndroidActivityResult result)
    {
        if (Debug.isDebugBuild) Debug.Log("OnWaitingRoomDismissed");
        // A waiting room closed without success, such as the player backing out, leaves the room
        // so no half-formed match remains.
        if (!result.IsSucceeded)
        {
            LeaveGame();
        }
    }
}
