/// <summary>
/// The device class the game runs on; see Platforms.platform.
/// </summary>
public enum Platform
{
    Desktop,
    iPhone,
    iPad,
    Android,
    AndroidTablet
}
