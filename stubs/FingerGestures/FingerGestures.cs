// Stand-in for FingerGestures: the input singleton that tracks the fingers on the screen and feeds the gesture recognizers.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FingerGestures : MonoBehaviour
{
    /// <summary>A finger touching the screen.</summary>
    public sealed class Finger
    {
        public int Index { get; internal set; }
        public Vector2 Position { get; internal set; }
        internal Vector2 StartPosition, PreviousPosition; // PreviousPosition: where the last move started
        internal float StartTime;
        internal GameObject Selection;  // the object under the finger now
        internal float MaxDistance;     // how far it went from StartPosition
        internal bool Alone = true;     // no other finger touched the screen during its press
        internal bool Tracked;          // pressed while FingerGestures was on, so its events are delivered
    }

    static FingerGestures _instance;
    static readonly List<Finger> _fingers = new List<Finger>(); // every simulated finger on the screen, by Index
    static int _batch;

    public static FingerGestures Instance { get { return _instance; } }

    /// <summary>The fingers down, as FingerGestures sees them (none while it is missing or disabled).</summary>
    public static IList<Finger> Touches { get { return (IsOn ? _fingers.Where(f => f.Tracked) : Enumerable.Empty<Finger>()).ToList().AsReadOnly(); } }

    static bool IsOn { get { return _instance != null && _instance.isActiveAndEnabled; } }

    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(this);
            return;
        }
        _instance = this;
        _fingers.Clear();
    }

    void OnDisable()
    {
        if (_instance != this) return;
        foreach (var f in _fingers) f.Tracked = false;
        foreach (var r in FindObjectsOfType<GestureRecognizer>()) r.ResetState();
    }

    void OnDestroy()
    {
        if (_instance == this) _instance = null;
    }

    #region Stand-in only: the host's touch screen
    // Each call acts at once: it updates the finger, injects the matching UnityEngine.Input touch for the next
    // frame (whether or not FingerGestures is on, as the touch screen would) and, when FingerGestures is on,
    // runs every enabled recognizer. Selection is what the caller says is under the finger (null: nothing), but a
    // board object whose colliders are all off cannot be hit, so the ScreenRaycaster picks what lies behind it;
    // the overloads without it ask the ScreenRaycaster.

    /// <summary>Puts a finger down; returns its index (the lowest free one), used by Move and Up.</summary>
    public static int SimulateFingerDown(GameObject selection, Vector2 position)
    {
        if (selection != null && selection.layer != LayerMask.NameToLayer("UI"))
        {
            var colliders = selection.GetComponents<Collider>();
            if (colliders.Length > 0 && colliders.All(c => !c.enabled)) selection = PickObject(position);
        }
        int index = 0;
        while (_fingers.Any(f => f.Index == index)) index++;
        var finger = new Finger { Index = index, Position = position, StartPosition = position, PreviousPosition = position, StartTime = Time.time, Selection = selection, Tracked = IsOn };
        _fingers.Add(finger);
        _fingers.Sort((a, b) => a.Index.CompareTo(b.Index));
        if (_fingers.Count > 1) foreach (var f in _fingers) f.Alone = false;
        Inject(finger, TouchPhase.Began, Vector2.zero);
        if (finger.Tracked) Dispatch(r => r.FingerDown(finger));
        return index;
    }

    public static void SimulateFingerMove(int finger, GameObject selection, Vector2 position) { MoveFingers((finger, selection, position)); }

    /// <summary>Lifts a finger; TimeHeldDown is the simulated time since it went down.</summary>
    public static void SimulateFingerUp(int finger)
    {
        var f = _fingers.FirstOrDefault(x => x.Index == finger);
        if (f == null) return;
        _fingers.Remove(f);
        Inject(f, TouchPhase.Ended, Vector2.zero);
        if (f.Tracked) Dispatch(r => r.FingerUp(f, Time.time - f.StartTime));
    }

    // The gestures below press, move and lift their fingers within the one call (no frame passes), and
    // inject only the Ended touches into Input. To spread a gesture over frames, use the calls above.

    /// <summary>One finger from start (default: the screen centre) moved by delta pixels and lifted: FingerDown,
    /// drag Started and Updated (DeltaMove = delta), FingerUp, drag Ended. Selection stays under the finger.</summary>
    public static void SimulateDrag(Vector2 delta, GameObject selection = null, Vector2? start = null)
    {
        var from = start ?? ScreenCentre;
        _batch++;
        try
        {
            int f = SimulateFingerDown(selection, from);
            SimulateFingerMove(f, selection, from + delta);
            SimulateFingerUp(f);
        }
        finally { _batch--; }
    }

    /// <summary>Two fingers either side of center moved apart by delta pixels (negative: together) and lifted:
    /// pinch Started, Updated (Delta = delta), Ended.</summary>
    public static void SimulatePinch(float delta, Vector2? center = null)
    {
        var c = center ?? ScreenCentre;
        float gap = Mathf.Max(200f, 20f - delta);
        _batch++;
        try
        {
            int a = SimulateFingerDown(null, c - new Vector2(gap / 2f, 0f));
            int b = SimulateFingerDown(null, c + new Vector2(gap / 2f, 0f));
            MoveFingers((a, null, c - new Vector2((gap + delta) / 2f, 0f)), (b, null, c + new Vector2((gap + delta) / 2f, 0f)));
            SimulateFingerUp(b);
            SimulateFingerUp(a);
        }
        finally { _batch--; }
    }

    /// <summary>Two fingers turned about center by degrees (positive: counter-clockwise on screen) and lifted:
    /// twist Started, Updated (DeltaRotation summing to degrees, in steps of at most 45), Ended.</summary>
    public static void SimulateTwist(float degrees, Vector2? center = null)
    {
        var c = center ?? ScreenCentre;
        const float radius = 100f;
        int steps = Mathf.Max(1, Mathf.CeilToInt(Mathf.Abs(degrees) / 45f));
        _batch++;
        try
        {
            int a = SimulateFingerDown(null, c - new Vector2(radius, 0f));
            int b = SimulateFingerDown(null, c + new Vector2(radius, 0f));
            for (int i = 1; i <= steps; i++)
            {
                float rad = degrees * i / steps * Mathf.Deg2Rad;
                var offset = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)) * radius;
                MoveFingers((a, null, c - offset), (b, null, c + offset));
            }
            SimulateFingerUp(b);
            SimulateFingerUp(a);
        }
        finally { _batch--; }
    }

    /// <summary>The object the ScreenRaycaster's cameras see at a screen point, or null.</summary>
    public static GameObject PickObject(Vector2 position)
    {
        var raycaster = FindObjectOfType<ScreenRaycaster>();
        return raycaster != null && raycaster.enabled && raycaster.Raycast(position, out var hit) ? hit.collider.gameObject : null;
    }

    #endregion

    static Vector2 ScreenCentre { get { return new Vector2(Screen.width / 2f, Screen.height / 2f); } }

    /// <summary>Moves several fingers at once, then lets the recognizers look at them together.</summary>
    static void MoveFingers(params (int index, GameObject selection, Vector2 position)[] moves)
    {
        var moved = new List<Finger>();
        foreach (var (index, selection, position) in moves)
        {
            var f = _fingers.FirstOrDefault(x => x.Index == index);
            if (f == null) continue;
            var delta = position - f.Position;
            f.PreviousPosition = f.Position;
            f.Position = position;
            f.Selection = selection;
            f.MaxDistance = Mathf.Max(f.MaxDistance, Vector2.Distance(f.StartPosition, position));
            Inject(f, TouchPhase.Moved, delta);
            if (f.Tracked) moved.Add(f);
        }
        if (moved.Count > 0) Dispatch(r => r.FingersMoved(moved));
    }

    static void Inject(Finger f, TouchPhase phase, Vector2 delta)
    {
        if (_batch > 0 && phase != TouchPhase.Ended) return;
        Input.Inject(new Touch { fingerId = f.Index, position = f.Position, deltaPosition = delta, phase = phase, tapCount = 1 });
    }

    /// <summary>Runs an event through the enabled recognizers: finger down/up detectors, then hover, tap, the rest.</summary>
    static void Dispatch(Action<GestureRecognizer> action)
    {
        foreach (var r in FindObjectsOfType<GestureRecognizer>().OrderBy(r => r.Order).ToList())
            if (IsOn && r.isActiveAndEnabled) action(r);
    }
}
