/*
 * Registers a builder per level name with Engine and holds the builders for the menu, custom game,
 * loader, audio and battle report levels. It also holds helpers (Board, List, SpellWidget) that
 * the battleground and campaign builders reuse. RegisterAll must run before any level is loaded by
 * name. It also calls the campaign, tutorial and services partials. Builders create only what the
 * game code reads, binding handlers either as C# delegates on Game or by method name on GUI
 * components.
 */
using System.Linq;
using UnityEngine;

/// <summary>Builds each level the code loads, in code: only the objects and fields that the code looks up or binds.</summary>
public static partial class Scenes
{
    public static void RegisterAll()
    {
        Engine.RegisterScene("UI-MainMenu", MainMenu);
        Engine.RegisterScene("UI-CustomGame", CustomGame);
        Engine.RegisterScene("UI-Loader", Loader);
        Engine.RegisterScene("UI-BattleReport", BattleReport);
        Engine.RegisterScene("Audio", Audio);
        // Several battleground resources may share a scene; Distinct keeps one registration per
        // scene name, and all of them are built by the same Battleground method.
        foreach (var scene in Resources.LoadAll("Battlegrounds", typeof(Battleground)).Cast<Battleground>().Select(b => b.Scene).Distinct())
            Engine.RegisterScene(scene, Battleground);
        RegisterCampaign();
        RegisterTutorial();
        RegisterServices();
    }

    /// <summary>
    /// A partial method with no body declared anywhere makes its call do nothing, so RegisterAll
    /// works whichever of these three have bodies.
    /// </summary>
    static partial void RegisterCampaign();
    static partial void RegisterTutorial();
    static partial void RegisterServices();

    static void MainMenu()
    {
        // The menu scene's root starts the game's services; nothing else does before a battle.
        if (!Game.IsInitialized) Game.Init();

        var root = Kit.UIRoot("UI Root");
        var menu = Kit.Child(root, "Menu");
        // These buttons take method groups, so the Game methods are bound when the menu is built;
        // the Online buttons use lambdas, so Game.Network is read only when clicked.
        Kit.Button(menu, "Campaign", "Campaign", Game.PlayCampaign);
        Kit.Button(menu, "Skirmish", "Skirmish", Game.PlaySkirmish);
        Kit.Button(menu, "Local", "Local", Game.PlayMultiplayerLocal);
        Kit.Button(menu, "Tutorial", "Tutorial", Game.PlayTutorial);
        Kit.Button(menu, "Credits", "Credits", () => Application.LoadLevel("UI-Credits"));
        Kit.Button(menu, "Competitions", "Competitions", GUICompetitionDialog.Show);
        Kit.Button(menu, "Quit", "Quit", Game.Quit);

        var online = Kit.Child(root, "Online");
        Kit.Button(online, "QuickMatch", "Quick match", () => Game.Network.StartQuickGame());
        Kit.Button(online, "Invite", "Invite", () => Game.Network.InvitePlayers());
        Kit.Button(online, "Inbox", "Invitations", () => Game.Network.ShowInvitations());

        var panel = Kit.Child(root, "NetworkPanel").AddComponent<GUINetworkServicePanel>();
        // SignIn has no caption; its DisplayName child is the label the panel holds.
        var signIn = Kit.Button(panel.gameObject, "SignIn", null, panel, "BTN_SignIn_Clicked");
        panel.DisplayNameLabel = Kit.Label(signIn.gameObject, "DisplayName");
        // The modal collider is built as a button so that a click on it reaches
        // ModalCollider_Clicked.
        panel.ModalCollider = Kit.Button(panel.gameObject, "ModalCollider", null, panel, "ModalCollider_Clicked").gameObject;
        panel.SignedInButtons = Kit.Child(panel.gameObject, "SignedInButtons");
        Kit.Button(panel.SignedInButtons, "Achievements", "Achievements", panel, "BTN_Achievements_Clicked");
        Kit.Button(panel.SignedInButtons, "Leaderboards", "Leaderboards", panel, "BTN_Leaderboards_Clicked");
        Kit.Button(panel.SignedInButtons, "SignOut", "Sign out", panel, "BTN_SignOut_Clicked");
    }

    static void CustomGame()
    {
        var root = Kit.UIRoot("UI Root");
        var setup = Kit.Child(root, "Setup");
        WarlordSelect(setup, 1);
        WarlordSelect(setup, 2);

        // A null parent makes Board a top-level object outside the UI root. HostSession treats it
        // as non-UI when touching tiles, and ScreenPrinter finds its MapNav and prints this board
        // as well.
        var map = Board(Kit.Child(null, "Board"));
        var grid = Kit.Child(setup, "ResourceGrid").AddComponent<GUIResourceGridSelect>();
        grid.Map = map;
        grid.ResourceTileEffect = Resources.Load<GameObject>("Effects/ResourceTile");
        grid.NameLabel = Kit.Label(grid.gameObject, "GridName");
        grid.PreviewTexture = Kit.Texture(grid.gameObject, "Preview");
        // The next and previous buttons get no handler here; the grid component only holds
        // references to them.
        grid.NextButton = Kit.Button(grid.gameObject, "GridNext", "Next grid", (EventDelegate)null);
        grid.PreviousButton = Kit.Button(grid.gameObject, "GridPrevious", "Previous grid", (EventDelegate)null);

        // Start calls LoadBattleground through a lambda when clicked, while Back binds
        // Game.LoadMenu directly.
        var start = Kit.Button(setup, "Start", "Start", () => Game.LoadBattleground());
        Kit.Button(setup, "Back", "Back", Game.LoadMenu);
        root.AddComponent<GUIRootMultiplayerSetup>().StartButton = start;
    }

    static void WarlordSelect(GameObject parent, int side)
    {
        // Every child name carries the Player1 or Player2 prefix, so both sides' objects stay
        // distinct for lookups by name, e.g. Player2Next.
        string name = "Player" + side;
        var select = Kit.Child(parent, name).AddComponent<GUIWarlordSelect>();
        select.PlayerSide = side;
        select.Image = Kit.Texture(select.gameObject, name + "Image");
        select.NameLabel = Kit.Label(select.gameObject, name + "Name");
        select.DescriptionLabel = Kit.Label(select.gameObject, name + "Description");
        select.NextButton = Kit.Button(select.gameObject, name + "Next", "Next warlord", (EventDelegate)null);
        select.PreviousButton = Kit.Button(select.gameObject, name + "Previous", "Previous warlord", (EventDelegate)null);
        // The spells list uses the same SpellWidget template that BattleHud uses for the hero
        // spells.
        select.SpellsList = List(select.gameObject, name + "Spells", SpellWidget);
    }

    /// <summary>A TUIList whose items are made from a template built by the given function.</summary>
    public static TUIList List(GameObject parent, string name, System.Func<GameObject, TUIListItem> template)
    {
        var list = Kit.Child(parent, name).AddComponent<TUIList>();
        // Table must exist before template runs, because the template is created as Table's child.
        list.Table = Kit.Child(list.gameObject, "Table");
        list.Table.AddComponent<UITable>();
        list.Template = template(list.Table);
        return list;
    }

    static TUIListItem SpellWidget(GameObject table)
    {
        var spell = Kit.Child(table, "Spell").AddComponent<GUISpellWidget>();
        spell.Image = Kit.Texture(spell.gameObject, "Image");
        spell.CostLabel = Kit.Label(spell.gameObject, "Cost");
        spell.CooldownLabel = Kit.Label(spell.gameObject, "Cooldown");
        // SpellWidget adds no collider or UIButton, only the scale effect; callers that need
        // clicks add those, as BattleHud does.
        spell.gameObject.AddComponent<UIButtonScale>();
        return spell;
    }

    /// <summary>The 7 x 9 board: MapNav makes its tiles when it wakes.</summary>
    public static MapNav Board(GameObject go)
    {
        // The fixed offset places the board's origin; both the battle map and the custom game
        // board go through here.
        go.transform.position = new Vector3(-1.96f, 0f, -4f);
        return go.AddComponent<MapNav>();
    }

    static void Loader()
    {
        var root = Kit.UIRoot("UI Root");
        Kit.Label(root, "Loading", "Loading...");
    }

    static void Audio()
    {
        new GameObject("FabricManager").AddComponent<Fabric.FabricManager>();
    }

    static void BattleReport()
    {
        var root = Kit.UIRoot("Battle Report");
        var report = root.AddComponent<GUIRootBattleReport>();
        report.VictoryLabel = Kit.Label(root, "Result");
        report.RoundLabel = Kit.Label(root, "Rounds");
        report.EpilogueLabel = Kit.Label(root, "Epilogue");
        report.EpilogueWarlordSymbol = Kit.Texture(root, "EpilogueSymbol");
        report.WarlordSymbol = Kit.Texture(root, "WarlordSymbol");
        report.StatsList = Kit.Child(root, "Stats").transform;
        report.Player1 = Kit.Child(root, "Player1Report").AddComponent<GUIBattleReportPlayer>();
        report.Player2 = Kit.Child(root, "Player2Report").AddComponent<GUIBattleReportPlayer>();
        var stars = Kit.Child(root, "Stars");
        // Range(1, 3) makes Star1 to Star3, each with an icon, a Condition label and its own pair
        // of empty sprites named achieved and not achieved.
        report.Pentagrams = Enumerable.Range(1, 3).Select(i =>
        {
            var pentagram = Kit.Child(stars, "Star" + i).AddComponent<GUIPentagram>();
            pentagram.Icon = Kit.Add<UI2DSprite>(pentagram.gameObject, "Icon");
            pentagram.Label = Kit.Label(pentagram.gameObject, "Condition");
            pentagram.AchievedSprite = new Sprite { name = "achieved" };
            pentagram.UnachievedSprite = new Sprite { name = "not achieved" };
            return pentagram;
        }).ToArray();
        // The three report buttons sit in a TUIGrid and are stored as GameObjects, not as their
        // UIButtons.
        report.ButtonGrid = Kit.Child(root, "Buttons").AddComponent<TUIGrid>();
        report.RetryButton = Kit.Button(report.ButtonGrid.gameObject, "Retry", "Retry", report, "BTN_Retry").gameObject;
        report.MenuButton = Kit.Button(report.ButtonGrid.gameObject, "Menu", "Menu", report, "BTN_Menu").gameObject;
        report.ContinueButton = Kit.Button(report.ButtonGrid.gameObject, "Continue", "Continue", report, "BTN_Continue").gameObject;
    }
}
