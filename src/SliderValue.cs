using System;

/// <summary>
/// The behaviour editor's linked weight sliders; the game itself reads none of them.
/// </summary>
[Serializable]
public class SliderValue
{
    public SliderValue(int count)
    {
    }
}
