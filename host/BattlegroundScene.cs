/*
 * Builds the battleground level in code. It creates a tagged main camera, a terrain collider and
 * the board. It adds a camera rig with drag, pinch and twist recognizers, and a Game object whose
 * GameController receives the rig, a screen raycaster, marker materials, prefabs and finger
 * detectors. BattleHud then builds the HUD under its own UI root and returns its
 * GUIRootBattleground, which the controller gets last. Each marker material comes from
 * Kit.Material, which sets its name to the key passed, and ScreenPrinter.MarkerLetter reads those
 * names back, so renaming a key here changes how the board prints.
 */
using System.Linq;
using UnityEngine;

/// <summary>A battleground scene: the board, the game controller with its cameras and input, and the battle HUD.</summary>
public static partial class Scenes
{
    static void Battleground()
    {
        var camera = new GameObject("Main Camera");
        // The MainCamera tag is what Camera.main looks for; HostSession.ScreenPosition and
        // ScreenPrinter.PrintBoard both go through Camera.main, so this camera is the one they
        // project with and report.
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();

        var terrain = new GameObject("Terrain");
        terrain.tag = "TerrainPlane";
        // Only a collider is added, with no renderer: a surface 20 units square and 0.1 thick,
        // centred on the object, that physics can hit but nothing draws.
        terrain.AddComponent<BoxCollider>().size = new Vector3(20f, 0.1f, 20f);

        // A component added to an active object wakes at once, so MapNav has made its tiles before
        // the rig and the GameController below are added.
        Board(new GameObject("Map"));

        var rig = new GameObject("Camera Rig");
        var cameraController = rig.AddComponent<CameraController>();
        cameraController.CameraTransform = camera.transform;
        // Both platform setups are freshly constructed objects, so each holds only its default
        // field values.
        cameraController.IPhoneCameraSetup = new CameraController.CameraPlatformSetup();
        cameraController.IPadCameraSetup = new CameraController.CameraPlatformSetup();
        rig.AddComponent<DragRecognizer>();
        rig.AddComponent<PinchRecognizer>();
        rig.AddComponent<TwistRecognizer>();

        var raycaster = new GameObject("Screen Raycaster").AddComponent<ScreenRaycaster>();

        var go = new GameObject("Game");
        var game = go.AddComponent<GameController>();
        game.CameraController = cameraController;
        game.ScreenRaycaster = raycaster;
        // Each key here is the name ScreenPrinter.MarkerLetter maps to a board letter, e.g.
        // "AttackWithUnit" prints as x and "UnitSpent" as z; Heal and AOE have no selected
        // variant.
        game.MoveNodeMaterial = Kit.Material("Move");
        game.MoveNodeSelectedMaterial = Kit.Material("MoveSelected");
        game.AttackNodeMaterial = Kit.Material("Attack");
        game.AttackNodeWithUnitMaterial = Kit.Material("AttackWithUnit");
        game.AttackNodeSelectedMaterial = Kit.Material("AttackSelected");
        game.RuneCastNodeMaterial = Kit.Material("RuneCast");
        game.RuneCastSelectedNodeMaterial = Kit.Material("RuneCastSelected");
        game.HealNodeMaterial = Kit.Material("Heal");
        game.AOENodeMaterial = Kit.Material("AOE");
        game.SpawnNodeMaterial = Kit.Material("Spawn");
        game.SpawnNodeSelectedMaterial = Kit.Material("SpawnSelected");
        game.UnitNodeMaterial = Kit.Material("Unit");
        game.UnitNodeSpentMaterial = Kit.Material("UnitSpent");
        game.PowerTileFriendMaterial = Kit.Material("PowerFriend");
        game.PowerTileNeutralMaterial = Kit.Material("PowerNeutral");
        game.PowerTileEnemyMaterial = Kit.Material("PowerEnemy");
        game.PowerTilePrefab = Resources.Load<GameObject>("Effects/PowerTile");
        game.UnitHUDTextPrefab = Resources.Load<HUDText>("HUD/HUDText");
        // Unlike the two loaded prefabs, the spawn shield is instantiated, so the controller holds
        // a scene copy of the Rune, not the asset; the rename drops the "(Clone)" suffix
        // Instantiate adds.
        game.SpawnShield = Object.Instantiate(Resources.Load<Rune>("Special/SpawnShield"));
        game.SpawnShield.name = "Spawn Shield";
        // Both portraits are MeshRenderers on their own child objects of Game, with no mesh or
        // material set here.
        game.IngamePortraitHero1 = Kit.Add<MeshRenderer>(go, "Portrait1");
        game.IngamePortraitHero2 = Kit.Add<MeshRenderer>(go, "Portrait2");
        // Two down detectors watch fingers 0 and 1; the second sends OnSecondFingerDown so the two
        // can be told apart, while the first keeps its default message name.
        go.AddComponent<FingerDownDetector>().FingerIndex = 0;
        var second = go.AddComponent<FingerDownDetector>();
        second.FingerIndex = 1;
        second.MessageName = "OnSecondFingerDown";
        // Lifts are watched for finger 0 alone, while hover and tap detection keep their defaults.
        go.AddComponent<FingerUpDetector>().FingerIndex = 0;
        go.AddComponent<FingerHoverDetector>();
        go.AddComponent<TapRecognizer>();

        // The HUD is built last, under a separate UI root rather than under Game.
        game.UI = BattleHud();
    }

    /// <summary>
    /// Fills the GUIRootBattleground's fields section by section: top bar, action cost indicator,
    /// bottom creature list and hero spells, then the options panel. Handlers are bound by method
    /// name through EventDelegate, so renaming a handler on GUIRootBattleground is not caught at
    /// compile time.
    /// </summary>
    static GUIRootBattleground BattleHud()
    {
        var root = Kit.UIRoot("UI Root");
        var ui = root.AddComponent<GUIRootBattleground>();
        Kit.Child(root, "HUD").AddComponent<HUDRoot>();

        var top = Kit.Child(root, "Top");
        // Both panels share the Top parent; PlayerPanel names them Player1Panel and Player2Panel,
        // so lookups by name can still tell them apart.
        ui.Player1Panel = PlayerPanel(top, ui, 1);
        ui.Player2Panel = PlayerPanel(top, ui, 2);
        ui.Player1NameLabel = Kit.Label(top, "Player1Name");
        ui.Player2NameLabel = Kit.Label(top, "Player2Name");
        ui.RoundLabel = Kit.Label(top, "Round");
        ui.TimeLabel = Kit.Label(top, "Time");
        ui.PlayerTurnLabel = Kit.Label(top, "Turn");
        // EndingTurn is the one top label given text up front; the rest start empty from
        // Kit.Label's default.
        ui.EndingTurnLabel = Kit.Label(top, "EndingTurn", "Ending turn...");
        ui.CenterInfoLabel = Kit.Label(top, "CenterInfo");
        ui.ScreenFlashSprite = Kit.Add<UI2DSprite>(top, "ScreenFlash");
        ui.Hero1Texture = Kit.Texture(top, "Hero1");
        ui.Hero2Texture = Kit.Texture(top, "Hero2");
        // Two colours, blue at index 0 and red at index 1.
        ui.FactionHUDColors = new[] { Color.blue, Color.red };

        // The Action object is both the CostIndicator and the parent of the icon, the image and
        // the Cost child holding CostValue, so activating or deactivating that one object affects
        // the whole group.
        ui.CostIndicator = Kit.Child(root, "Action");
        ui.CostIndicator.AddComponent<TUIGrid>();
        ui.ActionSprite = Kit.Add<UISprite>(ui.CostIndicator, "ActionIcon");
        ui.ActionTexture = Kit.Texture(ui.CostIndicator, "ActionImage");
        ui.RavenCostLabel = Kit.Label(Kit.Child(ui.CostIndicator, "Cost"), "CostValue");

        var bottom = Kit.Child(root, "Bottom");
        // Kit.Tween adds the tween disabled, so the bottom panel stays put until the tween is
        // played.
        ui.TweenBottomPanel = Kit.Tween<TweenPosition>(bottom);
        // The lambda closes over ui, so every unit button copied from the list's template targets
        // this HUD root.
        ui.CreatureList = List(bottom, "Creatures", table => UnitWidgetContainer(table, ui));
        // SpellWidget returns a TUIListItem, and the cast holds because it adds a GUISpellWidget.
        // Both hero spells sit straight under Bottom instead of in a list, and each starts named
        // Spell before the rename.
        ui.HeroSpell1Widget = (GUISpellWidget)SpellWidget(bottom);
        ui.HeroSpell1Widget.name = "Spell1";
        ui.HeroSpell2Widget = (GUISpellWidget)SpellWidget(bottom);
        ui.HeroSpell2Widget.name = "Spell2";
        // SpellWidget adds only a UIButtonScale, so each hero spell gets a collider and a button
        // here, both sending BTN_SelectSpellWidget to the HUD root.
        foreach (var spell in new[] { ui.HeroSpell1Widget, ui.HeroSpell2Widget })
        {
            spell.gameObject.AddComponent<BoxCollider>();
            spell.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(ui, "BTN_SelectSpellWidget"));
        }

        var options = Kit.Child(root, "Options");
        // The options tween scales the panel between zero and one. At scale zero, ScreenPrinter
        // leaves the panel out, and HostSession.CanBeHit rejects touches on it and its children.
        ui.TweenOptions = Kit.Tween<TweenScale>(options);
        ((TweenScale)ui.TweenOptions).from = Vector3.zero;
        ((TweenScale)ui.TweenOptions).to = Vector3.one;
        // OptionsButton hangs from the root rather than from Options, so it keeps its scale when
        // the panel is scaled down.
        Kit.Button(root, "OptionsButton", "Options", ui, "ToggleOptions");
        ui.MusicOptionToggle = Kit.Toggle(options, "Music", "Music", ui, "OnMusicMuteToggleChanged");
        ui.SoundOptionToggle = Kit.Toggle(options, "Sound", "Sound", ui, "OnSFXMuteToggleChanged");
        ui.Use2DModeToggle = Kit.Toggle(options, "2DMode", "2D mode", ui, "On2DModeToggleChanged");
        // Surrender and Exit both send ExitGame.
        Kit.Button(options, "Surrender", "Surrender", ui, "ExitGame");
        Kit.Button(options, "Restart", "Restart", ui, "RestartGame");
        Kit.Button(options, "Exit", "Exit", ui, "ExitGame");
        return ui;
    }

    /// <summary>
    /// Side only feeds object names (Player1Panel, EndTurn1); it is not stored on the panel.
    /// </summary>
    static GUIPlayerPanel PlayerPanel(GameObject parent, GUIRootBattleground ui, int side)
    {
        var panel = Kit.Child(parent, "Player" + side + "Panel").AddComponent<GUIPlayerPanel>();
        var go = panel.gameObject;
        panel.Tweener = Kit.Tween<TweenPosition>(go);
        panel.AvatarImage = Kit.Texture(Kit.Child(go, "Avatar"), "AvatarImage");
        panel.PowerMainLabel = Kit.Label(go, "Power");
        panel.PowerSubLabel = Kit.Label(go, "MaxPower");
        panel.PowerSprite = Kit.Add<UI2DSprite>(go, "PowerFill");
        panel.LifeForceContainer = Kit.Child(go, "LifeForce");
        panel.LifeForceLabel = Kit.Label(panel.LifeForceContainer, "LifeForceValue");
        panel.LifeForceSprite = Kit.Add<UI2DSprite>(panel.LifeForceContainer, "LifeForceFill");
        panel.TurnIndicator = Kit.Label(go, "TurnIndicator", "<- turn").gameObject;
        // Both sides' end-turn buttons run the same ui.EndTurn(null), regardless of which one was
        // pressed.
        panel.EndTurnButton = Kit.Button(go, "EndTurn" + side, "End turn", () => ui.EndTurn(null)).gameObject;
        panel.EndTurnTweener = panel.EndTurnButton.AddComponent<GUIIdleTweener>();
        panel.EndTurnTweener.IdleTime = 5f;
        panel.UnitsParent = Kit.Child(go, "Units").transform;
        // Enumerable.Range(1, 6) yields 1 to 6, giving toggles Unit1 to Unit6, and ToArray keeps
        // them in that order.
        panel.UnitToggles = Enumerable.Range(1, 6).Select(i => Kit.Child(panel.UnitsParent.gameObject, "Unit" + i).AddComponent<UIToggle>()).ToArray();
        return panel;
    }

    /// <summary>
    /// Each list item holds two unit widgets in one container: Minimized selects and Maximized
    /// deselects, and only the maximized one gets an Info button.
    /// </summary>
    static TUIListItem UnitWidgetContainer(GameObject table, GUIRootBattleground ui)
    {
        var container = Kit.Child(table, "Unit").AddComponent<GUIUnitWidgetContainer>();
        container.Minimized = UnitWidget(container.gameObject, "Minimized", ui, "BTN_SelectUnitWidget");
        container.Maximized = UnitWidget(container.gameObject, "Maximized", ui, "BTN_DeselectUnitWidget");
        Kit.Button(container.Maximized.gameObject, "Info", "Info", ui, "BTN_ShowUnitInfoWindow");
        return container;
    }

    static GUIUnitWidget UnitWidget(GameObject parent, string name, GUIRootBattleground ui, string clickMethod)
    {
        // Null text makes Kit.Button add a collider and a UIButton but no Label child, so the
        // widget's only labels are the named ones below.
        var widget = Kit.Button(parent, name, null, ui, clickMethod).gameObject.AddComponent<GUIUnitWidget>();
        var go = widget.gameObject;
        widget.Image = Kit.Texture(go, "Image");
        widget.NameLabel = Kit.Label(go, "Name");
        widget.CostLabel = Kit.Label(go, "Cost");
        widget.DamageLabel = Kit.Label(go, "Damage");
        widget.HitpointsLabel = Kit.Label(go, "Hitpoints");
        widget.MoveDirectionSprite = Kit.Add<UI2DSprite>(go, "MoveDirections");
        widget.AttackDirectionSprite = Kit.Add<UI2DSprite>(go, "AttackDirections");
        // The direction sprites are empty Sprite objects known only by name; ScreenPrinter prints
        // a UI2DSprite's sprite by that name when one is assigned.
        widget.SpriteMoveAheadSides = new Sprite { name = "move ahead and sides" };
        widget.SpriteMoveDiagonals = new Sprite { name = "move diagonals" };
        widget.SpriteMoveOmni = new Sprite { name = "move all around" };
        widget.SpriteMoveStraights = new Sprite { name = "move straight" };
        widget.SpriteAttackAheadSides = new Sprite { name = "attack ahead and sides" };
        widget.SpriteAttackDiagonals = new Sprite { name = "attack diagonals" };
        widget.SpriteAttackOmni = new Sprite { name = "attack all around" };
        widget.SpriteAttackOmniFront = new Sprite { name = "attack all ahead" };
        widget.SpriteAttackStraights = new Sprite { name = "attack straight" };
        return widget;
    }
}
