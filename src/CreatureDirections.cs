/// <summary>
/// Directions relative to the way a creature faces; AIBehavior counts bits 0-7.
/// </summary>
[System.Flags]
public enum CreatureDirections
{
    Forward = 1,
    Backward = 2,
    Left = 4,
    Right = 8,
    DiagonalForwardLeft = 16,
    DiagonalForwardRight = 32,
    DiagonalBackwardLeft = 64,
    DiagonalBackwardRight = 128
}
