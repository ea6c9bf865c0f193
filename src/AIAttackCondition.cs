/*
 * Answers, for one side of the current tree's match, whether its creatures can attack, cannot
 * attack, can attack a stronghold, or can surely kill an opposing unit. IsSet takes the attacking
 * creatures and the opposing units from AIBehaviorTree.Current according to Mode. It hands the
 * sure-kill modes to HasSureKill and settles the other modes in one scan of creature–enemy pairs
 * whose cost the owner can pay.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AIAttackCondition : AIBehaviorCondition
{
    public enum AttackConditionMode
    {
        CanPlayerAttack,
		PlayerCannotAttack,
		PlayerHasSureKill,
        EnemyCanAttack,
		EnnemyCannotAttack,
        EnemyHasSureKill,
		PlayerCanAttackStronghold,
		EnemyCanAttackStronghold,
    }

    public AttackConditionMode Mode;

    /// <summary>
    /// Cost cap for sure-kill runes and attacks; zero or less means no cap.
    /// </summary>
    public int MaxCost;

    /// <summary>
    /// Expected sure-kill result: with false, the sure-kill modes hold when no sure kill exists.
    /// </summary>
    public bool SureKillTrue = true;

    public AIAttackCondition()
        : base(ConditionType.CanAttack)
    {
    }

	public override bool IsSet(bool isFirstPass)
	{
		List<Creature> creatures;
		List<GameUnit> enemies;

		switch (Mode)
		{
			case AttackConditionMode.CanPlayerAttack:
			case AttackConditionMode.PlayerCannotAttack:
			case AttackConditionMode.PlayerHasSureKill:
			case AttackConditionMode.PlayerCanAttackStronghold:
		        creatures = AIBehaviorTree.Current.PlayerCreatures;
        		enemies = AIBehaviorTree.Current.EnemyUnits;
				break;
			case AttackConditionMode.EnemyCanAttack:
			case AttackConditionMode.EnnemyCannotAttack:
			case AttackConditionMode.EnemyHasSureKill:
			case AttackConditionMode.EnemyCanAttackStronghold:
				creatures = AIBehaviorTree.Current.EnemyCreatures;
        		enemies = AIBehaviorTree.Current.PlayerUnits;
				break;
			default:
				return false;
		}

		if (Mode == AttackConditionMode.PlayerHasSureKill || Mode == AttackConditionMode.EnemyHasSureKill)
		{
			return SureKillTrue == HasSureKill(creatures, enemies);
		}

        // The first usable pair decides the can and cannot modes; stronghold modes return true
        // only on a stronghold target and otherwise keep scanning.
        foreach (Creature creature in creatures)
        {
			if (creature.IsSpent || creature.Type == UnitType.Healer)
                continue;

            foreach (GameUnit enemy in enemies)
            {
				if (!creature.CanAttack(enemy))
					continue;

				int cost = creature.GetAttackCost(enemy);
				// Attacks costing more than the owner's current Power are skipped, not counted.
				if (cost > creature.Owner.Power)
					continue;

				if (enemy.Type == UnitType.Stronghold)
				{
					if (Mode == AttackConditionMode.EnemyCanAttackStronghold || Mode == AttackConditionMode.PlayerCanAttackStronghold)
					{
						return true;
					}
				}

				switch(Mode)
				{
					case AttackConditionMode.CanPlayerAttack:
					case AttackConditionMode.EnemyCanAttack:
        				return true;
					case AttackConditionMode.PlayerCannotAttack:
					case AttackConditionMode.EnnemyCannotAttack:
						return false;
				}
            }
        }

	    // No usable pair was found: the can modes fail, the cannot modes pass, and stronghold
	    // modes fall through to false.
	    switch(Mode)
		{
			case AttackConditionMode.CanPlayerAttack:
			case AttackConditionMode.EnemyCanAttack:
				return false;
			case AttackConditionMode.PlayerCannotAttack:
			case AttackConditionMode.EnnemyCannotAttack:
				return true;
		}

        return false;
    }

	private bool HasSureKill(List<Creature> creatures, List<GameUnit> enemies)
	{
		List<Rune> readyRunes;
		if (Mode == AttackConditionMode.PlayerHasSureKill)
		{
			readyRunes = AIBehaviorTree.Current.Player.Runes.Where(r => r.IsReady && r.RuneType == Rune.Type.Damage).ToList();
		}
		else
		{
			readyRunes = AIBehaviorTree.Current.Enemy.Runes.Where(r => r.IsReady && r.RuneType == Rune.Type.Damage).ToList();
		}
			
		// Ready damage runes are tried first; a rune kills when it can be cast on the enemy's
		// node, its Value reaches the enemy's Hitpoints and the enemy is not shielded.
		foreach (var runeData in readyRunes)
		{
			if (MaxCost > 0 && runeData.RavenCost > MaxCost)
				continue;

			foreach (var enemy in enemies)
			{
				if (runeData.IsValidCastNode(enemy.Node) && runeData.Value >= enemy.Hitpoints && !enemy.IsShielded)
				{
					return true;
				}
			}
		}

		foreach (var creature in creatures)
		{
			if (creature.IsSpent || creature.Type == UnitType.Healer || creature.HasAttacked)
				continue;

			foreach (var enemy in enemies)
			{
				if (!creature.CanAttack(enemy) || MaxCost > 0 && creature.GetAttackCost(enemy) > MaxCost || enemy.IsShielded)
				{
					continue;
				}
				
				int minDamage = creature.MinDamage;
				// Backstab multiplies MinDamage once if any node the creature can attack from is
				// behind the enemy; e.g. MinDamage 3 with multiplier 2 gives 6.
				if (creature.Backstab)
				{
					var attackFromNodes = creature.GetAttackFromNodes(enemy.Node);
					foreach (var node in attackFromNodes)
					{
						if (creature.IsAttackingFromBehind(enemy.Node, node))
						{
							minDamage *= creature.BackstabMultiplier;
							break;
						}
					}
				}
					
				if (minDamage >= enemy.Hitpoints)
				{
					return true;
				}
				else if (creature.HasAOE)
				{
					var AOENodes = creature.GetAOENodes(creature.GetAttackFromNode(enemy.Node), enemy.Node);
					foreach (var node in AOENodes)
					{
						GameUnit unit = node.Units.FirstOrDefault() as GameUnit;
						if (unit == null || unit.Owner == creature.Owner || unit.IsShielded)
						{
							continue;
						}
						
						if (creature.AOEDamage >= unit.Hitpoints)
						{
							return true;
						}
					}
				}
			}
		}
		
		return false;
	}
}
