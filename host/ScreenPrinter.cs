using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>The screen as text: each loaded scene with the active objects that show something (labels, buttons, inputs, floating texts).</summary>
public static class ScreenPrinter
{
    public static void Print(TextWriter output)
    {
        foreach (var scene in Engine.Scenes())
        {
            var lines = new StringBuilder();
            foreach (var root in scene.Where(g => g.activeSelf && g.hideFlags == HideFlags.None)) PrintObject(lines, root.transform, 1);
            output.Write("[" + scene.Key + "]\n" + lines);
        }
    }

    /// <summary>Writes the object if it or something under it shows something; tells whether it wrote.</summary>
    static bool PrintObject(StringBuilder output, Transform t, int depth)
    {
        var children = new StringBuilder();
        foreach (Transform child in t)
            if (child.gameObject.activeSelf) PrintObject(children, child, depth + 1);
        string what = Describe(t.gameObject);
        if (what == null && children.Length == 0) return false;
        output.Append(new string(' ', depth * 2)).Append(t.gameObject.name);
        if (!string.IsNullOrEmpty(what)) output.Append(what);
        output.Append('\n').Append(children);
        return true;
    }

    static string Describe(GameObject go)
    {
        var parts = new StringBuilder();
        var label = go.GetComponent<UILabel>();
        if (label != null && label.enabled && label.finalAlpha > 0f && !string.IsNullOrEmpty(label.text))
            parts.Append(": \"").Append(label.text.Replace("\n", "\\n")).Append('"');
        if (go.GetComponent<UIButton>() != null) parts.Append(" [button]");
        var toggle = go.GetComponent<UIToggle>();
        if (toggle != null) parts.Append(toggle.value ? " [x]" : " [ ]");
        var input = go.GetComponent<UIInput>();
        if (input != null) parts.Append(" [input: ").Append(input.value).Append(']');
        var hud = go.GetComponent<HUDText>();
        if (hud != null && hud.Entries.Count > 0) parts.Append(" floating: ").Append(string.Join(", ", hud.Entries.Select(e => e.Text)));
        return parts.Length > 0 ? parts.ToString() : null;
    }
}
