// Stand-in for FingerGestures: the finger events and gestures that the recognizers send to their targets.
using UnityEngine;

public enum ContinuousGesturePhase { None, Started, Updated, Ended }

public enum FingerHoverPhase { None, Enter, Exit }

public abstract class FingerEvent
{
    public Vector2 Position { get; internal set; }
    public GameObject Selection { get; internal set; }
}

public class FingerDownEvent : FingerEvent { }

public class FingerUpEvent : FingerEvent
{
    public float TimeHeldDown { get; internal set; }
}

public class FingerHoverEvent : FingerEvent
{
    public FingerHoverPhase Phase { get; internal set; }
}

public abstract class Gesture
{
    public Vector2 Position { get; internal set; }
    public GameObject Selection { get; internal set; }
}

public class TapGesture : Gesture { }

public abstract class ContinuousGesture : Gesture
{
    public ContinuousGesturePhase Phase { get; internal set; }
}

public class DragGesture : ContinuousGesture
{
    /// <summary>Pixels moved since the last event.</summary>
    public Vector2 DeltaMove { get; internal set; }
}

public class PinchGesture : ContinuousGesture
{
    /// <summary>Pixels the gap between the fingers grew since the last event (negative: shrank).</summary>
    public float Delta { get; internal set; }
}

public class TwistGesture : ContinuousGesture
{
    /// <summary>Degrees the line between the fingers turned since the last event (positive: counter-clockwise).</summary>
    public float DeltaRotation { get; internal set; }
}
