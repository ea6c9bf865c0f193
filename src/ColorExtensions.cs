/*
 * Gives Unity colors helpers for HSV and brightness work, plus a set of hex color strings. ToColor
 * and ToHSV convert between Color and the HSV struct, which holds hue in degrees 0..360 and
 * saturation and value in 0..1. ToHSV marks achromatic colors with a hue of -1, which ToColor
 * never reads, because zero saturation returns grey first. ToBrightnessMultiply and ToBrightness
 * work through HSBColor, and Invert flips the RGB channels.
 */
using UnityEngine;

public static class ColorExtensions {
    /// <summary>
    /// Hex RGB strings written without a leading #.
    /// </summary>
    public const string LORE_OF_FIRE_COLOR = "cd2c48";
    public const string LORE_OF_HEAVENS_COLOR = "4bacd3";
    public const string LORE_OF_DEATH_COLOR = "7234b6";
    public const string LORE_OF_METAL_COLOR = "d2bf21";
    public const string LORE_OF_HIGH_MAGIC_COLOR = "aad5e4";
    public const string LORE_OF_DARK_MAGIC_COLOR = "28196f";
    public const string LORE_OF_BIG_WAAAGH_COLOR = "40a346";
    public const string LORE_OF_TZEENTCH_COLOR = "c462be";
    public const string LORE_OF_SLAANESH_COLOR = "ca338a";
    public const string LORE_OF_LIFE_COLOR = "00a86b";
    public const string LORE_OF_LIGHT = "fdff81";
    public const string LORE_OF_SHADOWS = "41425c";
    public const string LORE_OF_BEASTS = "fd9e0f";
    public const string POSITIVE_COLOR = "29cc29";
    public const string NEGATIVE_COLOR = "e51717";

    public struct HSV {
        public float Hue;
        public float Saturation;
        public float Value;
    }

    ///<summary>
    /// Converts from hsv color space to Unity RGB color space
    /// <param name="h">Hue (0..360)</param>
    /// <param name="s">Saturation (0..1)</param>
    /// <param name="v">Value (0..1)</param>
    /// <param name="a">Alpha (0..1)</param>
    ///</summary>
    public static Color ToColor(this HSV hsv, float a = 1) {
        float H = hsv.Hue;
        float S = hsv.Saturation;
        float V = hsv.Value;

        // Zero saturation is grey, so the hue is ignored.
        if (S == 0f) {
            return new Color(V, V, V, a);
        }

        // Hue is split into six 60-degree sectors: i is the sector and f the position within it.
        // Example: H 90, S 1, V 1 gives i 1, f 0.5, p 0, q 0.5 and t 0.5, so case 1 yields (0.5,
        // 1, 0).
        float h_ = H / 60f;
        int i = (int) h_;
        float f = h_ - i;
        float p = V * (1f - S);
        float q = V * (1f - S * f);
        float t = V * (1f - S * (1f - f));
        Color col = new Color(0f, 0f, 0f, a);

        switch (i) {
            case 0:
                col.r = V;
                col.g = t;
                col.b = p;
                break;
            case 1:
                col.r = q;
                col.g = V;
                col.b = p;
                break;
            case 2:
                col.r = p;
                col.g = V;
                col.b = t;
                break;
            case 3:
                col.r = p;
                col.g = q;
                col.b = V;
                break;
            case 4:
                col.r = t;
                col.g = p;
                col.b = V;
                break;
            // The default branch covers sector 5.
            default:
                col.r = V;
                col.g = p;
                col.b = q;
                break;
        }

        return col;
    }

    ///<summary>
    /// Converts from Unity RGB color space to HSV color space
    ///</summary>
    public static HSV ToHSV(this Color color) {
        // The value is the largest channel and cd is the chroma.
        float cmin = Mathf.Min(Mathf.Min(color.r, color.g), color.b);
        float cmax = Mathf.Max(Mathf.Max(color.r, color.g), color.b);
        float cd = cmax - cmin;
        HSV hsv = new HSV {Value = cmax};

        // Black gets saturation 0 and hue -1 instead of dividing by a zero cmax.
        if (!Mathf.Approximately(cmax, 0f)) {
            hsv.Saturation = cd / cmax;
        }
        else {
            hsv.Saturation = 0f;
            hsv.Hue = -1;
            return hsv;
        }

        // Equal channels mean grey, and hue -1 avoids dividing by a zero chroma.
        if (Mathf.Approximately(cmin, cmax)) {
            hsv.Value = cmax;
            hsv.Saturation = 0f;
            hsv.Hue = -1;
            return hsv;
        }

        // Hue in sixths comes from whichever channel is largest. Example: (1, 0, 0.5) gives (0 -
        // 0.5)/1 = -0.5, which times 60 is -30 and wraps to 330.
        if (color.r == cmax) {
            hsv.Hue = (color.g - color.b) / cd;
        }
        else if (color.g == cmax) {
            hsv.Hue = 2f + (color.b - color.r) / cd;
        }
        else {
            hsv.Hue = 4f + (color.r - color.g) / cd;
        }

        hsv.Hue *= 60f;

        if (hsv.Hue < 0.0) {
            hsv.Hue += 360f;
        }

        return hsv;
    }

    /// <summary>
    /// Scales the HSBColor brightness b; the default doubles it.
    /// </summary>
    public static Color ToBrightnessMultiply(this Color color, float brightnessMultiplier = 2f) {
        HSBColor hsbColor = HSBColor.FromColor(color);
        hsbColor.b *= brightnessMultiplier;
        return hsbColor.ToColor();
    }

    public static Color ToBrightness(this Color color, float brightness) {
        HSBColor hsbColor = HSBColor.FromColor(color);
        hsbColor.b = brightness;
        return hsbColor.ToColor();
    }

    /// <summary>
    /// Each RGB channel becomes 1 minus itself, and alpha is kept.
    /// </summary>
    public static Color Invert(this Color color) {
        return new Color(1f - color.r, 1f - color.g, 1f - color.b, color.a);
    }
}
