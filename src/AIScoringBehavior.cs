/// <summary>
/// What the healing and movement behaviours share when they score a creature's way to a tile:
/// the cap on the cost, and the danger of the walk and of standing there.
/// </summary>
public abstract class AIScoringBehavior : AIBehavior
{
    public Priority SurvivalRate = Priority.Medium;

    /// <summary>
    /// Zero or less means no cap; raven power still bounds the cost.
    /// </summary>
    public int MaxCost;

    /// <summary>
    /// Whether the creature can pay the cost and would live through the walk to the tile.
    /// </summary>
    protected bool CanGo(Creature creature, TileNode node, int cost)
    {
        return (MaxCost <= 0 || cost <= MaxCost) && cost <= RavenPower
               && (node == creature.Node || GetMoveDamage(creature, node) < creature.Hitpoints);
    }

    /// <summary>
    /// The damage the creature may take walking to the tile and standing there.
    /// </summary>
    protected int GetDanger(Creature creature, TileNode node)
    {
        int danger = GetTileNodeDamage(node, SurvivalRate);
        return node == creature.Node ? danger : danger + GetMoveDamage(creature, node);
    }
}
