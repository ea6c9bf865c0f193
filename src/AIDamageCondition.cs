/*
 * Decides an AI behavior condition by comparing an estimated damage total for the AI's own
 * creatures against one for the enemy creatures. IsSet builds both totals through GetGain, then
 * applies the comparison chosen by PriorityType. Each total adds the ready damage runes of the
 * first creature's owner to a per-creature estimate. That estimate picks minimum, average or
 * maximum damage by priority, counts healers as zero, and scores area attacks per direction.
 */
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class AIDamageCondition : AIBehaviorCondition
{

    public enum DamageConditionType
    {
        LessThanEnemy = 0,
        LessEqualThanEnemy = 1,
        EqualAsEnemy = 2,
        EqualLargerThanEnemy  = 3,
        LargerThanEnemy = 4
    }

    public DamageConditionType PriorityType;
    public Priority AttackPriority;
    public Priority DefensePriority;

    public AIDamageCondition() :
        base(ConditionType.Damage)
    {

    }

    public override bool IsSet(bool isFirstPass)
    {
        int attack = GetAttackGain();
        int defense = GetDefenseGain();

        // Attack is the left operand in each case, so LessThanEnemy means own total below enemy
        // total; an unlisted value yields false.
        switch (PriorityType)
        {
            case DamageConditionType.LessThanEnemy:
                return (attack < defense);
            case DamageConditionType.LessEqualThanEnemy:
                return (attack <= defense);
            case DamageConditionType.EqualAsEnemy:
                return (attack == defense);
            case DamageConditionType.EqualLargerThanEnemy:
                return (attack >= defense);
            case DamageConditionType.LargerThanEnemy:
                return (attack > defense);
            default:
                return false;
        }
    }

    private int GetDamage(Creature creature)
    {
        if (creature.Type == UnitType.Healer) {
            return 0;
        }
        // When the owner is the player but AttackPriority matches no case, control falls through
        // to the DefensePriority switch.
        if (creature.Owner == AIBehavior.Player)
        {
            switch (AttackPriority)
            {
                case Priority.Low:
                    return creature.MinDamage;
                case Priority.Medium:
                    // Integer division truncates, so MinDamage 3 and MaxDamage 6 give 4.
                    return (creature.MinDamage + creature.MaxDamage) / 2;
                case Priority.High:
                    return creature.MaxDamage;
            }
        }
        switch (DefensePriority)
        {
            case Priority.Low:
                return creature.MinDamage;
            case Priority.Medium:
                return (creature.MinDamage + creature.MaxDamage) / 2;
            case Priority.High:
                return creature.MaxDamage;
        }
        return 0;
    }

    private int GetCreatureDamage(Creature creature)
    {
        // The area path skips GetDamage entirely, so neither the healer check nor the priorities
        // apply to it.
        if (!creature.HasAOE)
        {
            return GetDamage(creature);
        }
        else
        {
            int aoeDamage = 0;
            // Only the lowest eight bits of AOEDirections are read; for example, three set bits
            // with AOEDamage 2 and AOERange 4 give 3 × 8 = 24.
            for (int i = 0; i < 8; i++)
            {
                if (((int)creature.AOEDirections & (1 << i)) != 0)
                {
                    aoeDamage += creature.AOEDamage * creature.AOERange;
                }
            }
            return aoeDamage;
        }
    }

    private int GetAttackGain()
    {
        return GetGain(AIBehavior.Creatures);
    }

    private int GetDefenseGain()
    {
        return GetGain(AIBehavior.EnemyCreatures);
    }

    private int GetGain(List<Creature> creatures)
    {
        int damage = 0;

        // Add the rune's damage as it will also perform the same, but multiple times
        if (creatures.Count > 0)
        {
            GamePlayer player = creatures[0].Owner;
            var runes = player.Runes.Where(r => r.IsReady && r.RuneType == Rune.Type.Damage).ToList();
            foreach (var rune in runes)
            {
                damage += rune.Value;
            }
        }

        foreach (Creature creature in creatures)
        {
            damage += GetCreatureDamage(creature);
        }

        return damage;
    }
}
