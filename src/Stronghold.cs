/// <summary>
/// A side's camp on its edge row: a unit that is attacked and destroyed but never moves.
/// </summary>
public class Stronghold : GameUnit
{
    public override bool MoveTo(TileNode node)
    {
        return false;
    }
}
