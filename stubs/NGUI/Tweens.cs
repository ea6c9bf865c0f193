// Stand-in for NGUI: tweens of alpha, position and scale that play on the engine's simulated time.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
    public enum Style { Once, Loop, PingPong }

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    [SerializeField] float _factor;
    [SerializeField] float _direction = 1f;
    bool _begun;
    float _startTime;

    float AmountPerDelta { get { return (duration > 0f ? 1f / duration : 1000f) * _direction; } }

    void Update()
    {
        if (!_begun)
        {
            _begun = true;
            _startTime = Time.time + delay;
        }
        if (Time.time < _startTime - 1e-5f) return;

        // This always advances on scaled time. NGUI tweens have ignoreTimeScale on by default, so
        // they advance on real time and are not slowed or paused by Time.timeScale.
        _factor += AmountPerDelta * Time.deltaTime;
        if (style == Style.Loop)
        {
            if (_factor > 1f) _factor -= Mathf.Floor(_factor);
            else if (_factor < 0f) _factor += Mathf.Ceil(-_factor);
        }
        else if (style == Style.PingPong)
        {
            if (_factor > 1f) { _factor = 2f - _factor; _direction = -_direction; }
            else if (_factor < 0f) { _factor = -_factor; _direction = -_direction; }
            _factor = Mathf.Clamp01(_factor);
        }

        // A step within rounding of the end counts as reaching it.
        bool finished = style == Style.Once && (duration <= 0f || (_direction > 0f ? _factor >= 1f - 1e-4f : _factor <= 1e-4f));
        if (!finished)
        {
            Sample(_factor, false);
            return;
        }
        _factor = _direction > 0f ? 1f : 0f;
        Sample(_factor, true);
        enabled = false;
        EventDelegate.Execute(onFinished);
    }

    /// <summary>
    /// The eased factor goes straight to OnUpdate here. NGUI also passes it through the tweener's
    /// animationCurve first, which this stub does not have.
    /// </summary>
    void Sample(float factor, bool isFinished) { OnUpdate(Ease(method, Mathf.Clamp01(factor)), isFinished); }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void PlayForward() { Play(true); }

    public void PlayReverse() { Play(false); }

    /// <summary>Plays on from the current factor towards the end (forward) or the start (reverse).</summary>
    public void Play(bool forward)
    {
        _direction = forward ? 1f : -1f;
        enabled = true;
    }

    /// <summary>The tween of type T on go (added if missing), set to play once from its start over duration.</summary>
    protected static T Begin<T>(GameObject go, float duration, float delay) where T : UITweener
    {
        var tween = go.GetComponent<T>() ?? go.AddComponent<T>();
        tween._begun = false;
        tween._factor = 0f;
        tween._direction = 1f;
        tween.duration = duration;
        tween.delay = delay;
        tween.method = Method.Linear;
        tween.style = Style.Once;
        tween.onFinished.Clear();
        tween.enabled = true;
        return tween;
    }

    /// <summary>Ends a tween begun with no duration: its end value at once.</summary>
    protected static void FinishNow(UITweener tween)
    {
        if (tween.duration > 0f) return;
        tween.Sample(1f, true);
        tween.enabled = false;
    }

    static float Ease(Method method, float f)
    {
        const float pi = Mathf.PI;
        switch (method)
        {
            case Method.EaseIn: return 1f - Mathf.Sin(0.5f * pi * (1f - f));
            case Method.EaseOut: return Mathf.Sin(0.5f * pi * f);
            case Method.EaseInOut: return f - Mathf.Sin(2f * pi * f) / (2f * pi);
            case Method.BounceIn: return 1f - Bounce(1f - f);
            case Method.BounceOut: return Bounce(f);
            default: return f;
        }
    }

    static float Bounce(float f)
    {
        if (f < 1f / 2.75f) return 7.5625f * f * f;
        if (f < 2f / 2.75f) { f -= 1.5f / 2.75f; return 7.5625f * f * f + 0.75f; }
        if (f < 2.5f / 2.75f) { f -= 2.25f / 2.75f; return 7.5625f * f * f + 0.9375f; }
        f -= 2.625f / 2.75f;
        return 7.5625f * f * f + 0.984375f;
    }
}

/// <summary>Tweens the alpha of the UIRect on its object, or else of its renderer's material colour.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    public float value
    {
        get
        {
            var rect = GetComponent<UIRect>();
            if (rect != null) return rect.alpha;
            var r = GetComponent<Renderer>();
            return r != null ? r.material.color.a : 1f;
        }
        set
        {
            var rect = GetComponent<UIRect>();
            if (rect != null) { rect.alpha = value; return; }
            var r = GetComponent<Renderer>();
            if (r == null) return;
            var c = r.material.color;
            c.a = value;
            r.material.color = c;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha, float delay = 0f)
    {
        var tween = Begin<TweenAlpha>(go, duration, delay);
        tween.from = tween.value;
        tween.to = alpha;
        FinishNow(tween);
        return tween;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        var tween = Begin<TweenPosition>(go, duration, 0f);
        tween.from = tween.value;
        tween.to = pos;
        FinishNow(tween);
        return tween;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        var tween = Begin<TweenScale>(go, duration, 0f);
        tween.from = tween.value;
        tween.to = scale;
        FinishNow(tween);
        return tween;
    }
}
