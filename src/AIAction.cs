using System.Collections;

/// <summary>
/// One step chosen by a behaviour: what it costs in raven power, how much the behaviour wants it
/// (behaviours pick the highest Weight), and how it is carried out.
/// </summary>
public class AIAction
{
    public AIAction(AIActionType type)
    {
        Type = type;
    }

    public AIActionType Type { get; private set; }

    public int Cost { get; set; }

    public int Weight { get; set; }

    public virtual bool IsValid()
    {
        return true;
    }

    public virtual IEnumerator Apply()
    {
        yield break;
    }
}
