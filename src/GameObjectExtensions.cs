using UnityEngine;

public static class GameObjectExtensions
{
    public static void SetGameObjectActive(this Component component, bool active)
    {
        if (component != null)
            component.gameObject.SetActive(active);
    }

    /// <summary>
    /// Sets the brightness (HSB) of every widget colour and renderer material colour under the
    /// object, keeping hue, saturation and alpha; 1 is full brightness, 0.5 greys out.
    /// </summary>
    public static void SetBrightness(this GameObject gameObject, float brightness)
    {
        if (gameObject == null)
            return;

        foreach (var widget in gameObject.GetComponentsInChildren<UIWidget>(true))
            widget.color = widget.color.ToBrightness(brightness);

        foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>(true))
        {
            var material = renderer.material;
            if (material == null)
                continue;
            SetBrightness(material, "_Color", brightness);
            SetBrightness(material, "_GlowColor", brightness);
            SetBrightness(material, "_RimColor", brightness);
            SetBrightness(material, "_InnerColor", brightness);
        }
    }

    /// <summary>
    /// Tweens the object's local position to position over duration.
    /// </summary>
    public static TweenPosition Move(this GameObject gameObject, Vector3 position, float duration, UITweener.Method method)
    {
        var tween = TweenPosition.Begin(gameObject, duration, position);
        tween.method = method;
        return tween;
    }

    /// <summary>
    /// Punches the object's scale by amount and lets it spring back over time.
    /// </summary>
    public static void PunchScale(this GameObject gameObject, Vector3 amount, float time)
    {
        iTween.PunchScale(gameObject, amount, time);
    }

    /// <summary>
    /// The first component of type T on the object or on any of its parents, nearest first.
    /// </summary>
    public static T GetComponentInParents<T>(this GameObject gameObject) where T : Component
    {
        for (var t = gameObject != null ? gameObject.transform : null; t != null; t = t.parent)
        {
            var component = t.GetComponent<T>();
            if (component != null)
                return component;
        }
        return null;
    }

    private static void SetBrightness(Material material, string property, float brightness)
    {
        if (material.HasProperty(property))
            material.SetColor(property, material.GetColor(property).ToBrightness(brightness));
    }
}
