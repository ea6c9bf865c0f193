/*
 * Base for AI behaviors in a graph of behaviors joined by transitions, plus static helpers that
 * score threats and damage. Subclasses override Apply to return an action, and AddTransition keeps
 * only transitions that start at this behavior. Every static accessor reads the players of
 * AIBehaviorTree.Current, so the helpers answer for the side whose tree is running and treat the
 * other side as Enemy. Kill estimates weight a stronghold by STRONGHOLD_UNIT_MULTIPLIER and count
 * each unit as at most one kill.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

[System.Serializable]
public class AIBehavior
{
    public const float STRONGHOLD_UNIT_MULTIPLIER = 4; // Killing a stronghold is 4 more valuable than a creature

	[XmlIgnore]
	public virtual string TypeName
	{
		get { return "Behavior"; }
	}
	
    [XmlAttribute("name")]
    public string BehaviorName;

    [XmlAttribute("id")]
    public int Id;

    /// <summary>
    /// Times this behavior is active on the tree's current recursion path; the tree uses it to cap
    /// re-entry.
    /// </summary>
    [XmlIgnore]
    public int LoopCount { get; set; }

    [XmlIgnore]
    public List<AIBehaviorTransition> Transitions { get; private set; }

    [XmlAttribute("posX")]
    public float PositionX;

    [XmlAttribute("posY")]
    public float PositionY;

	/// <summary>
	/// These return null, or 0 for RavenPower, when no tree is current.
	/// </summary>
	[XmlIgnore] public static GamePlayer Player => AIBehaviorTree.Current?.Player; 
	[XmlIgnore] public static int RavenPower => AIBehaviorTree.Current?.Player.Power ?? 0; 
	[XmlIgnore] public static List<Creature> Creatures => AIBehaviorTree.Current?.PlayerCreatures; 
	[XmlIgnore] public static List<GameUnit> Units => AIBehaviorTree.Current?.PlayerUnits; 
	[XmlIgnore] public static List<Rune> Runes => AIBehaviorTree.Current?.Player.Runes; 
	[XmlIgnore] public static Warlord Warlord => AIBehaviorTree.Current?.Player.Warlord; 
	[XmlIgnore] public static GamePlayer Enemy => AIBehaviorTree.Current?.Enemy; 
	[XmlIgnore] public static List<Creature> EnemyCreatures => AIBehaviorTree.Current?.EnemyCreatures; 
	[XmlIgnore] public static List<GameUnit> EnemyUnits => AIBehaviorTree.Current?.EnemyUnits; 
	[XmlIgnore] public static List<Rune> EnemyRunes => AIBehaviorTree.Current?.Enemy.Runes; 

	public AIBehavior()
	{
		Transitions = new List<AIBehaviorTransition>();
	}

	/// <summary>
	/// The default returns no action, so the tree only follows this behavior's transitions.
	/// </summary>
	public virtual AIAction Apply()
	{
		return null;
	}

	public void AddTransition(AIBehaviorTransition transition)
	{
        // Transitions that start at another behavior, and duplicates, are ignored.
        if (transition.Start != this || Transitions.Contains(transition))
			return;

        Transitions.Add(transition);
	}

	public void RemoveTransition(AIBehaviorTransition transition)
    {
        if (!Transitions.Contains(transition))
			return;
		
		Transitions.Remove(transition);
	}	
	
    /// <summary>
    /// For an AOE creature the result comes from splash alone: AOEDamage once per set bit in the
    /// low eight bits of AOEDirections, times AOERange; e.g. three directions, AOEDamage 2 and
    /// range 2 give 12.
    /// </summary>
    public static int GetCreatureMinAttackPower(Creature creature)
    {
		if (!creature.HasAOE)
		{
			return creature.MinDamage;
		}
		
		int aoeDamage = 0;
		for (int i = 0; i < 8; ++i)
		{
			if (((int)creature.AOEDirections & (1 << i))  != 0)
			{
				aoeDamage += creature.AOEDamage;
			}
		}
		
		return aoeDamage * creature.AOERange;
    }
	
    /// <summary>
    /// Kills and damage stay zero when the creature has no node to attack the target from. Each hit
    /// unit adds its damage share of Hitpoints, capped at 1, times its multiplier, and kills is the
    /// ceiling of the sum: MinDamage 3 on 6 Hitpoints adds 0.5, AOEDamage 2 on a 2-Hitpoint
    /// neighbor adds 1, giving 2 kills.
    /// </summary>
    public static void GetCreatureMinAttackPower(Creature creature, GameUnit target, out int kills, out int damage)
    {
		damage = 0;
		kills = 0;
		
		var attackFromNode = creature.GetAttackFromNode(target.Node);
		if (attackFromNode == null)
			return;
		
		damage = creature.MinDamage;
		float killCount = Mathf.Clamp01((float)damage / target.Hitpoints) * GetUnitMultiplicator(target);
		
		if (!creature.HasAOE)
		{
			kills = Mathf.CeilToInt(killCount);
			return;
		}
		
		var neighborsNodes = creature.GetAOENodes(attackFromNode, target.Node);
		foreach (var node in neighborsNodes)
		{
			GameUnit unit = node.Units.FirstOrDefault() as GameUnit;
			// Splash counts only units owned by the target's owner.
			if (unit == null || unit.Owner != target.Owner)
				continue;
			
			damage += creature.AOEDamage;
			killCount += Mathf.Clamp01((float)creature.AOEDamage / unit.Hitpoints) * GetUnitMultiplicator(unit);
		}
		
		kills = Mathf.CeilToInt(killCount);
    }

	/// <summary>
	/// True when one ready enemy damage rune, or one non-healer enemy creature's MinDamage, alone
	/// reaches the unit's Hitpoints; with no enemy creatures it returns false before runes are
	/// checked.
	/// </summary>
	public static bool IsSureDeath(GameUnit unit)
	{
		if (EnemyCreatures == null || EnemyCreatures.Count == 0)
			return false;
		
		var readyRunes = EnemyRunes.Where(r => r.IsReady && r.RuneType == Rune.Type.Damage).ToList();		
		foreach (var rune in readyRunes)
		{
			if (rune.Value >= unit.Hitpoints)
				return true;		
		}
		
		var validCreatures = EnemyCreatures.Where(c => c.AttackType != AttackType.Healer).ToList();
		foreach (var creature in validCreatures)
		{
			if (creature.MinDamage >= unit.Hitpoints)
				return true;		
		}
		
		return false;
	}
	
    /// <summary>
    /// Standing rune damage on the node plus the passive area damage of non-Player creatures on
    /// nodes within range 1 that hold units.
    /// </summary>
    public static int GetTileNodeEnvironmentDamage(TileNode node)
    {
		var runeEffect = node.RuneEffect;		
		int damage = runeEffect == null || runeEffect.Rune == null ? 0 : runeEffect.Rune.Value;
		
		var neighbors = node.GetAllInRangeWithUnits(1);
		foreach (var neighbor in neighbors)
		{
			Creature creature = neighbor.Units.FirstOrDefault() as Creature;
			if (creature == null || creature.Owner == Player|| creature.PassiveAreaDamage == 0)
				continue;
			
			damage += creature.PassiveAreaDamage;
		}
		
		return damage;
    }
		
    /// <summary>
    /// Lower estimate of what the enemy can deal on target: each enemy creature that can attack it,
    /// except ignoreCreature, adds MinDamage, or MinDamage times BackstabMultiplier when it can
    /// strike from behind. A standing rune adds its Value, and so does each damage rune ready
    /// within one round that can be cast there.
    /// </summary>
    public static int GetTileNodeMinDamage(TileNode target, Creature ignoreCreature = null)
    {
		var attackingCreatures = EnemyCreatures.Where(c => c.AttackNodes.Contains(target) && c != ignoreCreature).ToList();
		int damage = 0;
		
		foreach (var creature in attackingCreatures)
		{
			var backstabNode = FindFirstBackstabNode(creature, target, creature.GetAttackFromNodes(target));
			damage += backstabNode != null ? creature.MinDamage * creature.BackstabMultiplier : creature.MinDamage; 
		}
		
		if (target.RuneEffect != null && target.RuneEffect.Rune != null)
		{
			damage += target.RuneEffect.Rune.Value;
		}

		var validRunes = EnemyRunes.Where(r => r.RuneType == Rune.Type.Damage && r.ReadyInRounds <= 1).ToList();
		foreach (var rune in validRunes)
		{
			if (!rune.IsValidCastNode(target))
				continue;
			
			damage += rune.Value;
		}
		
		return damage;
    }
	
    public static int GetTileNodeDamage(TileNode node, Priority survival)
	{
		var runeEffect = node.RuneEffect;		
		int damage = runeEffect == null || runeEffect.Rune == null ? 0 : runeEffect.Rune.Value;
		
		foreach(var creature in EnemyCreatures)
		{
			if (!creature.AttackNodes.Contains(node))
				continue;
			
			int backstabValue = 1;
			if (creature.Backstab)
			{
				var attackFromNodes = creature.GetAttackFromNodes(node);
				foreach (var attackFromNode in attackFromNodes)
				{
					if (creature.IsAttackingFromBehind(node, attackFromNode))
					{
						backstabValue = creature.BackstabMultiplier;
						break;
					}
				}
			}
			
			// Priority picks the estimate: Low takes MaxDamage, Medium the integer mean, High
			// MinDamage; e.g. 3 and 6 at Medium give 4, doubled to 8 by a backstab multiplier of
			// 2.
			switch(survival)
			{
				case Priority.Low:
					damage += creature.MaxDamage * backstabValue;
					break;
				case Priority.Medium:
					damage += (creature.MinDamage + creature.MaxDamage)/2 * backstabValue;
					break;
				case Priority.High:
					damage += creature.MinDamage * backstabValue; 
					break;
			}
		}
		
		var neighbors = node.GetAllInRangeWithUnits(1);
		foreach (var neighbor in neighbors)
		{
			Creature creature = neighbor.Units.FirstOrDefault() as Creature;
			if (creature == null || creature.Owner == Player|| creature.PassiveAreaDamage == 0)
				continue;
			
			damage += creature.PassiveAreaDamage;
		}
		
		// Each enemy damage rune ready within one round adds its Value, with no cast-node test.
		var validRunes = EnemyRunes.Where(r => r.RuneType == Rune.Type.Damage && r.ReadyInRounds <= 1).ToList();
		foreach (var rune in validRunes)
		{
			damage += rune.Value;
		}
		
		return damage;
	}
	
    public static int GetMoveDamage(Creature creature, TileNode target)
    {
		// No path gives 0; otherwise the rune effects on each path node after the creature's own
		// node are summed.
		var path = creature.GetPathTo(target);
		if (path == null)
			return 0;
		
		int damage = 0;
		foreach (var node in path)
		{
			if (node == creature.Node)
				continue;
			
			var rune = node.RuneEffect;
			if (rune == null || rune.Rune == null)
				continue;
			
			damage += rune.Rune.Value;
		}
		
		return damage;
    }
	
	public static Creature FindBiggestThreat(out int maxKills)
	{
		Creature mostDangerousCreature = null;
		maxKills = 0;
        foreach (var enemy in EnemyCreatures)
        {
			if (enemy.Type == UnitType.Healer)
				continue;

            foreach (var unit in Units)
            {
				if (!enemy.CanAttack(unit))
					continue;

				// Uses the average damage, not the minimum.
				int averageDamage = (enemy.MinDamage + enemy.MaxDamage) / 2;
				float killCount = Mathf.Clamp01((float)averageDamage / unit.Hitpoints) * GetUnitMultiplicator(unit);
				
				if (enemy.HasAOE)
				{
					var attackFromNode = enemy.GetAttackFromNode(unit.Node);
					if (attackFromNode != null)
					{
						var AOENodes = enemy.GetAOENodes(attackFromNode, unit.Node);
						foreach (var node in AOENodes)
						{
							GameUnit neighbor = node.Units.FirstOrDefault() as GameUnit;
							if (neighbor == null || neighbor.Owner != Player)
								continue;
							
							killCount += Mathf.Clamp01((float)enemy.AOEDamage / neighbor.Hitpoints) * GetUnitMultiplicator(neighbor);
						}
					}
				}
				
				int count = Mathf.CeilToInt(killCount);
				// Ties keep the first creature found; with no attackable unit the result is null
				// and maxKills is 0.
				if (count > maxKills)
				{
					maxKills = count;
					mostDangerousCreature = enemy;
				}
            }
        }
		
		return mostDangerousCreature;
	}
	
	public static Creature FindMostPowerfulEnemy(out int damage)
	{
		damage = 0;
		Creature mostDangerousCreature = null;
        foreach (var enemy in EnemyCreatures)
        {
			if (enemy.Type == UnitType.Healer)
				continue;

			int attackPower = GetCreatureMinAttackPower(enemy);
			var spawnNodes = Player.GetSpawnNodes();
			// Attack power doubles when the enemy stands on the same map row (Idx divided by
			// nodesXCount) as the player's first spawn node; e.g. 4 becomes 8, and a reachable
			// player stronghold makes it 16.
			int sameLine = enemy.Node.Idx / Player.Map.nodesXCount == spawnNodes[0].Idx / Player.Map.nodesXCount ? 2 : 1;
			attackPower *= sameLine;
			
			var attackNodes = enemy.AttackNodes;
			foreach (var node in attackNodes)
			{
				// A further doubling when the player's stronghold is in its attack nodes. break
				// keeps it to a single doubling.
				Stronghold stronghold = node.Units.FirstOrDefault() as Stronghold;
				if (stronghold != null && stronghold.Owner == Player)
				{
					attackPower *= 2;
					break;
				}
			}
			
			if (attackPower > damage)
			{
				damage = attackPower;
				mostDangerousCreature = enemy;
			}
        }
		
		return mostDangerousCreature;
	}
			
	public static TileNode FindFirstBackstabNode(Creature creature, TileNode target, List<TileNode> attackFromNodes)
	{
		if (!creature.Backstab)
			return null;
		
		foreach (var node in attackFromNodes)
		{
			if (creature.IsAttackingFromBehind(target, node))
			{
				return node;
			}
		}
		
		return null;
    }

	/// <summary>
	/// True when losing points would take LifeForce to zero or below.
	/// </summary>
	public static bool CanWin(int points)
	{
		return Enemy.LifeForce - points <= 0;
    }
			
	public static bool CanLoose(int points)
	{		
		return Player.LifeForce - points <= 0;
    }
	
	public static float GetUnitMultiplicator(GameUnit unit)
    {
		return unit.Type == UnitType.Stronghold ? AIBehavior.STRONGHOLD_UNIT_MULTIPLIER : 1;
	}
}
