/*
 * Base for conditions that gate a behavior transition; Type tags the condition kind, and the
 * default IsSet always passes, so a plain instance never blocks its transition.
 */
using System.Text;

[System.Serializable]
public class AIBehaviorCondition
{
    public enum ConditionType
    {
        Invalid,
        RavenPower,
        CreatureCount,
        Rune,
        CanAttack,
        Random,
        Damage,
        Defensive
    }

    public int TransitionId;
    public ConditionType Type;

    public AIBehaviorCondition()
    {
        Type = ConditionType.Invalid;
    }

    protected AIBehaviorCondition(ConditionType type)
    {
        Type = type;
    }

	public virtual bool IsSet(bool isFirstPass)
	{
		return true;
	}
}
