/*
 * Drives the battle HUD: it mirrors the game controller's state onto the player panels, the
 * creature deck list, the two hero spell widgets, the turn banner and a cost indicator, and turns
 * button clicks into selection changes and controller calls. Start caches the controller,
 * subscribes to its player, start, round and kill events, and syncs once with the current player.
 * OnGameStarted adds the rune-cast handlers, and OnDestroy removes all of these handlers. Unit and
 * spell selection exclude each other, and each change resets the controller's tile markers before
 * valid spawn or cast nodes are shown. Banner coroutines share one flag, so they play one after
 * another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;



[RequireComponent(typeof(UIRoot))]
public class GUIRootBattleground : MonoBehaviour
{
	public GUIPlayerPanel Player1Panel;

	public GUIPlayerPanel Player2Panel;

    public UILabel	RoundLabel;	

	public UILabel	Player1NameLabel;

	public UILabel	Player2NameLabel;

	public UILabel	TimeLabel;

	public UISprite	ActionSprite;

	public UITexture ActionTexture;

	public GameObject CostIndicator;

	public UILabel	RavenCostLabel;

    public TUIList CreatureList;

    public UITweener TweenBottomPanel;

    public UILabel EndingTurnLabel;

    public UILabel PlayerTurnLabel;

    public UITweener TweenOptions;

    public UIToggle MusicOptionToggle;

    public UIToggle SoundOptionToggle;

	public UIToggle Use2DModeToggle;

	public UITexture Hero1Texture;

	public UITexture Hero2Texture;
	public GUISpellWidget HeroSpell1Widget;

	public GUISpellWidget HeroSpell2Widget;

	public UILabel CenterInfoLabel;

	public UI2DSprite ScreenFlashSprite;

	public Color[] FactionHUDColors;

	private GameController _game;

	/// <summary>
	/// Starts true because Start calls ToggleOptions once, which flips it to false and plays the
	/// options tween in reverse, so the options panel begins hidden.
	/// </summary>
	private bool _isOptionsVisible = true;

	/// <summary>
	/// Resting local position of the turn label, captured in Start before any banner moves it;
	/// ShowInfoLabel moves the label back here after centring it.
	/// </summary>
	private Vector3 _playerTurnLabelPosition;

	/// <summary>
	/// Set at the end of Start; the toggle handlers ignore changes until then, so loading the saved
	/// settings into the toggles in Start does not write them back to Game.
	/// </summary>
	private bool _isStarted;

	/// <summary>
	/// True while ShowInfoLabel is animating; the banner coroutines poll it every frame and wait,
	/// so banners queue instead of overlapping. It stays false in tutorial mode, where no animation
	/// runs.
	/// </summary>
	private bool _isAnimatingInfoLabel;

	private GUIUnitWidgetContainer _selectedUnitWidget;

	public GUIUnitWidgetContainer SelectedUnitWidget
	{
		get { return _selectedUnitWidget; }
	}

	public Creature SelectedUnit
	{
		get
		{
			if (SelectedUnitWidget != null) return SelectedUnitWidget.Unit;
			return null;
		}
	}

	private GUISpellWidget _selectedSpellWidget;

	public GUISpellWidget SelectedSpellWidget
	{
		get { return _selectedSpellWidget; }
	}

	public Rune SelectedSpell
	{
		get
		{
			if (SelectedSpellWidget != null) return SelectedSpellWidget.Spell;
			return null;
		}
	}

	public bool IsOptionsVisible
	{
		get { return _isOptionsVisible; }
	}

	/// <summary>
	/// While true, both SetSelectedUnitWidget and SetSelectedSpellWidget return at once, including
	/// calls with null, so turn changes and EndTurn leave the current selection in place.
	/// </summary>
	public bool IsSelectionLocked
	{
		get; set;
	}

	/// <summary>
	/// Applies to the active UIPanels under this object; Start hides the HUD with 0 and
	/// OnGameStarted shows it with 1.
	/// </summary>
	public void SetPanelAlphas(float alpha)
	{
		foreach (var panel in gameObject.GetComponentsInChildren<UIPanel>()) panel.alpha = alpha;
	}

	/// <summary>
	/// Selecting a unit clears the controller's selected unit and any selected spell; the nested
	/// SetSelectedSpellWidget(null) takes only its clearing branch, so it never calls back here.
	/// Spawn nodes appear only when the current player is the local human with Power of at least
	/// the unit's RavenCost, e.g. Power 3 covers cost 3 but not 4. At the creature cap, the current
	/// player's unit panel gets a punch scale as feedback. Passing null only minimizes the old
	/// widget and clears markers and ghosts.
	/// </summary>
	public void SetSelectedUnitWidget(GUIUnitWidgetContainer unitWidget)
	{
		if (_selectedUnitWidget == unitWidget || IsSelectionLocked) return;
		if (_selectedUnitWidget != null)
		{
			_selectedUnitWidget.SetMinimized();
		}
		_selectedUnitWidget = unitWidget;
		_game.ResetTileNodeMarkers();

		UnitGhostManager.Instance.HideGhosts();
		if (_selectedUnitWidget != null)
		{
			_game.SetSelectedUnit(null);
			SetSelectedSpellWidget(null);
			if (_game.CurrentPlayer.Power >= _selectedUnitWidget.Unit.RavenCost && _game.CurrentPlayer.IsLocalHumanPlayer)
			{
			    _game.ShowValidSpawnNodes(_selectedUnitWidget.Unit);
			}
			_selectedUnitWidget.SetMaximized();

			if (_game.CurrentPlayer.NumberOfCreatures >= _game.MaxPlayerCreatures)
			{
				var playerPanel = GetPlayerPanel(_game.CurrentPlayer);
				iTween.PunchScale(playerPanel.UnitsParent.gameObject, Vector3.one, 1f);
			}
		}
		// Runs for null as well, so deselecting lifts the dimming from every widget.
		UpdateUnitWidgetHighlights();
        
	}

	/// <summary>
	/// The chosen spell widget is drawn at 1.2 scale with its UIButtonScale off, so hover scaling
	/// cannot override it; the previous widget goes back to scale 1 with scaling on. Cast nodes are
	/// shown only if the spell is ready, the current player's Power covers its RavenCost and that
	/// player is the local human.
	/// </summary>
	public void SetSelectedSpellWidget(GUISpellWidget spellWidget)
	{
		if (_selectedSpellWidget == spellWidget || IsSelectionLocked) return;
		if (_selectedSpellWidget != null)
		{
			_selectedSpellWidget.transform.localScale = Vector3.one;
			_selectedSpellWidget.GetComponent<UIButtonScale>().enabled = true;
		}
		_selectedSpellWidget = spellWidget;
		_game.ResetTileNodeMarkers();
		if (_selectedSpellWidget != null)
		{
			_selectedSpellWidget.GetComponent<UIButtonScale>().enabled = false;
			_selectedSpellWidget.transform.localScale = Vector3.one*1.2f;
			_game.SetSelectedUnit(null);
			SetSelectedUnitWidget(null);

		    var spell = _selectedSpellWidget.Spell;
		    if (spell.IsReady && _game.CurrentPlayer.Power >= spell.RavenCost && _game.CurrentPlayer.IsLocalHumanPlayer)
			{
		        _game.ShowValidCastNodes(spell);
			}
		}
	}

	/// <summary>
	/// Matches widgets by creature Type rather than by instance: the matching widget is maximized
	/// and its Maximized view gets the passed unit, such as a creature on the board, while every
	/// other widget gets its own deck unit back and is minimized. Null minimizes all of them.
	/// </summary>
	public void HighlightUnitWidget(Creature unit)
	{
		var unitWidgets = CreatureList.Table.GetComponentsInChildren<GUIUnitWidgetContainer>();

        if (unitWidgets != null)
		{
			foreach (var unitWidget in unitWidgets)
			{
				if (unit != null && unitWidget.Unit != null && unitWidget.Unit.Type == unit.Type)
				{
					unitWidget.Maximized.Data = unit;
					unitWidget.SetMaximized();
				}
				else
				{
					unitWidget.Maximized.Data = unitWidget.Unit;
					unitWidget.SetMinimized();
				}
			}
		}

		UpdateUnitWidgetHighlights();
	}

	/// <summary>
	/// A cost of zero or less, including the default -1, hides the cost label's parent. An empty
	/// spriteName is filled in from the action type, and types not in the switch leave it empty.
	/// The sprite is shown and the texture hidden, and the grid is flagged for repositioning before
	/// the indicator is activated.
	/// </summary>
	public void ShowActionIndicator(ActionType actionType, int cost = -1, string spriteName = "")
	{
		if (cost > 0)
		{
			RavenCostLabel.text = string.Format("{0}", cost);
			RavenCostLabel.transform.parent.gameObject.SetActive(true);
		}
		else
		{
			RavenCostLabel.transform.parent.gameObject.SetActive(false);
		}

		if (string.IsNullOrEmpty(spriteName))
		{
			switch (actionType)
			{
				case ActionType.Move: 
					spriteName = "running";
					break;
				case ActionType.AttackMelee:
					spriteName = "melee_icon";
					break;
				case ActionType.AttackRanged:
					spriteName = "ranged_icon";
					break;
				case ActionType.Heal:
					spriteName = "healer_icon";
					break;
				case ActionType.Rune:
					spriteName = "melee";
					break;
				case ActionType.Invalid:
					spriteName = "invalid";
					break;
			    case ActionType.Spawn:
			        spriteName = "pentagram_unlocked";
			        break;
			}
		}
        
        
		ActionSprite.spriteName = spriteName;
		ActionSprite.gameObject.SetActive(true);
		ActionTexture.gameObject.SetActive(false);
	    
        CostIndicator.GetComponent<TUIGrid>().repositionNow = true;
        CostIndicator.SetActive(true);
	}

	/// <summary>
	/// Same cost handling as the sprite overload, but shows the given texture in place of the
	/// sprite.
	/// </summary>
	public void ShowActionIndicator(int cost, Texture2D texture)
	{
		if (cost > 0)
		{
			RavenCostLabel.text = string.Format("{0}", cost);
			RavenCostLabel.transform.parent.gameObject.SetActive(true);
		}
		else
		{
			RavenCostLabel.transform.parent.gameObject.SetActive(false);
		}

		ActionSprite.gameObject.SetActive(false);
		ActionTexture.mainTexture = texture;
		ActionTexture.gameObject.SetActive(true);


        CostIndicator.GetComponent<TUIGrid>().repositionNow = true;
        CostIndicator.SetActive(true);
	}

	public void HideActionIndicator()
	{
		if (CostIndicator.activeSelf)
		{
            CostIndicator.SetActive(false);
		}
	}
    
	public void RefreshPlayers()
	{
		var player1 = Game.Controller.Player1;
		var player2 = Game.Controller.Player2;

		Player1Panel.SetPlayer(player1);
		Player2Panel.SetPlayer(player2);

		if (player1 != null)
			Player1NameLabel.text = player1.Name;
		if (player2 != null)
			Player2NameLabel.text = player2.Name;
	}

	public void Awake()
	{
		// Hidden here so the indicator stays off until a caller shows it.
		HideActionIndicator();
	}

	public void Start()
	{
		_game = Game.Controller;
		
		_playerTurnLabelPosition = PlayerTurnLabel.transform.localPosition;
		// Called once directly because the current player may already be set before the
		// subscription, so the HUD syncs without waiting for a change.
		OnCurrentPlayerChanged(_game.CurrentPlayer);
		_game.CurrentPlayerChanged += OnCurrentPlayerChanged;
		_game.GameStarted += OnGameStarted;
		_game.CurrentRoundChanged += OnCurrentRoundChanged;
		_game.UnitKilled += OnUnitKilled;

		EndingTurnLabel.enabled = false;

		// one-time camera setup
		var raycaster = FindObjectOfType(typeof(ScreenRaycaster)) as ScreenRaycaster;
		if (raycaster != null)
		{
			var camera = GetComponentInChildren<Camera>();
			var cameras = new List<Camera>(raycaster.Cameras);
			// The HUD's camera goes to index 0 of the raycaster's camera array, ahead of the
			// cameras already listed.
			cameras.Insert(0, camera);
			raycaster.Cameras = cameras.ToArray();
		}

		// Panels stay invisible until OnGameStarted.
		SetPanelAlphas(0f);
		if (Game.GameMode != GameMode.Multiplayer)
		{
			// Outside multiplayer the time label keeps this fixed text, because Update writes to
			// it only in multiplayer.
			TimeLabel.text = "vs";
		}

		// A checked toggle means sound on, hence the inversion; _isStarted is still false here, so
		// the change handlers ignore these writes.
		MusicOptionToggle.value = !Game.MuteMusic;
		SoundOptionToggle.value = !Game.MuteSFX;
        Use2DModeToggle.value = Game.Use2DMode;
        ToggleOptions();

		Hero1Texture.gameObject.SetActive(false);
		Hero2Texture.gameObject.SetActive(false);
		
		GameObjectExtensions.SetGameObjectActive(CenterInfoLabel, false);
		_isStarted = true;
	}

	/// <summary>
	/// Removes the handlers subscribed in Start and OnGameStarted.
	/// </summary>
	public void OnDestroy()
	{
		if (_game != null)
		{
			_game.CurrentPlayerChanged -= OnCurrentPlayerChanged;
			_game.GameStarted -= OnGameStarted;
			_game.CurrentRoundChanged -= OnCurrentRoundChanged;
			_game.UnitKilled -= OnUnitKilled;
			if (_game.Player1 != null) _game.Player1.RuneCastBegin -= OnSpellCastBegin;
			if (_game.Player2 != null) _game.Player2.RuneCastBegin -= OnSpellCastBegin;
		}
	}

	public void Update()
	{
		if (Game.GameMode == GameMode.Multiplayer)
		{
			// Negative remaining time is clamped to 0, and "{0:0}" rounds to whole seconds, e.g.
			// 12.6 becomes "13".
			var time = Mathf.Clamp(Game.Controller.TurnTimeRemaining, 0f, float.MaxValue);
			TimeLabel.text = string.Format("{0:0}", time);
		}
	}

	public void Refresh()
	{
		// Reloads the deck list and hero spells only when the current player is the local human.
		if (_game.CurrentPlayer.IsLocalHumanPlayer)
		{
			Refresh(_game.CurrentPlayer);
		}
	}

    /// <summary>
    /// Clears both selections, which does nothing while IsSelectionLocked is set. On iOS in
    /// hot-seat games without screen flipping, the bottom panel tweens in reverse for side 1 and
    /// forward otherwise. A local human gets a refreshed deck and the animated turn banner; any
    /// other player gets only the new label text, without animation.
    /// </summary>
    private void OnCurrentPlayerChanged(GamePlayer currentPlayer)
    {
		RefreshPlayers();
		SetSelectedUnitWidget(null);
		SetSelectedSpellWidget(null);
		RoundLabel.text = string.Format(Localization.Get("ROUND_NR"), _game.CurrentRound);

		if (Platforms.IsiOS && Game.IsCustomGameHumanVsHuman && currentPlayer != null && !Game.FlipScreen)
		{
			if (currentPlayer.PlayerSide == 1)
			{
				TweenBottomPanel.PlayReverse();
			}
			else
			{
				TweenBottomPanel.PlayForward();
			}
		}

		if (currentPlayer != null && currentPlayer.IsLocalHumanPlayer)
		{
			Refresh(currentPlayer);
			StartCoroutine(ShowPlayerTurnLabel(currentPlayer));
		}
		else if (currentPlayer != null)
		{
			UpdatePlayerTurnLabel(currentPlayer);
		}
	}

	private void Refresh(GamePlayer player)
	{
		// Sorts by RavenCost, then StartHitpoints: (cost 2, hp 10), (2, 5), (1, 20) come out as
		// (1, 20), (2, 5), (2, 10). Each creature's Owner is set to the player before the list is
		// rebuilt.
		var units = player.CreatureDeck.OrderBy(c => c.RavenCost).ThenBy(c => c.StartHitpoints).ToList();
		foreach (var u in units) u.Owner = player;
        
	    CreatureList.UpdateList(units);
		
		// Expects at least two entries in Runes.
		HeroSpell1Widget.Data = player.Runes[0];
		HeroSpell2Widget.Data = player.Runes[1];
	}

	/// <summary>
	/// Waits until no other banner is animating, then sets the text and plays the banner.
	/// </summary>
	public IEnumerator ShowPlayerTurnLabel(GamePlayer currentPlayer)
	{
		if (currentPlayer == null) yield break;
		while (_isAnimatingInfoLabel) yield return null;

		UpdatePlayerTurnLabel(currentPlayer);

		yield return StartCoroutine(ShowInfoLabel());
	}

	/// <summary>
	/// Hot-seat custom games name the player, and a custom game against the computer decides by
	/// IsHumanPlayer. The other listed modes decide by IsLocalHumanPlayer. Modes not listed keep
	/// the previous text.
	/// </summary>
	private void UpdatePlayerTurnLabel(GamePlayer currentPlayer)
	{
		switch (Game.GameMode)
		{
			case GameMode.SinglePlayerCampaign:
				PlayerTurnLabel.text = (currentPlayer.IsLocalHumanPlayer) ? Localization.Get("YOUR_TURN") : Localization.Get("OPPONENT_TURN");
				break;
			case GameMode.CustomGame:
				if (Game.IsCustomGameHumanVsHuman)
				{
					PlayerTurnLabel.text = string.Format(Localization.Get("PLAYER_TURN"), currentPlayer.Name);
				}
				else
				{
					PlayerTurnLabel.text = (currentPlayer.IsHumanPlayer) ? Localization.Get("YOUR_TURN") : Localization.Get("OPPONENT_TURN");
				}
				break;
			case GameMode.Multiplayer:
				PlayerTurnLabel.text = (currentPlayer.IsLocalHumanPlayer) ? Localization.Get("YOUR_TURN") : Localization.Get("OPPONENT_TURN");
				break;
			case GameMode.Tutorial:
				PlayerTurnLabel.text = (currentPlayer.IsLocalHumanPlayer) ? Localization.Get("YOUR_TURN") : Localization.Get("OPPONENT_TURN");
				break;
		}
	}

	private IEnumerator ShowRoundStartInfo()
	{
		while (_isAnimatingInfoLabel) yield return null;

		PlayerTurnLabel.text = string.Format(Localization.Get("ROUND_NR"), _game.CurrentRound);
		yield return StartCoroutine(ShowInfoLabel());
	}

	private IEnumerator ShowGameStartInfo()
	{
		while (_isAnimatingInfoLabel) yield return null;
		
		PlayerTurnLabel.text = string.Format("{0} vs. {1}", Game.Controller.Player1.Name, Game.Controller.Player2.Name);
		yield return StartCoroutine(ShowInfoLabel());

		yield return StartCoroutine(ShowRoundStartInfo());
	}

	/// <summary>
	/// In tutorial mode the label is only set to height 56. Otherwise it moves to local zero and
	/// grows to height 120 over 0.2 s, holds 1 s (plus 0.75 s with the options hidden in hot-seat
	/// games without flipping), then returns to its saved position at height 56. The flag is
	/// cleared 0.5 s later, so one banner takes 1.5 s, or 2.25 s in that hot-seat case.
	/// </summary>
	private IEnumerator ShowInfoLabel()
	{
		if (Game.GameMode == GameMode.Tutorial)
		{
			PlayerTurnLabel.height = 56;
			yield break;
		}

		_isAnimatingInfoLabel = true;
		
		PlayerTurnLabel.gameObject.Move(Vector3.zero, 0.2f, UITweener.Method.EaseIn);
		PlayerTurnLabel.TweenWidgetHeight(120, 0.2f, UITweener.Method.EaseIn);

		if (Game.IsCustomGameHumanVsHuman && !Game.FlipScreen)
		{
			TweenOptions.gameObject.SetActive(false);
			yield return new WaitForSeconds(0.75f);
			TweenOptions.gameObject.SetActive(true);
		}

		yield return new WaitForSeconds(1f);
		
		PlayerTurnLabel.gameObject.Move(_playerTurnLabelPosition, 0.2f, UITweener.Method.EaseOut);
		PlayerTurnLabel.TweenWidgetHeight(56, 0.2f, UITweener.Method.EaseIn);

		yield return new WaitForSeconds(0.5f);
		_isAnimatingInfoLabel = false;
	}

	/// <summary>
	/// Makes the HUD visible. Outside hot-seat games, the deck of the first local human player is
	/// loaded. RuneCastBegin is hooked here for both players, and OnDestroy unhooks it.
	/// </summary>
	private void OnGameStarted()
	{
		SetPanelAlphas(1f);

		if (!Game.IsCustomGameHumanVsHuman)
			Refresh(_game.Players.FirstOrDefault(p => p.IsLocalHumanPlayer));

		_game.Player1.RuneCastBegin += OnSpellCastBegin;
		_game.Player2.RuneCastBegin += OnSpellCastBegin;
	}

	private void OnCurrentRoundChanged(int round)
	{
	}

	/// <summary>
	/// Only stronghold kills react: the screen flashes white, and the attacker's owner is taken
	/// from AttackedBy, whether that is a Rune or a Creature. If that owner is the local human, a
	/// count such as "Camps neutralized 2/5" is shown, where the second number is the destroyed
	/// stronghold owner's LifeForceMax.
	/// </summary>
	private void OnUnitKilled(GameController gameController, GameUnit gameUnit)
	{
		if (gameUnit.Type == UnitType.Stronghold)
		{
			StartCoroutine(ScreenFlashSprite.Flash(Color.white, 0.08f, UITweener.Method.Linear));

			var rune = gameUnit.AttackedBy as Rune;
			var creature = gameUnit.AttackedBy as Creature;
			var player = rune != null ? rune.Owner : creature != null ? creature.Owner : null;
			if (player != null && player.IsLocalHumanPlayer)
			{
				var info = string.Format("Camps neutralized {0}/{1}", player.Stats.NumberOfDestroyedStrongholds, gameUnit.Owner.LifeForceMax);
				StartCoroutine(ShowCenterInfo(info));
			}
		}
	}

	/// <summary>
	/// Announces only spells cast by a non-local player and with Id above 0, using the localized
	/// name, or Name when the lookup comes back empty.
	/// </summary>
	private void OnSpellCastBegin(Rune spell, TileNode node)
	{
		if (!spell.Owner.IsLocalHumanPlayer && spell.Id > 0)
		{
			var spellName = Localization.Get(spell.LocalizedName);
			if (string.IsNullOrEmpty(spellName)) spellName = spell.Name;
			StartCoroutine(ShowCenterInfo(spellName));
		}
	}

	public void EndTurn(GameObject sender)
	{
		var player = _game.CurrentPlayer;
		// Only a local human may end the turn; selections are cleared first, so markers and ghosts
		// are gone before control passes to the next player.
		if (player.IsHumanPlayer && player.IsLocalPlayer)
		{
			SetSelectedUnitWidget(null);
			SetSelectedSpellWidget(null);
			_game.EndTurn();
		}
	}

	public void SurrenderGame()
	{
		_game.SurrenderGame();
	}

	public void ReturnToMenu()
	{
		Game.LoadMenu();
	}

	public void RestartGame()
	{
		_game.RestartGame();
	}

	public void ExitGame()
	{
		_game.ExitGame();
	}

	public void ToggleOptions()
	{
		// Each call flips the flag, then plays the tween forward to show the options or in reverse
		// to hide them.
		_isOptionsVisible = ! _isOptionsVisible;
		if (_isOptionsVisible)
		{
			TweenOptions.PlayForward();
		}
		else
		{
			TweenOptions.PlayReverse();
		}
	}
	
	public void OnMusicMuteToggleChanged()
	{
		if (! _isStarted) return;
		// UIToggle.current is the toggle that fired; checked means music on, so the mute flag is
		// its inverse.
		Game.MuteMusic = !UIToggle.current.value;
	}

	public void OnSFXMuteToggleChanged()
	{
		if (! _isStarted) return;
		Game.MuteSFX = !UIToggle.current.value;
	}

    public void On2DModeToggleChanged()
    {
        if (!_isStarted) return;
        // Unlike the mute flags, 2D mode is stored as the toggle value, not inverted.
        Game.Use2DMode = UIToggle.current.value;
    }

	/// <summary>
	/// When any widget is maximized, only the maximized ones refresh their highlight and the rest
	/// are dimmed to 0.5 brightness; with none maximized, every widget refreshes.
	/// </summary>
	private void UpdateUnitWidgetHighlights()
	{
		var unitWidgets = CreatureList.Table.GetComponentsInChildren<GUIUnitWidgetContainer>();
		if (unitWidgets != null)
		{
			var anyWidgetMaximized = unitWidgets.Any(w => w.IsMaximized);
			
			foreach (var unitWidget in unitWidgets)
			{
				if (! anyWidgetMaximized || unitWidget.IsMaximized)
				{
					unitWidget.RefreshHighlight();
				}
				else
				{
					unitWidget.gameObject.SetBrightness(0.5f);
				}
			}
		}
	}

	/// <summary>
	/// Matches by reference against each panel's Player and returns null when neither panel holds
	/// the player.
	/// </summary>
	private GUIPlayerPanel GetPlayerPanel(GamePlayer player)
	{
		if (Player1Panel.Player == player) return Player1Panel;
		if (Player2Panel.Player == player) return Player2Panel;
		return null;
	}

	/// <summary>
	/// Fades in over 0.2 s with a punch scale, holds 2 s, then starts a 0.5 s fade out; the label
	/// stays active at alpha 0 afterwards.
	/// </summary>
	private IEnumerator ShowCenterInfo(string info)
	{
		CenterInfoLabel.text = info;
		CenterInfoLabel.alpha = 0f;
		CenterInfoLabel.SetGameObjectActive(true);

		TweenAlpha.Begin(CenterInfoLabel.gameObject, 0.2f, 1f, 0f);
		iTween.PunchScale(CenterInfoLabel.gameObject, Vector3.one * 2, 1f);
		yield return new WaitForSeconds(2f);

		TweenAlpha.Begin(CenterInfoLabel.gameObject, 0.5f, 0f, 0f);
	}

	public void BTN_SelectUnitWidget()
	{
		// The container is found by searching upward from the clicked button through its parents.
		var unitWidget = UIButton.current.GetComponentInParent<GUIUnitWidgetContainer>();
		SetSelectedUnitWidget(unitWidget);
	}

	public void BTN_DeselectUnitWidget()
	{
		SetSelectedUnitWidget(null);
	}

	public void BTN_ShowUnitInfoWindow()
	{
        var unitWidget = UIButton.current.GetComponentInParent<GUIUnitWidgetContainer>();
        // The info window gets a callback that selects this widget.
        GUIUnitInfoWindow.Show(unitWidget.Unit, () => SetSelectedUnitWidget(unitWidget));
        
	}

	/// <summary>
	/// A first click selects the spell; clicking the already selected spell again opens its info
	/// window, whose callback passes the widget back to SetSelectedSpellWidget.
	/// </summary>
	public void BTN_SelectSpellWidget()
	{
		var spellWidget = UIButton.current.GetComponent<GUISpellWidget>();
		if (_selectedSpellWidget != spellWidget)
		{
			SetSelectedSpellWidget(spellWidget);
		}
		else
		{
			GUISpellInfoWindow.Show(spellWidget.Spell, () => SetSelectedSpellWidget(spellWidget));
		}
	}
}
