// Stand-in for NGUI: the UI event camera and the controls it notifies (buttons, toggles, text inputs).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public bool useTouch = true;
    public bool useKeyboard = true;
    public bool useController = true;

    /// <summary>Stand-in only: the UI object under the touch the host injects now; null when the touch is over the board.</summary>
    public static GameObject HostTouchTarget;

    public static RaycastHit lastHit;

    public static UICamera eventHandler
    {
        get { return FindObjectsOfType<UICamera>().FirstOrDefault(c => c.enabled); }
    }

    /// <summary>Whether a UI object is under the screen point: answered from HostTouchTarget, which also fills lastHit.</summary>
    public static bool Raycast(Vector3 inPos)
    {
        var go = HostTouchTarget;
        if (go == null || !go.activeInHierarchy)
        {
            lastHit = default(RaycastHit);
            return false;
        }
        var col = go.GetComponent<Collider>() ?? go.AddComponent<BoxCollider>();
        lastHit = new RaycastHit { collider = col, point = go.transform.position };
        return true;
    }

    /// <summary>
    /// Stand-in only: a tap on a UI object as NGUI delivers it (OnPress true, OnPress false, OnClick), unless UI touch
    /// input is switched off or the object is inactive. Tells whether the click was delivered.
    /// </summary>
    public static bool HostClick(GameObject go)
    {
        if (go == null || !go.activeInHierarchy) return false;
        var handler = eventHandler;
        if (handler != null && !handler.useTouch) return false;
        var col = go.GetComponent<Collider>();
        if (col != null && !col.enabled) return false;
        go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
        go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        return true;
    }
}

public class UIButton : MonoBehaviour
{
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    void OnClick()
    {
        if (!isActiveAndEnabled) return;
        var previous = current;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = previous; }
    }
}

/// <summary>Grows the target while pressed, then eases it back to its own scale.</summary>
public class UIButtonScale : MonoBehaviour
{
    public Transform tweenTarget;
    public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
    public float duration = 0.2f;

    Vector3 _scale;
    bool _scaleKnown;

    void Start()
    {
        if (tweenTarget == null) tweenTarget = transform;
        _scale = tweenTarget.localScale;
        _scaleKnown = true;
    }

    void OnDisable()
    {
        if (!_scaleKnown || tweenTarget == null) return;
        var tween = tweenTarget.GetComponent<TweenScale>();
        if (tween == null) return;
        tween.value = _scale;
        tween.enabled = false;
    }

    void OnPress(bool isPressed)
    {
        if (!_scaleKnown || !isActiveAndEnabled || tweenTarget == null) return;
        TweenScale.Begin(tweenTarget.gameObject, duration, isPressed ? Vector3.Scale(_scale, pressed) : _scale);
    }
}

public class UIToggle : MonoBehaviour
{
    public static UIToggle current;

    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] bool _value;

    public bool value
    {
        get { return _value; }
        set
        {
            if (_value == value) return;
            _value = value;
            var previous = current;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = previous; }
        }
    }

    void OnClick()
    {
        if (isActiveAndEnabled) value = !value;
    }
}

public class UIInput : MonoBehaviour
{
    public static UIInput current;

    public List<EventDelegate> onChange = new List<EventDelegate>();
    public Color defaultColor = Color.white;
    [SerializeField] string _value = "";

    public string value
    {
        get { return _value; }
        set
        {
            value = value ?? "";
            if (_value == value) return;
            _value = value;
            var previous = current;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = previous; }
        }
    }
}
