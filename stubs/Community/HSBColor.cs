// Stand-in for the community HSBColor script: a colour as hue, saturation, brightness and alpha (each 0..1), converted to and from RGB.
using System;
using UnityEngine;

[Serializable]
public struct HSBColor
{
    public float h;
    public float s;
    public float b;
    public float a;

    public HSBColor(float h, float s, float b, float a)
    {
        this.h = h;
        this.s = s;
        this.b = b;
        this.a = a;
    }

    public static HSBColor FromColor(Color color)
    {
        float max = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
        float min = Mathf.Min(color.r, Mathf.Min(color.g, color.b));
        float chroma = max - min;
        float hue = 0f;
        if (chroma > 0f)
        {
            if (max == color.r) hue = (color.g - color.b) / chroma;
            else if (max == color.g) hue = 2f + (color.b - color.r) / chroma;
            else hue = 4f + (color.r - color.g) / chroma;
            hue = Mathf.Repeat(hue / 6f, 1f);
        }
        return new HSBColor(hue, max > 0f ? chroma / max : 0f, max, color.a);
    }

    /// <summary>Hue wraps around; saturation, brightness and alpha are clamped to 0..1.</summary>
    public static Color ToColor(HSBColor hsb)
    {
        float v = Mathf.Clamp01(hsb.b), sat = Mathf.Clamp01(hsb.s), alpha = Mathf.Clamp01(hsb.a);
        if (sat <= 0f) return new Color(v, v, v, alpha);
        float sector = Mathf.Repeat(hsb.h, 1f) * 6f;
        int i = (int)sector % 6;
        float f = sector - (int)sector;
        float p = v * (1f - sat), q = v * (1f - sat * f), t = v * (1f - sat * (1f - f));
        switch (i)
        {
            case 0: return new Color(v, t, p, alpha);
            case 1: return new Color(q, v, p, alpha);
            case 2: return new Color(p, v, t, alpha);
            case 3: return new Color(p, q, v, alpha);
            case 4: return new Color(t, p, v, alpha);
            default: return new Color(v, p, q, alpha);
        }
    }

    public Color ToColor() { return ToColor(this); }

    public override string ToString() { return "H:" + h + " S:" + s + " B:" + b + " A:" + a; }
}
