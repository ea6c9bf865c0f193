/*
 * Evaluates a behavior-tree condition on how many creatures of chosen unit types the player side
 * or the enemy side has. IsSet uses Mode to pick one side's list or both lists. CheckCreatures
 * compares per-type or summed counts against Amount, while CheckCreaturesVsCreatures compares the
 * player's count with the enemy's count for the same types. CompareMode decides whether every
 * selected type, any one of them, or their sum must pass, and CompareCount applies the Compare
 * operator. Creature lists are read from AIBehaviorTree.Current, so it must be set before
 * evaluation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using UnityEngine;

[Serializable]
public class AICreatureCondition : AIBehaviorCondition
{
	#region Variables

	/// <summary>
	/// Threshold used by CompareCount in the single-side checks; when player is compared against
	/// enemy, the enemy count takes its place.
	/// </summary>
	public int Amount;

	public bool IsEnemy;

	/// <summary>
	/// When true, both creature properties leave out creatures whose IsSpent is true before
	/// anything is counted.
	/// </summary>
	public bool CheckUnspent;

	/// <summary>
	/// Selected unit types, tested through IsSet; in Add mode each creature's own Type is tested
	/// against it instead of each type in turn.
	/// </summary>
	public int Creatures;

	public CompareType Compare;

	public CreatureConditionMode Mode;

	public CreatureCompareMode CompareMode;

	public bool CompareWithEnemy;

	#endregion

	#region Properties

	[XmlIgnore]
	public List<Creature> PlayerCreatures
	{
		get
		{
			if(CheckUnspent)
			{
				return AIBehaviorTree.Current.PlayerCreatures.Where(c=>!c.IsSpent).ToList();
			}
			return AIBehaviorTree.Current.PlayerCreatures;
		}
	}

	[XmlIgnore]
	public List<Creature> EnemyCreatures
	{
		get
		{
			if(CheckUnspent)
			{
				return AIBehaviorTree.Current.EnemyCreatures.Where(c=>!c.IsSpent).ToList();
			}
			return AIBehaviorTree.Current.EnemyCreatures;
		}
	}

	#endregion

	#region Enums

	public enum CreatureConditionMode
	{
		PlayerCreatures,
		EnemyCreatures,
		PlayerCreaturesVsEnemyCreatures
    }

	/// <summary>
	/// All requires every selected type to pass, Any requires at least one, and Add sums the
	/// creatures of all selected types and compares once.
	/// </summary>
	public enum CreatureCompareMode
	{
		All= 0,
		Any = 1,
		Add = 2
	}

	#endregion

	public AICreatureCondition() : base(ConditionType.CreatureCount)
	{
	}

	#region Methods

	/// <summary>
	/// A Mode outside the three handled values makes the condition pass.
	/// </summary>
	public override bool IsSet(bool isFirstPass)
	{
		switch(Mode)
		{
			case CreatureConditionMode.PlayerCreatures:
				return CheckCreatures(PlayerCreatures);

			case CreatureConditionMode.EnemyCreatures:
				return CheckCreatures(EnemyCreatures);

			case CreatureConditionMode.PlayerCreaturesVsEnemyCreatures:
				return CheckCreaturesVsCreatures(PlayerCreatures, EnemyCreatures);
		}
		return true;
	}

	bool CheckCreatures(List<Creature> creatures)
	{
		switch(CompareMode)
		{
			// Each selected type is counted and checked on its own, and unselected types are
			// skipped, so with no types selected this returns true. Example: Warrior and Wizard
			// selected, Compare Larger, Amount 1, with 2 warriors and 1 wizard: warriors pass (2 >
			// 1), wizards fail (1 > 1 is false), so the result is false.
			case CreatureCompareMode.All:
				if(Creatures.IsSet(UnitType.Assassin))
				{
					if(!CompareCount(creatures.Count(c => c.Type == UnitType.Assassin)))
					{
						return false;
					}
				}

				if(Creatures.IsSet(UnitType.Beast))
				{
					if(!CompareCount(creatures.Count(c => c.Type == UnitType.Beast)))
					{
						return false;
					}
				}

				if(Creatures.IsSet(UnitType.Giant))
				{
					if(!CompareCount(creatures.Count(c => c.Type == UnitType.Giant)))
					{
						return false;
					}
				}

				if(Creatures.IsSet(UnitType.Healer))
				{
					if(!CompareCount(creatures.Count(c => c.Type == UnitType.Healer)))
					{
						return false;
					}
				}

				if(Creatures.IsSet(UnitType.Ranger))
				{
					if(!CompareCount(creatures.Count(c => c.Type == UnitType.Ranger)))
					{
						return false;
					}
				}

				if(Creatures.IsSet(UnitType.Skirmisher))
				{
					if(!CompareCount(creatures.Count(c => c.Type == UnitType.Skirmisher)))
					{
						return false;
					}
				}

				if(Creatures.IsSet(UnitType.Warrior))
				{
					if(!CompareCount(creatures.Count(c => c.Type == UnitType.Warrior)))
					{
						return false;
					}
				}

				if(Creatures.IsSet(UnitType.Wizard))
				{
					if(!CompareCount(creatures.Count(c => c.Type == UnitType.Wizard)))
					{
						return false;
					}
				}

				return true;

			// Returns true at the first selected type whose count passes; with no type selected,
			// or none passing, it returns false. In the example above, warriors pass, so the
			// result is true.
			case CreatureCompareMode.Any:
				if(Creatures.IsSet(UnitType.Assassin))
				{
					if(CompareCount(creatures.Count(c => c.Type == UnitType.Assassin)))
					{
						return true;
					}
				}

				if(Creatures.IsSet(UnitType.Beast))
				{
					if(CompareCount(creatures.Count(c => c.Type == UnitType.Beast)))
					{
						return true;
					}
				}

				if(Creatures.IsSet(UnitType.Giant))
				{
					if(CompareCount(creatures.Count(c => c.Type == UnitType.Giant)))
					{
						return true;
					}
				}

				if(Creatures.IsSet(UnitType.Healer))
				{
					if(CompareCount(creatures.Count(c => c.Type == UnitType.Healer)))
					{
						return true;
					}
				}

				if(Creatures.IsSet(UnitType.Ranger))
				{
					if(CompareCount(creatures.Count(c => c.Type == UnitType.Ranger)))
					{
						return true;
					}
				}

				if(Creatures.IsSet(UnitType.Skirmisher))
				{
					if(CompareCount(creatures.Count(c => c.Type == UnitType.Skirmisher)))
					{
						return true;
					}
				}

				if(Creatures.IsSet(UnitType.Warrior))
				{
					if(CompareCount(creatures.Count(c => c.Type == UnitType.Warrior)))
					{
						return true;
					}
				}

				if(Creatures.IsSet(UnitType.Wizard))
				{
					if(CompareCount(creatures.Count(c => c.Type == UnitType.Wizard)))
					{
						return true;
					}
				}
			return false;

			// Counts each creature whose Type is selected and compares the total once. Example:
			// Warrior and Wizard selected, with 2 warriors, 1 wizard and 1 beast, gives 3, which
			// passes Larger with Amount 1.
			case CreatureCompareMode.Add:
				int count = 0;

				foreach (var c in creatures)
				{
					if(Creatures.IsSet(c.Type))
					{
						count ++;
					}
				}

				return CompareCount(count);

			// An unrecognised CompareMode fails the condition.
			default:
				return false;
		}
	}

	/// <summary>
	/// Uses the same three modes as CheckCreatures, but each comparison puts the player count on
	/// the left and the enemy count where Amount would be.
	/// </summary>
	bool CheckCreaturesVsCreatures(List<Creature> player, List<Creature> enemy)
	{
		switch(CompareMode)
		{
			// Example: Compare LessEqual with Giant selected, 2 player giants and 3 enemy giants
			// give 2 <= 3, so this type passes.
			case CreatureCompareMode.All:
				if(Creatures.IsSet(UnitType.Assassin))
				{
					if(!CompareCount(player.Count(c => c.Type == UnitType.Assassin), enemy.Count(c => c.Type == UnitType.Assassin)))
					{
						return false;
					}
				}

				if(Creatures.IsSet(UnitType.Beast))
				{
					if(!CompareCount(player.Count(c => c.Type == UnitType.Beast), enemy.Count(c => c.Type == UnitType.Beast)))
					{
						return false;
					}
				}

				if(Creatures.IsSet(UnitType.Giant))
				{
					if(!CompareCount(player.Count(c => c.Type == UnitType.Giant), enemy.Count(c => c.Type == UnitType.Giant)))
					{
						return false;
					}
				}

				if(Creatures.IsSet(UnitType.Healer))
				{
					if(!CompareCount(player.Count(c => c.Type == UnitType.Healer), enemy.Count(c => c.Type == UnitType.Healer)))
					{
						return false;
					}
				}

				if(Creatures.IsSet(UnitType.Ranger))
				{
					if(!CompareCount(player.Count(c => c.Type == UnitType.Ranger), enemy.Count(c => c.Type == UnitType.Ranger)))
					{
						return false;
					}
				}

				if(Creatures.IsSet(UnitType.Skirmisher))
				{
					if(!CompareCount(player.Count(c => c.Type == UnitType.Skirmisher), enemy.Count(c => c.Type == UnitType.Skirmisher)))
					{
						return false;
					}
				}

				if(Creatures.IsSet(UnitType.Warrior))
				{
					if(!CompareCount(player.Count(c => c.Type == UnitType.Warrior), enemy.Count(c => c.Type == UnitType.Warrior)))
					{
						return false;
					}
				}

				if(Creatures.IsSet(UnitType.Wizard))
				{
					if(!CompareCount(player.Count(c => c.Type == UnitType.Wizard), enemy.Count(c => c.Type == UnitType.Wizard)))
					{
						return false;
					}
				}

				return true;

			case CreatureCompareMode.Any:
				if(Creatures.IsSet(UnitType.Assassin))
				{
					if(CompareCount(player.Count(c => c.Type == UnitType.Assassin), enemy.Count(c => c.Type == UnitType.Assassin)))
					{
						return true;
					}
				}

				if(Creatures.IsSet(UnitType.Beast))
				{
					if(CompareCount(player.Count(c => c.Type == UnitType.Beast), enemy.Count(c => c.Type == UnitType.Beast)))
					{
						return true;
					}
				}

				if(Creatures.IsSet(UnitType.Giant))
				{
					if(CompareCount(player.Count(c => c.Type == UnitType.Giant), enemy.Count(c => c.Type == UnitType.Giant)))
					{
						return true;
					}
				}

				if(Creatures.IsSet(UnitType.Healer))
				{
					if(CompareCount(player.Count(c => c.Type == UnitType.Healer), enemy.Count(c => c.Type == UnitType.Healer)))
					{
						return true;
					}
				}

				if(Creatures.IsSet(UnitType.Ranger))
				{
					if(CompareCount(player.Count(c => c.Type == UnitType.Ranger), enemy.Count(c => c.Type == UnitType.Ranger)))
					{
						return true;
					}
				}

				if(Creatures.IsSet(UnitType.Skirmisher))
				{
					if(CompareCount(player.Count(c => c.Type == UnitType.Skirmisher), enemy.Count(c => c.Type == UnitType.Skirmisher)))
					{
						return true;
					}
				}

				if(Creatures.IsSet(UnitType.Warrior))
				{
					if(CompareCount(player.Count(c => c.Type == UnitType.Warrior), enemy.Count(c => c.Type == UnitType.Warrior)))
					{
						return true;
					}
				}

				if(Creatures.IsSet(UnitType.Wizard))
				{
					if(CompareCount(player.Count(c => c.Type == UnitType.Wizard), enemy.Count(c => c.Type == UnitType.Wizard)))
					{
						return true;
					}
				}
				return false;

			// The summed counts are read through PlayerCreatures and EnemyCreatures, which apply
			// the same CheckUnspent filter as the lists passed in.
			case CreatureCompareMode.Add:
				return CompareCount(PlayerCreatures.Count(c=>Creatures.IsSet(c.Type)), EnemyCreatures.Count(c=>Creatures.IsSet(c.Type)));

			default:
				return false;
		}
	}

	/// <summary>
	/// An amount of -1 means use Amount. The versus checks pass enemy counts, which are never
	/// negative, so for them Amount is always replaced. An unknown Compare value returns false.
	/// </summary>
	bool CompareCount(int count, int amount = -1)
	{
		amount = amount == -1 ? Amount : amount;
		switch(Compare)
		{
			case CompareType.Less:
				return count < amount; 

			case CompareType.LessEqual:
				return count <= amount; 

			case CompareType.Equal:
				return count == amount; 

			case CompareType.EqualLarger:
				return count >= amount; 

			case CompareType.Larger:
				return count > amount; 
		}

		return false;
	}

	#endregion
}
