// Stand-in for NGUI: NGUITools, adding prefab copies under UI parents and the saved sound volume.
using UnityEngine;

public static class NGUITools
{
    /// <summary>The effects volume, saved in PlayerPrefs under "Sound" (1 when never set).</summary>
    public static float soundVolume
    {
        get { return PlayerPrefs.GetFloat("Sound", 1f); }
        set { PlayerPrefs.SetFloat("Sound", value); }
    }

    /// <summary>A copy of prefab under parent, keeping the prefab's local position, rotation and scale, on the parent's layer.</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        var go = Object.Instantiate(prefab);
        if (parent != null)
        {
            var t = go.transform;
            t.SetParent(parent.transform, false);
            t.localPosition = prefab.transform.localPosition;
            t.localRotation = prefab.transform.localRotation;
            t.localScale = prefab.transform.localScale;
            go.layer = parent.layer;
        }
        return go;
    }
}
