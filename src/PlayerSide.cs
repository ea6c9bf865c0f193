/// <summary>
/// The board sides as GamePlayer.PlayerSide numbers them.
/// </summary>
public static class PlayerSide
{
    public const int Blue = 1;
}
