using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Lets a healer heal a hurt unit of its own side: builds one AIAttackAction per healer and hurt
/// unit (a healer's attack heals), scores it and returns the highest-weighted one, or null.
/// </summary>
public class AIHealingBehavior : AIScoringBehavior
{
    /// <summary>
    /// Only units missing at least this many hitpoints are healed.
    /// </summary>
    public int MinMissingHitpoints = 1;

    public bool HealStrongholds = true;

    public float HealWeight = 33.33f;
    public float SaveWeight = 33.33f;
    public float CostWeight = 33.33f;
    public float DeathWeight = 33.33f;

    [XmlIgnore]
    public override string TypeName
    {
        get { return "Healing"; }
    }

    public override AIAction Apply()
    {
        if (Creatures == null || Units == null || RavenPower <= 0)
            return null;

        var healers = Creatures.Where(c => c.AttackType == AttackType.Healer && !c.IsKilled && !c.HasAttacked && c.AttackNodes.Count > 0).ToList();
        if (healers.Count == 0)
            return null;

        int minMissing = Mathf.Max(1, MinMissingHitpoints);
        var hurtUnits = Units.Where(u => u != null && !u.IsKilled && u.Hitpoints > 0
                                         && GetMaxHitpoints(u) - u.Hitpoints >= minMissing
                                         && (HealStrongholds || u.Type != UnitType.Stronghold)).ToList();
        if (hurtUnits.Count == 0)
            return null;

        var actions = new List<AIAction>();
        foreach (var healer in healers)
        {
            foreach (var unit in hurtUnits)
            {
                if (unit == healer || !healer.CanAttack(unit))
                    continue;

                int danger;
                var fromNode = FindHealFromNode(healer, unit, out danger);
                if (fromNode == null)
                    continue;

                // A healer that would die on the way never goes; one that would die standing
                // there goes only when survival does not matter most.
                int cost = healer.GetAttackCost(unit.Node, fromNode);
                bool death = danger >= healer.Hitpoints;
                if (!CanGo(healer, fromNode, cost) || (death && SurvivalRate == Priority.High))
                    continue;

                int maxHitpoints = GetMaxHitpoints(unit);
                int healed = Mathf.Min(maxHitpoints - unit.Hitpoints, (healer.MinDamage + healer.MaxDamage) / 2);
                // Saved: the enemy could kill the unit now, but not after the smallest heal.
                int threat = GetTileNodeMinDamage(unit.Node);
                bool saves = threat >= unit.Hitpoints && threat < unit.Hitpoints + healer.MinDamage;

                var action = new AIAttackAction(unit);
                action.Cost = cost;
                action.AddCreature(healer, fromNode);

                // Example with 33.33 weights: 3 of 6 hitpoints healed on a creature, not saved,
                // cost 2 of 10 power, no death: 16 + 26 = 42, doubled when healing from where the
                // healer stands.
                action.Weight = (int)((float)healed / maxHitpoints * HealWeight * GetUnitMultiplicator(unit));
                action.Weight += (saves ? 1 : 0) * (int)SaveWeight;
                action.Weight += (int)((1 - (float)cost / RavenPower) * CostWeight);
                action.Weight -= (death ? 1 : 0) * (int)DeathWeight;
                action.Weight *= fromNode == healer.Node ? 2 : 1;

                actions.Add(action);
            }
        }

        return actions.OrderByDescending(a => a.Weight).FirstOrDefault();
    }

    /// <summary>
    /// The free tile (or the healer's own) to heal from that is least dangerous to stand on,
    /// preferring the healer's own tile, then the nearer tile.
    /// </summary>
    private TileNode FindHealFromNode(Creature healer, GameUnit target, out int danger)
    {
        TileNode bestNode = null;
        danger = int.MaxValue;
        int bestDistance = int.MaxValue;

        var fromNodes = healer.GetAttackFromNodes(target.Node);
        if (fromNodes == null)
            return null;

        foreach (var node in fromNodes)
        {
            if (node.IsOccupied && node != healer.Node)
                continue;

            int nodeDanger = GetDanger(healer, node);
            int distance = healer.TileCountTo(node);

            if (nodeDanger < danger || (nodeDanger == danger && distance < bestDistance))
            {
                bestNode = node;
                danger = nodeDanger;
                bestDistance = distance;
            }
        }

        return bestNode;
    }

    private static int GetMaxHitpoints(GameUnit unit)
    {
        return unit.StartHitpoints > 0 ? unit.StartHitpoints : unit.Hitpoints;
    }
}
