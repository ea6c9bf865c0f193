/*
 * Runs a scripted first match as one long coroutine. Start waits for the game to load, then walks
 * the player through numbered steps. Each step shows a localized message with a matching voice
 * event, brightens one part of the battleground GUI and opens only the collider or board node the
 * player should touch. Between the player's turns the same coroutine plays the opponent by
 * spawning, moving, attacking, casting and ending turns through the game controller. Progress is
 * found by polling state each frame, mostly a change in player one's Power, the current player, a
 * maximized widget or a visible window, while a finger sprite on its own coroutine host points at
 * each target.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class GUIRootTutorial : MonoBehaviour
{
    /// <summary>
    /// Root of the step text box. ShowMessageBoxRoutine polls its activeSelf to know when a step
    /// has been dismissed, and HideMessageBox deactivates it.
    /// </summary>
    public GameObject MessageBoxObject;
    public UILabel MessageLabel;
    /// <summary>
    /// Shown only for steps that wait for a tap to continue. Its text is set once in Start, with a
    /// separate localized key on mobile platforms.
    /// </summary>
    public UILabel ContinueLabel;
    public GameObject FingerObject;
    /// <summary>
    /// Its framesPerSecond is set to 0 to hold the finger still and to 8 to play a tap.
    /// </summary>
    public UISpriteAnimation FingerAnimation;
    /// <summary>
    /// Ring drawn under the fingertip. Each tap tweens its alpha and scale, and HideFingerTouch
    /// resets its alpha to 0.
    /// </summary>
    public UITexture FingerTouchSprite;

    private GUIRootBattleground _gui;
    private GameController _gc;
    /// <summary>
    /// Camera of the battleground GUI, used as the default source camera in GUIToFingerPosition.
    /// </summary>
    private Camera _guiCamera;
    /// <summary>
    /// This object's own child camera. Both position helpers convert into its world space before
    /// mapping into the finger's parent.
    /// </summary>
    private Camera _camera;
    /// <summary>
    /// Renders the 3D board and is the source camera for WorldToFingerPosition.
    /// </summary>
    private Camera _mainCamera;
    /// <summary>
    /// Separate coroutine host on the finger object. StopAllCoroutines on it cancels only finger
    /// animations and leaves the tutorial coroutine on this component running.
    /// </summary>
    private MonoBehaviour _fingerMono;
    /// <summary>
    /// Voice event now playing, kept so StopDialog can post a stop for it. It is null when nothing
    /// is tracked.
    /// </summary>
    private string _currentDialogEvent;
    /// <summary>
    /// Every collider under the map, captured once so SetInputEnabled can switch them all together.
    /// </summary>
    private Collider[] _mapColliders;

    /// <summary>
    /// Unity runs this as a coroutine. The order of sections matters because later sections find
    /// creatures by list position (Creatures[0], Creatures[1], Last()) and nodes by index, and rely
    /// on what earlier sections spawned and moved.
    /// </summary>
    public IEnumerator Start()
    {
        _gui = FindObjectOfType<GUIRootBattleground>();
        _gc = Game.Controller;
        // Subscribed before anything spawns, so every unit has its colliders switched off as it
        // appears, the strongholds below included. OnDestroy removes the handler.
        _gc.UnitSpawned += OnUnitSpawned;

        _guiCamera = _gui.GetComponentInChildren<Camera>();
        _camera = GetComponentInChildren<Camera>();
        _mainCamera = Camera.main;
        _fingerMono = FingerObject.AddComponent<MonoBehaviour>();
        _mapColliders = Game.Map.GetComponentsInChildren<Collider>();

        ContinueLabel.text = (Platforms.IsMobilePlatform ? Localization.Get("TUTORIAL_CONTINUE_MOBILE") : Localization.Get("TUTORIAL_CONTINUE"));

        // The finger, all input and the box are hidden or disabled before the wait, so nothing can
        // be touched while the match loads.
        HideFingerObject();
        SetInputEnabled(false);
        HideMessageBox();

        // Polls once per frame until the controller reports the game has started and loading has
        // finished. Everything below assumes the players and map nodes exist.
        while (!_gc.IsGameStarted || Game.IsLoading)
            yield return null;

        HideStrongholdNodes();
        EnableEndTurn(false);

        // Player one gets a Jump rune and player two an Attack rune. The JUMP section later waits
        // on HeroSpell1Widget, and HERO SPELL ATTACK casts player two's Runes[0].
        var spell = Game.GetRune(Common.Enums.RuneType.Jump);
        _gc.AddSpell(_gc.Player1, spell);
        spell = Game.GetRune(Common.Enums.RuneType.Attack);
        _gc.AddSpell(_gc.Player2, spell);

        // Halves the brightness of every widget in the GUI. Each Highlight below doubles one part
        // back, so it stands out until its paired RemoveHighlight halves it again.
        RemoveHighlight(_gui);
        yield return new WaitForSeconds(0.6f);

        #region OBJECTIVE 
        // Yielding the returned Coroutine waits until the player dismisses the box. Calls that
        // pass false are not yielded, so the code goes on to wait for a game condition while the
        // box stays up.
        yield return ShowTutorialStep(1);
        yield return new WaitForSeconds(0.2f);
        // Spawns every stronghold one after another. Waiting on the coroutine keeps step 2 from
        // showing before all strongholds are placed.
        yield return StartCoroutine(SpawnStrongholds());
        yield return new WaitForSeconds(0.4f);
        yield return ShowTutorialStep(2);
        yield return new WaitForSeconds(0.5f);
        #endregion

        #region WARLORD MIC
        Highlight(_gui.Player1Panel);
        yield return ShowTutorialStep(3);
        RemoveHighlight(_gui.Player1Panel);
        yield return new WaitForSeconds(0.5f);
        #endregion

        #region WARLORD HEALTH
        Highlight(_gui.Player1Panel.LifeForceSprite.transform.parent);
        yield return ShowTutorialStep(4);
        RemoveHighlight(_gui.Player1Panel.LifeForceSprite.transform.parent);
        yield return new WaitForSeconds(0.5f);

        // An extra line outside the numbered steps, so its voice event and text key are named
        // directly and the voice is stopped by hand afterwards.
        PlayDialog("DX_Tutorial04b");
        yield return ShowMessageBox(Localization.Get("TUTORIAL_4B"));
        StopDialog();
        yield return new WaitForSeconds(0.5f);
        #endregion

        #region WARLORD POWER
        Highlight(_gui.Player1Panel.PowerSprite.transform.parent);
        yield return ShowTutorialStep(5);
        RemoveHighlight(_gui.Player1Panel.PowerSprite.transform.parent);
        yield return new WaitForSeconds(0.5f);
        #endregion

        #region OPPONENT WARLORD
        Highlight(_gui.Player2Panel);
        yield return ShowTutorialStep(6);
        RemoveHighlight(_gui.Player2Panel);
        yield return new WaitForSeconds(0.5f);
        #endregion

        #region DRAWER
        Highlight(_gui.CreatureList);
        yield return ShowTutorialStep(7);
        RemoveHighlight(_gui.CreatureList);
        yield return new WaitForSeconds(0.5f);
        #endregion

        #region DRAG CREATURE ONTO BOARD
        // Step 8 stays up without a continue prompt. The section ends on the player opening the
        // unit info window, not on a tap.
        ShowTutorialStep(8, false);

        // Picks the creature widget by the prefix of its unit's name. The same lookup finds the
        // Keyboardist, Dancer and Drummer widgets later on.
        var painterWidget = _gui.CreatureList.ItemTemplates.Find(item => (item as GUIUnitWidgetContainer).Unit.Name.StartsWith("Painter")) as GUIUnitWidgetContainer;
        // Only this widget's colliders are switched on, so within the creature list it is the only
        // thing the player can touch.
        SetColliderEnabled(painterWidget, true);
        Highlight(painterWidget);

        // The finger aims at a point 114 units up in the widget's local space. That point is
        // mapped from GUI camera space into the finger's local space.
        var pos = GUIToFingerPosition(painterWidget.transform.TransformPoint(new Vector3(0, 114f)));
        PlayDoubleTapAnimation(pos);

        // Tile markers are cleared every frame while waiting, so markers raised by touching the
        // widget do not stay on the board.
        while (!GUIUnitInfoWindow.IsVisible)
        {
            _gc.ResetTileNodeMarkers();
            yield return null;
        }

        // The info window's colliders are turned off so it cannot be closed while steps 9 and 10
        // describe it. HIDE PAINTER INFO turns them back on.
        SetColliderEnabled(GUIUnitInfoWindow.Instance, false);
        HideFingerObject();

        SetColliderEnabled(painterWidget, false);

        HideTutorialStep();
        RemoveHighlight(painterWidget);
        yield return new WaitForSeconds(0.5f);
        #endregion

        #region SHOW PAINTER INFO
        // Halves the whole info window, then restores its unit widget, so the widget stands out
        // against the dimmed rest of the window.
        RemoveHighlight(GUIUnitInfoWindow.Instance);
        Highlight(GUIUnitInfoWindow.Instance.UnitWidget);
        yield return ShowTutorialStep(9);
        RemoveHighlight(GUIUnitInfoWindow.Instance.UnitWidget);
        yield return new WaitForSeconds(0.5f);

        Highlight(GUIUnitInfoWindow.Instance.MoveDirectionLabel.transform.parent.parent);
        Highlight(GUIUnitInfoWindow.Instance.DescriptionLabel);
        yield return ShowTutorialStep(10);
        RemoveHighlight(GUIUnitInfoWindow.Instance.MoveDirectionLabel.transform.parent.parent);
        RemoveHighlight(GUIUnitInfoWindow.Instance.DescriptionLabel);
        yield return new WaitForSeconds(0.5f);
        // Brings the window back to full brightness before the player is asked to close it.
        Highlight(GUIUnitInfoWindow.Instance);
        #endregion

        #region HIDE PAINTER INFO
        ShowTutorialStep(11, false);
        SetColliderEnabled(GUIUnitInfoWindow.Instance, true);

        // The info window renders with its own camera, so that camera is passed in place of the
        // GUI default.
        pos = GUIToFingerPosition(GUIUnitInfoWindow.Instance.transform.TransformPoint(new Vector3(0, 0)), GUIUnitInfoWindow.Instance.GetComponentInChildren<Camera>());
        PlayTapAnimation(pos);

        // Waits for the player to close the window through its now-enabled colliders.
        while (GUIUnitInfoWindow.IsVisible)
            yield return null;

        HideFingerObject();

        // Clears the widget selection so the painter is not still chosen when step 12 shows its
        // valid spawn nodes.
        _gui.SetSelectedUnitWidget(null);
        _gc.ResetTileNodeMarkers();

        HideTutorialStep();
        SetColliderEnabled(painterWidget, false);
        // Undoes the RemoveHighlight applied to the whole GUI before step 1.
        Highlight(_gui);
        yield return new WaitForSeconds(0.5f);
        #endregion

        #region SHOW PAINTER NODES
        // Marks where the painter may spawn while step 12 is read. The markers are cleared once it
        // is dismissed.
        _gc.ShowValidSpawnNodes(painterWidget.Unit);
        yield return ShowTutorialStep(12);
        _gc.ResetTileNodeMarkers();
        yield return new WaitForSeconds(0.5f);
        #endregion

        #region SPAWN PAINTER
        SetColliderEnabled(painterWidget, true);
        ShowTutorialStep(13, false);

        // Power is sampled before the action. The wait loop below treats any change in it as the
        // spawn having happened, so this sample must be taken before the player can act.
        var playerPower = _gc.Player1.Power;
        pos = GUIToFingerPosition(painterWidget.transform.TransformPoint(new Vector3(0, 114f)));
        PlayTapAnimation(pos);

        // The board stays closed until the player taps the widget and it reports IsMaximized.
        while (!painterWidget.IsMaximized)
            yield return null;

        // Board gestures are enabled but camera gestures stay off. Only the collider of the node
        // at index 9 is switched on, so the spawn can go nowhere else.
        Set3DInputEnabled(true);
        Game.Map.nodes[9].collider.enabled = true;
        SetColliderEnabled(painterWidget, false);
        pos = WorldToFingerPositionLocal(Game.Map.nodes[9].transform.position);
        // Repeats the double tap every 3 seconds instead of the default 2.
        PlayDoubleTapAnimation(pos, 3);

        // Each frame the widget is reselected if the player deselected it, and the target node's
        // marker is redrawn. The spawn target stays shown until Power changes.
        while (_gc.Player1.Power == playerPower)
        {
            if (_gui.SelectedUnitWidget != painterWidget)
                _gui.SetSelectedUnitWidget(painterWidget);

            Game.Map.nodes[9].SetMarkerMaterial(_gc.MoveNodeSelectedMaterial);
            yield return null;
        }

        HideFingerObject();
        HideTutorialStep();

        Set3DInputEnabled(false);
        Game.Map.nodes[9].collider.enabled = false;
        _gc.ResetTileNodeMarkers();

        yield return new WaitForSeconds(1.5f);

        yield return ShowTutorialStep(14);
        yield return new WaitForSeconds(0.5f);
        #endregion

        #region END TURN
        EnableEndTurn();
        ShowTutorialStep(15, false);
        pos = GUIToFingerPosition(_gui.Player1Panel.EndTurnButton.transform.position);
        PlayTapAnimation(pos);

        // Waits until player one's turn ends. The opponent's actions that follow are issued
        // directly by this coroutine, which then calls EndTurn for it.
        while (_gc.CurrentPlayer == _gc.Player1)
            yield return null;

        HideFingerObject();
        HideTutorialStep();
        EnableEndTurn(false);

        yield return new WaitForSeconds(1);

        // Finds the opponent's creature by name prefix and spawns it at node index 55.
        var skirmisher = _gc.Player2.Warlord.Creatures.Find(c => c.Name.StartsWith("Dark NOMAC"));
        var spawnNode = Game.Map.nodes[55];
        _gc.SpawnUnit(skirmisher, _gc.Player2, spawnNode);

        yield return new WaitForSeconds(2);

        _gc.EndTurn();
        yield return new WaitForSeconds(1.75f);
        #endregion

        #region ATTACK BASICS
        yield return ShowTutorialStep(16);
        yield return new WaitForSeconds(0.5f);
        yield return ShowTutorialStep(17);
        yield return new WaitForSeconds(0.5f);

        yield return ShowTutorialStep(18);
        yield return new WaitForSeconds(0.5f);
        #endregion

        #region MOVE PAINTER
        // Creatures[0] is used as the painter, the first creature spawned for player one in this
        // script.
        _gc.SetSelectedUnit(_gc.Player1.Creatures[0]);
        yield return ShowTutorialStep(19);
        yield return new WaitForSeconds(0.5f);

        Set3DInputEnabled(true);

        Game.Map.nodes[16].collider.enabled = true;
        pos = WorldToFingerPositionLocal(Game.Map.nodes[16].transform.position);
        PlayDoubleTapAnimation(pos);
        ShowTutorialStep(20, false);

        playerPower = _gc.Player1.Power;

        // The painter is reselected every frame, so the move target stays valid even if the player
        // taps elsewhere.
        while (_gc.Player1.Power == playerPower)
        {
            _gc.SetSelectedUnit(_gc.Player1.Creatures[0]);
            Game.Map.nodes[16].SetMarkerMaterial(_gc.MoveNodeSelectedMaterial);
            yield return null;
        }

        HideFingerObject();
        HideTutorialStep();
        Game.Map.nodes[16].collider.enabled = false;
        _gc.ResetTileNodeMarkers();

        // Waits for the move's queued actions to finish before the next step starts.
        while (_gc.IsActionsRunning())
            yield return null;
        #endregion

        #region SPAWN KEYBOARDIST
        yield return ShowTutorialStep(21);
        _gc.SetSelectedUnit(null);
        yield return new WaitForSeconds(0.5f);

        // Dims the whole GUI so that only the power sprite stands out during step 22. The GUI is
        // brought back right after.
        RemoveHighlight(_gui);
        Highlight(_gui.Player1Panel.PowerSprite.transform.parent);
        yield return ShowTutorialStep(22);
        RemoveHighlight(_gui.Player1Panel.PowerSprite.transform.parent);
        Highlight(_gui);
        yield return new WaitForSeconds(0.5f);

        yield return ShowTutorialStep(23);
        yield return new WaitForSeconds(0.5f);
        yield return ShowTutorialStep(24);
        yield return new WaitForSeconds(0.5f);

        ShowTutorialStep(25, false);
        var keyboardistWidget = _gui.CreatureList.ItemTemplates.Find(item => (item as GUIUnitWidgetContainer).Unit.Name.StartsWith("Keyboardist")) as GUIUnitWidgetContainer;
        SetColliderEnabled(keyboardistWidget, true);

        pos = GUIToFingerPosition(keyboardistWidget.transform.TransformPoint(new Vector3(0, 114f)));
        PlayTapAnimation(pos);

        while (!keyboardistWidget.IsMaximized)
            yield return null;

        Set3DInputEnabled(true);
        Game.Map.nodes[11].collider.enabled = true;
        SetColliderEnabled(keyboardistWidget, false);
        pos = WorldToFingerPositionLocal(Game.Map.nodes[11].transform.position);
        PlayDoubleTapAnimation(pos);

        playerPower = _gc.Player1.Power;

        while (_gc.Player1.Power == playerPower)
        {
            if (_gui.SelectedUnitWidget != keyboardistWidget)
                _gui.SetSelectedUnitWidget(keyboardistWidget);

            Game.Map.nodes[11].SetMarkerMaterial(_gc.MoveNodeSelectedMaterial);
            yield return null;
        }

        HideFingerObject();
        HideTutorialStep();

        Set3DInputEnabled(false);
        Game.Map.nodes[11].collider.enabled = false;
        _gc.ResetTileNodeMarkers();

        yield return new WaitForSeconds(1.5f);
        EnableEndTurn(true);
        ShowTutorialStep(26, false);
        pos = GUIToFingerPosition(_gui.Player1Panel.EndTurnButton.transform.position);
        PlayTapAnimation(pos);

        while (_gc.CurrentPlayer == _gc.Player1)
            yield return null;

        HideFingerObject();
        HideTutorialStep();
        EnableEndTurn(false);

        yield return new WaitForSeconds(2);
        #endregion

        #region BASIC ATTACKS
        // The opponent's first creature attacks player one's first creature, using node 48.
        // IsActionsRunning is polled so the spawn below starts after the attack has played out.
        var moveNode = Game.Map.nodes[48];
        _gc.AttackWithCreature(_gc.Player2.Creatures[0], _gc.Player1.Creatures[0], moveNode);

        while (_gc.IsActionsRunning())
            yield return null;

        yield return new WaitForSeconds(1);

        var politician = _gc.Player2.Warlord.Creatures.Find(c => c.Name.StartsWith("Politician"));
        spawnNode = Game.Map.nodes[54];
        _gc.SpawnUnit(politician, _gc.Player2, spawnNode);

        yield return new WaitForSeconds(2);

        _gc.EndTurn();
        yield return new WaitForSeconds(1);
        #endregion

        #region MOVE PAINTER 2
        yield return ShowTutorialStep(27);

        // Kept in a local so later sections can reach the painter without depending on its
        // position in the creature list.
        var painter = _gc.Player1.Creatures[0];

        Set3DInputEnabled(true);

        Game.Map.nodes[15].collider.enabled = true;
        pos = WorldToFingerPositionLocal(Game.Map.nodes[15].transform.position);
        PlayDoubleTapAnimation(pos);
        ShowTutorialStep(28, false);

        playerPower = _gc.Player1.Power;

        while (_gc.Player1.Power == playerPower)
        {
            _gc.SetSelectedUnit(painter);
            Game.Map.nodes[15].SetMarkerMaterial(_gc.MoveNodeSelectedMaterial);

            yield return null;
        }

        Set3DInputEnabled(false);
        HideFingerObject();
        HideTutorialStep();
        _gc.ResetTileNodeMarkers();
        Game.Map.nodes[15].collider.enabled = false;

        while (_gc.IsActionsRunning())
            yield return null;
        #endregion

        #region MOVE KEYBOARDIST 1
        yield return new WaitForSeconds(0.5f);
        // Creatures[1] is the keyboardist spawned in the section before.
        var keyboardist = _gc.Player1.Creatures[1];

        yield return ShowTutorialStep(29);
        yield return new WaitForSeconds(0.5f);
        // This move is taught in two parts. The loop first waits until node 27 is the
        // SelectedMoveNode, then opens only node 48 and waits for the Power change.
        ShowTutorialStep(30, false);

        var node = Game.Map.nodes[27];
        Set3DInputEnabled(true);
        node.collider.enabled = true;

        _gc.SetSelectedUnit(keyboardist);
        // IsInputLocked keeps the selection on the keyboardist while the player chooses its nodes.
        // Each section that sets the lock clears it and the selection the same way afterwards.
        _gc.IsInputLocked = true;

        pos = WorldToFingerPositionLocal(node.transform.position);
        PlayTapAnimation(pos);

        while (_gc.SelectedMoveNode != node)
        {
            node.SetMarkerMaterial(_gc.MoveNodeSelectedMaterial);
            yield return null;
        }

        node.collider.enabled = false;
        Game.Map.nodes[48].collider.enabled = true;
        pos = WorldToFingerPositionLocal(Game.Map.nodes[48].transform.position);
        PlayDoubleTapAnimation(pos);

        playerPower = _gc.Player1.Power;

        while (_gc.Player1.Power == playerPower)
            yield return null;

        HideFingerObject();
        HideTutorialStep();
        _gc.IsInputLocked = false;
        _gc.SetSelectedUnit(null);
        _gc.ResetTileNodeMarkers();

        Set3DInputEnabled(false);
        Game.Map.nodes[48].collider.enabled = false;
        while (_gc.IsActionsRunning())
            yield return null;

        yield return new WaitForSeconds(1);
        #endregion

        #region END TURN 3
        yield return ShowTutorialStep(31);
        yield return new WaitForSeconds(0.5f);

        EnableEndTurn();
        pos = GUIToFingerPosition(_gui.Player1Panel.EndTurnButton.transform.position);
        PlayTapAnimation(pos);
        ShowTutorialStep(32, false);

        while (_gc.CurrentPlayer == _gc.Player1)
            yield return null;

        HideFingerObject();
        HideTutorialStep();
        EnableEndTurn(false);

        yield return new WaitForSeconds(2);
        #endregion

        #region ENEMY MOVE + SPAWN
        // Each opponent action is waited out with IsActionsRunning before the next one is issued.
        _gc.MoveCreature(_gc.Player2.Creatures[0], Game.Map.nodes[47]);

        while (_gc.IsActionsRunning())
            yield return null;

        var judge = _gc.Player2.Warlord.Creatures.Find(c => c.Name.StartsWith("Judge"));
        spawnNode = Game.Map.nodes[52];
        _gc.SpawnUnit(judge, _gc.Player2, spawnNode);

        _gc.EndTurn();
        yield return new WaitForSeconds(1.75f);
        #endregion

        #region SPELLS INTO
        yield return ShowTutorialStep(33);
        yield return ShowTutorialStep(34);
        yield return ShowTutorialStep(35);
        #endregion

        #region JUMP
        ShowTutorialStep(36, false);
        // Opens only the first hero spell widget and waits until the player has made it the
        // SelectedSpellWidget.
        SetColliderEnabled(_gui.HeroSpell1Widget, true);
        pos = GUIToFingerPosition(_gui.HeroSpell1Widget.transform.TransformPoint(new Vector3(0, 114f)));
        PlayTapAnimation(pos);

        while (_gui.SelectedSpellWidget != _gui.HeroSpell1Widget)
            yield return null;

        // Both locks are set once the spell is chosen, so neither the spell nor the unit selection
        // can change while the player picks the target.
        _gui.IsSelectionLocked = true;
        _gc.IsInputLocked = true;

        SetColliderEnabled(_gui.HeroSpell1Widget, false);
        // The target is the node under the opponent's first creature, wherever the moves above
        // left it.
        node = _gc.Player2.Creatures[0].Node;
        node.collider.enabled = true;
        Set3DInputEnabled(true);

        pos = WorldToFingerPositionLocal(node.transform.position);
        PlayDoubleTapAnimation(pos);

        playerPower = _gc.Player1.Power;

        while (_gc.Player1.Power == playerPower)
        {
            // Uses the rune-cast marker material instead of the move material used elsewhere.
            node.SetMarkerMaterial(_gc.RuneCastSelectedNodeMaterial);
            yield return null;
        }

        HideFingerObject();
        HideTutorialStep();

        _gc.IsInputLocked = false;
        _gui.IsSelectionLocked = false;
        // Clears the spell selection after unlocking, so the spell is no longer chosen when later
        // steps select units.
        _gui.SetSelectedSpellWidget(null);
        node.collider.enabled = false;
        Set3DInputEnabled(false);

        while (_gc.IsActionsRunning())
            yield return null;

        yield return new WaitForSeconds(2f);
        #endregion

        #region DANCER
        var dancerWidget = _gui.CreatureList.ItemTemplates.Find(item => (item as GUIUnitWidgetContainer).Unit.Name.StartsWith("Dancer")) as GUIUnitWidgetContainer;
        SetColliderEnabled(dancerWidget, true);
        ShowTutorialStep(37, false);
        pos = GUIToFingerPosition(dancerWidget.transform.TransformPoint(new Vector3(0, 114f)));
        PlayTapAnimation(pos);

        while (!dancerWidget.IsMaximized)
            yield return null;

        SetColliderEnabled(dancerWidget, false);
        Set3DInputEnabled(true);
        Game.Map.nodes[9].collider.enabled = true;
        pos = WorldToFingerPositionLocal(Game.Map.nodes[9].transform.position);
        PlayDoubleTapAnimation(pos);

        playerPower = _gc.Player1.Power;

        while (_gc.Player1.Power == playerPower)
        {
            if (_gui.SelectedUnitWidget != dancerWidget)
                _gui.SetSelectedUnitWidget(dancerWidget);

            Game.Map.nodes[9].SetMarkerMaterial(_gc.MoveNodeSelectedMaterial);
            yield return null;
        }

        HideFingerObject();
        HideTutorialStep();

        Set3DInputEnabled(false);
        Game.Map.nodes[9].collider.enabled = false;
        _gc.ResetTileNodeMarkers();

        // Last() is the creature just spawned in this section. It is stored as the dancer for the
        // sections that follow.
        var dancer = _gc.Player1.Creatures.Last();
        yield return new WaitForSeconds(1.5f);
        EnableEndTurn(true);
        pos = GUIToFingerPosition(_gui.Player1Panel.EndTurnButton.transform.position);
        PlayTapAnimation(pos);
        ShowTutorialStep(38, false);

        while (_gc.CurrentPlayer == _gc.Player1)
            yield return null;

        HideFingerObject();
        HideTutorialStep();
        EnableEndTurn(false);

        yield return new WaitForSeconds(1);
        #endregion

        #region ENEMY MOVE x3
        _gc.MoveCreature(_gc.Player2.Creatures[1], Game.Map.nodes[38]);

        while (_gc.IsActionsRunning())
            yield return null;

        _gc.MoveCreature(_gc.Player2.Creatures[0], Game.Map.nodes[46]);

        while (_gc.IsActionsRunning())
            yield return null;

        _gc.EndTurn();
        yield return new WaitForSeconds(1.75f);
        #endregion

        #region JUMP Hero Spells 2
        yield return ShowTutorialStep(39);

        ShowTutorialStep(40, false);
        // The dancer is selected first. Node 44 must become the SelectedMoveNode before node 38 is
        // opened for the double tap that completes the action.
        _gc.SetSelectedUnit(dancer);
        _gc.IsInputLocked = true;

        node = Game.Map.nodes[44];
        Set3DInputEnabled(true);
        node.collider.enabled = true;
        pos = WorldToFingerPositionLocal(node.transform.position);
        PlayTapAnimation(pos);

        while (_gc.SelectedMoveNode != node)
        {
            node.SetMarkerMaterial(_gc.MoveNodeSelectedMaterial);
            yield return null;
        }

        node.collider.enabled = false;
        Game.Map.nodes[38].collider.enabled = true;
        pos = WorldToFingerPositionLocal(Game.Map.nodes[38].transform.position);
        PlayDoubleTapAnimation(pos);

        playerPower = _gc.Player1.Power;

        while (_gc.Player1.Power == playerPower)
            yield return null;

        HideFingerObject();
        HideTutorialStep();
        _gc.IsInputLocked = false;
        _gc.SetSelectedUnit(null);
        _gc.ResetTileNodeMarkers();

        Set3DInputEnabled(false);
        Game.Map.nodes[38].collider.enabled = false;

        while (_gc.IsActionsRunning())
            yield return null;

        yield return new WaitForSeconds(0.75f);
        #endregion

        #region MOVE PAINTER x3
        ShowTutorialStep(41, false);

        node = Game.Map.nodes[29];
        pos = WorldToFingerPositionLocal(node.transform.position);
        PlayDoubleTapAnimation(pos);
        Set3DInputEnabled(true);
        node.collider.enabled = true;

        playerPower = _gc.Player1.Power;

        while (_gc.Player1.Power == playerPower)
        {
            _gc.SetSelectedUnit(painter);
            node.SetMarkerMaterial(_gc.MoveNodeSelectedMaterial);
            yield return null;
        }

        HideFingerObject();
        HideTutorialStep();
        _gc.ResetTileNodeMarkers();

        node.collider.enabled = false;

        Set3DInputEnabled(false);
        while (_gc.IsActionsRunning())
            yield return null;

        yield return new WaitForSeconds(0.75f);
        #endregion

        #region END TURN
        EnableEndTurn();
        pos = GUIToFingerPosition(_gui.Player1Panel.EndTurnButton.transform.position);
        PlayTapAnimation(pos);
        ShowTutorialStep(42, false);

        while (_gc.CurrentPlayer == _gc.Player1)
            yield return null;

        HideFingerObject();
        HideTutorialStep();
        EnableEndTurn(false);

        yield return new WaitForSeconds(1);
        #endregion

        #region ENEMY ATTACK 2 + MOVE
        // The opponent's attack and move run in sequence, each waited out with IsActionsRunning,
        // before its turn is ended.
        _gc.AttackWithCreature(_gc.Player2.Creatures[0], _gc.Player2.Creatures[1]);

        while (_gc.IsActionsRunning())
            yield return null;

        _gc.MoveCreature(_gc.Player2.Creatures[1], Game.Map.nodes[24]);

        while (_gc.IsActionsRunning())
            yield return null;

        _gc.EndTurn();
        yield return new WaitForSeconds(1.75f);
        #endregion

        #region MOVE A PARTY MEMBER
        yield return ShowTutorialStep(43);
        ShowTutorialStep(44, false);

        _gc.SetSelectedUnit(dancer);
        _gc.IsInputLocked = true;

        // The dancer and then the painter are each sent to the node at index 58. Every action is
        // finished before the next starts.
        node = Game.Map.nodes[58];
        Set3DInputEnabled(true);
        node.collider.enabled = true;
        pos = WorldToFingerPositionLocal(node.transform.position);
        PlayDoubleTapAnimation(pos);

        playerPower = _gc.Player1.Power;

        while (_gc.Player1.Power == playerPower)
            yield return null;

        HideFingerObject();
        HideTutorialStep();
        _gc.IsInputLocked = false;
        _gc.SetSelectedUnit(null);
        _gc.ResetTileNodeMarkers();

        Set3DInputEnabled(false);
        node.collider.enabled = false;

        while (_gc.IsActionsRunning())
            yield return null;

        yield return new WaitForSeconds(1);

        ShowTutorialStep(45, false);
        _gc.SetSelectedUnit(painter);
        _gc.IsInputLocked = true;

        node = Game.Map.nodes[58];
        Set3DInputEnabled(true);
        node.collider.enabled = true;

        pos = WorldToFingerPositionLocal(node.transform.position);
        PlayDoubleTapAnimation(pos);

        playerPower = _gc.Player1.Power;

        while (_gc.Player1.Power == playerPower)
            yield return null;

        HideFingerObject();
        HideTutorialStep();
        _gc.IsInputLocked = false;
        _gc.SetSelectedUnit(null);
        _gc.ResetTileNodeMarkers();

        Set3DInputEnabled(false);
        node.collider.enabled = false;

        while (_gc.IsActionsRunning())
            yield return null;

        yield return new WaitForSeconds(2);
        #endregion

        #region ATTACK
        yield return ShowTutorialStep(46);
        yield return new WaitForSeconds(0.5f);

        ShowTutorialStep(47, false);

        _gc.SetSelectedUnit(keyboardist);
        _gc.IsInputLocked = true;

        // The keyboardist's action targets node 24, the node the opponent's second creature was
        // moved to just before.
        node = Game.Map.nodes[24];
        Set3DInputEnabled(true);
        node.collider.enabled = true;
        pos = WorldToFingerPositionLocal(node.transform.position);
        PlayDoubleTapAnimation(pos);

        playerPower = _gc.Player1.Power;

        while (_gc.Player1.Power == playerPower)
            yield return null;

        HideFingerObject();
        HideTutorialStep();
        _gc.IsInputLocked = false;
        _gc.SetSelectedUnit(null);
        _gc.ResetTileNodeMarkers();

        Set3DInputEnabled(false);
        node.collider.enabled = false;

        while (_gc.IsActionsRunning())
            yield return null;

        yield return new WaitForSeconds(2.5f);

        EnableEndTurn();
        pos = GUIToFingerPosition(_gui.Player1Panel.EndTurnButton.transform.position);
        PlayTapAnimation(pos);
        ShowTutorialStep(48, false);

        while (_gc.CurrentPlayer == _gc.Player1)
            yield return null;

        HideFingerObject();
        HideTutorialStep();
        EnableEndTurn(false);

        yield return new WaitForSeconds(1);
        #endregion

        #region HERO SPELL ATTACK
        // The opponent casts its first rune on whichever node the painter stands on now.
        _gc.Player2.Runes[0].Cast(painter.Node);

        while (_gc.IsActionsRunning())
            yield return null;

        yield return new WaitForSeconds(0.5f);

        _gc.EndTurn();
        yield return new WaitForSeconds(2);
        yield return ShowTutorialStep(49);
        #endregion

        #region SPAWN DRUMMER
        ShowTutorialStep(50, false);

        // Same widget flow as the painter and keyboardist spawns: tap the widget, wait for
        // IsMaximized, then a single node is opened.
        var drummerWidget = _gui.CreatureList.ItemTemplates.Find(item => (item as GUIUnitWidgetContainer).Unit.Name.StartsWith("Drummer")) as GUIUnitWidgetContainer;
        SetColliderEnabled(drummerWidget, true);
        pos = GUIToFingerPosition(drummerWidget.transform.TransformPoint(new Vector3(0, 114f)));
        PlayTapAnimation(pos);

        while (!drummerWidget.IsMaximized)
            yield return null;

        node = Game.Map.nodes[10];
        Set3DInputEnabled(true);
        node.collider.enabled = true;
        SetColliderEnabled(drummerWidget, false);
        pos = WorldToFingerPositionLocal(node.transform.position);
        PlayDoubleTapAnimation(pos);

        playerPower = _gc.Player1.Power;

        while (_gc.Player1.Power == playerPower)
        {
            if (_gui.SelectedUnitWidget != drummerWidget)
                _gui.SetSelectedUnitWidget(drummerWidget);

            node.SetMarkerMaterial(_gc.MoveNodeSelectedMaterial);
            yield return null;
        }

        HideFingerObject();
        HideTutorialStep();

        Set3DInputEnabled(false);
        node.collider.enabled = false;
        _gc.ResetTileNodeMarkers();
        yield return new WaitForSeconds(2);
        #endregion

        #region MOVE KEYBOARDIST 2
        ShowTutorialStep(51, false);

        node = Game.Map.nodes[19];
        node.collider.enabled = true;
        Set3DInputEnabled(true);

        pos = WorldToFingerPositionLocal(node.transform.position);
        PlayDoubleTapAnimation(pos);

        playerPower = _gc.Player1.Power;

        while (_gc.Player1.Power == playerPower)
        {
            _gc.SetSelectedUnit(keyboardist);
            node.SetMarkerMaterial(_gc.MoveNodeSelectedMaterial);
            yield return null;
        }

        HideFingerObject();
        HideTutorialStep();
        _gc.ResetTileNodeMarkers();

        Set3DInputEnabled(false);
        node.collider.enabled = false;

        while (_gc.IsActionsRunning())
            yield return null;

        yield return new WaitForSeconds(1);
        #endregion

        #region MOVE DANCER
        ShowTutorialStep(52, false);

        _gc.SetSelectedUnit(dancer);
        _gc.IsInputLocked = true;
        // Every node's collider is opened here, so the player may choose any target for the
        // dancer. All of them are closed again afterwards.
        var nodes = Game.Map.nodes;

        foreach (var n in nodes)
            n.collider.enabled = true;

        Set3DInputEnabled(true);

        playerPower = _gc.Player1.Power;

        while (_gc.Player1.Power == playerPower)
            yield return null;

        HideFingerObject();
        HideTutorialStep();

        Set3DInputEnabled(false);
        _gc.IsInputLocked = false;
        _gc.SetSelectedUnit(null);
        _gc.ResetTileNodeMarkers();

        foreach (var n in nodes)
            n.collider.enabled = false;

        while (_gc.IsActionsRunning())
            yield return null;
        #endregion

        yield return new WaitForSeconds(2.5f);

        #region GUI INTERACTION
        // Camera gestures are enabled as well, so the player can move the camera during the final
        // GUI steps.
        Set3DInputEnabled(true, true);
        yield return ShowTutorialStep(53);

        // Opens the options drawer, with its sound, only if it is closed, so step 54 is shown with
        // it open. The next block closes it only if it is still open.
        if (!_gui.IsOptionsVisible)
        {
            Fabric.EventManager.Instance.PostEvent("UI_Drawer-Open");
            _gui.ToggleOptions();
        }

        yield return ShowTutorialStep(54);

        if (_gui.IsOptionsVisible)
        {
            _gui.ToggleOptions();
            Fabric.EventManager.Instance.PostEvent("UI_Drawer-Open");
        }

        #endregion

        // Hands control back. All GUI and map colliders, board and camera gestures, the end turn
        // button and its tween are restored, and play continues as a custom game.
        SetInputEnabled(true);
        EnableEndTurn(true);
        _gui.Player1Panel.EndTurnTweener.enabled = true;
        Game.GameMode = GameMode.CustomGame;

        // Units spawned during the tutorial had their colliders switched off by OnUnitSpawned.
        // They are switched back on here before this object is destroyed and the handler removed.
        foreach (var unit in _gc.Player1.Units)
            SetColliderEnabled(unit, true);
        foreach (var unit in _gc.Player2.Units)
            SetColliderEnabled(unit, true);

        Achievements.UnlockAchievement(Achievement.ANewBeginning);
        // Destroying the object ends this coroutine and triggers OnDestroy.
        Destroy(this.gameObject);
        yield break;
    }

    /// <summary>
    /// Handler for the controller's UnitSpawned event. Each new unit starts with its colliders off,
    /// so the player cannot tap a unit the tutorial has not pointed at.
    /// </summary>
    void OnUnitSpawned(GameController gameController, GameUnit gameUnit)
    {
        SetColliderEnabled(gameUnit, false);
    }

    /// <summary>
    /// Unsubscribes and stops any tracked voice line, whether the tutorial finished or the object
    /// was destroyed part way through.
    /// </summary>
    public void OnDestroy()
    {
        _gc.UnitSpawned -= OnUnitSpawned;
        StopDialog();
    }

    /// <summary>
    /// Hides the markers of the start nodes that GetStartNodes(1) returns for Players[0] and
    /// Players[1].
    /// </summary>
    private void HideStrongholdNodes()
    {
        for (int i = 0; i < 2; i++)
        {
            var player = _gc.Players[i];
            var nodes = player.GetStartNodes(1);

            foreach (var node in nodes)
                node.ShowMarker(false);
        }
    }

    /// <summary>
    /// Spawns each player's warlord stronghold on every start node returned by GetStartNodes(1),
    /// 0.05 s apart, so they appear one by one.
    /// </summary>
    private IEnumerator SpawnStrongholds()
    {
        for (int i = 0; i < 2; i++)
        {
            var player = _gc.Players[i];
            var nodes = player.GetStartNodes(1);

            foreach (var node in nodes)
            {
                _gc.SpawnUnit(player.Warlord.Stronghold, player, node);
                yield return new WaitForSeconds(0.05f);
            }
        }
    }

    /// <summary>
    /// The factors 2 and 0.5 are reciprocal. A Highlight followed by a RemoveHighlight of the same
    /// component multiplies by 2 × 0.5 = 1.
    /// </summary>
    private void Highlight(Component component)
    {
        MultiplyBrightness(component, 2);
    }

    private void RemoveHighlight(Component component)
    {
        MultiplyBrightness(component, 0.5f);
    }

    /// <summary>
    /// Covers every UIWidget under the component, including the component itself. Inactive children
    /// are skipped because includeInactive is not passed.
    /// </summary>
    private void MultiplyBrightness(Component component, float brightness)
    {
        var widgets = component.GetComponentsInChildren<UIWidget>();

        foreach (var widget in widgets)
            widget.color = widget.color.ToBrightnessMultiply(brightness);
    }

    /// <summary>
    /// Sets brightness instead of multiplying it. It applies to widgets and to four named color
    /// properties of every renderer's material below the component.
    /// </summary>
    private void SetBrightness(Component component, float brightness)
    {
        var widgets = component.GetComponentsInChildren<UIWidget>();

        if(widgets != null)
        {
            foreach(var widget in widgets)
                widget.color = widget.color.ToBrightness(brightness);
        }

        var renderers = component.GetComponentsInChildren<Renderer>();

        if(renderers != null)
        {
            foreach (var renderer in renderers)
            {
                SetBrightness(renderer.material, "_Color", brightness);
                SetBrightness(renderer.material, "_GlowColor", brightness);
                SetBrightness(renderer.material, "_RimColor", brightness);
                SetBrightness(renderer.material, "_InnerColor", brightness);
            }
        }
    }

    /// <summary>
    /// Properties the material's shader lacks are skipped, so one call list can serve renderers
    /// with different shaders.
    /// </summary>
    private void SetBrightness(Material m, string property, float brightness)
    {
        if (m.HasProperty(property))
        {
            var c = m.GetColor(property);
            m.SetColor(property, c.ToBrightness(brightness));
        }
    }

    /// <summary>
    /// Switches every tutorial-controlled input at once: both player panels, the creature list,
    /// both hero spell widgets, board and camera gestures, and every map collider. Start calls it
    /// with false and the end of Start with true.
    /// </summary>
    private void SetInputEnabled(bool enable)
    {
        SetColliderEnabled(_gui.Player1Panel, enable);
        SetColliderEnabled(_gui.Player2Panel, enable);
        SetColliderEnabled(_gui.CreatureList, enable);
        SetColliderEnabled(_gui.HeroSpell1Widget, enable);
        SetColliderEnabled(_gui.HeroSpell2Widget, enable);
        Set3DInputEnabled(enable, enable);

        foreach (var collider in _mapColliders)
            collider.enabled = enable;
    }

    /// <summary>
    /// FingerGestures drives taps on the board. Camera gestures are recognizers on the camera
    /// controller, switched separately. Because enableCamera defaults to false, a call passing only
    /// true still leaves the camera locked.
    /// </summary>
    private void Set3DInputEnabled(bool enable, bool enableCamera = false)
    {
        FingerGestures.Instance.enabled = enable;

        var gestures = _gc.CameraController.GetComponents<GestureRecognizer>();

        foreach(var gesture in gestures)
            gesture.enabled = enableCamera;
    }

    private void SetColliderEnabled(Component component, bool enable)
    {
        // includeInactive is true, so colliders on hidden children are also set and keep that
        // state when they become active.
        var colliders = component.GetComponentsInChildren<Collider>(true);

        foreach (var collider in colliders)
            collider.enabled = enable;
    }

    /// <summary>
    /// Returns the Coroutine so a caller can yield on it to wait for dismissal, or ignore it to
    /// leave the box up while waiting for something else.
    /// </summary>
    private Coroutine ShowTutorialStep(int step, bool enableContinue = true)
    {
        return StartCoroutine(ShowTutorialStepRoutine(step, enableContinue));
    }

    private IEnumerator ShowTutorialStepRoutine(int step, bool enableContinue = true)
    {
        // The voice event pads the step number to two digits and the text key does not. Step 4
        // gives DX_Tutorial04 and TUTORIAL_4, and step 12 gives DX_Tutorial12 and TUTORIAL_12.
        var dialogEventName = string.Format("DX_Tutorial{0:00}", step);
        PlayDialog(dialogEventName);

        yield return null;
        var locKey = string.Format("TUTORIAL_{0}", step);

        // On mobile, a key with the _MOBILE suffix replaces the default when it exists. For
        // example, TUTORIAL_8_MOBILE is used in place of TUTORIAL_8.
        if (Platforms.IsMobilePlatform && Localization.Exists(locKey + "_MOBILE"))
            locKey += "_MOBILE";

        yield return StartCoroutine(ShowMessageBoxRoutine(Localization.Get(locKey), enableContinue));

        // Without a continue prompt the voice keeps playing. HideTutorialStep stops it once the
        // section's action is done.
        if(enableContinue)
            StopDialog();
    }

    private void HideTutorialStep()
    {
        HideMessageBox();
        StopDialog();
    }

    private Coroutine ShowMessageBox(string text, bool enableContinue = true)
    {
        return StartCoroutine(ShowMessageBoxRoutine(text, enableContinue));
    }

    /// <summary>
    /// Returns at once when enableContinue is false. Otherwise it loops until the box is inactive,
    /// whether a tap here or a HideMessageBox call from elsewhere closed it.
    /// </summary>
    private IEnumerator ShowMessageBoxRoutine(string text, bool enableContinue = true)
    {
        MessageLabel.text = text;
        ContinueLabel.SetGameObjectActive(enableContinue);
        MessageBoxObject.SetActive(true);

        if (enableContinue)
        {
            while (MessageBoxObject.activeSelf)
            {
                // While a GUIMessageDialog is shown, taps are left to it and this box does not
                // close.
                while (GUIMessageDialog.IsVisible)
                    yield return null;

                yield return null;
                // The touch (or, on a desktop, the mouse click) is read one frame after the dialog
                // check so the tap that closed a GUIMessageDialog is not also taken as the tap that
                // dismisses this step.
                var isTouched = Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended;
                var isScreenClicked = isTouched || Input.GetMouseButtonUp(0);

                if (isScreenClicked)
                {
                    // Raycasts the GUI at the tap point, then waits for physics and the end of the
                    // frame before reading lastHit. A tap on a collider tagged SidePanel does not
                    // dismiss the step.
                    var isOverUI = UICamera.Raycast(isTouched ? (Vector3)Input.GetTouch(0).position : Input.mousePosition);
                    yield return new WaitForFixedUpdate();
                    yield return new WaitForEndOfFrame();
                    var lastHit = UICamera.lastHit.collider;
                    var sidePanelClicked = isOverUI && lastHit != null && lastHit.CompareTag("SidePanel");

                    if (!sidePanelClicked && !GUIMessageDialog.IsVisible)
                        HideMessageBox();
                }
            }
        }
    }

    private void HideMessageBox()
    {
        MessageBoxObject.SetActive(false);
    }

    /// <summary>
    /// The turn indicator, button and button collider are switched together. The tween is always
    /// disabled here and is only switched back on at the end of Start.
    /// </summary>
    private void EnableEndTurn(bool enable = true)
    {
        _gui.Player1Panel.TurnIndicator.SetActive(enable);
        _gui.Player1Panel.EndTurnButton.SetActive(enable);
        _gui.Player1Panel.EndTurnButton.collider.enabled = enable;
        _gui.Player1Panel.EndTurnTweener.enabled = false;
    }

    /// <summary>
    /// A double tap is the tap animation with a count of 2.
    /// </summary>
    private void PlayDoubleTapAnimation(Vector3 pos, float repeatTime = 2f)
    {
        FingerObject.transform.localPosition = pos;
        PlayDoubleTapAnimation(repeatTime);
    }

    private void PlayDoubleTapAnimation(float repeatTime = 2f)
    {
        PlayTapAnimation(2, repeatTime);
    }

    private void PlayTapAnimation(Vector3 pos, float repeatTime = 2f)
    {
        FingerObject.transform.localPosition = pos;
        PlayTapAnimation(1, repeatTime);
    }

    /// <summary>
    /// Stops any finger routine before starting a new one, so only one tap cycle is driven at a
    /// time.
    /// </summary>
    private void PlayTapAnimation(int count = 1, float repeatTime = 2f)
    {
        _fingerMono.StopAllCoroutines();
        _fingerMono.StartCoroutine(TapAnimationRoutine(count, repeatTime));
    }

    /// <summary>
    /// Plays one tap, and if more remain, starts a follow-up for count - 1 with no repeat. If
    /// repeatTime &gt; 0 it then waits and starts the full sequence again. With count 2 and
    /// repeatTime 2, two taps play back to back, then after 2 s the pair plays again, until
    /// StopAllCoroutines ends it.
    /// </summary>
    private IEnumerator TapAnimationRoutine(int count, float repeatTime)
    {
        yield return null;

        ShowFingerObject();

        FingerAnimation.framesPerSecond = 8;
        FingerAnimation.ResetToBeginning();

        // At 8 frames per second, frameTime is 0.125 s, so the touch ring waits 0.125 s and then
        // fades from 0.4 to 0 alpha and grows from 0.1 to full scale over 0.25 s.
        var frameTime = 1f / FingerAnimation.framesPerSecond;

        var tween = TweenAlpha.Begin(FingerTouchSprite.gameObject, frameTime * 2, 0.4f, 0);
        tween.delay = frameTime;
        tween.method = UITweener.Method.EaseInOut;

        FingerTouchSprite.transform.localScale = Vector3.one * 0.1f;
        var scaleTween = TweenScale.Begin(FingerTouchSprite.gameObject, frameTime * 2, Vector3.one);
        scaleTween.delay = frameTime;
        scaleTween.method = UITweener.Method.EaseInOut;

        // Waits until FingerAnimation reports it is no longer playing, then chains the next tap or
        // hides the ring.
        while (FingerAnimation.isPlaying)
            yield return null;

        if (count > 1)
            _fingerMono.StartCoroutine(TapAnimationRoutine(count - 1, 0));
        else
            HideFingerTouch();


        if (repeatTime > 0)
        {
            yield return new WaitForSeconds(repeatTime);
            _fingerMono.StartCoroutine(TapAnimationRoutine(count, repeatTime));
        }
    }

    /// <summary>
    /// Shows the finger held on its first frame at 0 fps with the touch ring hidden.
    /// TapAnimationRoutine sets the playing rate after calling this.
    /// </summary>
    private void ShowFingerObject()
    {
        FingerAnimation.framesPerSecond = 0;
        FingerAnimation.ResetToBeginning();
        FingerAnimation.gameObject.SetActive(true);
        HideFingerTouch();
    }

    /// <summary>
    /// FingerMoveAnimationRoutineEnd passes false because it runs on _fingerMono. Stopping all
    /// coroutines there would also end itself and any repeat loop of the move animation.
    /// </summary>
    private void HideFingerObject(bool stopRoutines = true)
    {
        var positionTweener = FingerObject.GetComponent<TweenPosition>();

        if (positionTweener != null)
            positionTweener.enabled = false;

        if (stopRoutines)
            _fingerMono.StopAllCoroutines();

        FingerAnimation.framesPerSecond = 0;
        FingerAnimation.gameObject.SetActive(false);
        HideFingerTouch();
    }

    private void HideFingerTouch()
    {
        // Any running alpha tween is disabled first, so it cannot overwrite the zero alpha on a
        // later frame.
        var tween = FingerTouchSprite.GetComponent<TweenAlpha>();

        if (tween != null)
            tween.enabled = false;

        FingerTouchSprite.alpha = 0;
    }

    private void PlayFingerMoveAnimation(Vector3 from, Vector3 to, float duration, float repeatTime = 0f)
    {
        _fingerMono.StartCoroutine(FingerMoveAnimationRoutine(from, to, duration, repeatTime));
    }

    private void PlayFingerMoveAnimation(Vector3[] path, float duration, float repeatTime)
    {
        _fingerMono.StartCoroutine(FingerMoveAnimationRoutine(path, duration, repeatTime));
    }

    /// <summary>
    /// Places the finger at from, shows it, waits 0.4 s, switches the sprite to tap02 and tweens to
    /// to. When the tween finishes, FingerMoveAnimationRoutineComplete runs the end routine. If
    /// repeatTime &gt; 0, the whole routine restarts repeatTime seconds after the tween began.
    /// </summary>
    private IEnumerator FingerMoveAnimationRoutine(Vector3 from, Vector3 to, float duration, float repeatTime)
    {
        FingerObject.transform.localPosition = from;
        ShowFingerObject();

        yield return new WaitForSeconds(0.4f);

        FingerAnimation.GetComponent<UISprite>().spriteName = "tap02";
        var tween = TweenPosition.Begin(FingerObject, duration, to);
        tween.method = UITweener.Method.EaseInOut;
        EventDelegate.Add(tween.onFinished, () =>
        {
            FingerMoveAnimationRoutineComplete();
        });

        if (repeatTime > 0)
        {
            yield return new WaitForSeconds(repeatTime);
            _fingerMono.StartCoroutine(FingerMoveAnimationRoutine(from, to, duration, repeatTime));
        }
    }

    /// <summary>
    /// Switches the sprite back to tap01 and hides the finger 0.4 s later without stopping other
    /// finger routines.
    /// </summary>
    private IEnumerator FingerMoveAnimationRoutineEnd()
    {
        FingerAnimation.GetComponent<UISprite>().spriteName = "tap01";
        yield return new WaitForSeconds(0.4f);
        HideFingerObject(false);
    }

    /// <summary>
    /// The path is in world space, so path[0] sets position rather than localPosition. iTween moves
    /// along the points and calls FingerMoveAnimationRoutineComplete by name on this object when
    /// done.
    /// </summary>
    private IEnumerator FingerMoveAnimationRoutine(Vector3[] path, float duration, float repeatTime)
    {
        FingerObject.transform.position = path[0];
        ShowFingerObject();

        yield return new WaitForSeconds(0.4f);

        FingerAnimation.GetComponent<UISprite>().spriteName = "tap02";

        iTween.MoveTo(FingerObject, iTween.Hash("time", duration,
                                            "path", path,
                                            "movetopath", false,
                                            "oncomplete", "FingerMoveAnimationRoutineComplete",
                                            "oncompletetarget", this.gameObject,
                                            "easetype", iTween.EaseType.easeInOutSine));

        if (repeatTime > 0)
        {
            yield return new WaitForSeconds(repeatTime);
            _fingerMono.StartCoroutine(FingerMoveAnimationRoutine(path, duration, repeatTime));
        }
    }

    private void FingerMoveAnimationRoutineComplete()
    {
        _fingerMono.StartCoroutine(FingerMoveAnimationRoutineEnd());
    }

    /// <summary>
    /// Maps a GUI point into the finger parent's local space. It goes from the source camera to
    /// viewport coordinates, then into this object's camera world space with z set to 0, then
    /// through InverseTransformPoint.
    /// </summary>
    private Vector3 GUIToFingerPosition(Vector3 pos, Camera guiCamera = null)
    {
        if (guiCamera == null)
            guiCamera = _guiCamera;

        pos = guiCamera.WorldToViewportPoint(pos);
        pos = _camera.ViewportToWorldPoint(pos);
        pos.z = 0;

        pos = FingerObject.transform.parent.InverseTransformPoint(pos);

        return pos;
    }

    /// <summary>
    /// Same mapping for a 3D board point, using the main camera as the source.
    /// </summary>
    private Vector3 WorldToFingerPositionLocal(Vector3 pos)
    {
        pos = WorldToFingerPosition(pos);
        pos = FingerObject.transform.parent.InverseTransformPoint(pos);
        return pos;
    }

    /// <summary>
    /// Returns a world-space point in this object's camera space with z set to 0.
    /// WorldToFingerPositionLocal then maps it into the finger parent's space.
    /// </summary>
    private Vector3 WorldToFingerPosition(Vector3 pos)
    {
        pos = _mainCamera.WorldToViewportPoint(pos);
        pos = _camera.ViewportToWorldPoint(pos);
        pos.z = 0;

        return pos;
    }

    /// <summary>
    /// Stops the previous voice line first, so at most one tutorial line is tracked and playing at
    /// a time.
    /// </summary>
    private void PlayDialog(string eventName)
    {
        StopDialog();
        _currentDialogEvent = eventName;
        Fabric.EventManager.Instance.PostEvent(eventName);
    }

    /// <summary>
    /// The stop is posted only when an EventManager instance exists. The tracked name is cleared
    /// either way, so a second call does nothing.
    /// </summary>
    private void StopDialog()
    {
        if (!string.IsNullOrEmpty(_currentDialogEvent))
        {
            if (Fabric.EventManager.Instance != null)
                Fabric.EventManager.Instance.PostEvent(_currentDialogEvent, Fabric.EventAction.StopSound);

            _currentDialogEvent = null;
        }
    }
}
