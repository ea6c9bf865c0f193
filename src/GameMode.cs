/// <summary>
/// What kind of game is played. Stored in PlayerPrefs by value, so keep the order.
/// </summary>
public enum GameMode
{
    SinglePlayerCampaign,
    CustomGame,
    Multiplayer,
    Tutorial
}
