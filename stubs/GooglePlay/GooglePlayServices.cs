// Stand-in for the Android native plugin: Google Play sign-in (the player named by GAME_PLAYER_NAME) and achievements kept in a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public enum GPConnectionState { STATE_DISCONNECTED, STATE_CONNECTING, STATE_CONNECTED }

public enum GP_GamesStatusCodes
{
    STATUS_OK,
    STATUS_CLIENT_RECONNECT_REQUIRED,
    STATUS_MULTIPLAYER_ERROR_INVALID_OPERATION,
}

public class GooglePlayConnectionResult
{
    internal GooglePlayConnectionResult(GP_GamesStatusCodes code) { this.code = code; }

    public GP_GamesStatusCodes code { get; private set; }
}

/// <summary>The signed-in player: the name comes from GAME_PLAYER_NAME (default "Player"), the id is "g_" + the name.</summary>
public class GP_Player
{
    internal GP_Player(string name)
    {
        this.name = name;
        playerId = "g_" + name.Replace(' ', '_');
    }

    public string playerId { get; private set; }
    public string name { get; private set; }
}

/// <summary>Sign-in. Connect completes on a later frame; the events are raised on the game's frames.</summary>
public class GooglePlayConnection
{
    static GooglePlayConnection _instance;
    static GPConnectionState _state = GPConnectionState.STATE_DISCONNECTED;

    public static event Action ActionPlayerConnected;
    public static event Action ActionPlayerDisconnected;
    public static event Action<GooglePlayConnectionResult> ActionConnectionResultReceived;

    public static bool HasInstance { get { return _instance != null && GooglePlayRunner.Alive; } }

    public static GooglePlayConnection Instance
    {
        get
        {
            if (!HasInstance)
            {
                GooglePlayRunner.Ensure();
                _instance = new GooglePlayConnection();
            }
            return _instance;
        }
    }

    public static GPConnectionState State { get { return _state; } }

    public bool IsConnected { get { return _state == GPConnectionState.STATE_CONNECTED; } }

    public void Connect()
    {
        if (_state != GPConnectionState.STATE_DISCONNECTED) return;
        _state = GPConnectionState.STATE_CONNECTING;
        GooglePlayRunner.Later(() =>
        {
            if (_state != GPConnectionState.STATE_CONNECTING) return;
            var name = (Environment.GetEnvironmentVariable("GAME_PLAYER_NAME") ?? "").Trim();
            GooglePlayManager._player = new GP_Player(name.Length > 0 ? name : "Player");
            _state = GPConnectionState.STATE_CONNECTED;
            Debug.Log("[Google Play] Signed in as " + GooglePlayManager._player.name + " (" + GooglePlayManager._player.playerId + ")");
            ActionConnectionResultReceived?.Invoke(new GooglePlayConnectionResult(GP_GamesStatusCodes.STATUS_OK));
            ActionPlayerConnected?.Invoke();
        });
    }

    public void Disconnect()
    {
        if (_state == GPConnectionState.STATE_DISCONNECTED) return;
        GooglePlayRTM.OnSignOut();
        _state = GPConnectionState.STATE_DISCONNECTED;
        GooglePlayManager._player = null;
        Debug.Log("[Google Play] Signed out");
        GooglePlayRunner.Later(() => ActionPlayerDisconnected?.Invoke());
    }

    /// <summary>
    /// A Google Play screen (achievements, leaderboards) covers the game's activity; when it closes,
    /// the client connects again and reports the player once more (the sign-in panel waits for that).
    /// </summary>
    internal static void ResumeAfterActivity()
    {
        GooglePlayRunner.Later(() =>
        {
            if (_state == GPConnectionState.STATE_CONNECTED) ActionPlayerConnected?.Invoke();
        });
    }

    internal static void Shutdown()
    {
        _instance = null;
        _state = GPConnectionState.STATE_DISCONNECTED;
        ActionPlayerConnected = null;
        ActionPlayerDisconnected = null;
        ActionConnectionResultReceived = null;
    }
}

/// <summary>The player and achievements. Unlocked ids persist in achievements-PLAYERID.txt under Application.persistentDataPath.</summary>
public class GooglePlayManager
{
    static GooglePlayManager _instance;
    internal static GP_Player _player;

    public static GooglePlayManager Instance { get { return _instance ?? (_instance = new GooglePlayManager()); } }

    /// <summary>The signed-in player, null while signed out.</summary>
    public GP_Player player { get { return _player; } }

    public void UnlockAchievementById(string id)
    {
        if (_player == null)
        {
            Debug.LogWarning("[Google Play] Achievement " + id + " not unlocked: not signed in");
            return;
        }
        if (Unlocked().Contains(id)) return;
        File.AppendAllLines(AchievementsFile(), new[] { id });
        Debug.Log("[Google Play] Achievement unlocked: " + id);
    }

    public void ShowAchievementsUI()
    {
        if (_player == null) return;
        var unlocked = Unlocked();
        Debug.Log("[Google Play] Achievements of " + _player.name + ": " + unlocked.Count + " unlocked");
        foreach (var id in unlocked) Debug.Log("[Google Play]   " + id);
        GooglePlayConnection.ResumeAfterActivity();
    }

    public void ShowLeaderBoardsUI()
    {
        if (_player == null) return;
        Debug.Log("[Google Play] Leaderboards of " + _player.name + ": no scores posted");
        GooglePlayConnection.ResumeAfterActivity();
    }

    static string AchievementsFile()
    {
        var id = new string(_player.playerId.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
        return Path.Combine(Application.persistentDataPath, "achievements-" + id + ".txt");
    }

    static List<string> Unlocked()
    {
        var path = AchievementsFile();
        return File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Length > 0).Distinct().ToList() : new List<string>();
    }

    internal static void Shutdown() { _player = null; }
}

/// <summary>
/// The plug-in's hidden kept object: raises the queued events and polls the relay on the game's
/// frames. An engine reset destroys it, which ends the plug-in as an app exit would.
/// </summary>
internal sealed class GooglePlayRunner : MonoBehaviour
{
    static GooglePlayRunner _runner;
    static readonly List<KeyValuePair<int, Action>> _queue = new List<KeyValuePair<int, Action>>();

    internal static bool Alive { get { return _runner; } }

    internal static void Ensure()
    {
        if (_runner) return;
        _queue.Clear();
        var go = new GameObject("GooglePlayPlugin");
        go.hideFlags = HideFlags.HideAndDontSave;
        DontDestroyOnLoad(go);
        _runner = go.AddComponent<GooglePlayRunner>();
    }

    /// <summary>Raised on a later frame than the current one.</summary>
    internal static void Later(Action action)
    {
        Ensure();
        _queue.Add(new KeyValuePair<int, Action>(Time.frameCount + 1, action));
    }

    /// <summary>Raised in this frame's plug-in update (after anything queued before it).</summary>
    internal static void Soon(Action action)
    {
        Ensure();
        _queue.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
    }

    void Update()
    {
        GooglePlayRTM.Tick();
        while (_queue.Count > 0 && _queue[0].Key <= Time.frameCount)
        {
            var action = _queue[0].Value;
            _queue.RemoveAt(0);
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    void OnDestroy()
    {
        if (_runner != this) return;
        _runner = null;
        _queue.Clear();
        GooglePlayRTM.Shutdown();
        GooglePlayConnection.Shutdown();
        GooglePlayManager.Shutdown();
    }
}
