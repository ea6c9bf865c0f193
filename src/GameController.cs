using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GameController : MonoBehaviour
{
	const float TAP_TIME =  0.4f;

	#region Properties
	public int CurrentRound { get; private set; }
	public int StartingPlayerId { 
		get {
			return _startingPlayerId;
		} 
		set {
			if(value >= 1 && value <= 2)
				_startingPlayerId = value;
		} 
	}
	public GamePlayer[] Players { get; private set; }
	public GamePlayer Player1 { get { return Players.FirstOrDefault(p => p != null && p.PlayerSide == 1); } }
	public GamePlayer Player2 { get { return Players.FirstOrDefault(p => p != null && p.PlayerSide == 2); } }
	public GamePlayer CurrentPlayer {
		get { 
			return _currentPlayer;
		} 
		private set {
			if(_currentPlayer == value) return;
			if(_currentPlayer != null) _currentPlayer.OnTurnEnded();
			_currentPlayer = value;
			if(_currentPlayer != null) _currentPlayer.OnTurnStarted();
			if(CurrentPlayerChanged != null)
				CurrentPlayerChanged(_currentPlayer);
		} 
	}
	public GamePlayer CurrentEnemyPlayer { get { return Players.FirstOrDefault(p => p != CurrentPlayer); } }
	public GameUnit SelectedUnit { get; private set; }
	public Creature SelectedCreature { get; private set; }
	public TileNode SelectedMoveNode { get; private set; }
	public TileNode SelectedAttackNode { get; private set; }
	public TileNode SelectedSpawnNode { get; private set; }
	public bool IsGameStarted { get; private set; }
	public bool IsGamePaused { get; private set; }
	public bool IsGameEnded { get; private set; }
	public bool IsGameEnding { get; private set; }
	public bool IsTurnEnding { get; private set; }
	public bool IsGameSurrendered { get; private set; }
	public int NumTurnsUntilResourceShift { get { return _numTurnsUntilResourceShift; } }
	public float TurnTimeRemaining { get; private set; }
	public GameStats Stats { get { return _stats; } }

	public int PlayerWinScore = 10;
	public int CreatureKillScore = 1;
	public int StrongholdKillScore = 2;
	public int PowerPerRound = 10;
	public int PowerPerResource = 2;
	public int MaxPlayerCreatures = 6;
	public float EndGameWaitTime = 1f;
	public float EndGameTimeScale = 0.1f;
	public int MultiPlayerTurnTime = 90;

	public GUIRootBattleground UI;
	public GameUnitSelectionIndicator GameUnitSelectionIndicator;
	public Material MoveNodeMaterial;
	public Material MoveNodeSelectedMaterial;
	public Material AttackNodeMaterial;
	public Material AttackNodeWithUnitMaterial;
	public Material AttackNodeSelectedMaterial;
	public Material RuneCastNodeMaterial;
	public Material RuneCastSelectedNodeMaterial;
	public Material HealNodeMaterial;
	public Material AOENodeMaterial;
	public Material SpawnNodeMaterial;
	public Material SpawnNodeSelectedMaterial;
	public Material UnitNodeMaterial;
	public Material UnitNodeSpentMaterial;
	public HUDText UnitHUDTextPrefab;
	public Rune SpawnShield;

	public event System.Action<GamePlayer> CurrentPlayerChanged;
	public event System.Action<int> CurrentRoundChanged;
	public event System.Action<GamePlayer> GameEnded;
	public event System.Action GameStarted;
	public event System.Action<GameController,GameUnit> UnitSpawned;
	public event System.Action<GameController,GameUnit> UnitKilled;

	public GameObject PowerTilePrefab;
	public Material PowerTileFriendMaterial;
	public Material PowerTileNeutralMaterial;
	public Material PowerTileEnemyMaterial;

	public CameraController CameraController;
	public ScreenRaycaster ScreenRaycaster;

	public Renderer IngamePortraitHero1;
	public Renderer IngamePortraitHero2;

	public bool IsTutorial { get; private set; }
	public bool IsInputLocked { get; set; }
	public bool IsStarted { get; private set; }

	private int _startingPlayerId = 2;
	private int _numTurnsUntilResourceShift = 5;
	#endregion

	#region Private fields
	private MapNav _map;
	private GamePlayer _currentPlayer;
	private List<TileNode> _validRuneCastNodes;
	private TileNode _runeCastNode;
	private bool _ignoreNextTap = false;
	private GameStats _stats;
	private ActionType _actionType;
	private List<TileNode> _creatureMoveNodes;
	private List<TileNode> _creatureAttackNodes;
	private ResourceGrid _currentResourceGrid;
	private float _applicationPauseTime;
	private TileNode _currentTapActionNode;
#endregion

	#region MonoBehaviour
	public void Awake ()
	{
		if(!Game.IsInitialized) Game.Init();
		_stats = new GameStats();
		Players = new GamePlayer[2];
		MultiPlayerTurnTime = 90;
	}
	
	public IEnumerator Start ()
	{
		while(UI == null) {
			UI = FindObjectOfType<GUIRootBattleground>();
			yield return null;
		}

		var cameras = new List<Camera>(ScreenRaycaster.Cameras);
		cameras.Add(Camera.main);
		ScreenRaycaster.Cameras = cameras.ToArray();

		_map = FindObjectOfType<MapNav>();
		_map.ShowAllTileNodes(true);

		if(GameUnitSelectionIndicator != null && !GameUnitSelectionIndicator.gameObject.activeInHierarchy) {
			GameUnitSelectionIndicator = Instantiate(GameUnitSelectionIndicator) as GameUnitSelectionIndicator;
		}

		if(Game.Battleground != null) LoadBattleground(Game.Battleground);
		if(Game.GameMode == GameMode.Tutorial) Application.LoadLevelAdditive("Tutorial"); // Load tutorial
		
		IsStarted = true;
	}

	private Coroutine _cameraAnimationGameStartedRoutine;
	public void StartGame ()
	{
		if(IsGameStarted) return;
		
		Game.MusicPlayer.Play(Game.Battleground.Music, 2f);
		Game.AmbiencePlayer.Play(Game.Battleground.Ambience, 2f);

		IsTutorial = (Game.GameMode == GameMode.Tutorial);

		var player1 = CreatePlayer(1, !Game.IsPlayer1Human);
		var player2 = CreatePlayer(2, !Game.IsPlayer2Human);
		Players[0] = player1;
		Players[1] = player2;

		_currentPlayer = Players[StartingPlayerId-1];
		CurrentRound = 1;
		TurnTimeRemaining = MultiPlayerTurnTime;
		
		if(Game.GameMode != GameMode.Tutorial) // Always start tutorial without strongholds
			SpawnStrongholds();

		UpdateCreatures();

		_cameraAnimationGameStartedRoutine = StartCoroutine(OnGameStartedCameraAnimation());
	}
	
	public void PauseGame ()
	{
		if(IsGamePaused) return; // Already paused

		IsGamePaused = true;

		if(Game.GameMode != GameMode.Multiplayer)
			Time.timeScale = 0f;
	}

	public void ResumeGame ()
	{
		if(!IsGamePaused) return; // Not paused

		IsGamePaused = false;
		Time.timeScale = 1f;
	}

	public void SurrenderGame ()
	{
		if(Game.GameMode == GameMode.Multiplayer) {
			Game.Network.LeaveGame();
		}
		
		Time.timeScale = 1f;
		GamePlayer winner = null;
		switch(Game.GameMode) {
			case GameMode.SinglePlayerCampaign:
				winner = Players.FirstOrDefault(p => p != null && !p.IsHumanPlayer);
				break;
			case GameMode.CustomGame:
				if(Game.IsCustomGameHumanVsHuman || Game.IsCustomGameAiVsAi)
					winner = ((CurrentPlayer == Player1) ? Player2 : Player1);
				else
					winner = Players.FirstOrDefault(p => p != null && !p.IsHumanPlayer);
				break;
			case GameMode.Multiplayer:
				winner = Players.FirstOrDefault(p => p != null && !p.IsLocalPlayer);
				break;
		}
				
		IsGameSurrendered = true;
		EndGame(winner);
	}
	
	public void RestartGame ()
	{
		Game.LoadBattleground(Game.Battleground);
	}

	public void ExitGame ()
	{
		if(IsGameStarted) {
			if(Game.GameMode == GameMode.Tutorial) {
				GUIMessageDialog.Show(
					Localization.Get("QUIT_TUTORIAL_HEADER"), 
					Localization.Get("QUIT_TUTORIAL_BODY"), 
					Localization.Get("GENERIC_YES").ToUpper(), 
					Localization.Get("GENERIC_NO").ToUpper(),
					Game.LoadMenu);
			} else {
				GUIMessageDialog.Show(
					Localization.Get("SURRENDER_GAME_HEADER"), 
					Localization.Get("SURRENDER_GAME_BODY"), 
					Localization.Get("GENERIC_YES").ToUpper(), 
					Localization.Get("SURRENDER_GAME_NO").ToUpper(),
					SurrenderGame);
			}
		} else {
			Game.LoadMenu();
		}
	}
	
	public void SetSelectedUnit (GameUnit unit)
	{
		if(SelectedUnit == unit || IsInputLocked) return;
		
		UnitGhostManager.Instance.HideGhost(SelectedCreature);
		ResetTileNodeMarkers();
		
		SelectedUnit = unit;
		if(SelectedUnit != null) {
			UI.SetSelectedUnitWidget(null);
			UI.SetSelectedSpellWidget(null);

			if(GameUnitSelectionIndicator != null) {
				GameUnitSelectionIndicator.Target = SelectedUnit.transform;
			}
		} else {
			if(GameUnitSelectionIndicator != null) {
				GameUnitSelectionIndicator.Target = null;
			}
		}
		
		SelectedCreature = SelectedUnit as Creature;
		
		if(SelectedCreature != null) {
			UI.HighlightUnitWidget(SelectedCreature);
		} else {
			UI.HighlightUnitWidget(null);
			
			_creatureMoveNodes = null;
			_creatureAttackNodes = null;
		}
		
		ResetCreatureActionNodes();
	}
	
	public void EndTurn ()
	{
		if(!IsGameStarted || IsGameEnded || IsGameEnding) return;
		
		if(!IsTurnEnding) {
			if(Game.GameMode == GameMode.Multiplayer && CurrentPlayer.IsLocalPlayer) {
				Game.Network.Send(PacketType.EndTurn);
			}
			StartCoroutine(EndTurnRoutine());
		}
	}

	public void ResetTileNodeMarkers ()
	{
		if(_map == null) return;
		
		_map.ResetTileNodeMarkers();
		_map.ShowTileNodeMarkers(false);
	}
	
	public void ShowValidSpawnNodes (Creature creature)
	{
		if(CurrentPlayer.NumberOfCreatures >= MaxPlayerCreatures) {
			return;
		}

		List<TileNode> nodes = CurrentPlayer.GetValidSpawnNodes(creature);
		foreach(TileNode node in nodes) {
			node.SetMarkerMaterial(node == SelectedSpawnNode ? SpawnNodeSelectedMaterial : SpawnNodeMaterial);
			node.Show();
		}
	}
	
	public void ShowCurrentRuneCastNodes ()
	{
		ResetTileNodeMarkers();
		
		if(_validRuneCastNodes != null) {
			foreach(TileNode node in _validRuneCastNodes) {
				node.SetMarkerMaterial(RuneCastNodeMaterial);
				node.Show();
			}
		}
		
		if(_runeCastNode != null) {
			_runeCastNode.SetMarkerMaterial(RuneCastSelectedNodeMaterial);
		}
	}
	
	public void ShowValidCastNodes (Rune rune)
	{
		if(rune == null) {
			return;
		}
		
		_validRuneCastNodes = rune.GetValidCastNodes();
		
		if(_validRuneCastNodes != null) {
			foreach(TileNode node in _validRuneCastNodes) {
				node.SetMarkerMaterial(RuneCastNodeMaterial);
				node.Show();
			}
		}
	}
	
	public void SpawnUnit (GameUnit prefab, GamePlayer player, TileNode node)
	{
		GameUnit unit = player.SpawnUnit(prefab, node, OnUnitEvent);
		
		if(unit != null) {
			if(HUDRoot.go != null) {
				GameObject go = NGUITools.AddChild(HUDRoot.go, UnitHUDTextPrefab.gameObject);
				UIFollowTarget hudFollow = go.AddComponent<UIFollowTarget>();
				hudFollow.target = unit.transform;
				hudFollow.gameCamera = Camera.main;
				hudFollow.uiCamera = UI.GetComponentInChildren<Camera>();
				
				unit.HUDText = go.GetComponent<HUDText>();
			
				if(unit is Creature) {
					SpawnShield.Owner = CurrentPlayer;
					SpawnShield.Cast(node);
					
					// Fix shadows
					SkinnedMeshRenderer[] meshRenderers = unit.GetComponentsInChildren<SkinnedMeshRenderer>();
					foreach(SkinnedMeshRenderer meshRenderer in meshRenderers) {
						meshRenderer.castShadows = true;
					}
				}
			}
		}
		
		UpdateCreatures();
		
		if(UnitSpawned != null && unit != null)
			UnitSpawned(this, unit);
		
		SelectedSpawnNode = null;
	}
	
	public void AttackWithCreature (Creature creature, AttackData attackData)
	{
		if(creature == null || attackData == null) return;
		StartCoroutine(AttackWithCreatureRoutine(creature, attackData));
	}
	
	public void AttackWithCreature (Creature creature, TileNode target, TileNode fromNode)
	{
		if(creature == null || target == null) return;
		StartCoroutine(AttackWithCreatureRoutine(creature, target, fromNode));
	}
	
	public void AttackWithCreature (Creature creature, GameUnit target, TileNode fromNode)
	{
		if(creature == null || target == null) return;
		AttackWithCreature(creature, target.Node, fromNode);
	}
	
	public void AttackWithCreature (Creature creature, GameUnit target)
	{
		if(creature == null || target == null) return;
		AttackWithCreature(creature, target.Node, creature.GetAttackFromNode(target.Node));
	}
	
	public void MoveCreature (Creature creature, TileNode target)
	{
		if(creature == null || target == null) return;
		StartCoroutine(MoveCreatureRoutine(creature, target));
	}

	public void ResetCreatureActionNodes ()
	{
		SelectedMoveNode = null;
		SelectedAttackNode = null;
		_creatureMoveNodes = SelectedCreature ? new List<TileNode>(SelectedCreature.MoveNodes) : null;
		_creatureAttackNodes = SelectedCreature ? new List<TileNode>(SelectedCreature.AttackNodes) : null;

		ShowCreatureActionNodes();

		if(UI != null) {
			UI.HideActionIndicator();
		}

		_actionType = ActionType.Invalid;
	}
	
	public void UpdateCreatures ()
	{
		foreach(GamePlayer player in Players) {
			foreach(Creature creature in player.Creatures) {
				if(creature == null || creature.IsKilled) continue;
				creature.UpdateNodes();
			}
		}
		
		ResetCreatureActionNodes();
		
		foreach(Creature creature in CurrentPlayer.Creatures) {
			creature.UpdateSpentState();
		}
	}
	
	public bool IsActionsRunning ()
	{
		return CurrentPlayer != null && 
			(CurrentPlayer.Creatures.Any(c => c.IsMoving || c.IsAttacking || c.IsRotating) || CurrentPlayer.IsCasting || SpawnShield.IsCasting);
	}
	
	public void OnControlledByPlayerChanged (TileNode node)
	{
		if(node == null) return;
		
		if(node.IsResourceTile()) {
			Material wantedMaterial;
			if(node.ControlledByPlayer == null)
				wantedMaterial = PowerTileNeutralMaterial;
			else if((CurrentPlayer.IsLocalHumanPlayer && !Game.IsCustomGameHumanVsHuman) || (CurrentPlayer.PlayerID == 1 && Game.IsCustomGameHumanVsHuman))
				wantedMaterial = PowerTileFriendMaterial;
			else
				wantedMaterial = PowerTileEnemyMaterial;
			
			Transform power = node.transform.FindChild("resource");
			MeshRenderer powerRenderer = power.GetComponentInChildren<MeshRenderer>();
			powerRenderer.material = wantedMaterial;

			foreach(GamePlayer player in Players) {
				int wantedPower = PowerPerRound + (_map.nodes.Count(n => n.ControlledByPlayer == player) * PowerPerResource);
				player.MaxPower = wantedPower;
			}

		} else if(node.ControlledByPlayer != null) {
			node.TileTypesMask |= (node.ControlledByPlayer.PlayerSide == 1) ? TileNode.TileTypes.Player1 : TileNode.TileTypes.Player2;
		} else {
			node.TileTypesMask &= ~TileNode.TileTypes.Player1;
			node.TileTypesMask &= ~TileNode.TileTypes.Player2;
		}
	}

	public void On2DModeChanged (bool use2DMode)
	{
		if(!IsGameStarted) return;
		Enable2DMode(use2DMode);
	}
	#endregion
	
	
	#region Private methods
	private IEnumerator EndTurnRoutine ()
	{
		CameraController.WantedDistance = CameraController.StartDistance;
		UI.EndingTurnLabel.enabled = true;
		PlaySoundTrigger.PlaySoundEvent("UI_EndTurn");

		if(CurrentPlayerChanged != null)
			CurrentPlayerChanged(null);

		ResetTileNodeMarkers();
		SetSelectedUnit(null);
		
		IsTurnEnding = true;
		while(IsActionsRunning()) {
			yield return null;
		}
		IsTurnEnding = false;
		UI.EndingTurnLabel.enabled = false;

		if(Game.GameMode == GameMode.CustomGame && Game.RandomizeResourceTiles) {
			if(_numTurnsUntilResourceShift <= 0) {
				SetResourceGrid(GetRandomResourceGrid());
				_numTurnsUntilResourceShift = Random.Range(5, 7);
			}
			_numTurnsUntilResourceShift--;
		}

		TurnTimeRemaining = MultiPlayerTurnTime;

		if(CurrentPlayer.PlayerID == StartingPlayerId) {
			CurrentPlayer = Players.FirstOrDefault(p => p != CurrentPlayer);
		}
		else {
			EndRound();
		}

		if(Game.IsCustomGameHumanVsHuman) {
			bool flipMap = CurrentPlayer != null && CurrentPlayer.PlayerID != StartingPlayerId && Game.FlipScreen;
			if(flipMap != _map.IsFlipped) {
				_map.Flip();
				
				for(int i = 0; i < Players.Length; i++) {
					var player = Players[i];
					foreach(var unit in player.Units) {
						unit.Reset();
					}
				}
			}

			if(Game.FlipScreen) {
				if(Screen.orientation != ScreenOrientation.LandscapeRight) {
					Screen.orientation = ScreenOrientation.LandscapeRight;
				} else {
					Screen.orientation = ScreenOrientation.LandscapeLeft;
				}

				yield return null;
				yield return null;
				Screen.orientation = ScreenOrientation.AutoRotation;
			}
		}

		UpdateCreatures();
		UpdateControlledResources();

		foreach(var player in Players) {
			player.Power = player.MaxPower;
		}

		if(CurrentPlayer != null && CurrentPlayer.IsLocalHumanPlayer) {
			ShowUnitNodes();
		}
	}

	private void ShowUnitNodes ()
	{
		foreach(Creature creature in CurrentPlayer.Creatures) {
			creature.Node.SetMarkerMaterial(creature.IsSpent ? UnitNodeSpentMaterial : UnitNodeMaterial);
			creature.Node.Show();
		}
	}
	
	private IEnumerator AttackWithCreatureRoutine (Creature creature, AttackData attackData)
	{
		ResetTileNodeMarkers();

		if(attackData.FromNode != null) {
			ShowMovePathTo(creature, attackData.FromNode);
		}

		attackData.Target.Node.SetMarkerMaterial(AttackNodeSelectedMaterial);
		attackData.Target.Node.ShowMarker(true);

		// Wait until casting is done
		while(creature.Owner.IsCasting) {
			yield return null;
		}

		if(attackData.Target.IsKilled) {
			ResetTileNodeMarkers();
			yield break;
		}
		
		bool success = creature.Attack(attackData);

		if(success && Game.GameMode == GameMode.Multiplayer && creature.Owner.IsLocalPlayer) {
			byte[] attackPacket = GetAttackDataPacket(creature, creature.AttackData);
			GameNetworkPacket packet = new GameNetworkPacket(PacketType.AttackWithCreature, attackPacket);
			Game.Network.Send(packet);
		}
	}
	
	private IEnumerator AttackWithCreatureRoutine (Creature creature, TileNode target, TileNode fromNode)
	{
		ResetTileNodeMarkers();

		if(fromNode != null) {
			ShowMovePathTo(creature, fromNode);
		}

		target.SetMarkerMaterial(AttackNodeSelectedMaterial);
		target.ShowMarker(true);

		// Wait until casting is done
		while(creature.Owner.IsCasting) {
			yield return null;
		}

		if(!target.Units.Any()) {
			ResetTileNodeMarkers();
			yield break;
		}
		
		bool success = creature.Attack(target, fromNode);

		if(success && Game.GameMode == GameMode.Multiplayer && creature.Owner.IsLocalPlayer) {
			byte[] attackPacket = GetAttackDataPacket(creature, creature.AttackData);
			GameNetworkPacket packet = new GameNetworkPacket(PacketType.AttackWithCreature, attackPacket);
			Game.Network.Send(packet);
		}
	}
	
	private void EndRound ()
	{
		Stats.RoundsPlayed++;
		
		CurrentRound++;

		if(CurrentRoundChanged != null) {
			CurrentRoundChanged(CurrentRound);
		}
		
		CurrentPlayer = Players[StartingPlayerId-1];
	}

	public void ShowCreatureActionNodes ()
	{
		ResetTileNodeMarkers();

		if(CurrentPlayer != null && CurrentPlayer.IsLocalHumanPlayer) {
			ShowUnitNodes();
		}

		if(_creatureAttackNodes != null) {
			foreach(TileNode node in _creatureAttackNodes) {
				if(node.Units.Any()) { // Show either AttackWithUnit (for enemies) or Heal (for friends) material
					GameUnit unit = node.Units.FirstOrDefault() as GameUnit;
					
					if(unit != null) {
						var player = SelectedCreature ? SelectedCreature.Owner : CurrentPlayer;
						if(unit.Owner == player) {
							node.SetMarkerMaterial(HealNodeMaterial);
						} else {
							node.SetMarkerMaterial(AttackNodeWithUnitMaterial);
						}
					}
				} else {
					node.SetMarkerMaterial(AttackNodeMaterial);
				}
				
				node.Show();
			} 
		}
		
		if(_creatureMoveNodes != null) {
			foreach(TileNode node in _creatureMoveNodes) {
				node.SetMarkerMaterial(MoveNodeMaterial);
				node.Show(true);
			}
		}
	}
	
	private void ShowMovePath (IEnumerable<TileNode> path)
	{
		if(path != null) {
			foreach(TileNode node in path) {
				node.SetMarkerMaterial(MoveNodeSelectedMaterial);
				node.ShowMarker(true);
			}
		}
	}
	
	public void ShowMovePathTo (Creature creature, TileNode node)
	{
		List<TileNode> path = creature.GetPathTo(node);
		ShowMovePath(path);
	}

	private void ShowAOE (Creature creature, TileNode fromNode, TileNode attackNode)
	{
		if(!creature.HasAOE) return;
		List<TileNode> nodes = creature.GetAOENodes(fromNode, attackNode);
		if(nodes != null && nodes.Any()) {
			foreach(TileNode node in nodes) {
				node.SetMarkerMaterial(AOENodeMaterial);
				node.ShowMarker(true);
			}
		}
	}
	
	private int GetKillScore (GameUnit unit)
	{
		if(unit is Stronghold) return StrongholdKillScore;
		return CreatureKillScore;
	}
	
	public void EndGame (GamePlayer winner)
	{
		// Restore device idle timeout
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		
		if(!IsGameStarted) Debug.LogWarning("Ending game before it's started.");
		if(IsGameEnded) {
			Debug.LogWarning("Game already ended.");
			return;
		}
		
		Stats.Winner = winner;
		Stats.Loser = Players.First(p => p != winner);
		IsGameStarted = false;
		IsGameEnded = true;

		if(Game.GameMode == GameMode.SinglePlayerCampaign && winner.IsHumanPlayer) {
			Game.Campaign.OnNodeCompleted(Game.CampaignNode, Stats);

			#if UNITY_IPHONE || UNITY_ANDROID
			if(CompetitionManager.IsLoggedIn) {
				CompetitionManager.CheckAndUpdateCompetitions();
			}
			#endif
		}
		
		Application.LoadLevelAdditive("UI-BattleReport");

		if(GameEnded != null) {
			GameEnded(winner);
		}
		
		Achievements.OnGameEnded(this, winner);

		if(Game.GameMode == GameMode.Multiplayer) {
			Game.Network.LeaveGame();
		}
	}
	
	public void OnDestroy ()
	{
		Time.timeScale = 1f;
	}
	
	private void CalculateMaxRavenPower (GamePlayer player)
	{
		int resources = player.Units.Count(u => u.Node.IsResourceTile()) * PowerPerResource;
		player.MaxPower = PowerPerRound + resources;
	}
	
	private GamePlayer CreatePlayer (int playerID, bool isAI)
	{
		GamePlayer player = new GameObject(string.Format("Player {0}", playerID), isAI ? typeof(AIPlayer) : typeof(GamePlayer)).GetComponent<GamePlayer>();
		player.PlayerID = playerID;
		player.MaxPower = PowerPerRound;
		player.Power = PowerPerRound;
		player.Map = _map;
		player.NetworkPlayer = Game.Network.GetPlayer(playerID);
		player.LifeForceMax = (Game.CampaignNode != null) ? Game.CampaignNode.LifeForce : PlayerWinScore;
		player.LifeForce = player.LifeForceMax;

		Warlord warlord;

		if(Game.GameMode == GameMode.Multiplayer) {
			warlord = player.IsLocalPlayer ? Game.Player1Warlord : Game.Player2Warlord;
		} else {
			warlord = (playerID == 1) ? Game.Player1Warlord : Game.Player2Warlord;
		
			if(warlord == null)
				warlord = Game.Warlords[Random.Range(0, Game.Warlords.Count)];
		}

		player.Warlord = warlord;

		Rune[] runes = new Rune[] { GetRandomSpell(warlord), null };
		runes[1] = GetRandomSpell(warlord, runes[0]);
		
		foreach(Rune rune in runes) {
			if(rune == null) continue;
			AddSpell(player, rune);
		}

		if(Game.CampaignNode != null) {
			player.CreatureDeck = new List<Creature>(Game.CampaignNode.GetCreatureDeck(playerID));
		} else {
			player.CreatureDeck = new List<Creature>(warlord.Creatures);
		}

		player.RuneCastEnd += OnRuneCastEnd;
		
		return player;
	}

	private void CreateResourceTileEffects ()
	{
		foreach(TileNode node in _map.nodes) {
			if(!node.IsResourceTile()) {
				if(Game.GameMode == GameMode.CustomGame && Game.RandomizeResourceTiles) {
					for(int i = node.transform.childCount-1; i >= 0; i--) {
					var child = node.transform.GetChild(i);
						if(child != null && child.name == "resource") {
							Destroy(child.gameObject);
						}
					}
				}
				continue;
			}

			bool found = false;
			for(int i = node.transform.childCount-1; i >= 0; i--) {
				var child = node.transform.GetChild(i);
				if(child != null && child.name == "resource") {
					found = true;
					break;
				}
			}
			if(!found) {
				GameObject resource = Instantiate(PowerTilePrefab, node.transform.position, Quaternion.identity) as GameObject;
				if(resource != null) {
					resource.transform.parent = node.transform;
					resource.transform.localScale = Vector3.one;
					resource.name = "resource";
				}
			}
		}
	}

	private void SpawnStrongholds ()
	{
		for(int i = 0; i < 2; i ++)
			SpawnStrongholds(i);
	}

	private void SpawnStrongholds (int playerIndex)
	{
		GamePlayer player = Players[playerIndex];
		var nodes = player.GetStartNodes(1);
		foreach(TileNode node in nodes) {
			SpawnUnit(player.Warlord.Stronghold, player, node);
			node.ShowMarker(false);
		}
	}
	
	private IEnumerator SpawnStrongholdsDelayed (int playerIndex, float delay = 0.1f, bool reverse = false)
	{
		GamePlayer player = Players[playerIndex];
		var nodes = player.GetStartNodes(1);
		if(reverse) nodes.Reverse();
		foreach(TileNode node in nodes) {
			SpawnUnit(player.Warlord.Stronghold, player, node);
			node.ShowMarker(false);
			if(delay > 0f) yield return new WaitForSeconds(delay);
		}
	}

	private IEnumerator EndGameRoutine (GamePlayer winner, GameUnit dyingUnit)
	{
		if(IsGameEnding) yield break;

		IsGameEnding = true;

		Player1.StopAllCoroutines();
		Player1.enabled = false;
		Player2.StopAllCoroutines();
		Player2.enabled = false;

		Time.timeScale = EndGameTimeScale;
		while(!dyingUnit.IsDead) {
			yield return null;
		}
		Time.timeScale = 1f;

		yield return new WaitForSeconds(EndGameWaitTime);

		IsGameEnding = false;

		EndGame(winner);
	}

	private bool IsUIObject (GameObject obj)
	{
		return obj != null && obj.layer == LayerMask.NameToLayer("UI");
	}
	
	private void LoadBattleground (Battleground battleground)
	{
		// Set starting player
		switch(Game.GameMode) {
		case GameMode.SinglePlayerCampaign:
			StartingPlayerId = Game.CampaignNode.StartingPlayerId;
			break;
		case GameMode.CustomGame:
			if(!Game.IsCustomGameHumanVsHuman)
				StartingPlayerId = Random.Range(1, 3);
			else
				StartingPlayerId = 1;
			_numTurnsUntilResourceShift = Random.Range(5, 7);
			break;
		case GameMode.Tutorial:
			StartingPlayerId = 1;
			break;
	}

		if(Game.GameMode == GameMode.SinglePlayerCampaign) {
			SetResourceGrid(battleground.ResourceGrid);
		} else {
			SetResourceGrid(Game.ResourceGrid);
		}
	}

	private ResourceGrid GetRandomResourceGrid ()
	{
		var grids = Resources.LoadAll("Resource grids", typeof(ResourceGrid));
		ResourceGrid grid = null;

		if(grids.Length > 1) {
			while(grid == null || grid == _currentResourceGrid) {
				grid = grids[Random.Range(0, grids.Length)] as ResourceGrid;
			}
		}

		if(grid == null) {
			// Load default resource grid
			grid = Resources.Load("Resource grids/default", typeof(ResourceGrid)) as ResourceGrid;
		}

		return grid;
	}

	private void SetResourceGrid (ResourceGrid resourceGrid)
	{
		foreach(var node in _map.nodes) {
			if(resourceGrid != null && resourceGrid.ResourceTiles.Contains(node.Idx)) {
				node.TileTypesMask = TileNode.TileTypes.Normal | TileNode.TileTypes.Resource; // Resource tile
			} else {
				node.TileTypesMask = TileNode.TileTypes.Normal; // Normal walkable tile
			}
		}

		_currentResourceGrid = resourceGrid;
		CreateResourceTileEffects();
	}
	#endregion
	
	#region Coroutines
	private byte[] GetAttackDataPacket(Creature creature, AttackData attackData)
	{
		int creatureIndex = creature.Owner.Creatures.IndexOf(creature);
		return new byte[] { (byte)creatureIndex, (byte)attackData.Target.Node.Idx, (byte)attackData.FromNode.Idx, (byte)attackData.Damage, (byte)(attackData.Stun ? 1 : 0), (byte)(attackData.IsBackstab ? 1 : 0) };
	}

	private IEnumerator MoveCreatureRoutine (Creature creature, TileNode target)
	{
		while(creature.IsMoving || creature.IsAttacking || creature.Owner.IsCasting) {
			yield return null;
		}
		
		List<TileNode> path = creature.GetPathTo(target);
		
		bool success = creature.MoveTo(target);

		if(success) {
			ResetTileNodeMarkers();
			ShowMovePath(path);

			if(Game.GameMode == GameMode.Multiplayer && creature.Owner.IsLocalPlayer) {
				int creatureIndex = creature.Owner.Creatures.IndexOf(creature);
				GameNetworkPacket packet = new GameNetworkPacket(PacketType.MoveCreature);
				packet.Write((byte)creatureIndex);
				packet.Write((byte)target.Idx);
				Game.Network.Send(packet);
			}
		}
	}

	private void ShowResourceTileControlledEffect (GameUnit unit, bool showHUDText = false)
	{
		if(unit == null) return;

		if(showHUDText) {
			unit.HUDText.Add("+2", Color.magenta, 0f);
		}
	}

	private void UpdateControlledResources ()
	{
		foreach(Creature creature in CurrentPlayer.Creatures) {
			var node = creature.Node;
			if(node.IsResourceTile() && node.ControlledByPlayer != CurrentPlayer) {
				// Increase power
				if(node.ControlledByPlayer == CurrentEnemyPlayer) {
					node.ControlledByPlayer = null; // Remove control
				} else {
					node.ControlledByPlayer = CurrentPlayer; // Get control
				}

				OnControlledByPlayerChanged(node);

				ShowResourceTileControlledEffect(creature, node.ControlledByPlayer == CurrentPlayer);
			}
		}
	}
	#endregion

	#region Tapping
	private void SetTapActionNode (TileNode node)
	{
		if(_currentTapActionNode == node) return;
		if(_currentTapActionNode != null) _currentTapActionNode.OnHover(false);

		_currentTapActionNode = node;

		if(_currentTapActionNode != null) _currentTapActionNode.OnHover(true);
	}

	private bool IsTapActionNode (TileNode node)
	{
		return _currentTapActionNode == node;
	}

	private bool IsTap (FingerUpEvent e)
	{
		return e.TimeHeldDown < TAP_TIME;
	}
	#endregion

	#region Event listeners

	private void OnGameStarted ()
	{
		_cameraAnimationGameStartedRoutine = null;
		Transform cameraTransform = CameraController.CameraTransform;
		iTween.Stop(cameraTransform.gameObject);

		IngamePortraitHero1.SetGameObjectActive(false);
		IngamePortraitHero2.SetGameObjectActive(false);

		Camera uiCamera = UI.GetComponentInChildren<Camera>();
		uiCamera.enabled = true;
		cameraTransform.camera.fieldOfView = 40f;

		CameraController.WantedDistance = CameraController.StartDistance;
		CameraController.enabled = true;
		CameraController.InputEnabled = true;

		CameraFade cameraFade = cameraTransform.gameObject.GetComponent<CameraFade>();
		if(cameraFade != null) {
			cameraFade.StartFade(Color.clear, 1f);
			Destroy(cameraFade, 1f);
		}

		Enable2DMode(Game.Use2DMode);

		IsGameStarted = true;
		if(GameStarted != null) GameStarted();
		Achievements.OnGameStarted(this);
		
		_currentPlayer.OnTurnStarted();
		if(CurrentPlayerChanged != null) {
			CurrentPlayerChanged(CurrentPlayer);
		}
		
		// Disable device idle timeout
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	private IEnumerator OnGameStartedCameraAnimation ()
	{
		Enable2DMode(false);

		IngamePortraitHero1.material.mainTexture = Player1.Warlord.AvatarImageIngame.Texture2D;
		IngamePortraitHero2.material.mainTexture = Player2.Warlord.AvatarImageIngame.Texture2D;
		IngamePortraitHero1.transform.localScale = Vector3.one * 1.3f;
		IngamePortraitHero2.transform.localScale = Vector3.one * 1.3f;
		IngamePortraitHero1.SetGameObjectActive(false);
		IngamePortraitHero2.SetGameObjectActive(false);

		Camera uiCamera = UI.GetComponentInChildren<Camera>();
		uiCamera.enabled = false;
		
		CameraController.InputEnabled = false;
		CameraController.enabled = false;
		CameraController.WantedDistance = CameraController.MaxDistance;
		CameraController.Distance = CameraController.MaxDistance;
		CameraController.LateUpdate();
		
		Transform cameraTransform = CameraController.CameraTransform;
		cameraTransform.camera.fieldOfView = 60f;
		cameraTransform.position = new Vector3(8f, 1f, 0f);
		cameraTransform.rotation = Quaternion.Euler(10f, -90f, 0f);

		CameraFade cameraFade = cameraTransform.gameObject.AddComponent<CameraFade>();

		Hashtable cameraTweenOptions = new Hashtable();
		cameraTweenOptions["position"] = new Vector3(0f, 1f, 0f);
		cameraTweenOptions["time"] = 4f;
		cameraTweenOptions["easetype"] = iTween.EaseType.linear;
		iTween.MoveTo(cameraTransform.gameObject, cameraTweenOptions);
		yield return new WaitForSeconds(2f);

		cameraFade.StartFade(Color.black, 2f);
		yield return new WaitForSeconds(1f);

		cameraFade.StartFade(Color.clear, 1f);
		iTween.Stop(cameraTransform.gameObject);

		IngamePortraitHero1.SetGameObjectActive(true);
		iTween.ScaleTo(IngamePortraitHero1.gameObject, Vector3.one * 2.6f, 20f);
		cameraTransform.position = new Vector3(0f, 1f, 0f);
		cameraTransform.rotation = Quaternion.Euler(-6.5f, 180f, 0f);
		
		cameraTweenOptions = new Hashtable();
		cameraTweenOptions["position"] = new Vector3(0f, 1f, -1f);
		cameraTweenOptions["time"] = 3f;
		cameraTweenOptions["easetype"] = iTween.EaseType.linear;
		iTween.MoveTo(cameraTransform.gameObject, cameraTweenOptions);
		yield return new WaitForSeconds(2f);

		cameraFade.StartFade(Color.black, 2f);
		yield return new WaitForSeconds(1f);
		
		cameraFade.StartFade(Color.clear, 1f);
		iTween.Stop(cameraTransform.gameObject);

		IngamePortraitHero2.SetGameObjectActive(true);
		iTween.ScaleTo(IngamePortraitHero2.gameObject, Vector3.one * 2.6f, 20f);
		cameraTransform.position = new Vector3(0f, 1f, 0f);
		cameraTransform.rotation = Quaternion.Euler(-6.5f, 0f, 0f);
		
		cameraTweenOptions = new Hashtable();
		cameraTweenOptions["position"] = new Vector3(0f, 1f, 1f);
		cameraTweenOptions["time"] = 3f;
		cameraTweenOptions["easetype"] = iTween.EaseType.linear;
		iTween.MoveTo(cameraTransform.gameObject, cameraTweenOptions);
		yield return new WaitForSeconds(2f);

		cameraFade.StartFade(Color.black, 2f);
		yield return new WaitForSeconds(1f);

		OnGameStarted();
	}

	public void Update ()
	{
		if(IsGameStarted && !IsGameEnded) {
			_stats.TimePlayed += Time.deltaTime;
			
			switch(Game.GameMode) {
			case GameMode.Multiplayer:
				TurnTimeRemaining -= Time.deltaTime;
				if(CurrentPlayer.IsLocalPlayer && TurnTimeRemaining < 0f) {
					EndTurn();
				}
				else if(!CurrentPlayer.IsLocalPlayer && TurnTimeRemaining < -3f && !IsTurnEnding) {
					GamePlayer localPlayer = Players.FirstOrDefault(p => p.IsLocalPlayer);
					EndGame(localPlayer);
					GUINativeDialog.Show(Localization.Get("PLAYER_DISCONNECTED_HEADER"), string.Format(Localization.Get("PLAYER_DISCONNECTED_BODY")));
				}
				break;
			}
		}

		if(_cameraAnimationGameStartedRoutine != null && Input.anyKeyDown) { // Stop start game animation
			StopCoroutine(_cameraAnimationGameStartedRoutine);
			OnGameStarted();
		}
	}

	public IEnumerator OnApplicationPause (bool paused)
	{
		if(Game.GameMode != GameMode.Multiplayer) yield break;

		if(paused) {
			_applicationPauseTime = Time.realtimeSinceStartup;
		} else {
			float pausedTime = Time.realtimeSinceStartup - _applicationPauseTime;
			yield return null;
			yield return null;
			TurnTimeRemaining -= pausedTime;
			
			if((CurrentPlayer.IsLocalPlayer && TurnTimeRemaining < 0f) || pausedTime > MultiPlayerTurnTime) {
				SurrenderGame();
				GUINativeDialog.Show(Localization.Get("IDLE_KICK"), string.Format(Localization.Get("IDLE_KICK_DESC")));
			}
		}
	}

	private void Enable2DMode (bool use2DMode)
	{
		CameraController.enabled = !use2DMode;

		Camera cam = Camera.main;
		if(use2DMode) {
			cam.orthographic = true;
			cam.orthographicSize = 5.75f;
			cam.transform.position = new Vector3(1.04f, 9f, 0f);
			cam.transform.rotation = Quaternion.Euler(90f, -90f, 0f);
			cam.cullingMask &= ~(1 << (LayerMask.NameToLayer("Unit")));
			cam.cullingMask |= (1 << (LayerMask.NameToLayer("2D")));
		} else {
			Vector3 angles = CameraController.CameraTransform.eulerAngles;
			angles.y = CameraController.WantedRotationY;
			CameraController.CameraTransform.rotation = Quaternion.Euler(angles);
			CameraController.LateUpdate();

			cam.orthographic = false;
			cam.cullingMask &= ~(1 << (LayerMask.NameToLayer("2D")));
			cam.cullingMask |=  (1 << (LayerMask.NameToLayer("Unit")));
		}
	}

	#region Gestures
	public void OnFingerDown (FingerDownEvent e)
	{
		if(IsInputLocked && e.Selection == null) {
			return;
		}

		if(IsGamePaused || !IsGameStarted) {
			return;
		}

		if(IsUIObject(e.Selection)) {
			CameraController.InputEnabled = false;
			return;
		}

		TileNode node = (e.Selection != null) ? e.Selection.GetComponent<TileNode>() : null;
		if(node == null && e.Selection != null && e.Selection.GetComponent<Creature>() != null) {
			node = e.Selection.GetComponent<Creature>().Node;
		}

		if(node != null) {
			if(UI.SelectedSpell != null) {
				if(UI.SelectedSpell.Owner == CurrentPlayer && CurrentPlayer.IsLocalHumanPlayer) {
					if(UI.SelectedSpell.IsValidCastNode(node)) {
						CameraController.InputEnabled = false;
						
						_validRuneCastNodes = UI.SelectedSpell.GetValidCastNodes();
						ShowCurrentRuneCastNodes();
					}
				}
			} else if(UI.SelectedUnitWidget != null) {
				if(CurrentPlayer.IsLocalHumanPlayer && CurrentPlayer.IsValidSpawnNode(node) && CurrentPlayer.Power >= UI.SelectedUnitWidget.Unit.RavenCost) {
					CameraController.InputEnabled = false;
					
					SelectedSpawnNode = node;
					ShowValidSpawnNodes(UI.SelectedUnitWidget.Unit);
				}
			} else {
				if(SelectedCreature != null && SelectedCreature.Owner == CurrentPlayer) {
					if((_creatureMoveNodes != null && _creatureMoveNodes.Contains(node)) || (_creatureAttackNodes != null && _creatureAttackNodes.Contains(node))) {
						CameraController.InputEnabled = false;
						return;
					}
				}
				
				if(node.Units.Any()) {
					GameUnit unit = node.Units[0] as GameUnit;
					if(unit != null && !(unit is Stronghold)) {
						CameraController.InputEnabled = false;
						SetSelectedUnit(unit);
						_ignoreNextTap = true;
					}
				} else {
					SetSelectedUnit(null);
				}
			}
		} else {
			SetSelectedUnit(null);
		}
	}
	
	public void OnSecondFingerDown (FingerDownEvent e)
	{
		if(IsInputLocked && e.Selection == null) {
			return;
		}

		if(IsGamePaused || !IsGameStarted) {
			return;
		}
		
		if(SelectedCreature != null && SelectedCreature.Owner == CurrentPlayer) {
			SelectedAttackNode = null;
			SelectedMoveNode = null;
			
			UI.HideActionIndicator();
			ShowCreatureActionNodes();
		} else if(UI.SelectedSpell != null && UI.SelectedSpell.Owner == CurrentPlayer) {
			if(_validRuneCastNodes != null) _validRuneCastNodes.Clear();
			_runeCastNode = null;

			ResetTileNodeMarkers();
			ShowValidCastNodes(UI.SelectedSpell);
			UI.HideActionIndicator();
		}
	}
	
	public void OnFingerUp (FingerUpEvent e)
	{
		if(IsInputLocked && e.Selection == null) {
			return;
		}

		if(IsGamePaused || !IsGameStarted) {
			return;
		}

		if(!CameraController.IsAnimating) CameraController.InputEnabled = true;
		
		if(IsUIObject(e.Selection)) {
			if(IsTap(e)) {
				_ignoreNextTap = true;
				return;
			}
		}
		if(IsUIObject(e.Selection) || !CurrentPlayer.IsLocalHumanPlayer) {
			_actionType = ActionType.Invalid;
		}
		
		if(SelectedCreature != null && SelectedCreature.Owner == CurrentPlayer) {
			if(_actionType == ActionType.AttackMelee || _actionType == ActionType.AttackRanged || _actionType == ActionType.Heal) {
				if(IsTap(e) && !IsTapActionNode(SelectedAttackNode)) {
					SetTapActionNode(SelectedAttackNode);
				} else {
					SetTapActionNode(null);
					AttackWithCreature(SelectedCreature, SelectedAttackNode, SelectedMoveNode);
					UnitGhostManager.Instance.HideGhost(SelectedCreature);
				}
			} else if(_actionType == ActionType.Move) {
				if(IsTap(e) && !IsTapActionNode(SelectedMoveNode)) {
					SetTapActionNode(SelectedMoveNode);
				} else {
					SetTapActionNode(null);
					MoveCreature(SelectedCreature, SelectedMoveNode);
					UnitGhostManager.Instance.HideGhost(SelectedCreature);
				}
			} else {
				SetTapActionNode(null);
				ResetCreatureActionNodes();
				UnitGhostManager.Instance.HideGhost(SelectedCreature);
			}

			if(!IsTap(e) || _currentTapActionNode == null) {
				UI.HideActionIndicator();
			}
		} else if(UI.SelectedSpell != null) {
			if(_actionType == ActionType.Rune) {
				if(IsTap(e) && !IsTapActionNode(_runeCastNode)) {
					SetTapActionNode(_runeCastNode);
				} else {
					SetTapActionNode(null);
					UI.SelectedSpell.Cast(_runeCastNode);
					UI.SetSelectedSpellWidget(null);
					_validRuneCastNodes = null;
				}
			} else {
				SetTapActionNode(null);
				UI.SetSelectedSpellWidget(null);
				_validRuneCastNodes = null;
			}

			if(_currentTapActionNode == null) {
				_runeCastNode = null;
				UI.HideActionIndicator();
				ShowCurrentRuneCastNodes();
			}
		} else if(UI.SelectedUnitWidget != null) {
			if(_actionType == ActionType.Spawn) {
				Creature creature = UI.SelectedUnitWidget.Unit;
				
				if(CurrentPlayer.Power < creature.RavenCost || SelectedSpawnNode == null) {
					return;
				}
				
				if(IsTap(e) && !IsTapActionNode(SelectedSpawnNode)) {
					SetTapActionNode(SelectedSpawnNode);
				} else {
					SetTapActionNode(null);
					TileNode spawnNode = SelectedSpawnNode;
					SpawnUnit(creature, CurrentPlayer, spawnNode);
					UI.SetSelectedUnitWidget(null);
					ResetTileNodeMarkers();
					UnitGhostManager.Instance.HideGhost(creature);
					
					if(Game.GameMode == GameMode.Multiplayer) {
						int creatureIndex = CurrentPlayer.CreatureDeck.IndexOf(creature);
						GameNetworkPacket packet = new GameNetworkPacket(PacketType.SpawnCreature);
						packet.Write((byte)creatureIndex);
						packet.Write((byte)spawnNode.Idx);
						Game.Network.Send(packet);
					}
				}
			} else if(_actionType == ActionType.Invalid) {
				SetTapActionNode(null);
				SelectedSpawnNode = null;
				UI.HideActionIndicator();
				
				if(e.Selection == null || UI.SelectedUnitWidget != e.Selection.GetComponentInParent<GUIUnitWidgetContainer>()) {
					UI.SetSelectedUnitWidget(null);
					ResetTileNodeMarkers();
					UnitGhostManager.Instance.HideGhosts();
				}
			}
		}
		
		_actionType = ActionType.Invalid;
	}
	
	public void OnFingerHover (FingerHoverEvent e)
	{
		if(IsInputLocked && e.Selection == null) {
			return;
		}

		if(e.Phase != FingerHoverPhase.Enter || IsGamePaused || FingerGestures.Touches.Count > 1 || !IsGameStarted) {
			return;
		}
		
		if(IsUIObject(e.Selection) || !CurrentPlayer.IsHumanPlayer || !CurrentPlayer.IsLocalPlayer) {
			_actionType = ActionType.Invalid;
			UI.HideActionIndicator();
			return;
		}
		
		TileNode node = (e.Selection != null) ? e.Selection.GetComponent<TileNode>() : null;
		if(node == null && e.Selection != null && e.Selection.GetComponent<Creature>() != null) {
			node = e.Selection.GetComponent<Creature>().Node;
		}
		if(node != null) {
			if(SelectedCreature != null && SelectedCreature.Owner == CurrentPlayer) {
				if(SelectedCreature.Node == node) {
					ResetCreatureActionNodes();
					UnitGhostManager.Instance.HideGhost(SelectedCreature);
				} else if(_creatureMoveNodes != null && _creatureMoveNodes.Contains(node)) {
					PlaySoundTrigger.PlaySoundEvent("UI_Tile-Select");

					Vector3 prevDir = (node.transform.position - SelectedCreature.Node.transform.position).normalized;

					_creatureMoveNodes = SelectedCreature.GetMoveNodes(prevDir);
					SelectedMoveNode = node;
					SelectedAttackNode = null;
					_creatureAttackNodes = SelectedCreature.GetAttackNodes(node);
					_actionType = ActionType.Move;
					ShowCreatureActionNodes();
					ShowMovePathTo(SelectedCreature, node);
					UI.ShowActionIndicator(_actionType, SelectedCreature.GetMoveCost(node));
					UnitGhostManager.Instance.ShowGhost(SelectedCreature, node);
				} else if(_creatureAttackNodes != null && _creatureAttackNodes.Contains(node)) {
					SelectedAttackNode = node;
					
					if(_creatureMoveNodes == null) _creatureMoveNodes = new List<TileNode>();
					_creatureMoveNodes.Clear();

					if(SelectedMoveNode != null) {
						_creatureMoveNodes.AddRange(SelectedCreature.GetPathTo(SelectedMoveNode));
					}

					TileNode previousNode = SelectedMoveNode ?? SelectedCreature.Node;
					if(!SelectedCreature.CanAttackFromNode(previousNode, node)) { // The node we are about to attack from is not a valid attack node.
						SelectedMoveNode = SelectedCreature.GetAttackFromNode(node);
						if(!_creatureMoveNodes.Contains(SelectedMoveNode))
							_creatureMoveNodes.Add(SelectedMoveNode);
						
						previousNode = SelectedMoveNode;
					}

					Vector3 prevDir = (node.transform.position - previousNode.transform.position).normalized;
					_creatureAttackNodes = SelectedCreature.GetAttackNodes(previousNode, prevDir);

					if(SelectedCreature.IsFlying) { // Add nodes for chargning flying units
						List<TileNode> chargeNodes = SelectedCreature.GetMoveNodes(node, prevDir);
						if(chargeNodes != null && chargeNodes.Any()) {
							_creatureMoveNodes.AddRange(chargeNodes);
							_creatureAttackNodes.AddRange(SelectedCreature.GetAttackNodes(chargeNodes));
						}
					}

					ShowCreatureActionNodes();
					
					if(SelectedMoveNode != null) {
						ShowMovePathTo(SelectedCreature, SelectedMoveNode);
					}

					if(SelectedCreature.HasAOE) {
						ShowAOE(SelectedCreature, previousNode, node);
					}
					
					node.SetMarkerMaterial(AttackNodeSelectedMaterial);
					
					_actionType = SelectedCreature.IsValidAttackNode(node) ? SelectedCreature.GetAttackActionType() : ActionType.Invalid;
					
					UI.ShowActionIndicator(_actionType, SelectedCreature.GetAttackCost(node, SelectedMoveNode));
					UnitGhostManager.Instance.ShowGhost(SelectedCreature, previousNode);
				} else {
					_actionType = ActionType.Invalid;
					ShowCreatureActionNodes();
					UI.ShowActionIndicator(_actionType, -1);
					UnitGhostManager.Instance.HideGhost(SelectedCreature);
				}
			} else if(UI.SelectedSpell != null && UI.SelectedSpell.Owner == CurrentPlayer) {
				if(_validRuneCastNodes != null && _validRuneCastNodes.Contains(node)) {
					if(_runeCastNode != null && _runeCastNode == node) {
						_validRuneCastNodes = UI.SelectedSpell.GetValidCastNodes();
					} else {
						_runeCastNode = node;
					}
					_actionType = ActionType.Rune;
					UI.ShowActionIndicator(UI.SelectedSpell.RavenCost, UI.SelectedSpell.Image.Texture2D);
				} else {
					_actionType = ActionType.Invalid;
					UI.ShowActionIndicator(ActionType.Invalid, -1);
					_validRuneCastNodes = UI.SelectedSpell.GetValidCastNodes();
				}
				ShowCurrentRuneCastNodes();
			} else if(UI.SelectedUnit != null && CurrentPlayer.Power >= UI.SelectedUnit.RavenCost) {
				Creature creature = UI.SelectedUnit;
				if(CurrentPlayer.IsValidSpawnNode(node)) {
					creature.Owner = CurrentPlayer;
					SelectedSpawnNode = node;
					_actionType = ActionType.Spawn;
					UI.ShowActionIndicator(creature.RavenCost, creature.Image);
					
					creature.Owner = CurrentPlayer;
					creature.Node = node;
					creature.MapNav = _map;
					_creatureMoveNodes = creature.GetMoveNodes(node, CurrentPlayer.MaxPower);
					_creatureMoveNodes.Add(node);
					_creatureAttackNodes = creature.GetAttackNodes(_creatureMoveNodes, CurrentPlayer.MaxPower);
					
					ShowCreatureActionNodes();
					ShowValidSpawnNodes(creature);
					
					node.renderer.material.color = node.renderer.material.color.ToBrightnessMultiply(2.5f);
					
					UnitGhostManager.Instance.ShowGhost(creature, node);
				} else {
					SelectedSpawnNode = null;
					ResetCreatureActionNodes();
					_actionType = ActionType.Invalid;
					UI.ShowActionIndicator(ActionType.Invalid, -1);
					ShowValidSpawnNodes(creature);
					UnitGhostManager.Instance.HideGhosts();
				}
			}
		} else if(e.Selection != null && e.Selection.CompareTag("TerrainPlane")) {
			if(SelectedCreature != null && SelectedCreature.Owner == CurrentPlayer) {
				_actionType = ActionType.Invalid;
				ShowCreatureActionNodes();
				UI.ShowActionIndicator(ActionType.Invalid, -1);
			} else if(UI.SelectedSpell != null && UI.SelectedSpell.Owner == CurrentPlayer) {
				_actionType = ActionType.Invalid;
				UI.ShowActionIndicator(ActionType.Invalid, -1);
				_validRuneCastNodes = UI.SelectedSpell.GetValidCastNodes();
			} else if(UI.SelectedUnitWidget != null && CurrentPlayer.Power >= UI.SelectedUnitWidget.Unit.RavenCost) {
				Creature creature = UI.SelectedUnitWidget.Unit;
				ResetCreatureActionNodes();
				SelectedSpawnNode = null;
				_actionType = ActionType.Invalid;
				UI.ShowActionIndicator(ActionType.Invalid, -1);
				ShowValidSpawnNodes(creature);
			}
		}

		if(SelectedUnit != null && SelectedUnit.Node != node) {
			_ignoreNextTap = false;
		}
	}
	
	public void OnTap (TapGesture e)
	{
		if(IsInputLocked && e.Selection == null) {
			return;
		}

		if(_ignoreNextTap) {
			_ignoreNextTap = false;
			return;
		}
		
		if(!enabled || CurrentPlayer == null || IsGamePaused || !IsGameStarted) {
			return;
		}
		if(IsUIObject(e.Selection) || !CurrentPlayer.IsHumanPlayer) {
			return;
		}
		
		TileNode node = (e.Selection != null) ? e.Selection.GetComponent<TileNode>() : null;
		if(node == null && e.Selection != null && e.Selection.GetComponent<Creature>() != null) {
			node = e.Selection.GetComponent<Creature>().Node;
		}
		if(node != null) {
			if(UI.SelectedSpell == null) {
				if(node.Units.Any() && SelectedUnit != null) {
					GameUnit unit = node.Units[0] as GameUnit;
					if(unit == SelectedUnit) {
						SetSelectedUnit(null);
					}
				}
			}
		}
	}

	private void OnUnitEvent (NaviUnit unit, int eventCode)
	{
		switch((UnitEvent)eventCode) {
			case UnitEvent.MovementStopped:
				if(unit == SelectedCreature) {
					ResetTileNodeMarkers();
					ShowCreatureActionNodes();
				}
				break;
			case UnitEvent.AttackStart:
				break;
			case UnitEvent.AttackDone:
				if(unit == SelectedCreature) {
					ResetTileNodeMarkers();
					ShowCreatureActionNodes();
				}
				break;
			case UnitEvent.Killed:
				GameUnit gameUnit = unit as GameUnit;
				if (gameUnit != null) {
					if(SelectedUnit == gameUnit) SetSelectedUnit(null);

					int killScore = GetKillScore(gameUnit);
					GamePlayer owner = gameUnit.Owner;
					owner.OnCreatureKilled(unit);
					owner.LifeForce = Mathf.Clamp(owner.LifeForce - killScore, 0, owner.LifeForceMax);

					GamePlayer opponent = Players.First(p => p != gameUnit.Owner);
					if(gameUnit is Stronghold) {
						opponent.Stats.NumberOfDestroyedStrongholds++;
					} else {
						opponent.Stats.NumberOfKilledCreatures++;
					}

					if(owner.LifeForce <= 0) {
						StartCoroutine(EndGameRoutine(opponent, gameUnit));
					}
					
					if(UnitKilled != null)
						UnitKilled(this, gameUnit);
				}
				break;
			default:
				break;
		}
		
		UpdateCreatures();
	}
	#endregion
	
	public Rune GetRandomSpell (Warlord hero, Rune spellToAvoid = null)
	{
		if(hero == null || hero.Runes == null || !hero.Runes.Any()) return null;
		
		Rune spell = hero.Runes[Random.Range(0, hero.Runes.Count)];
		
		if(spellToAvoid != null) {
			if(spellToAvoid.Id == spell.Id) { // We got the same spell, get the next one in the sorted spell list.
				int spellIndex = hero.Runes.IndexOf(spell) + 1;
				if(spellIndex >= hero.Runes.Count) spellIndex = 0;
				spell = hero.Runes[spellIndex];
			}
		}
		
		return spell;
	}
	
	public void AddSpell (GamePlayer player, Rune spell, int index = -1, bool destroyOld = false)
	{
		Rune newSpell = Instantiate(spell) as Rune;
		
		if(newSpell != null) {
			newSpell.transform.parent = player.transform;
			newSpell.Owner = player;
			newSpell.BeginCooldown();
			
			if (index >= 0) {
				if (destroyOld && player.Runes[index] != null)
					Destroy(player.Runes[index]);
				player.Runes[index] = newSpell;
			}
			else
				player.Runes.Add(newSpell);
			
			if(IsGameStarted)
				UI.Refresh();
		}
	}
	
	private void OnRuneCastEnd (Rune rune, Creature creature, TileNode node)
	{
		if(rune == SpawnShield) return;

		// Replace rune
		GamePlayer player = rune.Owner;
		int index = player.Runes.IndexOf(rune);
		// A rune cast on several tiles ends once a tile; only the first end replaces its card.
		if(index < 0) return;
		
		if(rune.Duration <= 0) Destroy(rune.gameObject);
		
		Rune newSpell = GetRandomSpell(player.Warlord, (index == 0) ? player.Runes[1] : player.Runes[0]);
		AddSpell(player, newSpell, index);
	}
	#endregion
}
