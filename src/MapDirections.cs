/// <summary>
/// Compass directions on the board as seen from side 1: North is the way side 1 faces.
/// </summary>
[System.Flags]
public enum MapDirections
{
    None = 0,
    North = 1,
    NorthEast = 2,
    East = 4,
    SouthEast = 8,
    South = 16,
    SouthWest = 32,
    West = 64,
    NorthWest = 128
}
