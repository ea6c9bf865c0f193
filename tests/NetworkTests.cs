/*
 * Drives the game's network features against a peer that the test plays itself. The peer listens
 * on a loopback TCP port, and the game learns that port from an environment variable. The
 * constructor sets the player-name and port variables and starts the listener, and Dispose puts
 * the earlier values back. Each test steers the game with Play commands. Meet accepts the game's
 * connection and trades hellos. Send and Expect frame the peer's side of the wire: a four-byte
 * big-endian length, a kind byte, then the payload, with game packets carried inside data frames.
 * Packets must be awaited in the order the game sends them, because Expect passes over everything
 * that comes before the kind it waits for.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>The network panel and online matches; the other copy of the game is played by the test at the relay's port.</summary>
public class NetworkTests : Fresh
{
    /// <summary>
    /// Kind bytes that open every frame body on the wire; only data frames carry a PacketType as
    /// their next byte.
    /// </summary>
    const byte Hello = 1, Accept = 2, Decline = 3, Data = 4, Leave = 5;
    /// <summary>
    /// Mode bytes that open a hello: Meet waits for a game hello in one mode, and the peer's reply
    /// states its own mode.
    /// </summary>
    const byte Idle = 0, Match = 1, Invite = 2;

    /// <summary>
    /// These values come from before the test and are put back in Dispose. They are null when
    /// unset, and setting null removes the variable again.
    /// </summary>
    readonly string _name = Environment.GetEnvironmentVariable("GAME_PLAYER_NAME");
    readonly string _port = Environment.GetEnvironmentVariable("GAME_RELAY_PORT");
    /// <summary>
    /// Port 0 lets the system pick a free port; the constructor then hands the chosen port to the
    /// game.
    /// </summary>
    readonly TcpListener _relay = new TcpListener(IPAddress.Loopback, 0);
    readonly TextWriter _console = Console.Out;
    /// <summary>
    /// The accepted connection to the game; each Meet replaces it, and it stays null until the
    /// first one.
    /// </summary>
    NetworkStream _peer;

    public NetworkTests()
    {
        Environment.SetEnvironmentVariable("GAME_PLAYER_NAME", "Ann Smith");
        // Console text goes to Output until Dispose restores the writer kept in _console.
        Console.SetOut(Output);
        _relay.Start();
        // The port is only known once Start has run, so the variable can only be set after the
        // listener is running.
        Environment.SetEnvironmentVariable("GAME_RELAY_PORT", ((IPEndPoint)_relay.LocalEndpoint).Port.ToString());
    }

    public override void Dispose()
    {
        base.Dispose();
        Console.SetOut(_console);
        // _peer stays null in a test that never meets the game.
        _peer?.Dispose();
        _relay.Stop();
        Environment.SetEnvironmentVariable("GAME_PLAYER_NAME", _name);
        Environment.SetEnvironmentVariable("GAME_RELAY_PORT", _port);
    }

    [Fact]
    public void NetworkPanelSignsInAndOutShowsItsScreensAndAHotSeatAttackUnlocksAnAchievement()
    {
        // With the listener stopped, no connection from the game is accepted, so this test covers
        // the panel on its own.
        _relay.Stop();
        // After signing in, the label holds only the first word of the player name; signing out
        // brings the sign-in label back.
        Assert.Contains("DisplayName: \"Ann\"", Play("wait 1", "show"));
        Assert.Contains("DisplayName: \"[Sign in]\"", Play("click SignIn", "click SignOut", "wait 1", "show"));
        // While signed out, the achievements button refuses clicks.
        Assert.Contains("cannot click Achievements", Play("click Achievements"));
        Assert.Contains("DisplayName: \"Ann\"", Play("click SignIn", "wait 1", "show"));

        // The panel's screens leave input on.
        var output = Play("click SignIn", "click Achievements", "wait 1", "click Leaderboards", "wait 1", "click ModalCollider");
        // Both screens are titled with the full player name, and the modal collider click closes
        // them without blocking input.
        Assert.Contains("Achievements of Ann Smith", output);
        Assert.Contains("Leaderboards of Ann Smith", output);
        Assert.DoesNotContain("cannot click", output);

        // A hot-seat Propagandist hits three creatures side by side with one attack.
        output = Play("click Local", "click Start", "wait 2", "key", "wait 1", "click Propagandist", "tap 10", "tap 10", "click EndTurn1", "wait 3",
            "click Raven", "tap 51", "tap 51", "click Guitarist", "tap 52", "tap 52", "click Muse", "tap 53", "tap 53", "click EndTurn2", "wait 3",
            "click EndTurn1", "wait 3", "click EndTurn2", "wait 3", "tap 10", "tap 38", "tap 38", "wait 2", "click EndTurn1", "wait 3",
            "click EndTurn2", "wait 3", "tap 38", "tap 52", "tap 52", "wait 3");
        // The unlock must be reported in the console output that Play gathers.
        Assert.Contains("Achievement unlocked: YOUR_ACHIEVEMENT_ID_THE_PATH_THAT_DIVIDES", output);
    }

    [Fact]
    public void OnlineMatchFromSetupThroughTurnsToThePeerLeaving()
    {
        var screen = StartMatch("Bob Jones");
        Assert.Contains("Player1Name: \"Ann Smith\"", screen);
        Assert.Contains("Player2Name: \"Bob Jones\"", screen);
        // Once at the setup screen, the game first sends its resource grid id.
        Assert.Equal(Game.ResourceGrid.Id, Expect(PacketType.SetResourceGrid)[0]);
        // The peer takes a warlord other than Player1's that has a Curse rune, so that it can cast
        // Curse later.
        var warlord = Game.Warlords.First(w => w.Id != Game.Player1WarlordId && w.Runes.Any(r => r.Name == "Curse"));
        Send(PacketType.SelectWarlord, (byte)warlord.Id);
        Assert.Contains(warlord.Description, Play("wait 1", "show"));

        // The game hosts (its id is the smaller): Bob's ready, after Ann's, says Bob's battle has loaded.
        Play("click Start");
        // Clicking Start makes the game send ready flag 1. Only after the peer's ready does the
        // game send StartGame, whose byte names the side that moves first, 1 or 2.
        Assert.Equal(new byte[] { 1 }, Expect(PacketType.PlayerReady));
        Send(PacketType.PlayerReady, 1);
        Play("wait 2");
        int first = Expect(PacketType.StartGame)[0];
        Play("key", "wait 1");
        // On this copy, Player1 is the local side and Player2 is the peer.
        GamePlayer ann = Controller.Player1, bob = Controller.Player2;
        Assert.Same(first == 1 ? ann : bob, Controller.CurrentPlayer);
        Assert.Same(warlord, bob.Warlord);

        // When the peer moves first, it plays a whole turn before the local side acts, spawning at
        // its tile 8.
        if (first == 2) BobSpawnsAndEndsTurn(8);
        Play("click " + ann.CreatureDeck[0].Name, "tap 10", "tap 10", "click EndTurn1", "wait 3");
        // The SpawnCreature payload is the deck slot and the tile in the sender's own numbering:
        // slot 0, tile 10.
        Assert.Equal(new byte[] { 0, 10 }, Expect(PacketType.SpawnCreature));
        Expect(PacketType.EndTurn);
        Assert.Same(bob, Controller.CurrentPlayer);
        // The peer spawns at its tile 10, which BobSpawnsAndEndsTurn expects to see here at 62
        // minus 10, that is 52.
        BobSpawnsAndEndsTurn(10);

        // Ann's turn runs out.
        Play("wait 91");
        Expect(PacketType.EndTurn);
        Assert.Same(bob, Controller.CurrentPlayer);
        Assert.DoesNotContain("Spawn Shield", Play("show")); // Bob's shield ends as his turn comes back, as on his copy

        // Bob casts Curse on Ann's creature from the slot where Ann's copy drew his other rune.
        var curse = warlord.Runes.First(r => r.Name == "Curse");
        var cursed = ann.Creatures[0];
        int damage = cursed.MinDamage, power = bob.Power;
        // The payload is three bytes. First, the index in the peer's rune list, as this copy holds
        // it, of the peer's rune that is not Curse. Second, the Curse id. Third, the target in the
        // peer's numbering: 62 minus 10 = 52, which this copy must map back to tile 10, where the
        // local creature spawned.
        Send(PacketType.CastRune, (byte)bob.Runes.FindIndex(r => r.Id != curse.Id), (byte)curse.Id, 62 - 10);
        Assert.Contains(", under Curse", Play("wait 3", "show"));
        // Curse lowers the target's minimum damage by one and costs the peer exactly its RavenCost
        // in power.
        Assert.Equal((damage - 1, power - curse.RavenCost), (cursed.MinDamage, bob.Power));

        // A leave frame with no payload ends the match and must show the local side as the winner.
        Send(Leave, new byte[0]);
        screen = Play("wait 1", "show");
        Assert.Contains("[Android pop-up] Player left: Your opponent has left the game.", screen);
        Assert.Contains("Result: \"Ann Smith wins!\"", screen);
    }

    /// <summary>
    /// Plays the peer's turn: it spawns its first deck creature at the given tile in its own
    /// numbering and ends the turn. This copy must then show the creature at 62 minus that tile,
    /// followed by the first four letters of its name and side number 2; for example, tile 8 shows
    /// as " 54  " plus the prefix and 2. The turn must also be back with Player1.
    /// </summary>
    void BobSpawnsAndEndsTurn(int tile)
    {
        var bob = Controller.Player2;
        // Both in one go, with no frame between them on this copy.
        Send(PacketType.SpawnCreature, 0, (byte)tile);
        Send(PacketType.EndTurn);
        Assert.Contains(" " + (62 - tile) + "  " + bob.CreatureDeck[0].Name.Substring(0, 4) + "2", Play("wait 1", "show"));
        Assert.Same(Controller.Player1, Controller.CurrentPlayer);
    }

    [Fact]
    public void HandshakeExchangesNamesAndRefusesANewerOrOlderPeerVersion()
    {
        // Each case pairs a peer version (major, minor) with the expected pop-up header, where
        // null means the versions match. The game announces 1.0, so a peer at 1.1 gets an update
        // prompt and a peer at 0.9 a mismatch.
        foreach (var (major, minor, header) in new[] { (1, 1, "Update required"), (0, 9, "Version mismatch"), (1, 0, null) })
        {
            // Each pass meets a fresh connection, because Meet disposes the previous one.
            var screen = StartMatch(header == null ? "Al Host" : "Bob Jones", major, minor);
            if (header == null)
            {
                Assert.Contains("[UI-CustomGame]", screen);
                Assert.Equal("Al Host", Game.Network.RemotePlayer.UserName);
                // Al hosts: once both are ready, this copy loads its battle, then says it is ready.
                Send(PacketType.PlayerReady, 1);
                Play("click Start", "wait 2");
                Assert.Equal(new byte[] { 1 }, Expect(PacketType.PlayerReady));
                Assert.Contains("[Battleground-", Play("show"));
                continue;
            }
            Assert.Contains("[Android pop-up] " + header, screen);
            Assert.DoesNotContain("[UI-CustomGame]", screen);
            // After refusing the version, the game sends a leave frame, and its pop-up is
            // dismissed before the next pass.
            Expect(Leave);
            Play("answer ok");
        }
    }

    [Fact]
    public void InvitationsAreReceivedDeclinedAndAccepted()
    {
        // The signed-in game connects once a second to pick up invitations.
        Play("wait 1.5");
        // Meet accepts connections until one says Idle, then replies in Invite mode with an
        // invitation id.
        Meet(Idle, "Bob Jones", Invite, "inv_bob_1");
        Assert.Contains("Invitation: Bob Jones invites you to a battle. [Accept = yes | Dismiss = no]", Play("wait 0.5", "show"));
        Play("answer no");
        // Declining sends the invitation id back as a length-prefixed string in a Decline frame.
        Assert.Equal(Str("inv_bob_1"), Expect(Decline));

        Play("wait 1");
        Meet(Idle, "Bob Jones", Invite, "inv_bob_2");
        Play("wait 0.5", "answer yes");
        // Accepting sends Accept with the id, and the game then begins the name exchange, as in a
        // quick match.
        Assert.Equal(Str("inv_bob_2"), Expect(Accept));
        Assert.Equal("Ann Smith", Encoding.UTF8.GetString(Expect(PacketType.UserName)));
    }

    #region The peer at the relay's port

    /// <summary>Quick match with the peer: both hellos, then the name and version exchange; the game then opens the setup.</summary>
    string StartMatch(string name, int major = 1, int minor = 0)
    {
        // The Quick Match click makes the game connect, so Meet finds a pending connection whose
        // hello says Match.
        Play("wait 1", "click QuickMatch", "wait 1");
        Meet(Match, name, Match);
        Play("wait 1");
        // The game speaks first, sending its name and then its version as two ints, 1 and 0. The
        // peer answers with the same two packets so that the game can compare versions.
        Assert.Equal("Ann Smith", Encoding.UTF8.GetString(Expect(PacketType.UserName)));
        var version = new GameNetworkPacket(PacketType.GameVersion, Expect(PacketType.GameVersion));
        Assert.Equal((1, 0), (version.ReadInt(), version.ReadInt()));
        Send(PacketType.UserName, Encoding.UTF8.GetBytes(name));
        version = new GameNetworkPacket(PacketType.GameVersion);
        version.Write(major);
        version.Write(minor);
        Send(PacketType.GameVersion, version.GetBytes());
        return Play("wait 1", "show");
    }

    /// <summary>Takes the game's connection whose hello has the given mode (dropping older ones), answers with the peer's hello; returns the game's invitation id.</summary>
    string Meet(byte gameMode, string name, byte mode, string inviteId = "")
    {
        byte[] hello;
        do
        {
            // Fails the test when no connection is waiting, instead of blocking inside
            // AcceptSocket.
            Assert.True(_relay.Pending(), "the game did not connect in mode " + gameMode);
            // Each earlier connection is dropped, so only the newest one in the wanted mode is
            // kept in _peer.
            _peer?.Dispose();
            var socket = _relay.AcceptSocket();
            socket.NoDelay = true;
            // Passing true makes the stream close the socket with it; the read timeout makes a
            // missing packet fail the read after five seconds instead of hanging.
            _peer = new NetworkStream(socket, true) { ReadTimeout = 5000 };
            hello = Expect(Hello);
        } while (hello[0] != gameMode);
        // The peer's hello holds a mode byte, then its name, then "g_" plus the name with spaces
        // turned to underscores, then the invitation id, each string length-prefixed by Str.
        Send(Hello, new[] { mode }.Concat(Str(name)).Concat(Str("g_" + name.Replace(' ', '_'))).Concat(Str(inviteId)).ToArray());
        int pos = 1;
        // The game's hello uses the same layout, so the mode byte and two length-prefixed strings
        // are skipped. For example, with strings of 2 and 1 bytes, pos goes 1, 5, 8, and the
        // invitation id's text starts at 10.
        for (int i = 0; i < 2; i++) pos += 2 + (hello[pos] << 8 | hello[pos + 1]);
        // The id's text runs from after its two length bytes to the end of the body.
        return Encoding.UTF8.GetString(hello, pos + 2, hello.Length - pos - 2);
    }

    /// <summary>
    /// Reads frames until one of the given kind arrives and returns its payload without the kind
    /// byte; frames of other kinds are read and dropped.
    /// </summary>
    byte[] Expect(byte kind)
    {
        while (true)
        {
            var head = new byte[4];
            _peer.ReadExactly(head);
            // The four length bytes are big-endian and count the kind byte; for example, 0, 0, 1,
            // 5 gives a body of 261 bytes.
            var body = new byte[head[0] << 24 | head[1] << 16 | head[2] << 8 | head[3]];
            _peer.ReadExactly(body);
            if (body[0] == kind) return body.Skip(1).ToArray();
        }
    }

    /// <summary>The payload of the game's next packet of that type; packets of other types before it are passed over.</summary>
    byte[] Expect(PacketType type)
    {
        while (true)
        {
            // In a data frame, the first payload byte is the PacketType.
            var data = Expect(Data);
            if (data[0] == (byte)type) return data.Skip(1).ToArray();
        }
    }

    /// <summary>
    /// Writes a whole frame in one call. The length n counts the kind byte, so a 3-byte payload
    /// gives n = 4 and a header of 0, 0, 0, 4.
    /// </summary>
    void Send(byte kind, byte[] payload)
    {
        int n = payload.Length + 1;
        _peer.Write(new[] { (byte)(n >> 24), (byte)(n >> 16), (byte)(n >> 8), (byte)n, kind }.Concat(payload).ToArray());
    }

    /// <summary>
    /// Wraps a game packet in a data frame, with its type byte ahead of the payload.
    /// </summary>
    void Send(PacketType type, params byte[] payload) { Send(Data, new[] { (byte)type }.Concat(payload).ToArray()); }

    /// <summary>
    /// Encodes a string as two big-endian length bytes followed by its UTF-8 text; for example, a
    /// two-byte text becomes 0, 2 and then those bytes.
    /// </summary>
    static byte[] Str(string s)
    {
        var bytes = Encoding.UTF8.GetBytes(s);
        return new[] { (byte)(bytes.Length >> 8), (byte)bytes.Length }.Concat(bytes).ToArray();
    }

    #endregion
}
