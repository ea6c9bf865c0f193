// Stand-in for NGUI's HUD Text add-on: floating texts over a unit that expire on simulated time.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class HUDText : MonoBehaviour
{
    public class Entry
    {
        public string Text;
        public Color Color;
        public float TimeLeft;
    }

    /// <summary>Seconds a text stays after its stay duration, while it fades.</summary>
    public float fadeDuration = 1f;

    /// <summary>Stand-in only: the texts shown now, oldest first (for the host's screen).</summary>
    public readonly List<Entry> Entries = new List<Entry>();

    /// <summary>Shows the text (a number gets its sign, "+5" or "-3") for stayDuration plus the fade.</summary>
    public void Add(object text, Color color, float stayDuration)
    {
        if (text == null) return;
        string s = text.ToString();
        if (!(text is string) && double.TryParse(System.Convert.ToString(text, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            s = (value < 0 ? "-" : "+") + System.Math.Abs(value).ToString(CultureInfo.InvariantCulture);
        Entries.Add(new Entry { Text = s, Color = color, TimeLeft = stayDuration + fadeDuration });
    }

    void Update()
    {
        foreach (var e in Entries) e.TimeLeft -= Time.deltaTime;
        Entries.RemoveAll(e => e.TimeLeft <= 1e-5f);
    }
}
