/*
 * Builds and plays out one attack on a single target by one or more creatures. Creatures and
 * AttackFromNodes are parallel lists, and index i pairs a creature with the tile it attacks from.
 * IsValid and Apply both recheck each pair before acting. Apply is a coroutine that issues each
 * attack through Game.Controller and waits for it to finish, under one shared six-second budget.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AIAttackAction : AIAction
{
    public GameUnit Target { get; private set; }

    /// <summary>
    /// Kept index-aligned with AttackFromNodes, so add only through AddCreature or AddCreatures.
    /// </summary>
    public List<Creature> Creatures { get; private set; }

    public List<TileNode> AttackFromNodes { get; private set; }

    public AIAttackAction(GameUnit target) : base(AIActionType.Attack)
    {
        Target = target;
        Creatures = new List<Creature>();
        AttackFromNodes = new List<TileNode>();
    }

    public override bool IsValid()
    {
        if (Target == null || Target.IsKilled)
            return false;

        for (var i = 0; i < Creatures.Count; i++)
        {
            // A single spent creature, or one whose tile can no longer reach the target, makes the
            // whole action invalid.
            if (Creatures[i].IsSpent || !IsValidAttack(Creatures[i], AttackFromNodes[i]))
                return false;
        }

        return true;
    }

    public void AddCreature(Creature creature, TileNode attackFromNode)
    {
        Creatures.Add(creature);
        AttackFromNodes.Add(attackFromNode);
    }

    public void AddCreatures(List<Creature> creatures, List<TileNode> attackFromNodes)
    {
        // Empty or mismatched lists are rejected as a whole and nothing is added, which keeps the
        // two lists aligned.
        if (creatures.Count != attackFromNodes.Count || creatures.Count == 0)
        {
            Debug.LogWarning("Trying to add creatures and attack from nodes with different size");
            return;
        }

        Creatures.AddRange(creatures);
        AttackFromNodes.AddRange(attackFromNodes);
    }

    public override IEnumerator Apply()
    {
        // With two attackers, if the first one's tile lies inside the second one's AOE area, the
        // pairs swap so the AOE attack goes first.
        if (Creatures.Count == 2 && Creatures[1].HasAOE)
        {
            var nodes = Creatures[1].GetAOENodes(AttackFromNodes[1], Target.Node);
            if (nodes.Contains(AttackFromNodes[0]))
            {
                var first = Creatures[1];
                var firstNode = AttackFromNodes[1];
                Creatures[1] = Creatures[0];
                Creatures[0] = first;
                AttackFromNodes[1] = AttackFromNodes[0];
                AttackFromNodes[0] = firstNode;
            }
        }

        // Taken once before the loop, so the six-second real-time limit covers all attacks
        // together, not each one.
        var time = Time.realtimeSinceStartup;
        for (var i = 0; i < Creatures.Count; i++)
        {
            // A failed recheck stops all the remaining attacks, not just this one.
            if (!IsValidAttack(Creatures[i], AttackFromNodes[i]))
                yield break;

            var unit = Creatures[i];
            var node = AttackFromNodes[i];

            Game.Controller.AttackWithCreature(unit, Target, node);
            while (unit.Owner.IsCasting || unit.IsAttacking)
            {
                if (Time.realtimeSinceStartup - time > 6)
                    yield break;
                yield return null;
            }
            yield return new WaitForSeconds(1);
        }
    }

    private bool IsValidAttack(Creature creature, TileNode attackFromNode)
    {
        if (Target == null || Target.Hitpoints == 0 || Target.IsKilled)
            return false;

        // Asks for the current attack-from tiles, so the check fails once the target has moved out
        // of reach of the planned tile.
        var attackNodes = creature.GetAttackFromNodes(Target.Node);
        return attackNodes.Contains(attackFromNode);
    }
}
