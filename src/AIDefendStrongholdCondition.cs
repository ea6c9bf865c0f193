using System;
using System.Linq;

/// <summary>
/// Holds when one of the player's strongholds can be attacked by an enemy creature on the enemy's
/// next turn (or, with IsThreatened false, when none can). With SureKillOnly only an enemy whose
/// minimum damage destroys the stronghold counts.
/// </summary>
[Serializable]
public class AIDefendStrongholdCondition : AIBehaviorCondition
{
    public bool IsThreatened = true;

    public bool SureKillOnly;

    public AIDefendStrongholdCondition() : base(ConditionType.Defensive)
    {
    }

    public override bool IsSet(bool isFirstPass)
    {
        return IsAnyStrongholdThreatened() == IsThreatened;
    }

    private bool IsAnyStrongholdThreatened()
    {
        var units = AIBehavior.Units;
        var enemies = AIBehavior.EnemyCreatures;
        if (units == null || enemies == null)
            return false;

        var strongholds = units.Where(u => u != null && u.Type == UnitType.Stronghold && !u.IsKilled && u.Hitpoints > 0).ToList();
        // The enemy creatures' attack tiles are worked out with the enemy's full power, which is
        // what they will have on their next turn.
        foreach (var enemy in enemies)
        {
            if (enemy == null || enemy.IsKilled || enemy.AttackType == AttackType.Healer)
                continue;

            foreach (var stronghold in strongholds)
            {
                if (!enemy.CanAttack(stronghold))
                    continue;

                if (!SureKillOnly)
                    return true;

                var attackFromNodes = enemy.GetAttackFromNodes(stronghold.Node);
                int damage = enemy.MinDamage;
                if (attackFromNodes != null && AIBehavior.FindFirstBackstabNode(enemy, stronghold.Node, attackFromNodes) != null)
                    damage *= enemy.BackstabMultiplier;

                if (damage >= stronghold.Hitpoints)
                    return true;
            }
        }

        return false;
    }
}
