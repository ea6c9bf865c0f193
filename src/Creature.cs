/*
 * Represents a board creature that works out which tiles it can move to or attack within its
 * owner's power budget, pays for those actions, and plays the attack sequence. UpdateNodes fills
 * the cached move and attack tile lists through GetNodes. IsMoveNode, IsAttackNode,
 * GetAttackFromNode and the cost queries read those caches, so UpdateNodes must run again after
 * position or power changes. An attack goes from Attack to AttackData, optionally a move whose
 * OnMovementStopped starts AttackRoutine, then the animation callback, and finally OnImpact, which
 * applies the effect and clears AttackData. Per-turn flags are set by Init, Stun and actions, and
 * are cleared in OnPlayerTurnEnded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class Creature : GameUnit
{
	/// <summary>
	/// A negative value means no cap. When the value is 0 or more, GetMoveRange clamps the
	/// power-derived range to it. For example, MovementRange 2 with an affordable range of 4 yields
	/// 2.
	/// </summary>
	public int MovementRange = -1;
	public int SortOrder;
	public int RavenCost;
	public int MinDamage;
	public int MaxDamage;
	/// <summary>
	/// Multiplies the rolled damage only when Backstab is set and IsAttackingFromBehind holds for
	/// the chosen from-tile.
	/// </summary>
	public int BackstabMultiplier = 1;
	public bool IsHumanoid = true;

	/// <summary>
	/// Applied at the start of each player turn by AttackPassiveRoutine to targetable units within
	/// one tile. When both this and PassiveAreaHeal are 0, that routine does nothing.
	/// </summary>
	public int PassiveAreaDamage;

	public int PassiveAreaHeal;

	/// <summary>
	/// Scales the triangular tile sum in GetCost for movement. A value of 0 makes every move free.
	/// </summary>
	public float MoveCostMod;

	/// <summary>
	/// When positive, it replaces the distance-based attack cost. GetAttackRange then grants the
	/// full AttackRange whenever this amount is affordable, and 0 otherwise.
	/// </summary>
	public int FixedAttackCost;

	public float AttackCostMod;

	public CreatureDirections MoveDirections;

	public CreatureDirections AttackDirections;

	public AttackType AttackType;

	public Targets AllowedTargets;

	public bool CanMoveAfterAttack;

	public bool Backstab;

	public bool HasAOE;

	public CreatureDirections AOEDirections;

	public int AOERange;

	public int AOEDamage;

	public TileNode.TileTypes AOETileLayers;

	public WeaponType WeaponType;

	public GameObject ProjectileEffect;

	public Vector3 ProjectileOffset;

	public float ProjectileSpeed = 100f;

	/// <summary>
	/// Compared against Random.value in Attack. A value of 0 never stuns, and a value of 1 or more
	/// always stuns.
	/// </summary>
	public float AttackStunChance;

	public VisualEffect[] AttackStartVFX;

	public VisualEffect[] AttackHitVFX;

	/// <summary>
	/// Blocks further moves until OnPlayerTurnEnded clears it. It is set only by the MoveTo
	/// override, not by the move inside Attack or by Push.
	/// </summary>
	private bool _hasMoved;

	/// <summary>
	/// Set when an attack is paid for and again on impact. It blocks new attacks and, unless
	/// CanMoveAfterAttack is set, blocks moves as well.
	/// </summary>
	private bool _hasAttacked;

	/// <summary>
	/// Filled by UpdateNodes and created empty in Awake, so membership checks before the first
	/// UpdateNodes return false instead of failing on null.
	/// </summary>
	private List<TileNode> _moveNodes;

	private List<TileNode> _attackNodes;

	private CreatureAnimator _animator;

	public bool IsSpent { get; private set; }

	public bool IsStunned { get; private set; }

	public bool HasAttacked { get => _hasAttacked; }

	/// <summary>
	/// This is the maximum reach before power limits it. Ranged and spell casters reach the board's
	/// row count minus 3; with 8 rows that is 5. Any other attack type gets 0.
	/// </summary>
	public int AttackRange
	{
		get
		{
			return this.AttackType switch
			{
				AttackType.Melee => 1,
				AttackType.Ranged or AttackType.SpellCaster => this.MapNav.nodesYCount - 3,
				AttackType.Healer => 1,
				_ => 0,
			};
		}
	}

	public GameUnit AttackTarget { get => AttackData != null ? AttackData.Target : null; }

	public bool IsAttacking { get; private set; }

	/// <summary>
	/// UpdateNodes assigns a new list object, so a wrapper taken before that call keeps showing the
	/// old tiles.
	/// </summary>
	public IList<TileNode> MoveNodes { get => _moveNodes.AsReadOnly(); }

	public IList<TileNode> AttackNodes { get => _attackNodes.AsReadOnly(); }

	public AttackData AttackData { get; private set; }

	/// <summary>
	/// Looked up with GetComponentInChildren on every access, so it is null when no child carries a
	/// RuneEffect.
	/// </summary>
	public RuneEffect RuneEffect { get => GetComponentInChildren<RuneEffect>(); }

	/// <summary>
	/// Set in Init and cleared in OnPlayerTurnEnded. While set, every move, attack and range query
	/// returns nothing.
	/// </summary>
	public bool HasSummoningSickness { get; set; }

	public event Action<Creature> AttackStarted;

	public event Action<Creature> AttackFinished;

	public event Action<Creature, GameObject> ProjectileSpawned;

	public List<TileNode> GetMoveNodes(TileNode fromNode)
	{
		return GetMoveNodes(fromNode, Owner.Power);
	}

	/// <summary>
	/// fromNode may be a position the creature has not reached yet. The reach is what ravenPower
	/// buys from the current Node, minus the tiles between Node and fromNode. The result keeps only
	/// empty tiles whose type matches OccupyTileLayers, and drops non-resource tiles controlled by
	/// another player. If GetNeighbours yields null, null is returned.
	/// </summary>
	public List<TileNode> GetMoveNodes(TileNode fromNode, int ravenPower)
	{
		if (HasSummoningSickness || _hasMoved || fromNode == null)
		{
			return new List<TileNode>();
		}
		if (_hasAttacked && !CanMoveAfterAttack)
		{
			return new List<TileNode>();
		}
		int range = GetMoveRange(ravenPower);
		// Example: with a range of 3 and fromNode one tile from Node, 2 more tiles remain.
		range -= Node.TileCountTo(fromNode);
		List<TileNode> list = fromNode.GetNeighbours(ForwardRotation, MoveDirections, range, MoveTileLayers, !IsFlying);
		if (list != null)
		{
			list = list.FindAll((n) => n.Units.Count == 0 && OccupyTileLayers.IsSet(n.TileTypesMask));
			list.RemoveAll((n) => !n.IsResourceTile() && n.ControlledByPlayer != null && n.ControlledByPlayer != Owner);
		}
		return list;
	}

	public List<TileNode> GetMoveNodes(Vector3 direction)
	{
		return GetMoveNodes(Node, direction);
	}

	public List<TileNode> GetAttackNodes(TileNode fromNode)
	{
		return GetAttackNodes(fromNode, Owner.Power);
	}

	/// <summary>
	/// Deducts the cost of reaching fromNode first, so the range reflects the power left after that
	/// move. The result includes empty tiles as well as tiles whose first unit passes CanTarget;
	/// GetValidAttackNodes later narrows it to occupied tiles.
	/// </summary>
	public List<TileNode> GetAttackNodes(TileNode fromNode, int ravenPower)
	{
		if (HasSummoningSickness || _hasAttacked || fromNode == null)
		{
			return new List<TileNode>();
		}
		// Example: power 6 and a fromNode two tiles away with MoveCostMod 1 costs ceil(3 × 1) = 3,
		// leaving 3 to spend on attack range.
		ravenPower -= GetMoveCost(fromNode);
		int attackRange = GetAttackRange(ravenPower);
		List<TileNode> list = fromNode.GetNeighbours(ForwardRotation, AttackDirections, attackRange, MoveTileLayers, true);
		if (list != null)
		{
			list = list.FindAll((n) => n.Units.Count == 0 || CanTarget(n.Units.FirstOrDefault() as GameUnit));
			list = list.FindAll((n) => (n.TileTypesMask & OccupyTileLayers) != 0);
		}
		return list;
	}

	public List<TileNode> GetMoveNodes(TileNode fromNode, Vector3 direction)
	{
		if (HasSummoningSickness || _hasMoved || fromNode == null)
		{
			return new List<TileNode>();
		}
		if (_hasAttacked && !CanMoveAfterAttack)
		{
			return new List<TileNode>();
		}
		// Only tiles along the one direction, within the reach left after getting to fromNode.
		int range = GetMoveRange(Owner.Power) - Node.TileCountTo(fromNode);
		List<TileNode> list = fromNode.GetNeighbours(direction, range, MoveTileLayers, !IsFlying);
		if (list != null)
		{
			list = list.FindAll((n) => n.Units.Count == 0 && OccupyTileLayers.IsSet(n.TileTypesMask));
			list.RemoveAll((n) => !n.IsResourceTile() && n.ControlledByPlayer != null && n.ControlledByPlayer != Owner);
		}
		return list;
	}

	/// <summary>
	/// Works like the power-based overload but follows a single direction. It always budgets from
	/// the owner's current power.
	/// </summary>
	public List<TileNode> GetAttackNodes(TileNode fromNode, Vector3 direction)
	{
		if (HasSummoningSickness || _hasAttacked || fromNode == null)
		{
			return new List<TileNode>();
		}
		int ravenPower = Owner.Power - GetMoveCost(fromNode);
		int attackRange = GetAttackRange(ravenPower);
		List<TileNode> list = fromNode.GetNeighbours(direction, attackRange, MoveTileLayers, true);
		if (list != null)
		{
			list = list.FindAll((n) => n.Units.Count == 0 || CanTarget(n.Units.FirstOrDefault() as GameUnit));
			list = list.FindAll((n) => (n.TileTypesMask & OccupyTileLayers) != 0);
		}
		return list;
	}

	public List<TileNode> GetAttackNodes(List<TileNode> fromNodes)
	{
		return GetAttackNodes(fromNodes, Owner.Power);
	}

	/// <summary>
	/// Combines the attack tiles reachable from each candidate tile, skipping tiles already
	/// collected, so each tile appears once.
	/// </summary>
	public List<TileNode> GetAttackNodes(List<TileNode> fromNodes, int ravenPower)
	{
		if (HasSummoningSickness || _hasAttacked)
		{
			return new List<TileNode>();
		}
		List<TileNode> attackNodes = new List<TileNode>();
		foreach (TileNode item in fromNodes)
		{
			IEnumerable<TileNode> itemAttackNodes = GetAttackNodes(item, ravenPower);
			attackNodes.AddRange(itemAttackNodes.Where((n) => !attackNodes.Contains(n)));
		}
		return attackNodes;
	}

	/// <summary>
	/// Uses the cached list from UpdateNodes and keeps only occupied tiles.
	/// </summary>
	public List<TileNode> GetValidAttackNodes()
	{
		if (HasSummoningSickness || _hasAttacked)
		{
			return new List<TileNode>();
		}
		return _attackNodes.Where((n) => n.Units.Any()).ToList();
	}

	public List<TileNode> GetValidAttackNodes(TileNode fromNode)
	{
		if (HasSummoningSickness || _hasAttacked)
		{
			return new List<TileNode>();
		}
		return GetAttackNodes(fromNode).Where((n) => n.Units.Any()).ToList();
	}

	public List<TileNode> GetValidAttackNodes(List<TileNode> fromNodes)
	{
		if (HasSummoningSickness || _hasAttacked)
		{
			return new List<TileNode>();
		}
		return GetAttackNodes(fromNodes).Where((n) => n.Units.Any()).ToList();
	}

	/// <summary>
	/// The AOE pattern is oriented along the line from the attacking tile to the target tile. It is
	/// then expanded around the target up to AOERange on AOETileLayers. Returns null when the
	/// creature has no AOE or either tile is missing.
	/// </summary>
	public List<TileNode> GetAOENodes(TileNode fromNode, TileNode attackNode)
	{
		if (!HasAOE || attackNode == null || fromNode == null)
		{
			return null;
		}
		Quaternion direction = Quaternion.LookRotation(attackNode.transform.position - fromNode.transform.position);
		return attackNode.GetNeighbours(direction, AOEDirections, AOERange, AOETileLayers, false);
	}

	/// <summary>
	/// Reports whether any tile in the AOE pattern holds a first unit owned by this creature's
	/// owner. Healers and creatures without AOE always report false.
	/// </summary>
	public bool HasFriendlyFire(TileNode fromNode, TileNode attackNode)
	{
		if (AttackType == AttackType.Healer || !HasAOE)
		{
			return false;
		}
		List<TileNode> aoeNodes = GetAOENodes(fromNode, attackNode);
		if (aoeNodes == null)
		{
			return false;
		}
		foreach (TileNode item in aoeNodes)
		{
			if (!(item.Units.FirstOrDefault() is GameUnit gameUnit) || gameUnit.Owner != Owner)
			{
				continue;
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reads the cache, so the answer is only as current as the last UpdateNodes call.
	/// </summary>
	public bool IsMoveNode(TileNode node)
	{
		if (node == null)
		{
			return false;
		}
		return _moveNodes.Contains(node);
	}

	public bool IsAttackNode(TileNode node)
	{
		if (node == null)
		{
			return false;
		}
		return _attackNodes.Contains(node);
	}

	public bool IsValidAttackNode(TileNode node)
	{
		if (node == null)
		{
			return false;
		}
		return node.Units.Any() && IsAttackNode(node);
	}

	/// <summary>
	/// Requires both the targeting rules and membership of the target's tile in the cached attack
	/// tiles.
	/// </summary>
	public bool CanAttack(GameUnit unit)
	{
		if (unit == null)
		{
			return false;
		}
		return CanTarget(unit) && IsAttackNode(unit.Node);
	}

	public bool IsActionNode(TileNode node)
	{
		return IsMoveNode(node) || IsAttackNode(node);
	}

	/// <summary>
	/// The action an attack of this creature counts as; Invalid for a creature that cannot attack.
	/// </summary>
	public ActionType GetAttackActionType()
	{
		switch (AttackType)
		{
			case AttackType.Melee:
				return ActionType.AttackMelee;
			case AttackType.Ranged:
			case AttackType.SpellCaster:
				return ActionType.AttackRanged;
			case AttackType.Healer:
				return ActionType.Heal;
			default:
				return ActionType.Invalid;
		}
	}

	/// <summary>
	/// The cost is computed from the straight tile count from the current Node. A null tile or the
	/// creature's own tile costs nothing.
	/// </summary>
	public int GetMoveCost(TileNode toNode)
	{
		if (toNode == null || toNode == Node)
		{
			return 0;
		}
		return GetMoveCost(TileCountTo(toNode));
	}

	public int GetAttackCost(GameUnit unit)
	{
		if (unit == null)
		{
			return 0;
		}
		return GetAttackCost(unit.Node);
	}

	public int GetAttackCost(TileNode targetNode)
	{
		return GetAttackCost(targetNode, GetAttackFromNode(targetNode));
	}

	/// <summary>
	/// The total is the cost of moving to the attack position plus the cost of attacking across the
	/// remaining distance. Example with both mods at 1: a 2-tile move costs 3, a 1-tile attack
	/// costs 1, total 4. The result is 0 when no attack position exists.
	/// </summary>
	public int GetAttackCost(TileNode targetNode, TileNode fromNode)
	{
		if (targetNode == null || targetNode == Node)
		{
			return 0;
		}
		// A null fromNode falls back to the nearest valid attack position.
		TileNode attackFromNode = fromNode ?? GetAttackFromNode(targetNode);
		if (attackFromNode == null)
		{
			return 0;
		}
		int cost = GetMoveCost(attackFromNode);
		cost += GetAttackCost(attackFromNode.TileCountTo(targetNode));
		return cost;
	}

	public int TileCountTo(TileNode node)
	{
		if (Node == node)
		{
			return 0;
		}
		return Node.TileCountTo(node);
	}

	/// <summary>
	/// Picks, among the tiles this creature could strike the target from, the one fewest tiles from
	/// its current Node. On a tie, the first tile found wins. Returns null when the target is not
	/// in the cached attack tiles.
	/// </summary>
	public TileNode GetAttackFromNode(TileNode targetNode)
	{
		if (targetNode == null || !IsAttackNode(targetNode))
		{
			return null;
		}
		TileNode result = null;
		List<TileNode> attackFromNodes = GetAttackFromNodes(targetNode);
		int minTileCount = int.MaxValue;
		foreach (TileNode item in attackFromNodes)
		{
			int tileCount = TileCountTo(item);
			if (tileCount < minTileCount)
			{
				result = item;
				minTileCount = tileCount;
			}
		}
		return result;
	}

	public bool CanAttackFromNode(TileNode fromNode, TileNode targetNode)
	{
		if (fromNode == null || !IsAttackNode(targetNode))
		{
			return false;
		}
		List<TileNode> attackFromNodes = GetAttackFromNodes(targetNode);
		return attackFromNodes.Contains(fromNode);
	}

	/// <summary>
	/// The tile must hold a unit, because First throws on an empty collection.
	/// </summary>
	public bool Attack(TileNode targetNode, TileNode fromNode)
	{
		if (targetNode == null)
		{
			return false;
		}
		if (!(targetNode.Units.First() is GameUnit unit))
		{
			return false;
		}
		return Attack(unit, fromNode);
	}

	/// <summary>
	/// Rolls the attack outcome and hands it to Attack(AttackData). fromNode may be null, in which
	/// case the nearest attack position is used.
	/// </summary>
	public bool Attack(GameUnit unit, TileNode fromNode)
	{
		if (unit == null || _hasAttacked)
		{
			return false;
		}
		TileNode attackFromNode = fromNode ?? GetAttackFromNode(unit.Node);
		if (attackFromNode == null)
		{
			return false;
		}
		// The integer Random.Range excludes its upper bound, hence the +1. Example: MinDamage 2
		// and MaxDamage 4 roll 2, 3 or 4; with a backstab multiplier of 2 that becomes 4, 6 or 8.
		int damage = Random.Range(MinDamage, MaxDamage + 1);
		bool stun = (AttackStunChance > 0f && AttackStunChance >= Random.value);
		int damageMultiplier = 1;
		bool isBackstab = false;
		if (Backstab)
		{
			isBackstab = IsAttackingFromBehind(unit.Node, attackFromNode);
			if (isBackstab)
			{
				damageMultiplier = BackstabMultiplier;
			}
		}
		AttackData attackData = new AttackData
		{
			Target = unit,
			FromNode = attackFromNode,
			Damage = damage * damageMultiplier,
			Stun = stun,
			IsBackstab = isBackstab
		};
		return Attack(attackData);
	}

	/// <summary>
	/// Re-checks the target against the cached attack tiles and charges the whole move-plus-attack
	/// cost up front. The flags are set before any animation, so a second call in the same turn is
	/// refused. AttackData.FromNode must be non-null because its tile count is read.
	/// </summary>
	public bool Attack(AttackData attackData)
	{
		if (_hasAttacked)
		{
			return false;
		}
		if (IsAttackNode(attackData.Target.Node))
		{
			int cost = GetMoveCost(attackData.FromNode);
			cost += GetAttackCost(attackData.FromNode.TileCountTo(attackData.Target.Node));
			if (Owner.Power >= cost)
			{
				_hasAttacked = true;
				Owner.Power -= cost;
				IsAttacking = true;
				AttackData = attackData;
				// When the attack needs a move first, the base movement runs without the
				// override's checks. OnMovementStopped then sees AttackTarget and starts
				// AttackRoutine.
				if (attackData.FromNode != Node)
				{
					return base.MoveTo(attackData.FromNode);
				}
				StartCoroutine(AttackRoutine());
				return true;
			}
		}
		return false;
	}

	public override void OnPlayerTurnStarted()
	{
		base.OnPlayerTurnStarted();
		StartCoroutine(AttackPassiveRoutine());
	}

	/// <summary>
	/// Also ends summoning sickness, so a creature created by Init stays inactive until the next
	/// call here.
	/// </summary>
	public override void OnPlayerTurnEnded()
	{
		base.OnPlayerTurnEnded();
		HasSummoningSickness = false;
		_hasMoved = false;
		_hasAttacked = false;
		IsSpent = false;
		IsStunned = false;
		IsAttacking = false;
	}

	/// <summary>
	/// Has no effect on shielded or already stunned units. A stunned creature is marked spent for
	/// the rest of the turn.
	/// </summary>
	public override void Stun()
	{
		if (!IsShielded && !IsStunned)
		{
			IsSpent = true;
			if (HUDText != null)
			{
				HUDText.Add(Localization.Get("HUD_STUN"), Color.red, 0f);
			}
			IsStunned = true;
		}
	}

	/// <summary>
	/// Looks only one tile out and ignores power, turn flags and tile control.
	/// </summary>
	public List<TileNode> FindFirstMoveNodes()
	{
		List<TileNode> list = Node.GetNeighbours(ForwardRotation,
			MoveDirections, 1, MoveTileLayers, false);
		if (list != null)
		{
			list = list.FindAll((n) => n.Units.Count == 0 && OccupyTileLayers.IsSet(n.TileTypesMask));
		}
		return list;
	}

	/// <summary>
	/// Call this after the creature moves or its owner's power changes; otherwise every cache-based
	/// query answers from stale tiles.
	/// </summary>
	public void UpdateNodes()
	{
		GetNodes(out _moveNodes, out _attackNodes, Owner.Power);
	}

	/// <summary>
	/// Move tiles are the empty, occupiable tiles within the power-limited range from Node. If the
	/// creature has not attacked yet, attack tiles are gathered from every move tile plus Node
	/// itself.
	/// </summary>
	public void GetNodes(out List<TileNode> moveNodes, out List<TileNode> attackNodes, int ravenPower)
	{
		moveNodes = new List<TileNode>();
		attackNodes = new List<TileNode>();
		int moveRange = GetMoveRange(ravenPower);
		moveNodes.AddRange(Node.GetNeighbours(ForwardRotation,
			MoveDirections, moveRange, MoveTileLayers,
			!IsFlying));
		moveNodes = moveNodes.FindAll((n) => n.Units.Count == 0 && OccupyTileLayers.IsSet(n.TileTypesMask));
		if (!_hasAttacked)
		{
			// Adding Node lets attacks that need no movement be counted.
			List<TileNode> list = new List<TileNode>(moveNodes) { Node };
			List<TileNode> attack = new List<TileNode>();
			foreach (TileNode item in list)
			{
				IEnumerable<TileNode> itemAttackNodes = GetAttackNodes(item);
				if (itemAttackNodes != null)
				{
					// The creature's own tile is excluded, and tiles reachable from several
					// positions are kept once.
					attack.AddRange(itemAttackNodes.Where((n) => !attack.Contains(n) && n != Node));
				}
			}
			attackNodes.AddRange(attack);
		}
	}

	public int GetMoveRange(int ravenPower)
	{
		// Any blocking state, or a power of 0 or less, gives no movement at all.
		if (HasSummoningSickness || ravenPower <= 0 || _hasMoved || (_hasAttacked && !CanMoveAfterAttack))
		{
			return 0;
		}
		int range = 0;
		int moveCost = GetMoveCost(1);
		// Adds tiles while the cumulative cost of one more tile still fits, no further than the
		// board is long (a zero MoveCostMod makes every tile free). Example: MoveCostMod 1 and power
		// 5 give range 2, since 3 tiles would cost 6.
		while (ravenPower >= moveCost && range < Mathf.Max(MapNav.nodesXCount, MapNav.nodesYCount))
		{
			range++;
			moveCost = GetMoveCost(range + 1);
		}
		if (MovementRange >= 0)
		{
			return Mathf.Min(range, MovementRange);
		}
		return range;
	}

	/// <summary>
	/// Rows come from integer division of the tile index by the row width. Example: with 5 columns,
	/// a target at index 7 is in row 1 and an attacker at index 12 is in row 2. For side 1 that
	/// counts as behind (1 &lt; 2); for the other side the comparison flips.
	/// </summary>
	public bool IsAttackingFromBehind(TileNode target, TileNode attackFromNode)
	{
		int targetRow = target.Idx / MapNav.nodesXCount;
		int fromRow = attackFromNode.Idx / MapNav.nodesXCount;
		return Owner.PlayerSide == 1 ? (targetRow < fromRow) : (targetRow > fromRow);
	}

	/// <summary>
	/// Reports whether the target would die even on the lowest roll. It is only answered for
	/// targets in the cached attack tiles that pass CanTarget. Example: MinDamage 3 with a
	/// multiplier of 2 kills any target with 6 hitpoints or fewer.
	/// </summary>
	public bool CanSureKill(GameUnit target)
	{
		if (!_attackNodes.Contains(target.Node))
		{
			return false;
		}
		if (!CanTarget(target))
		{
			return false;
		}
		int damageMultiplier = 1;
		if (Backstab)
		{
			bool isBackstab = _attackNodes.Any((TileNode n) => IsAttackingFromBehind(target.Node, GetAttackFromNode(target.Node)));
			if (isBackstab)
			{
				damageMultiplier = BackstabMultiplier;
			}
		}
		if (target.Hitpoints <= MinDamage * damageMultiplier)
		{
			return true;
		}
		return false;
	}

	public override void Reset()
	{
		base.Reset();
		AttackData = null;
	}

	/// <summary>
	/// While sickness lasts, IsSpent keeps the value Init gave it. Otherwise the creature is spent
	/// when it has neither a move from Node nor an occupied tile in the cached attack list.
	/// </summary>
	public void UpdateSpentState()
	{
		if (!HasSummoningSickness)
		{
			IsSpent = (!GetMoveNodes(Node).Any() && !GetValidAttackNodes().Any());
		}
	}

	/// <summary>
	/// Multiplies the triangular sum 1 + 2 + … + tileCount by mod and rounds up. Example: 3 tiles
	/// sum to 6; mod 0.4 gives 2.4, which rounds to 3. A tile count of 0 or less costs 0.
	/// </summary>
	private int GetCost(int tileCount, float mod)
	{
		int tileSum = 0;
		for (int i = 1; i <= tileCount; i++)
		{
			tileSum += i;
		}
		return Mathf.CeilToInt(tileSum * mod);
	}

	private int GetMoveCost(int tileCount)
	{
		return GetCost(tileCount, MoveCostMod);
	}

	private int GetAttackCost(int tileCount)
	{
		if (FixedAttackCost > 0)
		{
			return FixedAttackCost;
		}
		return GetCost(tileCount, AttackCostMod);
	}

	/// <summary>
	/// Extends the range while the cumulative cost of one more tile fits and the range stays below
	/// AttackRange. Example: AttackCostMod 1, power 4 and AttackRange 5 give costs 1, 3 and 6, so
	/// the range is 2.
	/// </summary>
	private int GetAttackRange(int ravenPower)
	{
		if (ravenPower <= 0)
		{
			return 0;
		}
		if (FixedAttackCost > 0)
		{
			return (FixedAttackCost > ravenPower) ? 0 : AttackRange;
		}
		int range = 0;
		for (int attackCost = GetAttackCost(1); ravenPower >= attackCost && range < AttackRange; range++, attackCost = GetAttackCost(range + 1))
		{
		}
		if (range < 0)
		{
			return 0;
		}
		return range;
	}

	/// <summary>
	/// Searches outward from the target with BackwardRotation over AttackDirections, keeping only
	/// tiles in the cached move list or the creature's own tile. Returns null for a null target.
	/// </summary>
	public List<TileNode> GetAttackFromNodes(TileNode targetNode)
	{
		if (targetNode == null)
		{
			return null;
		}
		List<TileNode> list = targetNode.GetNeighbours(BackwardRotation,
			AttackDirections, AttackRange);
		if (list != null)
		{
			list = list.FindAll((n) => IsMoveNode(n) || n == Node);
		}
		return list;
	}

	/// <summary>
	/// The exclusions are checked first. After that, any AllowedTargets flag that matches the
	/// unit's kind and ownership is enough. Units that are neither Creature nor Stronghold are
	/// never targetable.
	/// </summary>
	private bool CanTarget(GameUnit unit)
	{
		if (Owner == null || unit == null)
		{
			return false;
		}
		if (unit.IsShielded && unit.Owner != Owner)
		{
			return false;
		}
		if (Type == UnitType.Healer && unit is Creature creature && creature.RuneEffect != null && creature.RuneEffect.Rune.Id == 7)
		{
			return false;
		}
		if ((AllowedTargets & Targets.OwnCreature) != 0 && unit is Creature && unit.Owner == Owner)
		{
			return true;
		}
		if ((AllowedTargets & Targets.EnemyCreature) != 0 && unit is Creature && unit.Owner != Owner)
		{
			return true;
		}
		if ((AllowedTargets & Targets.OwnStronghold) != 0 && unit is Stronghold && unit.Owner == Owner)
		{
			return true;
		}
		if ((AllowedTargets & Targets.EnemyStronghold) != 0 && unit is Stronghold && unit.Owner != Owner)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Waits while the owner is casting, and abandons the attack if this creature has died by then.
	/// The target turns to face the attacker unless the attack is a backstab. The start effects run
	/// one after another, and the animation callback, or a direct call, leads to OnImpact.
	/// </summary>
	private IEnumerator AttackRoutine()
	{
		while (Owner.IsCasting)
		{
			yield return null;
		}
		if (Hitpoints <= 0)
		{
			IsAttacking = false;
			yield break;
		}

		OnUnitEvent?.Invoke(this, UnitEvent.ATTACK_START);

		this.AttackStarted?.Invoke(this);
		Owner.OnMovePerformed();
		LookAt(AttackTarget.transform);
		Creature targetCreature = AttackTarget as Creature;
		if (targetCreature != null && !this.AttackData.IsBackstab)
		{
			targetCreature.LookAt(transform);
		}
		if (this.AttackData.IsBackstab)
		{
			AttackTarget.HUDText.Add(Localization.Get("HUD_BACKSTAB"), Color.red, 1f);
		}
		while (IsRotating || (targetCreature != null && targetCreature.IsRotating))
		{
			yield return null;
		}
		foreach (VisualEffect vfx in AttackStartVFX)
		{
			yield return StartCoroutine(vfx.Run());
		}
		if (_animator != null)
		{
			StartCoroutine(_animator.AnimateAttack(new CreatureAnimator.AnimationSequence
			{
				Callback = OnAttackAnimationDone,
				Target = AttackTarget
			}));
		}
		else
		{
			OnAttackAnimationDone();
		}
	}

	/// <summary>
	/// Melee hits land immediately. Other attack types fly a projectile from the offset point to
	/// the same offset on the target when a projectile prefab exists, and otherwise hit at once.
	/// When the flight completes, iTween calls OnImpact by name on this object, passing the
	/// projectile.
	/// </summary>
	private void OnAttackAnimationDone()
	{
		switch (this.AttackType)
		{
			case AttackType.Melee:
				StartCoroutine(OnImpact());
				break;
			case AttackType.Ranged:
			case AttackType.SpellCaster:
			case AttackType.Healer:
			{
				if (AttackTarget == null || ProjectileEffect == null)
				{
					StartCoroutine(OnImpact());
					break;
				}

				PlaySoundTrigger.PlaySoundEvent("Projectile");
				Vector3 startPosition = transform.TransformPoint(ProjectileOffset);
				Vector3 targetPosition = AttackTarget.transform.TransformPoint(ProjectileOffset);
				Vector3[] path = new Vector3[2] { startPosition, targetPosition };
				GameObject projectile = Instantiate(ProjectileEffect, startPosition, Quaternion.identity) as GameObject;
				if (projectile != null)
				{
					projectile.transform.LookAt(targetPosition);
					ProjectileSpawned?.Invoke(this, projectile);

					iTween.MoveTo(projectile, iTween.Hash("speed", ProjectileSpeed, "orienttopath", false, "path", path,
						"easetype", iTween.EaseType.linear,
						"oncomplete", "OnImpact", "oncompletetarget", gameObject, "oncompleteparams", projectile)
					);
				}

				break;
			}
		}
	}

	/// <summary>
	/// Marks the creature spent unless it may still move, removes the projectile, and applies the
	/// main effect. The stun is only applied if the target survives. Any AOE is then applied tile
	/// by tile with short pauses. Finally rotations are reset and the completion events are raised.
	/// </summary>
	private IEnumerator OnImpact(GameObject projectile = null)
	{
		_hasAttacked = true;
		IsSpent = !CanMoveAfterAttack;

		if (projectile != null)
		{
			Destroy(projectile);
		}

		foreach (VisualEffect vfx in AttackHitVFX)
		{
			Vector3 pos = ProjectileEffect != null ? AttackTarget.transform.TransformPoint(ProjectileOffset) : AttackTarget.transform.position;
			yield return StartCoroutine(vfx.Run(pos, Quaternion.identity));
		}

		int creatureKills = 0;
		int strongholdKills = 0;

		Inflict(AttackTarget, this.AttackData.Damage);
		if (!AttackTarget.IsKilled)
		{
			if (this.AttackData.Stun)
			{
				AttackTarget.Stun();
			}
		}
		else if (AttackTarget is Creature)
		{
			creatureKills++;
		}
		else if (AttackTarget is Stronghold)
		{
			strongholdKills++;
		}

		if (HasAOE)
		{
			yield return new WaitForSeconds(0.1f);
			// Node is the attack position at this point, because any move made for the attack has
			// already finished.
			List<TileNode> aoeNodes = GetAOENodes(Node, AttackTarget.Node);
			if (aoeNodes != null)
			{
				foreach (TileNode node in aoeNodes)
				{
					GameUnit gameUnit = node.Units.FirstOrDefault() as GameUnit;
					if (gameUnit != null)
					{
						foreach (VisualEffect vfx in AttackHitVFX)
						{
							yield return StartCoroutine(vfx.Run(node.transform.position, Quaternion.identity));
						}

						Inflict(gameUnit, AOEDamage);
						if(gameUnit.IsKilled)
						{
							if (gameUnit is Creature)
							{
								creatureKills++;
							}
							else if (gameUnit is Stronghold)
							{
								strongholdKills++;
							}
						}
					}

					yield return new WaitForSeconds(0.1f);
				}
			}
		}
		Creature creature = AttackTarget as Creature;
		if (creature != null && !creature.IsKilled)
		{
			creature.ResetRotation(0.5f, 0.2f);
		}
		ResetRotation(0.5f, 0.2f);
		while (IsRotating || (creature != null && creature.IsRotating))
		{
			yield return null;
		}
		// AttackData is cleared only after these events, so handlers can still read AttackTarget.
		AttackFinished?.Invoke(this);
		OnUnitEvent?.Invoke(this, UnitEvent.ATTACK_END);
		AttackData = null;
		IsAttacking = false;
		// Power and _hasAttacked have changed, so the caches and the controller's highlighted
		// tiles must be rebuilt before the creature can move again.
		if (CanMoveAfterAttack)
		{
			UpdateNodes();
			Game.Controller.ResetCreatureActionNodes();
		}
	}

	/// <summary>
	/// Runs at each turn start. It heals, then damages, targetable units on occupied tiles within
	/// one tile, playing the effects on each unit the call reports as affected.
	/// </summary>
	private IEnumerator AttackPassiveRoutine()
	{
		if (PassiveAreaDamage == 0 && PassiveAreaHeal == 0)
		{
			yield break;
		}

		List<TileNode> nodes = Node.GetAllInRangeWithUnits(1);
		if (nodes == null)
		{
			yield break;
		}
		List<GameUnit> units =
			nodes.Select((n) => n.Units.FirstOrDefault() as GameUnit)
			.ToList();
		// Drops null entries and any unit outside AllowedTargets or shielded as an enemy.
		units = units.FindAll(CanTarget);

		if (PassiveAreaHeal > 0)
		{
			List<GameUnit> healed = units.FindAll((u) => u.Owner == Owner);
			if (healed.Any())
			{
				foreach (VisualEffect vfx in AttackStartVFX)
				{
					yield return StartCoroutine(vfx.Run());
				}
				int healAmount = 0;
				foreach (GameUnit unit in units)
				{
					if (unit == null)
					{
						continue;
					}
					if (unit.Heal(PassiveAreaHeal))
					{
						foreach (VisualEffect vfx in AttackHitVFX)
						{
							Vector3 pos = ProjectileEffect != null ? unit.transform.TransformPoint(ProjectileOffset) : unit.transform.position;
							yield return StartCoroutine(vfx.Run(pos, Quaternion.identity));
						}
						healAmount++;
					}
					yield return new WaitForSeconds(0.1f);
				}
			}
		}

		if (PassiveAreaDamage > 0)
		{
			List<GameUnit> damaged = units.FindAll((u) => u.Owner != Owner);
			if (damaged.Any())
			{
				foreach (VisualEffect vfx in AttackStartVFX)
				{
					yield return StartCoroutine(vfx.Run());
				}
				int dmgAmount = 0;
				foreach (GameUnit unit in units)
				{
					if (unit == null)
					{
						continue;
					}
					if (unit.Damage(PassiveAreaDamage))
					{
						foreach (VisualEffect vfx in AttackHitVFX)
						{
							Vector3 pos = ProjectileEffect != null ? unit.transform.TransformPoint(ProjectileOffset) : unit.transform.position;
							yield return StartCoroutine(vfx.Run(pos, Quaternion.identity));
						}
						dmgAmount++;
					}
					yield return new WaitForSeconds(0.1f);
				}
			}
		}
	}

	/// <summary>
	/// The effect depends on AttackType: melee, ranged and spell attacks record this creature as
	/// the attacker before dealing damage, healers heal, and any other type has no effect.
	/// </summary>
	private void Inflict(GameUnit target, int amount)
	{
		switch (this.AttackType)
		{
			case AttackType.Melee:
				target.AttackedBy = this;
				target.Damage(amount);
				break;
			case AttackType.Ranged:
			case AttackType.SpellCaster:
				target.AttackedBy = this;
				target.Damage(amount);
				break;
			case AttackType.Healer:
				target.Heal(amount);
				break;
		}
	}

	/// <summary>
	/// Only cached move tiles are accepted. Power is deducted only after the base move has started
	/// successfully, and an ownerless creature moves without cost or the _hasMoved flag.
	/// </summary>
	public override bool MoveTo(TileNode targetNode)
	{
		if (_hasMoved || IsMoving || !IsMoveNode(targetNode))
		{
			return false;
		}
		if (Owner != null)
		{
			int moveCost = GetMoveCost(targetNode);
			if (Owner.Power >= moveCost && base.MoveTo(targetNode))
			{
				_hasMoved = true;
				Owner.Power -= moveCost;
				return true;
			}
			return false;
		}
		return base.MoveTo(targetNode);
	}

	/// <summary>
	/// New creatures start inactive and spent until OnPlayerTurnEnded clears both states.
	/// </summary>
	public override void Init(UnitEventDelegate callback)
	{
		base.Init(callback);
		HasSummoningSickness = true;
		IsSpent = true;
	}

	/// <summary>
	/// Moves without the move-tile, cost or _hasMoved checks, and charges no power.
	/// </summary>
	public bool Push(TileNode targetNode)
	{
		return base.MoveTo(targetNode);
	}

	/// <summary>
	/// A set AttackTarget means the move was the approach for an attack, so the attack continues.
	/// Otherwise this was a plain move, and the spent state is decided from the cached attack
	/// tiles. MOVE_END is raised in both cases.
	/// </summary>
	protected override void OnMovementStopped()
	{
		if (AttackTarget != null)
		{
			StartCoroutine(AttackRoutine());
		}
		else
		{
			ResetRotation(0.5f, 0f);
			Owner.OnMovePerformed();
			IsSpent = !GetValidAttackNodes().Any();
		}
		OnUnitEvent?.Invoke(this, UnitEvent.MOVE_END);
	}

	protected override void OnMovedToNode(TileNode node)
	{
		if (node.RuneEffect != null)
		{
			// Non-flying creatures trigger runes on every tile they pass; flying creatures trigger
			// them only on their destination.
			if (!IsFlying || node == MoveToNode)
			{
				node.RuneEffect.Apply(this);
			}
		}
	}

	public void Awake()
	{
		_moveNodes = new List<TileNode>();
		_attackNodes = new List<TileNode>();
	}

	/// <summary>
	/// Does nothing outside a running game controller. Otherwise it adds the owner's side tile type
	/// (Player1 for side 1, Player2 for any other side) to both the move and occupy masks.
	/// </summary>
	public override void Start()
	{
		if (Game.Controller == null)
		{
			return;
		}
		base.Start();
		_animator = GetComponentInChildren<CreatureAnimator>();
		MoveTileLayers |= (Owner.PlayerSide == 1) ? TileNode.TileTypes.Player1 : TileNode.TileTypes.Player2;
		OccupyTileLayers |= (Owner.PlayerSide == 1) ? TileNode.TileTypes.Player1 : TileNode.TileTypes.Player2;
	}
}
