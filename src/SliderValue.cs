using System;
using System.Linq;

/// <summary>
/// Linked weights that add up to 100, as the behaviour editor shows them as sliders; a new set
/// starts with equal shares, so three weights start at 33.33 each.
/// </summary>
[Serializable]
public class SliderValue
{
    public float[] Values;

    public SliderValue(int count)
    {
        Values = Enumerable.Repeat(100f / count, count).ToArray();
    }
}
