/// <summary>
/// How fast the computer plays its turn. Stored in PlayerPrefs by value; Normal is the default.
/// </summary>
public enum AISpeed
{
    Slow,
    Normal = 1,
    Fast,
    VeryFast
}
