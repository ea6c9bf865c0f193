/*
 * Checks the colour helpers' HSV conversion and brightness changes, and the fade component's
 * timing on a label, each against worked numbers.
 */
using UnityEngine;
using Xunit;

public class ColorAndFadeTests : Fresh
{
    [Fact]
    public void HsvConversionsRoundTripAndMarkGreyWithoutHue()
    {
        // For (1, 0.5, 0), green is half of the red maximum, which puts the hue at 30 degrees with
        // full saturation and value.
        var hsv = new Color(1f, 0.5f, 0f).ToHSV();
        Assert.Equal(30f, hsv.Hue, 3);
        Assert.Equal(1f, hsv.Saturation, 3);
        Assert.Equal(1f, hsv.Value, 3);
        var back = hsv.ToColor(0.5f);
        Assert.Equal(new Color(1f, 0.5f, 0f, 0.5f), back);
        // A grey has no hue and is marked -1; with zero saturation, the hue of 200 is ignored on
        // the way back.
        Assert.Equal(-1f, new Color(0.4f, 0.4f, 0.4f).ToHSV().Hue);
        Assert.Equal(new Color(0.4f, 0.4f, 0.4f), new ColorExtensions.HSV { Hue = 200f, Saturation = 0f, Value = 0.4f }.ToColor());
    }

    [Fact]
    public void BrightnessChangesKeepTheHueAndClamp()
    {
        var dark = new Color(0.5f, 0.25f, 0f);
        Assert.Equal(new Color(1f, 0.5f, 0f), dark.ToBrightnessMultiply(2f));
        // Scaling by 5 would give (2.5, 1.25), which is clamped to (1, 0.5) with the 2:1 ratio
        // kept.
        Assert.Equal(new Color(1f, 0.5f, 0f), dark.ToBrightnessMultiply(5f));
        // ToBrightness scales the colour so that its brightest channel becomes 0.25.
        Assert.Equal(new Color(0.25f, 0.125f, 0f), dark.ToBrightness(0.25f));
        Assert.Equal(new Color(0.5f, 0.75f, 1f, 0.3f), new Color(0.5f, 0.25f, 0f, 0.3f).Invert());
    }

    [Fact]
    public void FadeInOutStartsHiddenFadesInHoldsAndFadesOut()
    {
        var go = new GameObject("Banner");
        var label = go.AddComponent<UILabel>();
        var fade = go.AddComponent<GUIFadeInOut>();
        // Fade-out delay counts from the end of fade-in: shown from 1 to 1.5 seconds, held until
        // 3.5, gone by 4. At 1.7 and 3.2 seconds the alpha is 1; at 4.2 it is 0.
        fade.FadeInDelay = 1f;
        fade.FadeInTime = 0.5f;
        fade.FadeOutDelay = 2f;
        fade.FadeOutTime = 0.5f;
        Engine.Step();
        Assert.Equal(0f, label.alpha);
        Engine.RunSeconds(1.7f);
        Assert.Equal(1f, label.alpha, 2);
        Engine.RunSeconds(1.5f);
        Assert.Equal(1f, label.alpha, 2);
        Engine.RunSeconds(1f);
        Assert.Equal(0f, label.alpha, 2);
    }
}
