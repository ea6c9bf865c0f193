/*
 * Loads behavior tree data from a text asset and runs it as nested coroutines hosted by Player,
 * starting at Root. Each behavior may run one action, and then its open transitions, in descending
 * Priority, lead depth-first into their end behaviors. A stack of taken transitions must stay open
 * for the deeper steps. Apply sets Current, which behaviors and conditions read to find the
 * players.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public class AIBehaviorTree
{
    public const int MAX_LOOPS = 10;

    private AIBehaviorTreeData _data;
    private List<AIBehaviorTransition> _transitionQueue;

    public AIBehaviorTree(TextAsset data)
    {
	    _data = AIBehaviorTreeData.Load(data.text);
        TreeData = data;
        _transitionQueue = new List<AIBehaviorTransition>();

        // A behavior named Finalize, if any, runs once after Root completes.
        Finalize = Behaviors.FirstOrDefault(b => b.BehaviorName == "Finalize");
    }

    public TextAsset TreeData { get; private set; }
    public AIBehaviorTreeData Data { get { return _data; } }
    public AIBehavior Root { get { return _data?.Root; } }
    public List<AIBehavior> Behaviors { get { return _data?.Behaviors; } }
    public List<AIBehaviorTransition> Transitions { get { return _data?.Transitions; } }

    public static AIBehaviorTree Current { get; private set; }
    public GamePlayer Player { get; set; }
    public GamePlayer Enemy { get; set; }
	public List<GameUnit> PlayerUnits { get { return Player == null ? null : Player.Units; } }
	public List<GameUnit> EnemyUnits { get { return Enemy == null ? null : Enemy.Units; } }
    public List<Creature> PlayerCreatures { get { return Player == null ? null : Player.Creatures; } }
    public List<Creature> EnemyCreatures { get { return Enemy == null ? null : Enemy.Creatures; } }
    public AIBehavior Finalize { get; private set; }

    public IEnumerator Apply()
    {
        Current = this;
		yield return Player.StartCoroutine(ApplyRoutine(Root));
    }

    public bool Load()
    {
		if (TreeData == null)
		{
			Debug.LogError("TreeData is null");
			return false;
		}
	
        _data = AIBehaviorTreeData.Load(TreeData.text);
        Finalize = Behaviors?.FirstOrDefault(b => b.BehaviorName == "Finalize");
		return _data != null;
    }
	
    private IEnumerator ApplyRoutine(AIBehavior behavior)
    {
        Current = this;

		if (behavior == null)
			yield break;

        // LoopCount counts how often this behavior is on the recursion path; the tenth entry is
        // undone and abandoned, which ends cycles in the graph.
        behavior.LoopCount++;
        if (behavior.LoopCount >= MAX_LOOPS)
        {
            behavior.LoopCount--;
			yield break;
        }

		var action = behavior.Apply();
        // An action runs only if Player has enough Power for its Cost.
        if (action != null && action.Cost <= Player.Power)
        {
			yield return Player.StartCoroutine(action.Apply());
            yield return new WaitForSeconds(Game.AIWaitTime);
        }

        yield return new WaitForEndOfFrame();

        if (behavior.Transitions != null)
		{
			var transitions = behavior.Transitions.OrderByDescending(t => t.Priority).ToList();

			foreach (var transition in transitions)
			{
				// Each transition already on the stack is rechecked with isFirstPass false, and
				// the candidate with true.
				if (!transition.IsValid || transition.Start != behavior || !IsOpen() || !transition.IsOpen(true))
					continue;

				// Push and Pop bracket the nested run, so the stack mirrors the recursion path.
				Push(transition);
				yield return Player.StartCoroutine(ApplyRoutine(transition.End));
				Pop(transition);
			}
		}

        behavior.LoopCount--;

		// Finalize follows only the outermost Root run, and only while Player still has Power.
		if (behavior == Root && behavior.LoopCount == 0 && Finalize != null && Player.Power > 0)
		{
		    yield return Player.StartCoroutine(ApplyRoutine(Finalize));
		}
    }

	private bool IsOpen()
	{
        foreach (var transition in _transitionQueue)
        {
			if (!transition.IsOpen(false))
				return false;
		}
		
        return true;
	}

	private void Push(AIBehaviorTransition transition)
	{
        _transitionQueue.Add(transition);
	}
	
	private void Pop(AIBehaviorTransition transition)
	{
		// A mismatched pop logs an error and leaves the stack unchanged.
		if (_transitionQueue.Count == 0 || _transitionQueue[_transitionQueue.Count - 1] != transition)
		{
			Debug.LogError("Invalid transition queue!");
			return;
		}

		_transitionQueue.RemoveAt(_transitionQueue.Count - 1);
	}
}
