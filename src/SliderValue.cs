using System;
using UnityEngine;

/// <summary>
/// A set of linked weights that always add up to Total, as the behaviour editor shows them as
/// sliders: raising one lowers the others in proportion. New sets start with equal shares, so
/// three weights start at 33.33 each, the defaults of the behaviours' weight fields.
/// </summary>
[Serializable]
public class SliderValue
{
    public const float Total = 100f;

    public float[] Values;

    public SliderValue() : this(0)
    {
    }

    public SliderValue(int count)
    {
        Values = new float[Mathf.Max(0, count)];
        for (int i = 0; i < Values.Length; i++)
            Values[i] = Total / Values.Length;
    }

    public int Count
    {
        get { return Values.Length; }
    }

    public float this[int index]
    {
        get { return Values[index]; }
        set { Set(index, value); }
    }

    public void Set(int index, float value)
    {
        value = Mathf.Clamp(value, 0f, Total);
        float rest = Total - value;
        float others = Total - Values[index];

        for (int i = 0; i < Values.Length; i++)
        {
            if (i == index)
                continue;
            // The others keep their proportions; if they were all zero they share the rest equally.
            Values[i] = others > 0f ? Values[i] / others * rest : rest / (Values.Length - 1);
        }

        Values[index] = value;
    }
}
