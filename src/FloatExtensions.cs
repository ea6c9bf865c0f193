using UnityEngine;

public static class FloatExtensions {
    /// <summary>
    /// Wraps into the 0..1 range.
    /// </summary>
    public static float WrapValue(this float value, WrapMode wrapMode) {
        return WrapValue(value, 0f, 1f, wrapMode);
    }

    public static float WrapValue(this float value, float start = 0f, float end = 1f, WrapMode wrapMode = WrapMode.Clamp) {
        switch (wrapMode) {
            case WrapMode.Clamp:
            case WrapMode.ClampForever:
                return Mathf.Clamp(value, start, end);
            case WrapMode.Default:
            case WrapMode.Loop:
                // Loop maps the value into start..end. Example: 1.25 over 0..1 gives 0.25, and 3
                // over 1..3 gives 1. When end equals start, Repeat has zero length to work with.
                return Mathf.Repeat(value - start, end - start) + start;
            case WrapMode.PingPong:
                return Mathf.PingPong(value - start, end - start) + start;
            default:
                return value;
        }
    }

    /// <summary>
    /// Wraps an angle once into the range by adding or subtracting the max angle,
    /// as an extension method.
    /// </summary>
    /// <param name="value">Angle</param>
    /// <param name="minAngle">Min angle</param>
    /// <param name="maxAngle">Max angle</param>
    public static float ClampAngle(this float value, float minAngle = 0f, float maxAngle = 360f) {
        if (value < minAngle) {
            value += maxAngle;
        }
        else if (value > maxAngle) {
            value -= maxAngle;
        }

        return value;
    }
}
