// Stand-in for FingerGestures: recognizer components that turn finger input into events sent as messages to a target.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Finger = FingerGestures.Finger;

/// <summary>Sends its event as a message to Target (its own object when empty) while it and FingerGestures are enabled.</summary>
public abstract class GestureRecognizer : MonoBehaviour
{
    public GameObject Target;
    /// <summary>The message name; the recognizer's usual one (OnTap, OnDrag, ...) when empty.</summary>
    public string MessageName;

    protected abstract string DefaultMessageName { get; }
    internal virtual int Order { get { return 3; } }

    internal virtual void FingerDown(Finger finger) { }
    internal virtual void FingersMoved(List<Finger> moved) { }
    internal virtual void FingerUp(Finger finger, float timeHeldDown) { }
    internal virtual void ResetState() { }

    protected virtual void OnDisable() { ResetState(); }

    protected void Send(object e)
    {
        var target = Target != null ? Target : gameObject;
        target.SendMessage(string.IsNullOrEmpty(MessageName) ? DefaultMessageName : MessageName, e, SendMessageOptions.DontRequireReceiver);
    }
}

/// <summary>A per-finger event detector; FingerIndex limits it to one finger (0 the first down, 1 the second...), -1 any.</summary>
public abstract class FingerEventDetector : GestureRecognizer
{
    public int FingerIndex = -1;

    protected bool Accepts(Finger finger) { return FingerIndex < 0 || finger.Index == FingerIndex; }
}

public class FingerDownDetector : FingerEventDetector
{
    protected override string DefaultMessageName { get { return "OnFingerDown"; } }
    internal override int Order { get { return 0; } }

    internal override void FingerDown(Finger finger)
    {
        if (Accepts(finger)) Send(new FingerDownEvent { Position = finger.Position, Selection = finger.Selection });
    }
}

public class FingerUpDetector : FingerEventDetector
{
    protected override string DefaultMessageName { get { return "OnFingerUp"; } }
    internal override int Order { get { return 0; } }

    internal override void FingerUp(Finger finger, float timeHeldDown)
    {
        if (Accepts(finger)) Send(new FingerUpEvent { Position = finger.Position, Selection = finger.Selection, TimeHeldDown = timeHeldDown });
    }
}

/// <summary>Enter when a finger comes down on or moves onto an object, Exit when it moves off it or lifts.</summary>
public class FingerHoverDetector : FingerEventDetector
{
    readonly Dictionary<Finger, GameObject> _hovered = new Dictionary<Finger, GameObject>();

    protected override string DefaultMessageName { get { return "OnFingerHover"; } }
    internal override int Order { get { return 1; } }

    internal override void FingerDown(Finger finger) { Hover(finger); }

    internal override void FingersMoved(List<Finger> moved)
    {
        foreach (var f in moved) Hover(f);
    }

    internal override void FingerUp(Finger finger, float timeHeldDown)
    {
        if (!_hovered.TryGetValue(finger, out var old)) return;
        _hovered.Remove(finger);
        if (old != null) SendHover(finger, old, FingerHoverPhase.Exit);
    }

    internal override void ResetState() { _hovered.Clear(); }

    void Hover(Finger finger)
    {
        if (!Accepts(finger)) return;
        _hovered.TryGetValue(finger, out var old);
        if (_hovered.ContainsKey(finger) && old == finger.Selection) return;
        _hovered[finger] = finger.Selection;
        if (old != null) SendHover(finger, old, FingerHoverPhase.Exit);
        if (finger.Selection != null) SendHover(finger, finger.Selection, FingerHoverPhase.Enter);
    }

    void SendHover(Finger finger, GameObject selection, FingerHoverPhase phase)
    {
        Send(new FingerHoverEvent { Position = finger.Position, Selection = selection, Phase = phase });
    }
}

/// <summary>A finger lifted with no other finger down during its press, within MoveTolerance pixels of where it
/// went down and, if MaxDuration is above 0, within MaxDuration seconds.</summary>
public class TapRecognizer : GestureRecognizer
{
    public float MoveTolerance = 5f;
    public float MaxDuration = 0.5f;

    protected override string DefaultMessageName { get { return "OnTap"; } }
    internal override int Order { get { return 2; } }

    internal override void FingerUp(Finger finger, float timeHeldDown)
    {
        if (!finger.Alone || finger.MaxDistance > MoveTolerance || (MaxDuration > 0f && timeHeldDown > MaxDuration)) return;
        Send(new TapGesture { Position = finger.Position, Selection = finger.Selection });
    }
}

/// <summary>One finger (the only one down) moved more than MoveTolerance pixels: Started, then Updated with the
/// move so far and with each later move; Ended when it lifts or a second finger comes down.</summary>
public class DragRecognizer : GestureRecognizer
{
    public float MoveTolerance = 5f;

    Finger _finger;
    Vector2 _last;
    GameObject _selection;

    protected override string DefaultMessageName { get { return "OnDrag"; } }

    internal override void FingerDown(Finger finger)
    {
        if (_finger != null && finger != _finger) End();
    }

    internal override void FingersMoved(List<Finger> moved)
    {
        if (_finger == null)
        {
            var touches = FingerGestures.Touches;
            if (touches.Count != 1 || !moved.Contains(touches[0]) || touches[0].MaxDistance <= MoveTolerance) return;
            _finger = touches[0];
            // A finger that shared the screen with another may have moved before; only its last move counts then.
            _last = _finger.Alone ? _finger.StartPosition : _finger.PreviousPosition;
            _selection = _finger.Selection;
            SendDrag(ContinuousGesturePhase.Started, _last, Vector2.zero);
        }
        else if (!moved.Contains(_finger)) return;
        var delta = _finger.Position - _last;
        _last = _finger.Position;
        SendDrag(ContinuousGesturePhase.Updated, _last, delta);
    }

    internal override void FingerUp(Finger finger, float timeHeldDown)
    {
        if (finger == _finger) End();
    }

    internal override void ResetState() { _finger = null; }

    void End()
    {
        var position = _finger.Position;
        _finger = null;
        SendDrag(ContinuousGesturePhase.Ended, position, Vector2.zero);
    }

    void SendDrag(ContinuousGesturePhase phase, Vector2 position, Vector2 delta)
    {
        Send(new DragGesture { Phase = phase, Position = position, Selection = _selection, DeltaMove = delta });
    }
}

/// <summary>Exactly two fingers down, measured (gap, angle) as they move: Started once the measure has changed by
/// Threshold, then Updated with the change so far and with each later change; Ended when either lifts or a third comes.</summary>
public abstract class TwoFingerRecognizer : GestureRecognizer
{
    Finger _a, _b;
    bool _active;
    float _start, _last;

    protected abstract float Threshold { get; }
    protected abstract float Measure(Vector2 a, Vector2 b);
    protected virtual float Change(float from, float to) { return to - from; }
    protected abstract void SendGesture(ContinuousGesturePhase phase, Vector2 position, GameObject selection, float delta);

    internal override void FingerDown(Finger finger)
    {
        End();
        Begin();
    }

    internal override void FingersMoved(List<Finger> moved)
    {
        if (_a == null) Begin();
        if (_a == null || (!moved.Contains(_a) && !moved.Contains(_b))) return;
        float m = Measure(_a.Position, _b.Position);
        if (!_active)
        {
            if (Mathf.Abs(Change(_start, m)) < Threshold) return;
            _active = true;
            _last = _start;
            SendGesture(ContinuousGesturePhase.Started, Centre, _a.Selection, 0f);
        }
        float delta = Change(_last, m);
        _last = m;
        SendGesture(ContinuousGesturePhase.Updated, Centre, _a.Selection, delta);
    }

    internal override void FingerUp(Finger finger, float timeHeldDown)
    {
        if (finger == _a || finger == _b) End();
    }

    internal override void ResetState()
    {
        _a = _b = null;
        _active = false;
    }

    Vector2 Centre { get { return (_a.Position + _b.Position) / 2f; } }

    void Begin()
    {
        var touches = FingerGestures.Touches;
        if (touches.Count != 2) return;
        _a = touches[0];
        _b = touches[1];
        _start = _last = Measure(_a.Position, _b.Position);
    }

    void End()
    {
        if (_a != null && _active) SendGesture(ContinuousGesturePhase.Ended, Centre, _a.Selection, 0f);
        ResetState();
    }
}

public class PinchRecognizer : TwoFingerRecognizer
{
    /// <summary>Pixels the gap must change before the pinch starts.</summary>
    public float MinDelta = 5f;

    protected override string DefaultMessageName { get { return "OnPinch"; } }
    protected override float Threshold { get { return MinDelta; } }
    protected override float Measure(Vector2 a, Vector2 b) { return Vector2.Distance(a, b); }

    protected override void SendGesture(ContinuousGesturePhase phase, Vector2 position, GameObject selection, float delta)
    {
        Send(new PinchGesture { Phase = phase, Position = position, Selection = selection, Delta = delta });
    }
}

public class TwistRecognizer : TwoFingerRecognizer
{
    /// <summary>Degrees the fingers must turn before the twist starts.</summary>
    public float MinRotation = 2f;

    protected override string DefaultMessageName { get { return "OnTwist"; } }
    protected override float Threshold { get { return MinRotation; } }
    protected override float Measure(Vector2 a, Vector2 b) { return Mathf.Atan2(b.y - a.y, b.x - a.x) * Mathf.Rad2Deg; }
    protected override float Change(float from, float to) { return Mathf.DeltaAngle(from, to); }

    protected override void SendGesture(ContinuousGesturePhase phase, Vector2 position, GameObject selection, float delta)
    {
        Send(new TwistGesture { Phase = phase, Position = position, Selection = selection, DeltaRotation = delta });
    }
}
