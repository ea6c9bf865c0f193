using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// Moves one creature to a better tile: nearer to what it can attack (or heal) next turn, onto
/// resource tiles not yet held, and away from tiles where it would die. Scores every creature and
/// move tile against staying put and returns the move that gains the most, or null when no move
/// is better.
/// </summary>
public class AIMovementBehavior : AIScoringBehavior
{
    public enum MovementMode
    {
        /// <summary>Weighs targets, resources and safety together.</summary>
        Default,
        /// <summary>Only the resource tiles count (and not dying).</summary>
        CaptureResources
    }

    public MovementMode Mode;

    /// <summary>
    /// Bit mask over UnitType values; only creatures whose type bit is set are moved.
    /// </summary>
    public int MovableCreatures = 255;

    public float TargetWeight = 33.33f;
    public float ResourceWeight = 33.33f;
    public float SafetyWeight = 33.33f;
    public float DeathWeight = 50f;
    public float CostWeight = 10f;

    [XmlIgnore]
    public override string TypeName
    {
        get { return "Movement"; }
    }

    public override AIAction Apply()
    {
        if (Creatures == null || EnemyUnits == null || RavenPower <= 0)
            return null;

        var creatures = Creatures.Where(c => !c.IsKilled && !c.IsSpent && !c.IsMoving && c.Node != null
                                             && c.MoveNodes.Count > 0 && (MovableCreatures & (int)c.Type) != 0).ToList();

        AIMoveAction best = null;
        foreach (var creature in creatures)
        {
            float stay = GetNodeScore(creature, creature.Node, 0);

            foreach (var node in creature.MoveNodes)
            {
                int cost = creature.GetMoveCost(node);
                if (node.IsOccupied || !CanGo(creature, node, cost))
                    continue;

                int gain = Mathf.RoundToInt(GetNodeScore(creature, node, cost) - stay);
                if (gain <= 0 || (best != null && gain <= best.Weight))
                    continue;

                best = new AIMoveAction(creature, node) { Cost = cost, Weight = gain };
            }
        }

        return best;
    }

    /// <summary>
    /// How good a tile is for the creature at the end of this turn, in weight points; staying put
    /// costs nothing.
    /// </summary>
    private float GetNodeScore(Creature creature, TileNode node, int cost)
    {
        int damage = GetDanger(creature, node);

        float score = 0f;
        if (Mode == MovementMode.Default)
            score += GetTargetScore(creature, node) * TargetWeight
                     + (1f - Mathf.Clamp01((float)damage / creature.Hitpoints)) * SafetyWeight;
        if (node.IsResourceTile() && node.ControlledByPlayer != Player)
            score += ResourceWeight;
        if (damage >= creature.Hitpoints)
            score -= DeathWeight;
        score -= (float)cost / RavenPower * CostWeight;
        return score;
    }

    /// <summary>
    /// From 0 to 1: half for the targets reachable from the tile next turn (a stronghold counts
    /// as 4, and 4 fill it), half for how near the nearest target is. A healer's targets are its
    /// own hurt units, or its own units when none is hurt.
    /// </summary>
    private float GetTargetScore(Creature creature, TileNode node)
    {
        bool isHealer = creature.AttackType == AttackType.Healer;
        List<GameUnit> targets;
        if (isHealer)
        {
            targets = Units.Where(u => u != creature && !u.IsKilled && u.Hitpoints < u.StartHitpoints).ToList();
            if (targets.Count == 0)
                targets = Units.Where(u => u != creature && !u.IsKilled).ToList();
        }
        else
        {
            targets = EnemyUnits.Where(u => !u.IsKilled && !u.IsShielded).ToList();
        }

        if (targets.Count == 0)
            return 0f;

        // Next turn the creature attacks from this tile with full power. GetAttackNodes takes the
        // move there off the power, so that move's cost is added back.
        var attackNodes = creature.GetAttackNodes(node, Player.MaxPower + creature.GetMoveCost(node));
        float reach = 0f;
        int nearest = int.MaxValue;
        foreach (var target in targets)
        {
            if (target.Node == null)
                continue;

            if (attackNodes.Contains(target.Node))
                reach += GetUnitMultiplicator(target);

            nearest = Mathf.Min(nearest, node.TileCountTo(target.Node));
        }

        var map = node.MapNav;
        float size = map != null ? Mathf.Max(map.nodesXCount, map.nodesYCount) : 8f;
        float nearness = nearest == int.MaxValue ? 0f : 1f - Mathf.Clamp01((nearest - 1) / size);
        return 0.5f * Mathf.Clamp01(reach / STRONGHOLD_UNIT_MULTIPLIER) + 0.5f * nearness;
    }
}
