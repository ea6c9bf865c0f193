/*
 * Links two behaviors under a list of conditions, with Priority ordering the start behavior's
 * transitions. Start and End are not serialized, so only the ids persist; IsValid needs both set
 * and distinct.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

[System.Serializable]
public class AIBehaviorTransition
{
    [XmlArrayItemAttribute("Condition")]
    [XmlArrayAttribute("Conditions")]
    public List<AIBehaviorCondition> Conditions;

    public int Priority;
    public int Id;
    public int StartId;
    public int EndId;

    [XmlIgnore]
    public bool IsValid
    {
        get
        {
            return Start != End && Start != null && End != null; 
        }
    }

    [XmlIgnore]
    public AIBehavior Start { get; set; }

    [XmlIgnore]
    public AIBehavior End { get; set; }

    public AIBehaviorTransition()
    {
    }

	public bool IsOpen(bool isFirstPass)
	{
        // No conditions means always open; otherwise every condition must hold.
        if (Conditions == null || Conditions.Count == 0)
        {
            return true;
        }

        return Conditions.All(condition => condition.IsSet(isFirstPass));
	}

	public void AddCondition(AIBehaviorCondition condition)
    {
        // The list is created on demand; null and duplicate conditions are ignored.
        if (Conditions == null)
			Conditions = new List<AIBehaviorCondition>();
			
		if (condition == null || Conditions.Contains(condition))
			return;

        Conditions.Add(condition);
    }

    public void RemoveCondition(AIBehaviorCondition condition)
    {
        if (Conditions == null)
			return;

        Conditions.Remove(condition);
    }
}
