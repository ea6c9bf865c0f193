/*
 * Checks shared helpers: version strings turned into numeric IDs, float wrapping and angle
 * clamping, adding a component only when it is missing, and a fade component that restores its
 * renderer and then destroys itself.
 */
using UnityEngine;
using Xunit;

public class BaseRulesTests : Fresh
{
    [Fact]
    public void BuildInfoReadsItsAssetAndParsesVersions()
    {
        Assert.Equal("1.0.0", BuildInfo.Version);
        // The expected IDs put major x 1000000 + minor x 1000 + patch together, so "1.0.0" gives
        // 1000000 and "1.2.3" gives 1002003.
        Assert.Equal(1000000, BuildInfo.VersionID);
        Assert.Equal(1002003, BuildInfo.GetVersionID("1.2.3"));
        Assert.Equal(2, BuildInfo.GetMajorVersion("2.x"));
        Assert.Equal(0, BuildInfo.GetMinorVersion("2.x"));
        // A major part that is not a number is expected to read as 1, and "2.x" gives minor 0.
        Assert.Equal(1, BuildInfo.GetMajorVersion("beta"));
        // 2148 x 1000000 would exceed int.MaxValue (2147483647), and the expected ID is then 0.
        Assert.Equal(0, BuildInfo.GetVersionID("2148.0.0"));
    }

    [Fact]
    public void WrapValueClampsLoopsAndPingPongs()
    {
        Assert.Equal(1f, 1.5f.WrapValue(WrapMode.Clamp));
        Assert.Equal(0.25f, 1.25f.WrapValue(WrapMode.Loop), 4);
        Assert.Equal(0.75f, 1.25f.WrapValue(WrapMode.PingPong), 4);
        // With the range 10..20 (span 10), 5 loops forward to 15. At the upper bound, 3 in 1..3
        // wraps to 1. PingPong reflects 3.5 back off 3 to 2.5.
        Assert.Equal(15f, 5f.WrapValue(10f, 20f, WrapMode.Loop), 4);
        Assert.Equal(1f, 3f.WrapValue(1f, 3f, WrapMode.Loop), 4);
        Assert.Equal(2.5f, 3.5f.WrapValue(1f, 3f, WrapMode.PingPong), 4);
        Assert.Equal(350f, (-10f).ClampAngle());
        Assert.Equal(10f, 370f.ClampAngle());
    }

    [Fact]
    public void GetOrAddComponentAddsOnlyWhenMissing()
    {
        var go = new GameObject("holder");
        var added = go.transform.GetOrAddComponent<GUIValue>();
        Assert.NotNull(added);
        Assert.Same(added, go.transform.GetOrAddComponent<GUIValue>());
        Assert.Single(go.GetComponents<GUIValue>());
    }

    [Fact]
    public void AutoTransparentFadesBackRestoresTheShaderAndRemovesItself()
    {
        var go = new GameObject("wall");
        var renderer = go.AddComponent<MeshRenderer>();
        var shader = renderer.material.shader;
        var fade = go.AddComponent<AutoTransparent>();
        Engine.Step();
        Assert.NotSame(shader, renderer.material.shader);
        Engine.RunSeconds(0.5f);
        Assert.True(renderer.material.color.a < 1f);
        Engine.RunSeconds(1.5f);
        Assert.Same(shader, renderer.material.shader);
        Assert.Equal(1f, renderer.material.color.a);
        Assert.True(fade == null);
    }
}
