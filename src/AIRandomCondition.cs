using System;
using System.Xml.Serialization;

/// <summary>
/// Holds with a chance of Chance percent. The roll is made when the transition is first tried;
/// later checks of the same open path give the same answer, so a path is not cut off halfway by a
/// new roll.
/// </summary>
[Serializable]
public class AIRandomCondition : AIBehaviorCondition
{
    public int Chance = 50;

    [XmlIgnore]
    private bool _result;

    [XmlIgnore]
    private bool _hasResult;

    public AIRandomCondition() : base(ConditionType.Random)
    {
    }

    public override bool IsSet(bool isFirstPass)
    {
        if (isFirstPass || !_hasResult)
        {
            _result = UnityEngine.Random.Range(0, 100) < Chance;
            _hasResult = true;
        }

        return _result;
    }
}
