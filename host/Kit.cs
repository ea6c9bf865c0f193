/*
 * Shared builders used by every scene. Child makes a named object that takes its parent's layer,
 * and Add, Label, Button, Toggle and Texture all build on it. A UI root is put on the UI layer, so
 * everything Child makes under it inherits that layer. Buttons and toggles get a box collider next
 * to their NGUI component, and their caption goes on a child named Label.
 */
using UnityEngine;

/// <summary>Small builders for the objects the scenes are made of: UI roots, labels, buttons, toggles, widgets.</summary>
public static class Kit
{
    /// <summary>
    /// The layer number is looked up once, when Kit is first used.
    /// </summary>
    public static readonly int UILayer = LayerMask.NameToLayer("UI");

    public static GameObject Child(GameObject parent, string name, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            go.transform.parent = parent.transform;
            // The layer is copied only at creation; reparenting later does not update it.
            go.layer = parent.layer;
        }
        go.SetActive(active);
        return go;
    }

    public static T Add<T>(GameObject parent, string name) where T : Component
    {
        return Child(parent, name).AddComponent<T>();
    }

    /// <summary>A UI root with its UI camera; everything under it counts as UI for taps.</summary>
    public static GameObject UIRoot(string name)
    {
        var root = new GameObject(name);
        root.layer = UILayer;
        root.AddComponent<UIRoot>();
        var camera = Child(root, "UI Camera");
        // The UI camera is orthographic and sits under the root, so it too takes the UI layer.
        camera.AddComponent<Camera>().orthographic = true;
        camera.AddComponent<UICamera>();
        return root;
    }

    public static UILabel Label(GameObject parent, string name, string text = "")
    {
        var label = Add<UILabel>(parent, name);
        label.text = text;
        return label;
    }

    public static UIButton Button(GameObject parent, string name, string text, EventDelegate.Callback onClick)
    {
        return Button(parent, name, text, new EventDelegate(onClick));
    }

    public static UIButton Button(GameObject parent, string name, string text, MonoBehaviour target, string method)
    {
        return Button(parent, name, text, new EventDelegate(target, method));
    }

    public static UIButton Button(GameObject parent, string name, string text, EventDelegate onClick)
    {
        var go = Child(parent, name);
        go.AddComponent<BoxCollider>();
        var button = go.AddComponent<UIButton>();
        // A null delegate adds no handler and null text adds no Label child; callers use both to
        // attach their own handler or labels afterwards.
        if (onClick != null) button.onClick.Add(onClick);
        if (text != null) Label(go, "Label", text);
        return button;
    }

    public static UIToggle Toggle(GameObject parent, string name, string text, MonoBehaviour target, string method)
    {
        var go = Child(parent, name);
        go.AddComponent<BoxCollider>();
        var toggle = go.AddComponent<UIToggle>();
        // A null target skips the handler, but the Label child is always made, with the given
        // text.
        if (target != null) toggle.onChange.Add(new EventDelegate(target, method));
        Label(go, "Label", text);
        return toggle;
    }

    public static UITexture Texture(GameObject parent, string name)
    {
        var texture = Add<UITexture>(parent, name);
        // Each texture gets its own new material instead of a shared one.
        texture.material = new Material(Shader.Find("Unlit/Transparent Colored"));
        return texture;
    }

    public static Material Material(string name)
    {
        // The name is set so ScreenPrinter.MarkerLetter can read it back from a tile marker.
        return new Material(Shader.Find("Unlit/Texture")) { name = name };
    }

    /// <summary>A tween that waits, disabled at its start, for PlayForward and PlayReverse.</summary>
    public static T Tween<T>(GameObject go) where T : UITweener
    {
        var tween = go.AddComponent<T>();
        tween.enabled = false;
        return tween;
    }
}
