using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>The screen as text: every loaded scene with its active objects, indented by hierarchy.</summary>
public static class ScreenPrinter
{
    public static void Print(TextWriter output)
    {
        foreach (var scene in Engine.Scenes())
        {
            output.WriteLine("[" + scene.Key + "]");
            foreach (var root in scene.Where(g => g.activeSelf)) PrintObject(output, root.transform, 1);
        }
    }

    static void PrintObject(TextWriter output, Transform t, int depth)
    {
        output.WriteLine(new string(' ', depth * 2) + t.gameObject.name);
        foreach (Transform child in t)
            if (child.gameObject.activeSelf) PrintObject(output, child, depth + 1);
    }
}
