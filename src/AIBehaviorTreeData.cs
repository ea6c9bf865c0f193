/*
 * Holds a behavior tree as flat lists of behaviors and transitions and converts it to and from
 * XML. Save writes both lists to a file. Load parses XML text, then rebuilds the links the XML
 * does not carry: it resolves each transition's StartId and EndId against behavior Ids and
 * registers the transition on its start behavior.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;

[XmlRoot("BehaviorTree")]
public class AIBehaviorTreeData
{
	#region Variables

	[XmlArray("Behaviors")]
	[XmlArrayItem("Behavior")]
	public List<AIBehavior> Behaviors;

	[XmlArray("Transitions")]
	[XmlArrayItem("Transition")]
	public List<AIBehaviorTransition> Transitions;

	#endregion

	#region Constructors

	public AIBehaviorTreeData()
	{
		Behaviors = new List<AIBehavior>();
		Transitions = new List<AIBehaviorTransition>();
	}

	#endregion

	#region Properties

	/// <summary>
	/// The first behavior in the list is taken as the root, so list order matters when building or
	/// editing a tree; a null or empty list gives null.
	/// </summary>
	[XmlIgnore]
	public AIBehavior Root
	{
		get
		{
			if(Behaviors == null || Behaviors.Count == 0)
			{
				return null;
			}

			return Behaviors[0];
		}
	}

	/// <summary>
	/// XmlSerializer only handles subclasses it is told about, so each concrete condition or
	/// behavior type stored in the lists must be listed here for Save and Load to work with it.
	/// </summary>
	[XmlIgnore]
	static Type[] ExtraTypes
	{
		get 
		{
			return new Type[] 
			{ 
				typeof(AIRavenpowerCondition),
				typeof(AICreatureCondition),
				typeof(AIRuneCondition),
				typeof(AIMovementBehavior),
				typeof(AISpawnBehavior),
				typeof(AIRuneBehavior),
				typeof(AIHealingBehavior),
				typeof(AIAttackBehavior),
				typeof(AIAttackCondition),
				typeof(AIRandomCondition),
				typeof(AIDamageCondition),
				typeof(AIDefendStrongholdCondition)
			};
		}
	}

	#endregion

	#region Methods

	public void Save(string path)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(AIBehaviorTreeData), ExtraTypes);
		// FileMode.Create overwrites an existing file, and the finally block closes the stream
		// even when serialization throws.
		FileStream stream = new FileStream(path, FileMode.Create);
		try
		{
			serializer.Serialize(stream, this);
		}
		finally
		{
			stream.Close();
		}
	}

	/// <summary>
	/// Takes XML text, not a file path.
	/// </summary>
	public static AIBehaviorTreeData Load(string data)
	{
		XmlSerializer serializer = new XmlSerializer(typeof(AIBehaviorTreeData), ExtraTypes);
		AIBehaviorTreeData tree = serializer.Deserialize(new StringReader(data)) as AIBehaviorTreeData;
		if(tree == null)
		{
			Debug.LogError("Invalid behavior tree data");
			return null;
		}

		if(tree.Transitions != null && tree.Behaviors != null)
		{
			foreach (var transition in tree.Transitions) 
			{
				// If Ids are duplicated, FirstOrDefault binds to the first matching behavior.
				AIBehavior start = tree.Behaviors.FirstOrDefault(b => b.Id == transition.StartId);
				AIBehavior end = tree.Behaviors.FirstOrDefault(b => b.Id == transition.EndId);

				// A transition with an unknown endpoint is logged and skipped, so it stays in
				// Transitions with Start and End unset and no behavior holds it.
				if(end == null || start == null)
				{
					Debug.LogError("Invalid transition: "+transition.Id);
					continue;
				}

				transition.Start = start;
				transition.End = end;
				start.AddTransition(transition);
			}
		}

		return tree;
	}

	#endregion
}
