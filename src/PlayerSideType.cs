/// <summary>
/// The values of GamePlayer.PlayerSide (an int) as the AI names them: side 1 starts on the left.
/// </summary>
public static class PlayerSideType
{
    public const int LEFT = 1;
}
