/*
 * Chooses one attack for the AI's creatures according to Mode. Apply filters out creatures that
 * cannot attack, then hands the rest to one finder. Each finder checks every creature against its
 * targets, picks a tile with FindBestAttackFromNode, and drops tiles that are occupied, cause
 * blocked friendly fire, or cost too much. It then scores a kill rate with IsSureKill and
 * GetAOESureKills, estimates the damage taken, and builds a weighted AIAttackAction.
 * IsGoodAttackAction filters the candidates, and the highest weight wins. SuccessRate,
 * SurvivalRate and Aoe decide how strictly kills, deaths and friendly fire are judged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

public class AIAttackBehavior : AIBehavior
{
    public enum AttackMode
    {
        Default,
        Target,
        BiggestThreat,
        AttackFromCurrentNode,
        AttackSureKill
    }

    public enum AOEMode
    {
        AvoidFriendlyFire,
        IgnoreFriendlyFire,
        IgnoreIfNoDeaths
    }

    public AttackMode Mode;
    public AOEMode Aoe;

    [XmlIgnore]
    private SliderValue _weights;

    public Priority SuccessRate;
    public Priority SurvivalRate;
    /// <summary>
    /// Zero or less means no limit; a cost above RavenPower is always refused.
    /// </summary>
    public int MaxCost;
    /// <summary>
    /// Bit mask tested against (int)u.Type in FindTargetAttacks; an enemy qualifies when any bit is
    /// shared.
    /// </summary>
    public int TargetTypes;

    /// <summary>
    /// Percent chance that Default mode picks the offensive search; Random.Range(0, 100) yields 0
    /// to 99, so 0 never does and 100 always does.
    /// </summary>
    public int OffensiveRate = 50;
    public float KillWeight = 33.33f;
    public float DeathWeight = 33.33f;
    public float CostWeight = 33.33f;

    /// <summary>
    /// Thresholds for BiggestThreat mode: a threat needs MinKillFromThreat kills, and the fallback
    /// enemy needs MinDamageFromThreat damage.
    /// </summary>
    public int MinDamageFromThreat = 10;
    public int MinKillFromThreat = 2;

    public AIAttackBehavior()
    {
        _weights = new SliderValue(3);
    }

    [XmlIgnore]
    public override string TypeName
    {
        get { return "Attack"; }
    }

    public override AIAction Apply()
    {
        // Healers, creatures with no attack tiles and creatures that have already attacked are
        // left out of every mode.
        var attackingCreatures = Creatures.Where(c => c.AttackType != AttackType.Healer
                                                && c.AttackNodes.Count > 0
                                                && !c.HasAttacked).ToList();

        if (attackingCreatures.Count == 0)
            return null;

        switch (Mode)
        {
            case AttackMode.Default:
                if (Random.Range(0, 100) < OffensiveRate)
                {
                    return FindOffensiveAttack(attackingCreatures);
                }
                else
                {
                    return FindDefensiveAttack(attackingCreatures);
                }
            case AttackMode.Target:
                return FindTargetAttacks(attackingCreatures);
            case AttackMode.BiggestThreat:
                return FindThreatAttacks(attackingCreatures);
            case AttackMode.AttackFromCurrentNode:
                return FindAttackFromCurrentNode(attackingCreatures);
            case AttackMode.AttackSureKill:
                return FindSureKillAction(attackingCreatures);
        }
        return null;
    }

    private AIAction FindOffensiveAttack(IEnumerable<Creature> creatures)
    {
        var attacks = new List<AIAction>();

        foreach (var creature in creatures)
        {
            var possibleTargets = EnemyUnits.Where(c => creature.CanAttack(c)).ToList();

            foreach (var target in possibleTargets)
            {
                var isBackstab = false;
                var possibleAttackFromNode = FindBestAttackFromNode(creature, target, ref isBackstab);

                // Shielded targets are skipped, and an occupied tile is usable only when it is the
                // creature's own.
                if (target.IsShielded ||
                    possibleAttackFromNode == null ||
                    (possibleAttackFromNode.IsOccupied && possibleAttackFromNode != creature.Node)
                    || HasFriendlyFire(creature, possibleAttackFromNode, target.Node))
                    continue;

                int cost = creature.GetAttackCost(target.Node, possibleAttackFromNode);
                if ((MaxCost > 0 && cost > MaxCost) || cost > RavenPower)
                    continue;

                // Damage from moving to the tile alone being lethal rules the attack out before
                // any kill is weighed.
                var damage = GetMoveDamage(creature, possibleAttackFromNode);
                if (damage >= creature.Hitpoints)
                    continue;

                var sureKillRate = IsSureKill(creature, target, isBackstab) ? 1 : 0;
                sureKillRate = Mathf.RoundToInt(sureKillRate * GetUnitMultiplicator(target));
                // AOE kills add on top, so a missed main kill can still score through splash
                // kills.
                sureKillRate += GetAOESureKills(creature, possibleAttackFromNode, target.Node);
                damage += GetTileNodeEnvironmentDamage(possibleAttackFromNode);
                damage += GetTileNodeMinDamage(possibleAttackFromNode, sureKillRate != 0 ? target as Creature : null);

                // A likely death is accepted only when IgnoreDeath allows it or the kill count
                // would win the game.
                if (damage >= creature.Hitpoints && !IgnoreDeath()
                    && !CanWin(sureKillRate))
                    continue;

                var attack = new AIAttackAction(target);
                attack.Cost = cost;
                attack.AddCreature(creature, possibleAttackFromNode);

                // Example: kill rate 1 with KillWeight 33.33 gives 33, and cost 2 of RavenPower 10
                // adds (1 - 0.2) * 33.33, cut to 26, for 59. Attacking from the current tile
                // doubles this to 118, and a distance factor of 0.57 multiplies it by
                // RoundToInt(5.7) = 6, giving 708.
                attack.Weight = (int)(sureKillRate * KillWeight);
                attack.Weight += (int)((1 - (float)cost / RavenPower) * CostWeight);
                attack.Weight -= (damage >= creature.Hitpoints ? 1 : 0) * (int)DeathWeight;
                attack.Weight *= possibleAttackFromNode == creature.Node ? 2 : 1;

                if (target.Type != UnitType.Stronghold)
                {
                    var unit = target as Creature;
                    if (unit != null)
                    {
                        // Creature targets are scaled by closeness to the player's zero line; a
                        // factor below 0.05 rounds to 0 and zeroes the weight. Strongholds always
                        // get a flat times ten.
                        attack.Weight *= Mathf.RoundToInt(10 * GetDistanceFactor(target.Node));
                    }

                }
                else attack.Weight *= 10;

                // Death is passed as false because lethal tiles were already filtered or
                // deliberately accepted above.
                if (IsGoodAttackAction(attack, sureKillRate > 0, false, isBackstab))
                {
                    attacks.Add(attack);
                }
            }
        }

        // On equal weights OrderByDescending is stable, so the candidate found first wins.
        return attacks.Count != 0
            ? attacks.OrderByDescending(a => a.Weight).FirstOrDefault()
            : null;
    }

    private AIAction FindDefensiveAttack(IEnumerable<Creature> creatures)
    {
        var attacks = new List<AIAction>();
        foreach (var creature in creatures)
        {
            var possibleTargets = EnemyUnits.Where(c => creature.CanAttack(c)).ToList();

            foreach (var target in possibleTargets)
            {
                var isBackstab = false;
                var possibleAttackFromNode = FindBestAttackFromNode(creature, target, ref isBackstab);

                if (target.IsShielded ||
                    possibleAttackFromNode == null ||
                    (possibleAttackFromNode.IsOccupied && possibleAttackFromNode != creature.Node)
                    || HasFriendlyFire(creature, possibleAttackFromNode, target.Node))
                    continue;

                int cost = creature.GetAttackCost(target.Node, possibleAttackFromNode);
                if ((MaxCost > 0 && cost > MaxCost) || cost > RavenPower)
                    continue;

                var damage = GetMoveDamage(creature, possibleAttackFromNode);
                if (damage >= creature.Hitpoints)
                    continue;

                var sureKillRate = IsSureKill(creature, target, isBackstab) ? 1 : 0;
                sureKillRate = Mathf.RoundToInt(sureKillRate * GetUnitMultiplicator(target));
                sureKillRate += GetAOESureKills(creature, possibleAttackFromNode, target.Node);
                damage += GetTileNodeEnvironmentDamage(possibleAttackFromNode);
                damage += GetTileNodeMinDamage(possibleAttackFromNode, sureKillRate != 0 ? target as Creature : null);

                if (damage >= creature.Hitpoints && !IgnoreDeath()
                    && !CanWin(sureKillRate))
                    continue;

                var attack = new AIAttackAction(target);
                attack.Cost = cost;
                attack.AddCreature(creature, possibleAttackFromNode);

                attack.Weight = (int)(sureKillRate * KillWeight);
                attack.Weight += (int)((1 - (float)cost / RavenPower) * CostWeight);
                if (target.Type != UnitType.Stronghold)
                {
                    // The one difference from the offensive search: stronger targets score higher.
                    // A minimum attack power of 14 adds 14 / 7 * 10 = 20.
                    attack.Weight += (int)(GetCreatureMinAttackPower((Creature)target) / 7.0f * 10);
                }
                attack.Weight -= (damage >= creature.Hitpoints ? 1 : 0) * (int)DeathWeight;
                attack.Weight *= possibleAttackFromNode == creature.Node ? 2 : 1;
                if (target.Type != UnitType.Stronghold)
                {
                    var unit = target as Creature;
                    if (unit != null)
                    {
                        attack.Weight *= Mathf.RoundToInt(10 * GetDistanceFactor(target.Node));
                    }
                }
                else attack.Weight *= 10;

                if (IsGoodAttackAction(attack, sureKillRate > 0, false, isBackstab))
                {
                    attacks.Add(attack);
                }
            }
        }

        return attacks.Count != 0
            ? attacks.OrderByDescending(a => a.Weight).FirstOrDefault()
            : null;
    }

    private AIAction FindTargetAttacks(IEnumerable<Creature> creatures)
    {
        // Only enemies matching the TargetTypes mask are considered; with none, the mode yields no
        // action.
        var targets = EnemyUnits.Where(u => ((TargetTypes & (int)u.Type) != 0)).ToList();
        if (targets.Count == 0)
            return null;

        var attacks = new List<AIAction>();
        foreach (var creature in creatures)
        {
            foreach (var target in targets)
            {
                if (target.IsShielded || !creature.CanAttack(target))
                    continue;

                var isBackstab = false;
                var bestNodeToAttack = FindBestAttackFromNode(creature, target, ref isBackstab);
                if (bestNodeToAttack == null || (bestNodeToAttack.IsOccupied && bestNodeToAttack != creature.Node))
                    continue;

                if (HasFriendlyFire(creature, bestNodeToAttack, target.Node))
                    continue;

                int cost = creature.GetAttackCost(target.Node, bestNodeToAttack);
                if ((MaxCost > 0 && cost > MaxCost) || cost > RavenPower)
                    continue;

                var killRate = IsSureKill(creature, target, isBackstab) ? 1 : 0;
                killRate = Mathf.RoundToInt(killRate * GetUnitMultiplicator(target));
                killRate += GetAOESureKills(creature, bestNodeToAttack, target.Node);
                var damage = GetMoveDamage(creature, bestNodeToAttack);
                if (damage >= creature.Hitpoints)
                    continue;
                // Unlike the Default searches, tile environment damage is not added and
                // IgnoreDeath is not consulted; death is instead passed on to IsGoodAttackAction.
                damage += GetTileNodeMinDamage(bestNodeToAttack, killRate != 0 ? target as Creature : null);
                var death = damage >= creature.Hitpoints && !CanWin(killRate);

                var attack = new AIAttackAction(target);
                attack.AddCreature(creature, bestNodeToAttack);
                attack.Cost = cost;
                attack.Weight = (int)(killRate * KillWeight);
                attack.Weight -= (death ? 1 : 0) * (int)DeathWeight;
                attack.Weight += (int)((1 - (float)cost / RavenPower) * CostWeight);
                attack.Weight *= bestNodeToAttack == creature.Node ? 2 : 1;

                if (target.Type != UnitType.Stronghold)
                {
                    var unit = target as Creature;
                    if (unit != null)
                    {
                        attack.Weight *= Mathf.RoundToInt(10 * GetDistanceFactor(target.Node));
                    }
                }
                else attack.Weight *= 10;

                if (IsGoodAttackAction(attack, killRate > 0, death, isBackstab))
                {
                    attacks.Add(attack);
                }
            }
        }

        return attacks.Count != 0
            ? attacks.OrderByDescending(a => a.Weight).FirstOrDefault()
            : null;
    }

    private AIAction FindThreatAttacks(IEnumerable<Creature> creatures)
    {
        var maxKills = 0;
        // Falls back to the most powerful enemy when there is no threat or it is expected to kill
        // fewer than MinKillFromThreat units, and gives up if that enemy deals less than
        // MinDamageFromThreat.
        var target = FindBiggestThreat(out maxKills);
        if (target == null || maxKills < MinKillFromThreat)
        {
            var maxDamage = 0;
            target = FindMostPowerfulEnemy(out maxDamage);
            if (target == null)
                return null;
            if (maxDamage < MinDamageFromThreat)
                target = null;
        }
        if (target == null)
            return null;

        var attacks = new List<AIAction>();
        foreach (var creature in creatures)
        {
            // A target with attack range above 1 is skipped for every creature, so this mode then
            // returns null.
            if (target.IsShielded || !creature.CanAttack(target) || target.AttackRange > 1)
                continue;

            var isBackstab = false;
            var bestNodeToAtteck = FindBestAttackFromNode(creature, target, ref isBackstab);
            if (bestNodeToAtteck == null || (bestNodeToAtteck.IsOccupied && bestNodeToAtteck != creature.Node))
                continue;

            if (HasFriendlyFire(creature, bestNodeToAtteck, target.Node))
                continue;

            int cost = creature.GetAttackCost(target.Node, bestNodeToAtteck);
            if ((MaxCost > 0 && cost > MaxCost) || cost > RavenPower)
                continue;

            var killRate = IsSureKill(creature, target, isBackstab) ? 1 : 0;
            killRate = Mathf.RoundToInt(killRate * GetUnitMultiplicator(target));
            killRate += GetAOESureKills(creature, bestNodeToAtteck, target.Node);
            var damage = GetMoveDamage(creature, bestNodeToAtteck);
            if (damage >= creature.Hitpoints)
                continue;
            damage += GetTileNodeMinDamage(bestNodeToAtteck, killRate != 0 ? target : null);
            var death = damage >= creature.Hitpoints && !CanWin(killRate);

            var attack = new AIAttackAction(target);
            attack.Cost = cost;
            attack.AddCreature(creature, bestNodeToAtteck);

            attack.Weight = (int)(killRate * KillWeight);
            attack.Weight -= (death ? 1 : 0) * (int)DeathWeight;
            attack.Weight += (int)((1 - (float)cost / RavenPower) * CostWeight);

            attack.Weight *= bestNodeToAtteck == creature.Node ? 2 : 1;
            // Applied without a stronghold check, unlike the other finders.
            attack.Weight *= Mathf.RoundToInt(10 * GetDistanceFactor(target.Node));

            if (IsGoodAttackAction(attack, killRate > 0, death, isBackstab))
            {
                attacks.Add(attack);
            }
        }

        return attacks.Count != 0
            ? attacks.OrderByDescending(a => a.Weight).FirstOrDefault()
            : null;
    }

    private AIAction FindAttackFromCurrentNode(IEnumerable<Creature> creatures)
    {
        var targets = EnemyUnits;

        var attacks = new List<AIAction>();
        foreach (var creature in creatures)
        {
            if (creature.Type == UnitType.Healer)
                continue;

            foreach (var target in targets)
            {
                // Only the creature's own tile is tried, so no move damage is counted and there is
                // no current-tile doubling.
                if (target.IsShielded || !creature.CanAttackFromNode(creature.Node, target.Node))
                    continue;

                if (HasFriendlyFire(creature, creature.Node, target.Node))
                    continue;

                int cost = creature.GetAttackCost(target.Node, creature.Node);
                if ((MaxCost > 0 && cost > MaxCost) || cost > RavenPower)
                    continue;

                // A backstab counts only when the creature's own tile is behind the target.
                var killRate = IsSureKill(creature, target, creature.Backstab && creature.IsAttackingFromBehind(target.Node, creature.Node))? 1 : 0;
                // The multiplier is rounded before multiplying, while the other finders round the
                // product.
                killRate *= Mathf.RoundToInt(GetUnitMultiplicator(target));
                killRate += GetAOESureKills(creature, creature.Node, target.Node);
                // Only tile threat counts as damage here, since the creature does not move.
                var damage = GetTileNodeMinDamage(creature.Node, killRate > 0 ? target as Creature : null);
                var death = damage >= creature.Hitpoints && !CanWin(killRate);

                var attack = new AIAttackAction(target);
                attack.AddCreature(creature, creature.Node);

                attack.Cost = cost;
                attack.Weight = (int)(killRate * KillWeight);
                attack.Weight += (int)((1 - (float)cost / RavenPower) * CostWeight);

                if (target.Type != UnitType.Stronghold)
                {
                    var unit = target as Creature;
                    if (unit != null)
                    {
                        attack.Weight *= Mathf.RoundToInt(10 * GetDistanceFactor(target.Node));
                    }
                }
                else attack.Weight *= 10;

                if (IsGoodAttackAction(attack, killRate > 0, death, creature.IsAttackingFromBehind(target.Node, creature.Node)))
                {
                    attacks.Add(attack);
                }
            }
        }

        return attacks.Count != 0
            ? attacks.OrderByDescending(a => a.Weight).FirstOrDefault()
            : null;
    }

    private AIAction FindSureKillAction(IEnumerable<Creature> creatures)
    {
        var targets = EnemyUnits;

        var attacks = new List<AIAction>();

        // Overwrites the field, so later IsSureKill calls in any mode also use High until it is
        // changed elsewhere.
        SuccessRate = Priority.High;

        foreach (var creature in creatures)
        {
            foreach (var target in targets)
            {
                if (target.IsShielded || !creature.CanAttack(target))
                    continue;

                var isBackstab = false;
                var bestNodeToAtteck = FindBestAttackFromNode(creature, target, ref isBackstab);
                if (bestNodeToAtteck == null || (bestNodeToAtteck.IsOccupied && bestNodeToAtteck != creature.Node) || HasFriendlyFire(creature, bestNodeToAtteck, target.Node))
                    continue;

                int cost = creature.GetAttackCost(target.Node, bestNodeToAtteck);
                if ((MaxCost > 0 && cost > MaxCost) || cost > RavenPower)
                    continue;

                var killRate = 0;
                // Only MinDamage decides the kill here; tile runes and helper damage from
                // IsSureKill are not added.
                if (isBackstab)
                    killRate = creature.MinDamage*creature.BackstabMultiplier >= target.Hitpoints ? 1 : 0;
                else killRate = creature.MinDamage >= target.Hitpoints ? 1 : 0;

                killRate = Mathf.RoundToInt(killRate * GetUnitMultiplicator(target));
                killRate += GetAOESureKills(creature, bestNodeToAtteck, target.Node);
                // Candidates with neither a main kill nor an AOE kill are dropped, so every action
                // this mode returns claims at least one kill.
                if (killRate == 0)
                    continue;

                var damage = GetTileNodeMinDamage(bestNodeToAtteck, target as Creature);
                var death = damage >= creature.Hitpoints && !CanWin(killRate);

                var attack = new AIAttackAction(target);

                attack.AddCreature(creature, bestNodeToAtteck);
                attack.Cost = cost;
                attack.Weight = (int)(killRate*KillWeight);
                attack.Weight += (int)((1 - (float)cost / RavenPower) * CostWeight);
                // No distance factor here; only kill rate, cost and the current-tile doubling rank
                // the candidates.
                attack.Weight *= bestNodeToAtteck == creature.Node ? 2 : 1;

                if (IsGoodAttackAction(attack, killRate > 0, death, isBackstab))
                {
                    attacks.Add(attack);
                }
            }
        }

        return attacks.Count != 0
            ? attacks.OrderByDescending(a => a.Weight).FirstOrDefault()
            : null;
    }

    private bool IgnoreDeath()
    {
        // Low ignores a likely death 95% of the time and Medium 50%, but neither does so when
        // CanLoose(1) holds; High never does, and any other value always does.
        switch (SurvivalRate)
        {
            case Priority.Low:
                return !CanLoose(1) && Random.Range(0, 100) < 95;
            case Priority.Medium:
                return !CanLoose(1) && Random.Range(0, 100) < 50;
            case Priority.High:
                return false;
        }
        return true;
    }

    private bool IsSureKill(Creature attacker, GameUnit target, bool isBackstab)
    {
        // Any rune on the target's tile adds its Value, while a rune on the creature itself counts
        // only when it is Absorb.
        var plusDamage = 0;
        var effect = target.Node.RuneEffect;
        if (effect != null && effect.Rune != null)
            plusDamage += target.Node.RuneEffect.Rune.Value;
        if (target.Type != UnitType.Stronghold)
        {
            var unit = (Creature) target;
            effect = unit.RuneEffect;
            if (effect != null &&
                effect.Rune != null &&
                effect.Rune.RuneType == Rune.Type.Absorb)
                plusDamage += effect.Rune.Value;
        }

        // Adds the lowest MinDamage among the other creatures able to attack the target, as
        // follow-up damage; int.MaxValue marks that there are none.
        var minDamageFrom = int.MaxValue;
        foreach (var c in Creatures)
        {
            if (c == attacker || !c.CanAttack(target))
                continue;
            if (c.MinDamage < minDamageFrom)
                minDamageFrom = c.MinDamage;
        }

        if (minDamageFrom != int.MaxValue)
            plusDamage += minDamageFrom;


        // SuccessRate picks the damage estimate: Low uses MaxDamage, Medium the integer average of
        // min and max, High MinDamage. Example at Medium with 3 to 7 damage and multiplier 2 on a
        // backstab: (7 + 3) / 2 * 2 = 10, plus the bonus damage.
        switch (SuccessRate)
        {
            case Priority.Low:
                return attacker.Backstab && isBackstab
                           ? attacker.MaxDamage * attacker.BackstabMultiplier + plusDamage >= target.Hitpoints
                           : attacker.MaxDamage + plusDamage >= target.Hitpoints;
            case Priority.Medium:
                return attacker.Backstab && isBackstab
                           ? (attacker.MaxDamage + attacker.MinDamage)/2*attacker.BackstabMultiplier + plusDamage >=
                             target.Hitpoints
                           : (attacker.MaxDamage + attacker.MinDamage)/2 + plusDamage >= target.Hitpoints;
            case Priority.High:
                return attacker.Backstab && isBackstab
                           ? attacker.MinDamage*attacker.BackstabMultiplier + plusDamage >= target.Hitpoints
                           : attacker.MinDamage + plusDamage >= target.Hitpoints;
        }
        return false;
    }

    private bool HasFriendlyFire(Creature creature, TileNode attackFrom, TileNode target)
    {
        var hasFriendlyFire = creature.HasFriendlyFire(attackFrom, target);
        if (!hasFriendlyFire)
            return false;

        switch (Aoe)
        {
            case AOEMode.AvoidFriendlyFire:
                return true;
            case AOEMode.IgnoreFriendlyFire:
                return false;
            // Blocks only if an unshielded own unit in the area could die, judged by AOEDamage * 2
            // against its hitpoints. With AOEDamage 3, a unit at 6 hitpoints blocks and one at 7
            // does not.
            case AOEMode.IgnoreIfNoDeaths:
                var nodes = creature.GetAOENodes(attackFrom, target);
                foreach (var node in nodes)
                {
                    // Only the first unit on each tile is checked.
                    var unit = node.Units.FirstOrDefault() as GameUnit;
                    if (unit != null && unit.Owner == Player
                        && creature.AOEDamage * 2 >= unit.Hitpoints && !unit.IsShielded)
                    {
                        return true;
                    }
                }
                break;
        }

        return false;
    }

    private int GetAOESureKills(Creature attacker, TileNode from, TileNode target)
    {
        var sureKills = 0;
        if (attacker.HasAOE)
        {
            var nodes = attacker.GetAOENodes(from, target);
            foreach (var node in nodes)
            {
                var unit = node.Units.FirstOrDefault() as GameUnit;
                if (unit == null || unit.Owner == Player || unit.IsShielded)
                    continue;

                // Counts enemy units that AOEDamage alone would kill; a stronghold counts twice.
                sureKills += attacker.AOEDamage >= unit.Hitpoints ? (unit.Type == UnitType.Stronghold ? 2 : 1) : 0;
            }
        }
        return sureKills;
    }

    private TileNode FindBestAttackFromNode(Creature attacker, GameUnit target, ref bool isBackstab)
    {
        TileNode bestNode = null;
        // Starts at int.MaxValue so the first acceptable non-backstab tile always becomes the
        // best.
        int dmg = int.MaxValue;

        var attackFromNodes = attacker.GetAttackFromNodes(target.Node);
        foreach (var tileNode in attackFromNodes)
        {
            // Don't try to attack from current node if there is an obstacle on way.
            if (attacker.AttackType == AttackType.Ranged || attacker.AttackType == AttackType.SpellCaster)
            {
                var path = tileNode.MapNav.GetPath(tileNode, target.Node);
                bool isFindObstacle = false;
                if (path != null)
                {
                    foreach (var node in path)
                    {
                        if (node.TileTypesMask.IsSet(TileNode.TileTypes.Obstacle))
                        {
                            isFindObstacle = true;
                        }
                    }
                }

                if (isFindObstacle)
                    continue;
            }

            // Tile danger is judged at the behavior's SurvivalRate.
            int tileDmg = GetTileNodeDamage(tileNode, SurvivalRate);
            var isSureKill = IsSureKill(attacker, target, attacker.Backstab && attacker.IsAttackingFromBehind(target.Node, tileNode));
            var isBack = attacker.Backstab && attacker.IsAttackingFromBehind(target.Node, tileNode);
            // A tile behind the target replaces a frontal choice; among backstab tiles, lower
            // danger wins; frontal tiles compete only while no backstab tile is held. A sure-kill
            // tile with less danger beats anything, and on equal danger the creature's own tile
            // wins.
            if ((isBack && !isBackstab)
                || (isBack && tileDmg < dmg)
                || (!isBack && !isBackstab && tileDmg < dmg)
                || (isSureKill && tileDmg < dmg)
                || (isSureKill && tileDmg <= dmg && tileNode == attacker.Node))
            {
                // Reports through the ref parameter whether the chosen tile is a backstab; callers
                // start it at false.
                isBackstab = isBack;
                dmg = tileDmg;
                bestNode = tileNode;
            }
        }
        return bestNode;
    }

    private bool IsGoodAttackAction(AIAttackAction action, bool isSureKill, bool isSureDeath, bool isBackstab)
    {
        // Assassins need a sure kill unless backstabbing, and never accept a sure death, even one
        // that would win.
        if (action.Creatures[0].Type == UnitType.Assassin)
        {
            if (!isBackstab)
                return isSureKill && !isSureDeath;
            return !isSureDeath;
        }

        // A kill at the cost of the attacker is taken if it wins the game, with a stronghold
        // counting two. It is refused when CanLoose(1) holds and the creature has a safe tile to
        // go to instead.
        if (isSureKill && isSureDeath)
        {
            if (CanWin(action.Target.Type == UnitType.Stronghold ? 2 : 1))
                return true;

            if (CanLoose(1) && HasSafeNode(action.Creatures[0], action.Target as Creature))
                return false;

            return true;
        }
        return !isSureDeath;
    }

    private bool HasSafeNode(Creature creature, Creature ignoreCreature)
    {
        // Finds any tile the creature can move to where the estimated damage stays below its
        // hitpoints; the target is passed as the creature to leave out.
        foreach (var moveNode in creature.MoveNodes)
        {
            var damage = GetTileNodeMinDamage(moveNode, ignoreCreature);
            if (damage < creature.Hitpoints)
                return true;
        }
        return false;
    }

    private float GetDistanceFactor(TileNode node)
    {
        // Example with nodesXCount 7: index 40 lies on line 5. For side 1 the zero line is 0,
        // giving 1 - 5/7, about 0.29; for the other side it is 8, giving 1 - 3/7, about 0.57.
        var playerZeroLine = Player.PlayerSide == 1 ? 0 : 8;
        var curLine = node.Idx/node.MapNav.nodesXCount;
        // Distances of seven lines or more clamp to a factor of 0.
        return 1 - Mathf.Clamp01(Mathf.Abs(playerZeroLine - curLine) / 7.0f);
    }
}
