// Stand-in for iTween: each tween is a component on its target that moves, scales or punches it over simulated time.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// This stub has only seven ease types, unlike iTween, which also has expo, circ, bounce,
    /// elastic, spring and others. An unknown name given as a string falls back to the default
    /// ease.
    /// </summary>
    public enum EaseType { linear, easeInQuad, easeOutQuad, easeInOutQuad, easeInSine, easeOutSine, easeInOutSine }

    enum Kind { MoveTo, ScaleTo, PunchPosition, PunchRotation, PunchScale }

    const float DefaultTime = 1f;
    /// <summary>
    /// Here the default ease is easeInOutQuad, unlike iTween, whose default ease is easeOutExpo.
    /// </summary>
    const EaseType DefaultEase = EaseType.easeInOutQuad;

    Kind _kind;
    [NonSerialized] Hashtable _args; // a clone made by Instantiate gets no arguments and drops the tween
    float _duration, _delay, _elapsed;
    EaseType _ease;
    bool _isLocal, _began, _finished;
    Vector3[] _path;
    Vector3 _from, _to;
    Quaternion _fromRotation;

    #region Static API

    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0)
        {
            Debug.LogError("iTween.Hash: key/value pairs expected, got an odd number of arguments.");
            return null;
        }
        var hash = new Hashtable(args.Length / 2);
        for (int i = 0; i < args.Length; i += 2) hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, Kind.MoveTo, args); }

    public static void ScaleTo(GameObject target, Vector3 scale, float time) { Launch(target, Kind.ScaleTo, Hash("scale", scale, "time", time)); }

    public static void PunchPosition(GameObject target, Vector3 amount, float time) { Launch(target, Kind.PunchPosition, Hash("amount", amount, "time", time)); }

    public static void PunchRotation(GameObject target, Vector3 amount, float time) { Launch(target, Kind.PunchRotation, Hash("amount", amount, "time", time)); }

    public static void PunchScale(GameObject target, Vector3 amount, float time) { Launch(target, Kind.PunchScale, Hash("amount", amount, "time", time)); }

    /// <summary>Removes every running tween of the object where it stands, without oncomplete.</summary>
    public static void Stop(GameObject target)
    {
        if (target == null) return;
        foreach (var tween in target.GetComponents<iTween>()) tween.Halt(false);
    }

    static void Launch(GameObject target, Kind kind, Hashtable args)
    {
        if (target == null || args == null) return;
        // A new tween of the same kind replaces the running one; a replaced punch first returns to its rest value.
        foreach (var running in target.GetComponents<iTween>())
            if (running._kind == kind) running.Halt(true);
        var tween = target.AddComponent<iTween>();
        tween.Setup(kind, args);
    }

    #endregion

    /// <summary>
    /// Only time, delay, easetype, islocal, path, movetopath, speed, orienttopath, the target
    /// values and the oncomplete keys are read. Other iTween arguments such as looptype, onstart,
    /// onupdate or ignoretimescale are ignored here, whereas iTween acts on them.
    /// </summary>
    void Setup(Kind kind, Hashtable args)
    {
        _kind = kind;
        _args = new Hashtable(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry e in args) _args[e.Key.ToString()] = e.Value;
        _duration = Float("time", DefaultTime);
        _delay = Float("delay", 0f);
        _ease = ParseEase(_args["easetype"]);
        _isLocal = Bool("islocal", kind == Kind.PunchPosition);
    }

    void Update()
    {
        if (_finished) return;
        if (_args == null) { Halt(false); return; }
        if (_delay > 0f)
        {
            _delay -= Time.deltaTime;
            if (_delay > 0f) return;
        }
        if (!_began) Begin();
        _elapsed += Time.deltaTime;
        float t = _duration > 0f ? Mathf.Clamp01(_elapsed / _duration) : 1f;
        Apply(t);
        if (t >= 1f) Complete();
    }

    /// <summary>Takes the start values when the tween actually starts (after its delay).</summary>
    void Begin()
    {
        _began = true;
        var tr = transform;
        switch (_kind)
        {
            case Kind.MoveTo:
                Vector3 current = _isLocal ? tr.localPosition : tr.position;
                var points = new List<Vector3>();
                if (_args["path"] is Vector3[] path && path.Length > 0)
                {
                    if (Bool("movetopath", true) && path[0] != current) points.Add(current);
                    points.AddRange(path);
                }
                else
                {
                    points.Add(current);
                    points.Add(Target("position", current, t => _isLocal ? t.localPosition : t.position));
                }
                _path = points.ToArray();
                if (_args.ContainsKey("speed"))
                {
                    float speed = Float("speed", 0f);
                    _duration = speed > 0f ? PathLength() / speed : 0f;
                }
                break;
            case Kind.ScaleTo:
                _from = tr.localScale;
                _to = Target("scale", _from, t => t.localScale);
                break;
            case Kind.PunchPosition:
                _from = _isLocal ? tr.localPosition : tr.position;
                _to = Target("amount", Vector3.zero, null);
                break;
            case Kind.PunchRotation:
                _fromRotation = tr.localRotation;
                _to = Target("amount", Vector3.zero, null);
                break;
            case Kind.PunchScale:
                _from = tr.localScale;
                _to = Target("amount", Vector3.zero, null);
                break;
        }
    }

    void Apply(float t)
    {
        var tr = transform;
        // Punches swing out and back with a decaying wave that is zero at both ends.
        float punch = Mathf.Sin(t * Mathf.PI * 3f) * (1f - t);
        switch (_kind)
        {
            case Kind.MoveTo:
                Vector3 direction;
                Vector3 pos = PointOnPath(Ease(_ease, t), out direction);
                if (_isLocal) tr.localPosition = pos; else tr.position = pos;
                if (Bool("orienttopath", false) && direction.sqrMagnitude > 1e-10f)
                {
                    if (_isLocal && tr.parent != null) direction = tr.parent.rotation * direction;
                    tr.rotation = Quaternion.LookRotation(direction);
                }
                break;
            case Kind.ScaleTo:
                tr.localScale = Vector3.Lerp(_from, _to, Ease(_ease, t));
                break;
            case Kind.PunchPosition:
                if (_isLocal) tr.localPosition = _from + _to * punch; else tr.position = _from + _to * punch;
                break;
            case Kind.PunchRotation:
                tr.localRotation = _fromRotation * Quaternion.Euler(_to * punch);
                break;
            case Kind.PunchScale:
                tr.localScale = _from + _to * punch;
                break;
        }
    }

    void Complete()
    {
        _finished = true;
        Destroy(this);
        var method = _args["oncomplete"] as string;
        if (string.IsNullOrEmpty(method)) return;
        var target = _args.ContainsKey("oncompletetarget") ? _args["oncompletetarget"] as GameObject : gameObject;
        if (target) target.SendMessage(method, _args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
    }

    void Halt(bool restorePunch)
    {
        if (_finished) return;
        _finished = true;
        if (restorePunch && _began && _kind != Kind.MoveTo && _kind != Kind.ScaleTo) Apply(1f);
        Destroy(this);
    }

    #region Helpers

    float PathLength()
    {
        float length = 0f;
        for (int i = 1; i < _path.Length; i++) length += Vector3.Distance(_path[i - 1], _path[i]);
        return length;
    }

    /// <summary>The point at fraction f of the path's length, and the direction of travel there.</summary>
    Vector3 PointOnPath(float f, out Vector3 direction)
    {
        direction = Vector3.zero;
        if (_path.Length == 1) return _path[0];
        float remaining = PathLength() * f;
        for (int i = 1; i < _path.Length; i++)
        {
            Vector3 a = _path[i - 1], b = _path[i];
            float segment = Vector3.Distance(a, b);
            direction = b - a;
            if (remaining <= segment || i == _path.Length - 1)
                return segment > 0f ? Vector3.Lerp(a, b, remaining / segment) : b;
            remaining -= segment;
        }
        return _path[_path.Length - 1];
    }

    /// <summary>A Vector3 argument (or a Transform's value), else the fallback with any "x"/"y"/"z" arguments put in.</summary>
    Vector3 Target(string key, Vector3 fallback, Func<Transform, Vector3> fromTransform)
    {
        object value = _args[key];
        if (value is Vector3 v) return v;
        if (value is Transform t && t && fromTransform != null) return fromTransform(t);
        if (_args.ContainsKey("x")) fallback.x = Float("x", fallback.x);
        if (_args.ContainsKey("y")) fallback.y = Float("y", fallback.y);
        if (_args.ContainsKey("z")) fallback.z = Float("z", fallback.z);
        return fallback;
    }

    float Float(string key, float fallback)
    {
        return _args[key] is IConvertible c ? Convert.ToSingle(c) : fallback;
    }

    bool Bool(string key, bool fallback)
    {
        return _args[key] is bool b ? b : fallback;
    }

    static EaseType ParseEase(object value)
    {
        if (value is EaseType ease) return ease;
        if (value is string s && Enum.TryParse(s, true, out EaseType parsed)) return parsed;
        return DefaultEase;
    }

    static float Ease(EaseType ease, float t)
    {
        switch (ease)
        {
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return t * (2f - t);
            case EaseType.easeInOutQuad: return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
            case EaseType.easeInSine: return 1f - Mathf.Cos(t * Mathf.PI / 2f);
            case EaseType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2f);
            case EaseType.easeInOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
            default: return t;
        }
    }

    #endregion
}
