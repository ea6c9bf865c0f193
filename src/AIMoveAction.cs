using System.Collections;
using UnityEngine;

/// <summary>
/// Moves one creature to a tile through the controller and waits until it has arrived.
/// </summary>
public class AIMoveAction : AIAction
{
    /// <summary>
    /// Gives up waiting for a walk that never ends after this many seconds.
    /// </summary>
    public const float MAX_MOVE_TIME = 10f;

    public AIMoveAction(Creature creature, TileNode targetNode) : base(AIActionType.Move)
    {
        Creature = creature;
        TargetNode = targetNode;
        Cost = creature != null ? creature.GetMoveCost(targetNode) : 0;
    }

    public Creature Creature { get; private set; }

    public TileNode TargetNode { get; private set; }

    public override bool IsValid()
    {
        if (Creature == null || Creature.IsKilled || Creature.IsMoving || Creature.Owner == null || TargetNode == null)
            return false;

        return !TargetNode.IsOccupied && Creature.IsMoveNode(TargetNode) && Creature.GetMoveCost(TargetNode) <= Creature.Owner.Power;
    }

    public override IEnumerator Apply()
    {
        if (!IsValid())
            yield break;

        Game.Controller.MoveCreature(Creature, TargetNode);

        // The controller holds the move back while a rune is being cast, and starts it on the
        // frame after the cast ends.
        var time = Time.realtimeSinceStartup;
        while (Creature != null && Creature.Owner.IsCasting)
        {
            if (Time.realtimeSinceStartup - time > MAX_MOVE_TIME)
                yield break;
            yield return null;
        }

        yield return null;

        while (Creature != null && Creature.IsMoving)
        {
            if (Time.realtimeSinceStartup - time > MAX_MOVE_TIME)
                yield break;
            yield return null;
        }
    }
}
