/// <summary>
/// Whether a rune is cast on a unit or on the tile itself.
/// </summary>
public enum TargetType
{
    Unit,
    TileNode
}
