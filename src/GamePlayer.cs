/*
 * Tracks one player's match state (power, maximum power, life force, owned units and runes) and
 * raises events whenever those values change. Summoning a creature goes through SpawnUnit, which
 * checks the creature cap and power cost, charges power, records statistics, and then creates the
 * unit, parents it under the player and adds it to Units. The turn hooks flag the player's turn,
 * forward turn start and end to every unit, and refill power when the turn ends. Spawn tiles are
 * worked out from the map's edge row on the player's side: one tile in front of each standing
 * stronghold. Awake must run before anything reads Units, Runes or Stats, because it is where they
 * are created.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class GamePlayer : MonoBehaviour {
  private int _power;
  private int _maxPower;
  private PlayerStats _stats;
  private int _lifeForce;
  private int _lifeForceMax;

  public event Action<int, int> RavenPowerChanged;
  public event Action<int, int> MaxRavenPowerChanged;
  public event Action<Creature> CreatureSpawned;
  public event Action<Creature> CreatureKilled;
  public event Action<int> LifeForceChanged;
  public event Action<Rune, TileNode> RuneCastBegin;
  public event Action<Rune, Creature, TileNode> RuneCastEnd;

  /// <summary>
  /// Prefers the network user name, falls back to the warlord's name, and returns an empty string
  /// when neither exists.
  /// </summary>
  public string Name {
    get {
      if (NetworkPlayer != null && !string.IsNullOrEmpty(NetworkPlayer.UserName))
        return NetworkPlayer.UserName;
      if (Warlord != null)
        return Warlord.Name;
      return string.Empty;
    }
  }

  public Warlord Warlord { get; set; }
  public List<Creature> CreatureDeck { get; set; }

  public List<GameUnit> Units { get; private set; }

  /// <summary>
  /// Filters Units into a new list on every read, so adding to or removing from the result does not
  /// change Units.
  /// </summary>
  public List<Creature> Creatures {
    get { return Units.OfType<Creature>().ToList(); }
  }

  public List<Rune> Runes { get; private set; }

  public int MaxPower {
    get { return _maxPower; }
    // The max-change event fires before Power is clamped. Example: Power 8, new maximum 6 gives
    // MaxRavenPowerChanged(old, 6), then RavenPowerChanged(8, 6), and 2 is added to the power-used
    // total.
    set {
      if (_maxPower == value)
        return;
      int oldValue = _maxPower;
      _maxPower = value;

      if (MaxRavenPowerChanged != null)
        MaxRavenPowerChanged(oldValue, _maxPower);

      Power = Mathf.Clamp(Power, 0, _maxPower);
    }
  }

  public int Power {
    get { return _power; }
    set {
      if (_power == value)
        return;

      int oldValue = _power;
      // Keeps power within 0..MaxPower, so a cost larger than the current power drops it to zero
      // rather than going negative.
      _power = Mathf.Clamp(value, 0, MaxPower);

      // Any decrease counts as power used, including one caused by clamping to a lower maximum.
      if (_power < oldValue)
        Stats.RavenPowerUsedTotal += oldValue - _power;

      if (RavenPowerChanged != null)
        RavenPowerChanged(oldValue, _power);
    }
  }

  /// <summary>
  /// Side 1 is the row starting at map index 0. In multiplayer the local player is always drawn as
  /// side 1; in a flipped human-vs-human game the current player is side 1; otherwise the side is
  /// the PlayerID.
  /// </summary>
  public int PlayerSide {
    get {
      if (Game.GameMode == GameMode.Multiplayer)
        return (IsLocalPlayer) ? 1 : 2;

      if (Game.IsCustomGameHumanVsHuman && Game.FlipScreen)
        return Game.Controller.CurrentPlayer == this ? 1 : 2;

      return this.PlayerID;
    }
  }
  public int PlayerID { get; set; }
  public MapNav Map { get; set; }
  public bool IsPlayerTurn { get; private set; }

  public int NumberOfCreatures {
    get { return Creatures.Count; }
  }

  public PlayerStats Stats {
    get { return _stats; }
  }

  public virtual bool IsHumanPlayer {
    get { return true; }
  }
  /// <summary>
  /// Outside multiplayer every player counts as local.
  /// </summary>
  public bool IsLocalPlayer {
    get {
      if (Game.GameMode != GameMode.Multiplayer)
        return true;
      return PlayerID == Game.Network.LocalPlayer.PlayerID;
    }
  }
  public bool IsLocalHumanPlayer {
    get { return IsHumanPlayer && IsLocalPlayer; }
  }
  public GameNetworkPlayer NetworkPlayer { get; set; }

  public int LifeForceMax {
    get { return _lifeForceMax; }
    // Lowering the maximum pulls LifeForce down to it; raising the maximum leaves LifeForce
    // unchanged.
    set {
      _lifeForceMax = value;

      if (LifeForce > _lifeForceMax)
        LifeForce = _lifeForceMax;
    }
  }

  public int LifeForce {
    get { return _lifeForce; }
    // A value above the maximum is ignored, not clamped. Example: with maximum 20, setting 25
    // keeps the old value and raises no event. There is no lower bound.
    set {
      if (value > LifeForceMax || _lifeForce == value)
        return;

      _lifeForce = value;

      if (LifeForceChanged != null)
        LifeForceChanged(_lifeForce);
    }
  }

  public bool IsCasting {
    get { return Runes.Any(r => r.IsCasting); }
  }

  /// <summary>
  /// Every lost unit is counted in NumberOfLostUnits; creatures also raise CreatureKilled, and
  /// strongholds are counted separately.
  /// </summary>
  public void OnCreatureKilled(NaviUnit unit) {
    if (unit is Creature) {
      if (CreatureKilled != null)
        CreatureKilled(unit as Creature);

      Stats.NumberOfLostCreatures++;
    }
    if (unit is Stronghold) {
      Stats.NumberOfLostStrongholds++;
    }

    Stats.NumberOfLostUnits++;
  }

  public void OnRuneCastBegin(Rune rune, TileNode node) {
    if (RuneCastBegin != null)
      RuneCastBegin(rune, node);
  }

  public void OnRuneCastEnd(Rune rune, Creature creature, TileNode node) {
    if (RuneCastEnd != null)
      RuneCastEnd(rune, creature, node);
  }

  /// <summary>
  /// For creatures, returns null without charging anything if the creature cap is reached or power
  /// is below the cost. Both checks and the charge happen before the unit is created. Other unit
  /// types skip these checks.
  /// </summary>
  public GameUnit SpawnUnit(GameUnit unitFab, TileNode node, NaviUnit.UnitEventDelegate callback) {
    if (unitFab is Creature) {
      if (NumberOfCreatures >= Game.Controller.MaxPlayerCreatures)
        return null;

      var creature = unitFab as Creature;

      if (Power < creature.RavenCost)
        return null;

      Power -= creature.RavenCost;
      Stats.NumberOfSummonedCreatures++;
      Stats.RavenPowerUsedSummonCreatures += creature.RavenCost;

      // The first summon of a type adds an entry of 1; later summons increment it.
      if (!Stats.NumberOfTimesUsedCreature.ContainsKey(creature.Type))
        Stats.NumberOfTimesUsedCreature.Add(creature.Type, 1);
      else
        Stats.NumberOfTimesUsedCreature[creature.Type]++;
    }

    GameUnit unit = NaviUnit.SpawnUnit(unitFab.gameObject, Map, node) as GameUnit;

    if (unit != null) {
      // The owner is set and the unit added to Units before Init, so the unit already belongs to
      // the player while the callback is being set up.
      unit.transform.parent = transform;
      unit.Owner = this;
      Units.Add(unit);
      unit.Init(callback);
    }

    // The move is counted only when a CreatureSpawned handler is attached.
    if (unit is Creature && CreatureSpawned != null) {
      CreatureSpawned(unit as Creature);
      OnMovePerformed();
    }

    return unit;
  }

  /// <summary>
  /// Treats Map.nodes as row-major rows of nodesXCount and collects `range` rows inward from the
  /// player's edge, column by column. Example: 8 columns, 80 nodes, side 2, range 2 gives 72, 64,
  /// 73, 65, and so on.
  /// </summary>
  public List<TileNode> GetStartNodes(int range) {
    List<TileNode> nodes = new List<TileNode>();

    if (Map == null) {
      Debug.LogError("Map is null!");
      return nodes;
    }

    // Side 1 starts at the first row; any other side starts at the first index of the last row.
    int edgeIndex = (PlayerSide == 1) ? 0 : Map.nodes.Count() - Map.nodesXCount;

    for (int i = 0; i < Map.nodesXCount; i++) {
      for (int j = 0; j < range; j++) {
        int index = (PlayerSide == 1) ? edgeIndex + j * Map.nodesXCount : edgeIndex - j * Map.nodesXCount;
        TileNode node = Map.nodes[index];

        if (node != null)
          nodes.Add(node);
      }

      edgeIndex++;
    }

    return nodes;
  }

  public List<TileNode> GetSpawnNodes() {
    return GetSpawnNodes(PlayerSide);
  }

  public List<TileNode> GetEnemySpawnNodes() {
    return GetSpawnNodes((PlayerSide == 1) ? 2 : 1);
  }

  /// <summary>
  /// A spawn tile is valid only while no unit stands on it.
  /// </summary>
  public List<TileNode> GetValidSpawnNodes() {
    List<TileNode> nodes = GetSpawnNodes(PlayerSide);
    return nodes.Where(n => !n.Units.Any()).ToList();
  }

  public List<TileNode> GetValidSpawnNodes(Creature creature) {
    if (creature == null)
      return new List<TileNode>();

    List<TileNode> nodes = GetValidSpawnNodes();
    // Narrows the free tiles to those whose tile-type mask passes the creature's
    // OccupyTileLayers.IsSet check.
    return nodes.Where(n => creature.OccupyTileLayers.IsSet(n.TileTypesMask)).ToList();
  }

  /// <summary>
  /// Each of these checks rebuilds the tile list on every call.
  /// </summary>
  public bool IsSpawnNode(TileNode node) {
    List<TileNode> nodes = GetSpawnNodes();
    return nodes.Contains(node);
  }

  public bool IsValidSpawnNode(TileNode node) {
    List<TileNode> nodes = GetValidSpawnNodes();
    return nodes.Contains(node);
  }

  public bool IsEnemySpawnNode(TileNode node) {
    List<TileNode> nodes = GetEnemySpawnNodes();
    return nodes.Contains(node);
  }

  public virtual void OnTurnStarted() {
    _stats.NumberOfTurns++;
    IsPlayerTurn = true;

    foreach (GameUnit unit in Units)
      unit.OnPlayerTurnStarted();
  }

  public void OnTurnEnded() {
    IsPlayerTurn = false;
    // Refilling at the end of the turn leaves full power ready for the player's next turn.
    Power = MaxPower;

    foreach (GameUnit unit in Units)
      unit.OnPlayerTurnEnded();
  }

  public void OnMovePerformed() {
    if (IsPlayerTurn)
      _stats.Moves++;
  }

  /// <summary>
  /// Scans the edge row and, for each tile whose first unit is a Stronghold with hitpoints left,
  /// adds the tile one row inward. Example: side 1, 8 columns, a stronghold at index 3 gives tile
  /// 11. Destroyed strongholds give no spawn tile.
  /// </summary>
  private List<TileNode> GetSpawnNodes(int playerSide) {
    List<TileNode> nodes = new List<TileNode>();

    if (Map == null)
      return nodes;

    int edgeIndex = (playerSide == 1) ? 0 : Map.nodes.Count() - Map.nodesXCount;

    for (int i = 0; i < Map.nodesXCount; i++) {
      TileNode node = Map.nodes[edgeIndex];

      if (node != null && node.Units.Any()) {
        Stronghold stronghold = node.Units.First() as Stronghold;

        if (stronghold != null && stronghold.Hitpoints > 0) {
          int index = (playerSide == 1) ? edgeIndex + Map.nodesXCount : edgeIndex - Map.nodesXCount;
          node = Map.nodes[index];

          if (node != null)
            nodes.Add(node);
        }
      }

      edgeIndex++;
    }

    return nodes;
  }

  public void Awake() {
    Units = new List<GameUnit>();
    Runes = new List<Rune>();
    _stats = new PlayerStats();
  }

  public void Update() {
    // Time is accumulated frame by frame only while it is this player's turn.
    if (IsPlayerTurn)
      _stats.TimeUsedOnTurns += Time.deltaTime;
  }
}
