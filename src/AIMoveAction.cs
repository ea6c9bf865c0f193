using System.Collections;

/// <summary>
/// Moves one creature to a tile through the controller and waits until it has arrived.
/// </summary>
public class AIMoveAction : AIAction
{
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
        while (Creature != null && Creature.Owner.IsCasting)
            yield return null;

        yield return null;

        while (Creature != null && Creature.IsMoving)
            yield return null;
    }
}
