// Stand-in for NGUI: the table that stacks its children, the sprite animation and the follow-target helper.
using System.Collections.Generic;
using UnityEngine;

/// <summary>Lays out its active children in one column, in child order (or by name), each below the one before it.</summary>
public class UITable : MonoBehaviour
{
    public delegate void OnReposition();
    public enum Sorting { None, Alphabetic }

    public Vector2 padding = Vector2.zero;
    public Sorting sorting = Sorting.None;
    public bool repositionNow;
    public OnReposition onReposition;

    void Update()
    {
        if (!repositionNow) return;
        repositionNow = false;
        Reposition();
    }

    public void Reposition()
    {
        float y = 0f;
        var children = new List<Transform>();
        foreach (Transform child in transform) children.Add(child);
        if (sorting == Sorting.Alphabetic) children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        foreach (var child in children)
        {
            if (!child.gameObject.activeSelf) continue;
            var pos = child.localPosition;
            child.localPosition = new Vector3(padding.x, y - padding.y, pos.z);
            y -= Height(child) + padding.y * 2f;
        }
        onReposition?.Invoke();
    }

    /// <summary>The tallest active widget on the child or under it, in the table's units.</summary>
    float Height(Transform child)
    {
        float height = 0f, scale = transform.lossyScale.y;
        foreach (var widget in child.GetComponentsInChildren<UIWidget>())
            height = Mathf.Max(height, widget.height * (scale != 0f ? Mathf.Abs(widget.transform.lossyScale.y / scale) : 1f));
        return height;
    }
}

/// <summary>Steps a UISprite through SpriteNames at framesPerSecond while enabled; a stand-in with no names has one frame.</summary>
public class UISpriteAnimation : MonoBehaviour
{
    public int framesPerSecond = 30;
    public bool loop = true;
    /// <summary>Stand-in only: the frames' sprite names (NGUI takes them from the atlas).</summary>
    public List<string> SpriteNames = new List<string>();

    [SerializeField] bool _active = true;
    [SerializeField] int _index;
    [SerializeField] float _delta;

    public bool isPlaying { get { return _active; } }

    int FrameCount { get { return Mathf.Max(1, SpriteNames.Count); } }

    void Update()
    {
        if (!_active || framesPerSecond <= 0) return;
        _delta += Time.deltaTime;
        float rate = 1f / framesPerSecond;
        while (_active && _delta >= rate - 1e-5f)
        {
            _delta -= rate;
            if (++_index >= FrameCount)
            {
                _index = 0;
                _active = loop;
            }
            if (_active) ShowFrame();
        }
    }

    public void ResetToBeginning()
    {
        _active = true;
        _index = 0;
        _delta = 0f;
        ShowFrame();
    }

    void ShowFrame()
    {
        var sprite = GetComponent<UISprite>();
        if (sprite != null && _index < SpriteNames.Count) sprite.spriteName = SpriteNames[_index];
    }
}

/// <summary>Keeps its object over a world target: target -> gameCamera viewport -> uiCamera world point.</summary>
public class UIFollowTarget : MonoBehaviour
{
    public Transform target;
    public Camera gameCamera;
    public Camera uiCamera;

    void Update()
    {
        if (target == null || gameCamera == null || uiCamera == null) return;
        var viewport = gameCamera.WorldToViewportPoint(target.position);
        transform.position = uiCamera.ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, 0f));
        var local = transform.localPosition;
        local.z = 0f;
        transform.localPosition = local;
    }
}
