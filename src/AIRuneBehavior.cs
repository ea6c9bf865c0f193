/*
 * Chooses which rune the AI casts, and where, from the current player's ready runes of the
 * configured RuneType. Apply skips runes costing more than RavenPower and passes each remaining
 * rune to a finder for its type. The finder scores candidate target tiles and returns its best
 * AIRuneAction. Apply then returns the highest-weighted action across all runes. Most scores add a
 * cost term, (1 - RavenCost / RavenPower) * CostWeight, so cheaper runes rank higher.
 * AIRuneCondition separately tests whether the player or the enemy holds runes of a type in a
 * given ready state.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml.Serialization;
using System.Linq;

public class AIRuneBehavior : AIBehavior
{
	/// <summary>
	/// Fixed score for a cast that kills its target; the defensive damage branch adds it once per
	/// kill the target could make.
	/// </summary>
	public const int KILL_WEIGHT = 50;

	public Rune.Type RuneType;
	public bool AttackSureKill;
	/// <summary>
	/// Percent chance that the damage and healing finders take their offensive branch, and that the
	/// attribute finder ranks by attack power; 0 never, 100 always.
	/// </summary>
	public int OffensiveRate = 50;
	public int CostWeight = 50;
	public int Weight = 50;


	[XmlIgnore]
	public override string TypeName
	{
		get
		{
			return "Rune";
		}
	}

	public override AIAction Apply ()
	{
		// Only ready runes of RuneType are considered; with none, no action is returned.
		var myRunes = AIBehaviorTree.Current.Player.Runes.Where(r => r.IsReady && r.RuneType == RuneType).ToList();
		if (myRunes.Count == 0)
		{
			return null;
		}

		var runeActions = new List<AIAction>();
		foreach (var rune in myRunes)
		{
			if (rune.RavenCost > RavenPower)
			{
				continue;
			}

			AIAction action = null;
			// A rune type without a case here yields no action.
			switch (rune.RuneType)
			{
			case Rune.Type.Damage:
				action = FindDamageActions(rune);
				break;
			case Rune.Type.Heal:
				action = FindHealingAction(rune);
				break;
			case Rune.Type.Shield:
				action = FindShieldingAction(rune);
				break;
			case Rune.Type.Obstacle:
				action = FindObstacleAction(rune);
				break;
			case Rune.Type.Speed:
				action = FindSpeedActions(rune);
				break;
			case Rune.Type.SetAttributeTo:
				action = FindAttributeActions(rune);
				break;
			}

			if (action != null)
			{
				runeActions.Add(action);
			}
		}

		if (runeActions.Count == 0)
		{
			return null;
		}

		// Highest weight wins; OrderByDescending is stable, so ties keep the earliest rune.
		return runeActions.OrderByDescending(a => a.Weight).First();
	}


	private bool IsOffensive()
	{
		// The integer Range excludes 100, giving 0 to 99, so OffensiveRate 50 is an even chance.
		return UnityEngine.Random.Range(0, 100) < OffensiveRate;
	}

	private AIAction FindDamageActions(Rune rune)
	{
		if (EnemyCreatures == null || EnemyCreatures.Count == 0)
		{
			return null;
		}

		var actions = new List<AIAction>();

		// Sure-kill mode keeps only unshielded enemies on valid cast nodes whose Hitpoints do not
		// exceed rune.Value.
		if (AttackSureKill)
		{
			foreach (var creature in EnemyCreatures)
			{
				if (creature.IsShielded || !rune.IsValidCastNode(creature.Node) || creature.Hitpoints > rune.Value)
				{
					continue;
				}

				var action = new AIRuneAction(rune, creature.Node);
				action.Cost = rune.RavenCost;
				action.Weight = KILL_WEIGHT;
				// Cost term example: RavenCost 2, RavenPower 8 and CostWeight 50 give (1 - 0.25) *
				// 50 = 37.
				action.Weight += (int)((1f - (float)rune.RavenCost / RavenPower) * CostWeight);
				actions.Add(action);
			}


			return actions.Count == 0 ? null : actions.OrderByDescending(a => a.Weight).First();
		}

		var isOffensive = IsOffensive();
		if (isOffensive)
		{
			foreach (var creature in EnemyCreatures)
			{
				if (creature.IsShielded || !rune.IsValidCastNode(creature.Node))
				{
					continue;
				}

				var isKill = creature.Hitpoints <= rune.Value;
				var action = new AIRuneAction(rune, creature.Node);
				action.Cost = rune.RavenCost;
				// A non-kill scores the share of hitpoints removed: Value 3 on 6 hitpoints with
				// Weight 50 gives 25.
				action.Weight = isKill ? KILL_WEIGHT : (int)((float)rune.Value / creature.Hitpoints * Weight);
				action.Weight += (int)((1f - (float)rune.RavenCost / RavenPower) * CostWeight);
				actions.Add(action);
			}

			return actions.Count == 0 ? null : actions.OrderByDescending(a => a.Weight).First();
		}

		// Defensive branch: favors enemies that threaten our units most, scaled by their attack
		// power over 15 plus the most kills they could make times KILL_WEIGHT.
		foreach (var creature in EnemyCreatures)
		{
			if (creature.IsShielded || !rune.IsValidCastNode(creature.Node))
			{
				continue;
			}

			// Records the most kills this enemy could make against any unit it can attack, taken
			// from the kills out value.
			var maxKills = 0;
			foreach (var unit in Units)
			{
				if (!creature.CanAttack(unit))
				{
					continue;
				}

				int kills;
				int damage;
				GetCreatureMinAttackPower(creature, unit, out kills, out damage);
				if (kills > maxKills)
				{
					maxKills = kills;
				}
			}

			var action = new AIRuneAction(rune, creature.Node);
			action.Cost = rune.RavenCost;
			// Attack power 30 with Weight 50 gives 30 / 15 * 50 = 100, before kills and cost are
			// added.
			action.Weight = (int)(GetCreatureMinAttackPower(creature) / 15f * Weight);
			action.Weight += maxKills * KILL_WEIGHT;
			action.Weight += (int)((1f - (float)rune.RavenCost / RavenPower) * CostWeight);
			actions.Add(action);
		}

		return actions.Count == 0 ? null : actions.OrderByDescending(a => a.Weight).First();
	}

	private AIAction FindHealingAction(Rune rune)
	{
		if (Creatures == null || Creatures.Count == 0)
		{
			return null;
		}


		var actions = new List<AIAction>();

		var isOffensive = IsOffensive();
		if (isOffensive)
		{
			// Offensive healing scores the relative gain in current hitpoints, so low-hitpoint
			// creatures rank highest whatever their maximum.
			foreach (var creature in Creatures)
			{
				if (!rune.IsValidCastNode(creature.Node))
				{
					continue;
				}

				var action = new AIRuneAction(rune, creature.Node);
				action.Cost = rune.RavenCost;
				// Value 3 on 4 hitpoints gives 7 / 4 = 1.75, times Weight.
				action.Weight = (int)((float)(rune.Value + creature.Hitpoints) / creature.Hitpoints * Weight);
				action.Weight += (int)((1f - (float)rune.RavenCost / RavenPower) * CostWeight);
				actions.Add(action);
			}

			return actions.Count == 0 ? null : actions.OrderByDescending(a => a.Weight).First();
		}

		foreach (var creature in Creatures)
		{
			if (!rune.IsValidCastNode(creature.Node))
			{
				continue;
			}

			var action = new AIRuneAction(rune, creature.Node);
			action.Cost = rune.RavenCost;
			// Defensive healing scores the missing fraction: 2 of 8 hitpoints left gives 0.75 * 50
			// = 37, while a full-health creature gets only the cost term.
			action.Weight = (int)((1f - (float)creature.Hitpoints / creature.StartHitpoints) * Weight);
			action.Weight += (int)((1f - (float)rune.RavenCost / RavenPower) * CostWeight);
			actions.Add(action);
		}

		return actions.Count == 0 ? null : actions.OrderByDescending(a => a.Weight).First();
	}

	private AIAction FindShieldingAction(Rune rune)
	{
		if (Creatures == null || Creatures.Count == 0)
		{
			return null;
		}


		var actions = new List<AIAction>();

		foreach (var creature in Creatures)
		{
			// Only creatures that IsSureDeath reports as doomed are shield candidates; they are
			// scored like defensive healing.
			if (!IsSureDeath(creature) || !rune.IsValidCastNode(creature.Node))
			{
				continue;
			}

			var action = new AIRuneAction(rune, creature.Node);
			action.Cost = rune.RavenCost;
			action.Weight = (int)((1f - (float)creature.Hitpoints / creature.StartHitpoints) * Weight);
			action.Weight += (int)((1f - (float)rune.RavenCost / RavenPower) * CostWeight);
			actions.Add(action);
		}

		return actions.Count == 0 ? null : actions.OrderByDescending(a => a.Weight).First();
	}

	private AIAction FindObstacleAction(Rune rune)
	{
		if (EnemyCreatures == null || EnemyCreatures.Count == 0)
		{
			return null;
		}


		// Finds the enemy creature that deals the most damage to any of our units that IsSureDeath
		// reports as doomed and that it can attack; the >= check below keeps the earlier creature
		// on ties.
		var maxPossibleDamages = int.MinValue;
		var maxAttackKills = 0;
		Creature maxAttackCreature = null;
		GameUnit maxAttackUnit = null;

		foreach (var creature in EnemyCreatures)
		{
			var maxAttackPower = int.MinValue;
			var localMaxAttackKills = 0;
			GameUnit localMaxAttackUnit = null;

			foreach (var unit in Units)
			{
				if (!IsSureDeath(unit) || !creature.CanAttack(unit))
				{
					continue;
				}

				int kills;
				int damage;
				GetCreatureMinAttackPower(creature, unit, out kills, out damage);

				if (damage > maxAttackPower)
				{
					maxAttackPower = damage;
					localMaxAttackUnit = unit;
					localMaxAttackKills = kills;
				}
			}

			if (localMaxAttackUnit == null || maxPossibleDamages >= maxAttackPower)
			{
				continue;
			}

			maxPossibleDamages = maxAttackPower;
			maxAttackCreature = creature;
			maxAttackUnit = localMaxAttackUnit;
			maxAttackKills = localMaxAttackKills;
		}

		if (maxAttackCreature == null)
		{
			return null;
		}

		// Takes the path the chosen creature would follow to its attack position on its target;
		// with no path, no obstacle is placed.
		var moveNodes = maxAttackCreature.GetPathTo(maxAttackCreature.GetAttackFromNode(maxAttackUnit.Node));
		if (moveNodes == null)
		{
			return null;
		}

		// After reversal, the loop tries the path's last nodes first and returns the first valid
		// cast node.
		moveNodes.Reverse();
		foreach (var node in moveNodes)
		{
			if (!rune.IsValidCastNode(node))
			{
				continue;
			}

			var action = new AIRuneAction(rune, node);
			action.Cost = rune.RavenCost;
			// Zero possible kills leaves only the cost term.
			action.Weight = maxAttackKills * Weight;
			action.Weight += (int)((1f - (float)rune.RavenCost / RavenPower) * CostWeight);
			return action;
		}

		return null;

	}

	private AIAction FindSpeedActions(Rune rune)
	{
		// A Value below 1 targets our own creatures that are not Ranger, Healer or Wizard;
		// otherwise the same kinds of enemy are targeted.
		if (rune.Value < 1)
		{
			var myCreatures = Creatures.Where(c => c.Type != UnitType.Ranger && c.Type != UnitType.Healer && c.Type != UnitType.Wizard)
				.ToList();

			var minMoves = int.MaxValue;
			TileNode minMoveTile = null;
			var maxRatio = 0f;
			foreach (var creature in myCreatures)
			{
				// Because minMoves only falls, the chosen tile belongs to the valid creature with
				// the fewest non-empty MoveNodes; ties keep the first.
				if (creature.MoveNodes.Count >= minMoves || creature.MoveNodes.Count == 0 || !rune.IsValidCastNode(creature.Node))
				{
					continue;
				}

				var range = creature.GetMoveRange(Player.MaxPower);
				minMoves = creature.MoveNodes.Count;
				// Example: 3 move nodes over a range of 6 gives 0.5, adding 25 with Weight 50.
				maxRatio = (float)minMoves / range;
				minMoveTile = creature.Node;
			}

			if (minMoveTile == null)
			{
				return null;
			}

			var action = new AIRuneAction(rune, minMoveTile);
			action.Cost = rune.RavenCost;
			action.Weight = (int)((1f - (float)rune.RavenCost / RavenPower) * CostWeight);
			action.Weight += (int)(maxRatio * Weight);
			return action;
		}
		else
		{

			var enemies = EnemyCreatures.Where(c => c.Type != UnitType.Ranger && c.Type != UnitType.Healer && c.Type != UnitType.Wizard)
				.ToList();

			// Picks the valid enemy with the highest GetCreatureMinAttackPower; the <= check keeps
			// the first on ties.
			var maxAttack = int.MinValue;
			TileNode maxAttackTile = null;
			foreach (var enemy in enemies)
			{
				var attack = GetCreatureMinAttackPower(enemy);
				if (attack <= maxAttack || !rune.IsValidCastNode(enemy.Node))
				{
					continue;
				}

				maxAttack = attack;
				maxAttackTile = enemy.Node;
			}

			if (maxAttackTile == null)
			{
				return null;
			}

			var action = new AIRuneAction(rune, maxAttackTile);
			action.Cost = rune.RavenCost;
			action.Weight = (int)((1f - (float)rune.RavenCost / RavenPower) * CostWeight);
			// Scaled as in the defensive damage branch: attack 45 with Weight 50 adds 150.
			action.Weight += (int)(maxAttack / 15f * Weight);
			return action;
		}
	}

	private AIAction FindAttributeActions(Rune rune)
	{
		if (EnemyCreatures.Count == 0)
		{
			return null;
		}

		Creature maxAttacker = null;
		var maxValue = 0;
		// Same roll as IsOffensive, taken once for every enemy.
		var offensive = UnityEngine.Random.Range(0, 100) < OffensiveRate;

		foreach (var enemy in EnemyCreatures)
		{
			// Enemies with 4 or fewer hitpoints are never chosen.
			if (enemy.Hitpoints <= 4)
			{
				continue;
			}

			// An enemy qualifies only if one of our non-Healer creatures can attack it.
			var isValid = false;
			foreach (var creature in Creatures)
			{
				if (creature.Type == UnitType.Healer)
				{
					continue;
				}

				if (creature.CanAttack(enemy))
				{
					isValid = true;
					break;
				}
			}

			if (!isValid)
				continue;

			var value = offensive ? GetCreatureMinAttackPower(enemy) : enemy.Hitpoints;
			foreach (var creature in Creatures)
			{
				// The value is multiplied by 4 at most once, when any creature, Healers included,
				// can attack the enemy and Power left after paying the rune covers that attack's
				// cost; 5 becomes 20.
				if (creature.CanAttack(enemy) && Player.Power - rune.RavenCost >= creature.GetAttackCost(enemy))
				{
					value *= 4;
					break;
				}
			}

			// maxValue starts at 0, so an enemy whose value is 0 or less is never picked.
			if (value > maxValue)
			{
				maxValue = value;
				maxAttacker = enemy;
			}
		}

		if (maxAttacker == null)
		{
			return null;
		}

		// A fixed weight of 100 with no cost term; Cost stays at the RavenCost set by the
		// constructor.
		return new AIRuneAction(rune, maxAttacker.Node) { Weight = 100 };
	}
}


[Serializable]
public class AIRuneCondition : AIBehaviorCondition
{
	public enum RuneConditionMode
	{
		HasRune,
		HasNotRune,
		EnemyHasRune,
		EnemyHasNotRune
	}

	public Rune.Type RuneType;
	public RuneConditionMode ConditionMode;
	public bool IsReady;

	public AIRuneCondition() : base(ConditionType.Rune)
	{
		// Defaults to matching only runes that are ready.
		IsReady = true;
	}

	/// <summary>
	/// Counts runes of RuneType whose IsReady equals this condition's IsReady; the HasNot modes are
	/// exact negations of the Has modes, and an unlisted mode returns false.
	/// </summary>
	public override bool IsSet (bool isFirstPass)
	{
		switch (ConditionMode)
		{
		case RuneConditionMode.HasRune:
			return AIBehaviorTree.Current.Player.Runes.Count(r => r.RuneType == RuneType && r.IsReady == IsReady) != 0;
		case RuneConditionMode.HasNotRune:
			return AIBehaviorTree.Current.Player.Runes.Count(r => r.RuneType == RuneType && r.IsReady == IsReady) == 0;
		case RuneConditionMode.EnemyHasRune:
			return AIBehaviorTree.Current.Enemy.Runes.Count(r => r.RuneType == RuneType && r.IsReady == IsReady) != 0;
		case RuneConditionMode.EnemyHasNotRune:
			return AIBehaviorTree.Current.Enemy.Runes.Count(r => r.RuneType == RuneType && r.IsReady == IsReady) == 0;
		}

		return false;
	}
}
