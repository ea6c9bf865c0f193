using UnityEngine;

/// <summary>
/// Converts gesture distances from screen pixels to centimetres, so gestures feel the same on
/// every screen density.
/// </summary>
public static class FingerGesturesExtensions
{
    // Used when the device does not report its dpi (Screen.dpi is 0).
    private const float DefaultDpi = 160f;
    private const float CentimetersPerInch = 2.54f;

    public static float Centimeters(this float pixels)
    {
        return pixels * CentimetersPerInch / Dpi;
    }

    public static Vector2 Centimeters(this Vector2 pixels)
    {
        return pixels * (CentimetersPerInch / Dpi);
    }

    private static float Dpi
    {
        get { return Screen.dpi > 0f ? Screen.dpi : DefaultDpi; }
    }
}
