/*
 * Holds the game's global state in one static class, and most of it lives in PlayerPrefs rather
 * than in fields, so settings and the current selection survive scene loads and restarts. Asset
 * lists are loaded lazily from Resources, and scene objects are found and cached on demand. Menu
 * entry points write the mode, sides and ids first, then load a scene or start a coroutine through
 * TaskManager. Coroutines chain the video, loader and battleground scenes, then start the match.
 * Network events are decoded here and forwarded to the GameController, and Init must run once
 * before the network handlers and audio players exist.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

public static class Game {

    /// <summary>
    /// Asset caches filled by the Refresh methods. Null means not loaded yet: each list property
    /// loads its list on first access, and Init fills all five up front.
    /// </summary>
    private static List<Warlord> _warlords;
    private static List<Rune> _runes;
    private static List<Battleground> _battlegrounds;
    private static List<Campaign> _campaigns;
    private static List<ResourceGrid> _resourceGrids;

    /// <summary>
    /// Scene objects cached after the first FindObjectOfType. Unity's overloaded == makes a
    /// destroyed object compare equal to null, so the lookup runs again once a scene change has
    /// destroyed the cached one.
    /// </summary>
    private static GameController _controller;
    private static MapNav _map;

    #region Options

    public static bool MuteMusic
    {
        get { return PlayerPrefs.GetInt("MuteMusic", 0) != 0; }
        // Besides storing the flag, the setter applies it at once to the music player's volume,
        // which is 0.2 when not muted.
        set
        {
            PlayerPrefs.SetInt("MuteMusic", value ? 1 : 0);
            PlayerPrefs.Save();

            // MusicPlayer is created in InitSound, so this setter should not run before Init has
            // started that coroutine.
            MusicPlayer.Volume = value ? 0.0f : 0.2f;
        }
    }

    public static bool MuteSFX
    {
        get
        {
            // The mute state is read back from NGUI's sound volume, not from a PlayerPrefs key of
            // its own, so any code that changes that volume changes this value too.
            return Mathf.Approximately(NGUITools.soundVolume, 0.0f);
        }
        set
        {
            NGUITools.soundVolume = (value ? 0.0f : 1.0f);
            PlayerPrefs.Save();

            AmbiencePlayer.Volume = value ? 0.0f : 0.2f;

            // Mute fabric sound effects.
            Fabric.FabricManager fabricManager = Fabric.FabricManager.Instance;
            // FabricManager comes from the additively loaded Audio scene and may not exist yet;
            // the SFX and Dialog child components are looked up by name each time.
            if (fabricManager != null)
            {
                Fabric.Component sfxComponent = fabricManager.transform.FindChild("SFX").GetComponent<Fabric.Component>();
                sfxComponent.Mute = value;

                Fabric.Component dialogComponent = fabricManager.transform.FindChild("Dialog").GetComponent<Fabric.Component>();
                dialogComponent.Mute = value;
            }
        }
    }

    public static bool Use2DMode
    {
        get
        {
            return PlayerPrefs.GetInt("2DMode", 0) != 0;
        }
        set
        {
            PlayerPrefs.SetInt("2DMode", value ? 1 : 0);
            PlayerPrefs.Save();

            // Lets an already running battle react to the new mode right away; in menus there is
            // no controller, and only the stored value changes.
            if (Controller != null)
                Controller.On2DModeChanged(value);
        }
    }

    public static bool RandomizeResourceTiles
    {
        get
        {
            return PlayerPrefs.GetInt("RandomizeResources", 0) != 0;
        }
        set
        {
            PlayerPrefs.SetInt("RandomizeResources", value ? 1 : 0);
        }
    }

    public static AISpeed AIGameSpeed
    {
        get
        {
            // Stored as the enum's integer value, with 1 as the default when the key is missing.
            return (AISpeed)PlayerPrefs.GetInt("AIGameSpeed", 1);
        }
        set
        {
            PlayerPrefs.SetInt("AIGameSpeed", (int)value);
        }
    }

    public static float AIWaitTime
    {
        get
        {
            // Maps the speed to a delay in seconds, for example Fast gives 0.2. Any stored value
            // outside these four cases falls through to 0.
            switch (AIGameSpeed)
            {
                case AISpeed.Slow: return 1.0f;
                case AISpeed.Normal: return 0.5f;
                case AISpeed.Fast: return 0.2f;
                case AISpeed.VeryFast: return 0.01f;
            }
            return 0.0f;
        }
    }

    #endregion
    #region Game mode

    public static GameMode GameMode
    {
        get
        {
            // The default is single-player campaign, so a fresh install behaves as if a campaign
            // had been chosen.
            return (GameMode)PlayerPrefs.GetInt("GameMode", (int)GameMode.SinglePlayerCampaign);
        }
        set
        {
            PlayerPrefs.SetInt("GameMode", (int)value);
        }
    }

    public static bool IsCustomGameHumanVsHuman
    {
        get
        {
            // Both side getters may rewrite their stored flags in campaign mode. The mode check
            // comes first, and && short-circuits, so that rewrite cannot happen through this
            // property outside custom games.
            return GameMode == GameMode.CustomGame && IsPlayer1Human && IsPlayer2Human;
        }
    }

    public static bool IsCustomGameAiVsAi
    {
        get
        {
            // With no controller in the current scene there are no players to check, so the answer
            // is false.
            if (Game.Controller == null)
                return false;
            // All() is true only when every slot holds a player and none of them is human; a
            // single null slot makes the whole check false.
            return GameMode == GameMode.CustomGame && Game.Controller.Players.All(p => p != null && !p.IsHumanPlayer);
        }
    }

    public static bool FlipScreen
    {
        get { return false; }
        set
        {
            PlayerPrefs.SetInt("FlipScreen", (value ? 1 : 0));
            PlayerPrefs.Save();
        }
    }

    #endregion
    #region Warlords

    public static int Player1WarlordId
    {
        get
        {
            // -1 is the "none" id: the Warlord setters store it for null, and Find then returns
            // null for it.
            return PlayerPrefs.GetInt("Player1WarlordId", -1);
        }
        set
        {
            PlayerPrefs.SetInt("Player1WarlordId", value);
            PlayerPrefs.Save();
        }
    }

    public static Warlord Player1Warlord
    {
        // Resolved against the lazily loaded warlord list each time it is read, so an id with no
        // matching asset gives null.
        get { return Game.Warlords.Find(w => w.Id == Player1WarlordId); }
        set { Player1WarlordId = (value != null) ? value.Id : -1; }
    }

    public static int Player2WarlordId
    {
        get { return PlayerPrefs.GetInt("Player2WarlordId", -1); }
        set
        {
            PlayerPrefs.SetInt("Player2WarlordId", value);
            PlayerPrefs.Save();
        }
    }

    public static Warlord Player2Warlord
    {
        get { return Game.Warlords.Find(w => w.Id == Player2WarlordId); }
        set { Player2WarlordId = (value != null) ? value.Id : -1; }
    }

    public static List<Warlord> Warlords
    {
        get
        {
            if (_warlords == null)
                RefreshWarlords();
            return _warlords;
        }
    }

    #endregion
    #region Runes

    public static List<Rune> Runes
    {
        get
        {
            if (_runes == null)
                RefreshRunes();
            return _runes;
        }
    }

    #endregion
    #region Play sides

    public static bool IsPlayer1Human
    {
        get
        {
            // In campaign mode the getter first overwrites the stored flag from the current node.
            // A node that plays left to right makes player 1 human, and IsPlayer2Human sets the
            // opposite, so exactly one side is human there.
            if (GameMode == GameMode.SinglePlayerCampaign && CampaignNode != null)
            {
                IsPlayer1Human = CampaignNode.PlayLeftToRight;
            }

            // Outside campaigns the stored flag is returned as is, and it defaults to human when
            // never set.
            return PlayerPrefs.GetInt("IsPlayer1Human", 1) != 0;
        }
        set
        {
            PlayerPrefs.SetInt("IsPlayer1Human", value ? 1 : 0);
        }
    }

    public static bool IsPlayer2Human
    {
        get
        {
            if (GameMode == GameMode.SinglePlayerCampaign && CampaignNode != null)
            {
                IsPlayer2Human = !CampaignNode.PlayLeftToRight;
            }

            return PlayerPrefs.GetInt("IsPlayer2Human", 1) != 0;
        }
        set { PlayerPrefs.SetInt("IsPlayer2Human", value ? 1 : 0); }
    }

    #endregion
    #region Battlegrounds

    public static int BattlegroundId
    {
        get
        {
            return PlayerPrefs.GetInt("BattlegroundId", 0);
        }
        set
        {
            PlayerPrefs.SetInt("BattlegroundId", value);
        }
    }

    public static List<Battleground> Battlegrounds
    {
        get
        {
            if(_battlegrounds == null)
                RefreshBattlegrounds();
            return _battlegrounds;
        }
    }

    public static Battleground Battleground
    {
        get
        {
            // In campaign mode the battleground always comes from the current campaign node, and
            // BattlegroundId is ignored.
            if (GameMode == GameMode.SinglePlayerCampaign)
                return CampaignNode != null ? CampaignNode.Battleground : null;

            // Copied to a local first so the stored preference is read once, not once per element
            // that Find tests.
            var battlegroundId = Game.BattlegroundId;
            return Battlegrounds.Find(b => b.Id == battlegroundId);
        }
        // The setter always writes BattlegroundId, even in campaign mode, where the getter does
        // not read it back.
        set { BattlegroundId = (value != null) ? value.Id : -1; }
    }

    #endregion
    #region Campaign

    public static int CampaignId
    {
        get { return PlayerPrefs.GetInt("CampaignId", 0); }
        set { PlayerPrefs.SetInt("CampaignId", value); }
    }

    public static Campaign Campaign
    {
        get
        {
            var campaignId = CampaignId;
            // The default id is 0, so a missing key resolves to whichever campaign has id 0, if
            // any; the setter stores -1 for null, which Find does not match.
            return Campaigns.Find(c => c.Id == campaignId);
        }
        set { CampaignId = (value != null) ? value.Id : -1; }
    }

    public static Campaign LastCampaign
    {
        get
        {
            // Kept under a separate key from CampaignId, and only LoadCampaign writes it here.
            var lastPlayedId = PlayerPrefs.GetInt("LastCampaignId", -1);
            return Campaigns.Find(c => c.Id == lastPlayedId);
        }
        set
        {
            PlayerPrefs.SetInt("LastCampaignId", value != null ? value.Id : -1);
        }
    }

    public static List<Campaign> Campaigns
    {
        get
        {
            if (_campaigns == null)
                RefreshCampaigns();
            return _campaigns;
        }
    }

    #endregion
    #region Resources

    public static List<ResourceGrid> ResourceGrids
    {
        get
        {
            if (_resourceGrids == null)
                RefreshResourceGrids();
            return _resourceGrids;
        }
    }

    public static int ResourceGridId
    {
        get { return PlayerPrefs.GetInt("ResourceId", 0); }
        set { PlayerPrefs.SetInt("ResourceId", value); }
    }

    public static ResourceGrid ResourceGrid
    {
        get { return GetResourceGrid(ResourceGridId); }
        // ResourceGrid is a UnityEngine.Object, so the implicit bool check is false both for null
        // and for a destroyed asset, and either case stores -1.
        set { ResourceGridId = value ? value.Id : -1; }
    }

    #endregion
    #region Campaign progress

    public static int CampaignNodeId
    {
        get { return PlayerPrefs.GetInt("CampaignNodeId", -1); }
        set { PlayerPrefs.SetInt("CampaignNodeId", value); }
    }

    public static CampaignNode CampaignNode
    {
        get
        {
            // A node id means something only inside the current campaign. Campaign is resolved
            // once for the check and again for the lookup, and with no campaign the answer is
            // null.
            if (Campaign != null)
            {
                var nodeId = CampaignNodeId;
                return Campaign.Nodes.Find(n => n.Id == nodeId);
            }
            return null;
        }
        set { CampaignNodeId = value != null ? value.Id : -1; }
    }

    #endregion
    #region Custom battleground settings

    public static int CustomWinScore
    {
        // Custom-game settings with a default of 10 each when nothing has been stored yet.
        get { return PlayerPrefs.GetInt("WinScore", 10); }
        set { PlayerPrefs.SetInt("WinScore", value); }
    }

    public static int CustomRavenpowerPerRound
    {
        get { return PlayerPrefs.GetInt("RavenpowerPerRound", 10); }
        set { PlayerPrefs.SetInt("RavenpowerPerRound", value); }
    }

    #endregion

    public static GameController Controller
    {
        get
        {
            if (_controller == null)
                _controller = Object.FindObjectOfType(typeof(GameController)) as GameController;

            return _controller;
        }
    }

    public static MapNav Map
    {
        get
        {
            if (_map == null)
                _map = Object.FindObjectOfType(typeof(MapNav)) as MapNav;

            return _map;
        }
    }

    public static bool IsLoading { get; private set; }
    public static bool IsInitialized { get; private set; }
    public static IGameNetworkService Network { get; private set; }
    public static MusicPlayer MusicPlayer { get; private set; }
    public static MusicPlayer AmbiencePlayer { get; private set; }

    public static bool DebugAudio
    {
        // True only when the Fabric manager exists and has its debug log enabled.
        get { return Fabric.FabricManager.Instance != null && Fabric.FabricManager.Instance._enableDebugLog; }
    }

    public static bool IsInMenu
    {
        // Compares against the main menu scene name only, so the campaign map and custom-game
        // scenes do not count as being in the menu.
        get { return Application.loadedLevelName == "UI-MainMenu"; }
    }

    public static void Init()
    {
        // Guards against a second run, which would create another listener and subscribe every
        // network handler twice.
        if (IsInitialized)
        {
            Debug.LogWarning("Game::Init - already initialized!");
            return;
        }

        // Add audio listener global scope.
        GameObject globalAudioListener = new GameObject("Audio Listener");
        globalAudioListener.AddComponent<AudioListener>();
        // The listener survives scene loads, so audio is heard even in scenes that carry no
        // listener of their own.
        GameObject.DontDestroyOnLoad(globalAudioListener);

        // Refresh all resources.
        RefreshBattlegrounds();
        // Fills every asset cache now, so later property reads do not trigger a Resources load in
        // the middle of play.
        RefreshCampaigns();
        RefreshRunes();
        RefreshWarlords();
        RefreshResourceGrids();

        // Android gets the Google Play Games service and every other platform a dummy. The
        // handlers are attached before Init so that no event raised during Init is missed.
        Network = Application.platform == RuntimePlatform.Android ? (IGameNetworkService)new GooglePlayGames() : new DummyNetwork();
        if (Network != null)
        {
            Network.PacketReceived += OnNetworkPacketReceived;
            Network.PlayerDisconnected += OnNetworkPlayerDisconnected;
            Network.Disconnected += OnNetworkDisconnected;
            Network.JoinGameFailed += OnNetworkJoinGameFailed;
            Network.GameStarted += OnNetworkGameStarted;
            Network.Init();
        }

        // Sound setup needs a frame to pass for its additive scene load, so it runs as a coroutine
        // while Init returns at once.
        TaskManager.StartTask(InitSound());

        if (CompetitionManager.IsEnabled)
        {
            CompetitionManager.Login(null, null);
        }

        // Set last, although InitSound may still be waiting for its frame when Init returns.
        IsInitialized = true;
    }

    private static IEnumerator InitSound()
    {
        MusicPlayer = new MusicPlayer("Music Player");
        AmbiencePlayer = new MusicPlayer("Ambience Player");

        // If the FabricManager isn't loaded, load audio scene.
        if (Fabric.FabricManager.Instance == null)
            Application.LoadLevelAdditive("Audio");

        // An additive load finishes at the end of the frame, so one frame is skipped before
        // touching FabricManager and its components.
        yield return null;

        // Assigns each setting to itself so the setters apply the stored value to the new players
        // and the Fabric components.
        MuteMusic = MuteMusic;
        MuteSFX = MuteSFX;
    }

    private static void InitLanguage()
    {
        switch (Application.systemLanguage)
        {
            case SystemLanguage.Norwegian:
                {
                    Localization.language = "Norwegian";
                }
                break;
            case SystemLanguage.German:
                {
                    Localization.language = "German";
                }
                break;
            default:
                {
                    Localization.language = "English";
                }
                break;
        }
    }

    private static void RefreshWarlords()
    {
        // Each refresh builds a new list, so code still holding the old list keeps its old
        // contents.
        _warlords = new List<Warlord>();

        // Loads every Warlord asset under a Resources folder of this name; elements that fail the
        // cast test as null and are skipped.
        Object[] res = Resources.LoadAll("Warlords", typeof(Warlord));
        if (res != null)
        {
            foreach (Warlord war in res)
            {
                if (war != null)
                    _warlords.Add(war);
            }
        }
    }

    private static void RefreshRunes()
    {
        _runes = new List<Rune>();

        Object[] res = Resources.LoadAll("Runes", typeof(Rune));
        if (res != null)
        {
            foreach (Rune rune in res)
            {
                if (rune != null)
                    _runes.Add(rune);
            }
        }
    }

    private static void RefreshResourceGrids()
    {
        _resourceGrids = new List<ResourceGrid>();

        Object[] res = Resources.LoadAll("Resource grids", typeof(ResourceGrid));
        if (res != null)
        {
            foreach (ResourceGrid grid in res)
            {
                if (grid != null)
                    _resourceGrids.Add(grid);
            }
        }
    }

    public static void RefreshBattlegrounds()
    {
        _battlegrounds = new List<Battleground>();

        Object[] res = Resources.LoadAll("Battlegrounds", typeof(Battleground));
        if (res != null)
        {
            foreach (Battleground bg in res)
            {
                if (bg != null)
                    _battlegrounds.Add(bg);
            }
        }
    }

    public static void RefreshCampaigns()
    {
        _campaigns = new List<Campaign>();

        Object[] res = Resources.LoadAll("Campaigns", typeof(Campaign));
        if (res != null)
        {
            foreach (Campaign cam in res)
            {
                if (cam != null)
                    _campaigns.Add(cam);
            }
        }
    }

    public static void PlayCampaign()
    {
        // First() throws when there are no campaign assets, so at least one must exist under
        // Resources.
        Game.LoadCampaign(Game.Campaigns.First());
    }

    public static void PlaySkirmish()
    {
        // The mode, the sides and a cleared campaign are all stored before the scene change, so
        // the custom-game scene starts from them.
        Game.GameMode = GameMode.CustomGame;
        Game.Campaign = null;
        Game.IsPlayer1Human = true;
        Game.IsPlayer2Human = false;

        Application.LoadLevel("UI-CustomGame");
    }

    public static void PlayMultiplayerLocal()
    {
        Game.GameMode = GameMode.CustomGame;
        Game.Campaign = null;
        Game.IsPlayer1Human = true;
        Game.IsPlayer2Human = true;

        Application.LoadLevel("UI-CustomGame");
    }

    public static void PlayTutorial()
    {
        Game.GameMode = GameMode.Tutorial;
        Game.Campaign = null;
        Game.IsPlayer1Human = true;
        Game.IsPlayer2Human = false;
        // The tutorial uses fixed warlord, resource grid and battleground ids. If the grid id
        // matches no asset, GetResourceGrid returns null and the stored id becomes -1.
        Game.Player1WarlordId = 5;
        Game.Player2WarlordId = 2;
        Game.ResourceGrid = Game.GetResourceGrid(2);

        Game.LoadBattleground(4);
    }

    public static void LoadMenu()
    {
        // Load the campaign map for campaigns, and the main menu otherwise.
        string nextScene = (Controller != null && GameMode == GameMode.SinglePlayerCampaign) ? "UI-CampaignMap" : "UI-MainMenu";

        // Check if we are already in menu/map scene.
        if (Application.loadedLevelName != nextScene)
        {
            // Only acts when the target scene is not already loaded, so calling it twice does not
            // reload the scene or leave the game again.
            if (AmbiencePlayer != null)
            {
                AmbiencePlayer.Stop(false, 1.0f);
            }

            // Make sure network is disconnected.
            if (Network != null)
                Network.LeaveGame();

            // Go to menu scene.
            Application.LoadLevel(nextScene);
        }
    }

    public static void LoadCampaignMap()
    {
        TaskManager.StartTask(LoadCampaignMapRoutine());
    }

    public static void LoadBattleground()
    {
        // Passes the current Battleground back in, which stores it again before loading.
        LoadBattleground(Battleground);
    }

    public static void LoadBattleground(Battleground battleground)
    {
        // Stored before the null check, so a null argument leaves the id at -1 and then stops with
        // an error.
        Battleground = battleground;

        if (battleground == null)
        {
            Debug.LogError("Game::LoadBattleground - Battleground is null!");
            return;
        }

        TaskManager.StartTask(LoadBattlegroundRoutine());
    }

    public static void LoadBattleground(int battlegroundId)
    {
        // Find returns null for an unknown id, which the overload above reports as an error.
        var battleground = Battlegrounds.Find(b => b.Id == battlegroundId);
        LoadBattleground(battleground);
    }

    public static void LoadBattleground(CampaignNode node)
    {
        // The mode and node are stored before the null check, so a null node leaves CampaignNodeId
        // at -1.
        Game.GameMode = GameMode.SinglePlayerCampaign;
        Game.CampaignNode = node;

        if (node == null)
        {
            Debug.LogError("Game::LoadBattleground - CampaignNode is null!");
            return;
        }

        // SelectedSide 1 keeps the node's order. Any other value swaps it, so with SelectedSide 2
        // node.Player2 becomes player 1's warlord.
        Game.Player1Warlord = (node.SelectedSide == 1) ? node.Player1 : node.Player2;
        Game.Player2Warlord = (node.SelectedSide == 1) ? node.Player2 : node.Player1;

        // In campaign mode the Battleground getter reads from the node just stored, so the routine
        // started here finds the same battleground.
        Game.LoadBattleground(node.Battleground);
    }

    public static void LoadCampaign(Campaign campaign)
    {
        Game.Campaign = campaign;
        Game.LastCampaign = campaign;
        Game.GameMode = GameMode.SinglePlayerCampaign;

        Game.LoadCampaignMap();
    }

    public static Campaign GetCampaign(int id)
    {
        return Game.Campaigns.FirstOrDefault(c => c.Id == id);
    }

    public static Battleground GetBattleground(int id)
    {
        return Game.Battlegrounds.FirstOrDefault(c => c.Id == id);
    }

    public static Rune GetRune(int id)
    {
        return Game.Runes.FirstOrDefault(r => r.Id == id);
    }

    public static void EnableInput(bool enable)
    {
        // Enable UICamera inputs.
        UICamera uiCamera = UICamera.eventHandler;
        if (uiCamera != null)
        {
            uiCamera.useTouch = enable;
            uiCamera.useKeyboard = enable;
            uiCamera.useController = (Application.platform != RuntimePlatform.IPhonePlayer) && enable;
        }

        // Enable FingerGestures.
        if (FingerGestures.Instance != null)
            FingerGestures.Instance.enabled = enable;
    }

    public static void UnloadUnusedAssets(float delay = 0.0f)
    {
        TaskManager.StartTask(UnloadUnusedAssetsRoutine(delay));
    }

    public static void Quit()
    {
        GUINativeDialog.Show(
            Localization.Get("QUIT_GAME_HEADER"),
            Localization.Get("QUIT_GAME_BODY"),
            Localization.Get("GENERIC_YES").ToUpper(),
            Localization.Get("GENERIC_NO").ToUpper(), Application.Quit);
    }

    static IEnumerator LoadBattlegroundRoutine()
    {
        // Resolved once up front, so the same battleground is used for the video and the scene
        // after the scene changes below.
        var battleground = Battleground;

        // Campaign battles first show the battleground's intro video scene and poll each frame
        // until GUIRootLoaderVideo reports it has stopped.
        if (Game.GameMode == GameMode.SinglePlayerCampaign)
        {
            // Play intro video
            GUIRootLoaderVideo.Video = battleground.IntroVideo;
            Application.LoadLevel("UI-LoaderVideo");
            yield return null;
            while (GUIRootLoaderVideo.IsRunning)
            {
                yield return null;
            }
        }

        // Stays true from the loader scene until the new controller reports it has started.
        IsLoading = true;

        // Hide old scene and load loading screen.
        Application.LoadLevel("UI-Loader");
        // The skipped frame lets the loader scene replace the old one before the async load of the
        // battleground begins.
        yield return null;

        // Load the new battleground scene.
        yield return Application.LoadLevelAsync(battleground.Scene);

        yield return null;

        // Wait for the battleground to initialize.
        while (Controller == null || !Controller.IsStarted)
        {
            yield return null;
        }
        IsLoading = false;

        OnLoadBattlegroundComplete();
    }

    static IEnumerator LoadCampaignMapRoutine()
    {
        // A controller means the player is returning from a battle. The outro video is picked by
        // the winning warlord's faction, 1 or 2, and any other faction plays no video.
        if (Controller != null)
        {
            // Play outro video
            GameStats stats = Controller.Stats;
            GamePlayer winner = stats.Winner;
            GUIRootLoaderVideo.Video = null;
            if (winner.Warlord.FactionID == 1)
            {
                GUIRootLoaderVideo.Video = Battleground.OutroFaction1Video;
            }
            else if (winner.Warlord.FactionID == 2)
            {
                GUIRootLoaderVideo.Video = Battleground.OutroFaction2Video;
            }
            if (GUIRootLoaderVideo.Video != null)
            {
                Application.LoadLevel("UI-LoaderVideo");
                yield return null;
                GUIRootLoaderVideo loaderRoot = Object.FindObjectOfType<GUIRootLoaderVideo>();
                while (loaderRoot != null)
                {
                    yield return null;
                }
            }

            // Load campaign map.
            Application.LoadLevel("UI-CampaignMap");
            yield return null;
        }
        else
        {
            // Load campaign map.
            Application.LoadLevel("UI-CampaignMap");
        }
    }

    private static void OnNetworkPacketReceived(GameNetworkPacket packet)
    {
        switch (packet.Type)
        {
            // A player has sent its user name.
            case PacketType.UserName:
                packet.Sender.UserName = System.Text.Encoding.UTF8.GetString(packet.GetBytes());
                break;

            // A player is ready (or not).
            case PacketType.PlayerReady:
                packet.Sender.IsReady = packet.ReadBoolean();
                break;

            // Start the game.
            case PacketType.StartGame:
                var startPlayerId = packet.ReadByte();
                Game.Controller.StartingPlayerId = startPlayerId;
                Game.Controller.StartGame();
                break;

            // A player has selected a warlord.
            case PacketType.SelectWarlord:
                int warlordId = packet.ReadByte();
                // The sender's side is set relative to this device: the local player's choice goes
                // to player 1 and the remote one's to player 2.
                int side = (packet.Sender.ID == Network.LocalPlayer.ID) ? 1 : 2;
                if (side == 1)
                    Player1WarlordId = warlordId;
                else
                    Player2WarlordId = warlordId;
                break;

            // A player has selected a rune.
            case PacketType.SelectRune:
                break;

            // A player has spawned a unit.
            case PacketType.SpawnCreature:
                var spawnCreatureIndex = packet.ReadByte();
                var spawnTileId = packet.ReadByte();
                var spawnPlayer = GetPlayer(packet.Sender);
                // A packet from an unknown player or with an index outside the list is dropped
                // instead of raising an exception.
                if (spawnPlayer == null || !IsValidIndex(spawnPlayer.CreatureDeck, spawnCreatureIndex))
                    break;
                var spawnCreature = spawnPlayer.CreatureDeck[spawnCreatureIndex];
                TileNode spawnNode = Map.GetFlippedNode(spawnTileId);
                Game.Controller.SpawnUnit(spawnCreature, spawnPlayer, spawnNode);
                break;

            // A player has moved a creature.
            case PacketType.MoveCreature:
                var moveCreatureIndex = packet.ReadByte();
                var moveTileId = packet.ReadByte();
                var movePlayer = GetPlayer(packet.Sender);
                if (movePlayer == null || !IsValidIndex(movePlayer.Creatures, moveCreatureIndex))
                    break;
                var moveCreature = movePlayer.Creatures[moveCreatureIndex];
                TileNode moveNode = Map.GetFlippedNode(moveTileId);
                Game.Controller.MoveCreature(moveCreature, moveNode);
                break;

            // A player want to attack with a creature.
            case PacketType.AttackWithCreature:
                var attackCreatureIndex = packet.ReadByte();
                var targetTileId = packet.ReadByte();
                var targetFromTileId = packet.ReadByte();
                var attackDamage = packet.ReadByte();
                var attackStun = (packet.ReadByte() == 1);
                var attackIsBackstab = (packet.ReadByte() == 1);
                var attackPlayer = GetPlayer(packet.Sender);
                if (attackPlayer == null || !IsValidIndex(attackPlayer.Creatures, attackCreatureIndex))
                    break;
                var attackCreature = attackPlayer.Creatures[attackCreatureIndex];
                TileNode attackNode = Map.GetFlippedNode(targetTileId);
                // A miss on the target tile drops the attack; the target unit, however, may be
                // null when the tile holds no unit.
                if (attackNode == null)
                    break;
                var targetUnit = attackNode.Units.FirstOrDefault() as GameUnit;
                TileNode fromNode = Map.GetFlippedNode(targetFromTileId);
                // Damage, stun and backstab come from the packet, not from a local calculation, so
                // both devices apply the same outcome.
                AttackData attackData = new AttackData() { Target = targetUnit, FromNode = fromNode, Damage = attackDamage, Stun = attackStun, IsBackstab = attackIsBackstab };
                Game.Controller.AttackWithCreature(attackCreature, attackData);
                break;

            case PacketType.CastRune:
                var runeIndex = packet.ReadByte();
                var runeId = packet.ReadByte();
                var runePlayer = GetPlayer(packet.Sender);
                if (runePlayer == null || !IsValidIndex(runePlayer.Runes, runeIndex))
                    break;
                // If the slot holds a different rune than the sender cast, that rune is put into
                // the slot first, and the slot is read again below so the cast uses it.
                if (runePlayer.Runes[runeIndex].Id != runeId)
                    Game.Controller.AddSpell(runePlayer, GetRune(runeId), runeIndex, true);
                var rune = runePlayer.Runes[runeIndex];
                // The tile byte comes last in the packet and is read only after the checks above
                // have passed.
                TileNode runeNode = Map.GetFlippedNode(packet.ReadByte());
                rune.Cast(runeNode);
                break;

            // Player finished its turn.
            case PacketType.EndTurn:
                var endTurnPlayer = GetPlayer(packet.Sender);
                // An end-turn packet from a player whose turn it is not is ignored.
                if (Game.Controller.CurrentPlayer == endTurnPlayer)
                    Game.Controller.EndTurn();
                break;

            // Resource grid changed.
            case PacketType.SetResourceGrid:
                var resourceGridId = packet.ReadByte();
                // An unknown id gives a null grid, which stores -1.
                ResourceGrid = GetResourceGrid(resourceGridId);
                break;
        }
    }

    private static void OnNetworkPlayerDisconnected()
    {
        // Disconnect from game session.
        Network.LeaveGame();

        // Wait for all actions to kill before showing player left dialog.
        TaskManager.StartTask(PlayerLeftRoutine());
    }

    private static void OnNetworkDisconnected()
    {
        // Check if game hasn't been started or has ended.
        bool isGameStarted = Controller != null && Controller.IsGameStarted;
        // With no controller, or once the game is ending or has ended, nothing is shown.
        bool isGameEnded = Controller == null || Controller.IsGameEnded || Controller.IsGameEnding;
        if (isGameEnded)
            return;

        // When game has been started, tell the controller to end the game by surrendering.
        if (isGameStarted)
            GUINativeDialog.Show(Localization.Get("CONNECTION_LOST_HEADER"), Localization.Get("CONNECTION_LOST_BODY"), Controller.SurrenderGame);
        // Go back to main menu.
        else
            GUINativeDialog.Show(Localization.Get("CONNECTION_LOST_HEADER"), Localization.Get("CONNECTION_LOST_BODY"), LoadMenu);
    }

    private static void OnNetworkJoinGameFailed(string error)
    {
        // Undoes the busy state so the player can try again: the activity indicator stops and
        // input is re-enabled.
        Handheld.StopActivityIndicator();
        EnableInput(true);

        GUINativeDialog.Show(Localization.Get("FAILED_TO_JOIN_HEADER"), string.Format(Localization.Get("FAILED_TO_JOIN_BODY"), error));
    }

    private static void OnNetworkGameStarted()
    {
        // Both sides are human in network play. Player 2's warlord is cleared until the opponent's
        // SelectWarlord packet sets it.
        GameMode = GameMode.Multiplayer;
        Campaign = null;
        Player2Warlord = null;
        IsPlayer1Human = true;
        IsPlayer2Human = true;

        Application.LoadLevel("UI-CustomGame");
    }

    private static bool IsValidIndex<T>(IEnumerable<T> items, int index)
    {
        // Count() may walk the whole sequence. A null list or a negative index counts as invalid.
        return items != null && index >= 0 && index < items.Count();
    }

    private static GamePlayer GetPlayer(GameNetworkPlayer networkPlayer)
    {
        // Matches by PlayerID and returns null when no player matches. This needs a controller in
        // the scene.
        return Controller.Players.FirstOrDefault(p => p.PlayerID == networkPlayer.PlayerID);
    }

    private static IEnumerator PlayerLeftRoutine()
    {
        // Wait for all actions to kill.
        if (Controller != null)
        {
            // Lets every running action finish before the game is ended, so the result does not
            // land in the middle of an animation.
            while (Controller.IsActionsRunning())
            {
                yield return null;
            }
        }

        // Check if game hasn't been started or has ended.
        bool isGameStarted = Controller != null && Controller.IsGameStarted;
        // Unlike the disconnect handler, a missing controller here is not treated as ended, so it
        // leads to the dialog that returns to the menu.
        bool isGameEnded = Controller != null && (Controller.IsGameEnded || Controller.IsGameEnding);
        if (isGameEnded)
            yield break;

        // End the game if its started.
        if (isGameStarted)
        {
            // The player still connected is declared the winner.
            var winner = GetPlayer(Network.LocalPlayer);
            Controller.EndGame(winner);
            GUINativeDialog.Show(Localization.Get("PLAYER_DISCONNECTED_HEADER"), string.Format(Localization.Get("PLAYER_DISCONNECTED_BODY")));
        }
        // Return to the main menu if the game hasn't started.
        else
        {
            GUINativeDialog.Show(Localization.Get("PLAYER_DISCONNECTED_HEADER"), string.Format(Localization.Get("PLAYER_DISCONNECTED_BODY")), LoadMenu);
        }
    }

    private static ResourceGrid GetResourceGrid(int id)
    {
        return ResourceGrids.FirstOrDefault(g => g.Id == id);
    }

    private static IEnumerator UnloadUnusedAssetsRoutine(float delay)
    {
        // A delay of zero or less unloads within the same frame the routine starts.
        if (delay > 0.0f)
            yield return new WaitForSeconds(delay);

        Resources.UnloadUnusedAssets();
    }

    private static void OnLoadBattlegroundComplete()
    {
        // In multiplayer only the host picks the starting player. Other devices start when the
        // StartGame packet arrives in the packet handler.
        if (GameMode == GameMode.Multiplayer)
        {
            // Host should set turn, and tell the others.
            if (Network.IsMatchHost)
            {
                // Random player.
                var startPlayer = Random.Range(1, 3);
                Controller.StartingPlayerId = startPlayer;

                // Send start game packet.
                var packet = new GameNetworkPacket(PacketType.StartGame);
                packet.Write((byte)startPlayer);
                // The packet is sent before the host starts its own game, so both devices use the
                // same starting player.
                Network.Send(packet);

                // Start game.
                Game.Controller.StartGame();
            }
        }
        else
        {
            Game.Controller.StartGame();
        }
    }
}
