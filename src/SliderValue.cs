using System;

/// <summary>
/// Linked weights that add up to 100, as the behaviour editor shows them as sliders.
/// </summary>
[Serializable]
public class SliderValue
{
    public SliderValue(int count)
    {
    }
}
