using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The computer side's behaviours, conditions and tree, thinking for side 1 against side 2 on a real board.</summary>
public class AIRulesTests : BoardTestBase
{
    const string Xml = "<BehaviorTree xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Behaviors>"
        + "<Behavior name=\"Root\" id=\"0\" /><Behavior name=\"Finalize\" id=\"9\" /></Behaviors><Transitions /></BehaviorTree>";

    /// <summary>A behaviour that notes when the tree runs it.</summary>
    class Probe : AIBehavior
    {
        public List<string> Log;
        public System.Action OnApply;
        public override AIAction Apply() { Log.Add(BehaviorName); if (OnApply != null) OnApply(); return null; }
    }

    /// <summary>Makes a tree for side 1 current (its root does nothing) so behaviours and conditions can be asked directly.</summary>
    void Think()
    {
        Run(new AIBehaviorTree(new TextAsset(Xml)) { Player = P1, Enemy = P2 }.Apply());
    }

    static void Run(IEnumerator routine)
    {
        bool done = false;
        Controller.StartCoroutine(Then(routine, () => done = true));
        Assert.True(Engine.RunUntil(() => done, 30f));
        Settle();
    }

    static IEnumerator Then(IEnumerator routine, System.Action after) { yield return Controller.StartCoroutine(routine); after(); }

    static T Apply<T>(AIBehavior behavior) where T : AIAction { var action = behavior.Apply(); Assert.NotNull(action); return Assert.IsType<T>(action); }

    static void Link(AIBehavior from, AIBehavior to, int priority, params AIBehaviorCondition[] conditions)
    {
        var transition = new AIBehaviorTransition { Start = from, End = to, Priority = priority };
        foreach (var condition in conditions) transition.AddCondition(condition);
        from.AddTransition(transition);
    }

    [Fact]
    public void AttackBehaviourModesPickTheirTarget()
    {
        StartBoard();
        var painter = Place("Painter", P1, 24);
        var judge = Place("Judge", P2, 31);
        var weak = Place("Inquisitor", P2, 40);
        weak.Damage(2);
        Think();

        // Only a sure kill counts, even one that needs a move first (to 32).
        var sure = Apply<AIAttackAction>(new AIAttackBehavior { Mode = AIAttackBehavior.AttackMode.AttackSureKill });
        Assert.Same(weak, sure.Target);
        Assert.Same(painter, sure.Creatures[0]);
        Assert.Same(Tile(32), sure.AttackFromNodes[0]);
        Assert.Equal(2, sure.Cost);
        // From where it stands it can only reach the Judge.
        var here = Apply<AIAttackAction>(new AIAttackBehavior { Mode = AIAttackBehavior.AttackMode.AttackFromCurrentNode });
        Assert.Same(judge, here.Target);
        Assert.Same(Tile(24), here.AttackFromNodes[0]);
        // Target mode keeps to the unit types asked for.
        var target = new AIAttackBehavior { Mode = AIAttackBehavior.AttackMode.Target, TargetTypes = (int)UnitType.Assassin };
        Assert.Same(weak, Apply<AIAttackAction>(target).Target);
        target.TargetTypes = (int)UnitType.Giant;
        Assert.Null(target.Apply());
        // A cost cap below every attack leaves nothing.
        Assert.Null(new AIAttackBehavior { Mode = AIAttackBehavior.AttackMode.AttackSureKill, MaxCost = 1 }.Apply());

        Run(sure.Apply());
        Assert.True(weak.IsKilled);
        Assert.Same(Tile(32), painter.Node);
        Assert.Null(new AIAttackBehavior { Mode = AIAttackBehavior.AttackMode.AttackFromCurrentNode }.Apply());

        // A Dancer facing the Judge has no backstab: 2 of its 4 hitpoints is no sure kill, so it does not strike.
        Place("Dancer", P1, 24);
        judge.Damage(5);
        Think();
        Assert.Null(new AIAttackBehavior { Mode = AIAttackBehavior.AttackMode.AttackFromCurrentNode }.Apply());
    }

    [Fact]
    public void SpawnBehaviourScoresHealerTilesByReachableFriendsAndDefendsThreatenedCamps()
    {
        StartBoard();
        Place("Painter", P1, 14);
        Place("Painter", P1, 16);
        Think();
        // Only healers may come (the Muse, cost 4). Tile 8 reaches both Painters along a diagonal and
        // touches both: 2 x 33 + 2 / 2 x 33.3 = 99; tiles 7, 9 and 10 reach one.
        var healers = new AISpawnBehavior { SpawnableCreatures = (int)UnitType.Healer };
        var spawn = Apply<AISpawnAction>(healers);
        Assert.Equal("Muse", spawn.Creature.Name);
        Assert.Same(Tile(8), spawn.SpawnNode);
        Assert.Equal(99, spawn.Weight);
        Run(spawn.Apply());
        Assert.Equal("Muse", Tile(8).Units.OfType<Creature>().Single().Name);
        Assert.Equal(6, P1.Power);
        // One healer is the cap; too little power also stops every summon.
        Assert.Null(healers.Apply());
        P1.Power = 2;
        Assert.Null(new AISpawnBehavior { SpawnableCreatures = 255 }.Apply());

        // An enemy melee creature that could strike three camps from spawn tile 11 draws a defender there: the
        // assassin, as the warriors are at their cap.
        P1.Power = 10;
        Place("Judge", P2, 18);
        var defend = Apply<AISpawnAction>(new AISpawnBehavior { SpawnDefensiveMeasure = true });
        Assert.Equal("Dancer", defend.Creature.Name);
        Assert.Same(Tile(11), defend.SpawnNode);
        // Four power pays for a Painter (capped) but not for the Dancer (5).
        P1.Power = 4;
        Assert.Null(new AISpawnBehavior { SpawnDefensiveMeasure = true }.Apply());
    }

    [Fact]
    public void HealingBehaviourHealsTheUnitThatGainsMost()
    {
        StartBoard();
        var muse = Place("Muse", P1, 24);
        var painter = Place("Painter", P1, 31);
        var judge = Place("Judge", P1, 23);
        Think();
        var healing = new AIHealingBehavior();
        Assert.Null(healing.Apply());
        painter.Damage(4);
        judge.Damage(1);
        // Painter: 2 of 7 healed, cost 1 of 10, from where the Muse stands: (9 + 29) x 2; the Judge gets (3 + 29) x 2.
        var heal = Apply<AIAttackAction>(healing);
        Assert.Same(painter, heal.Target);
        Assert.Same(muse, heal.Creatures[0]);
        Assert.Equal(76, heal.Weight);
        healing.MinMissingHitpoints = 2;
        Assert.Same(painter, Apply<AIAttackAction>(healing).Target);
        painter.Heal(4);
        Assert.Null(healing.Apply());
        Run(new AIHealingBehavior().Apply().Apply());
        Assert.InRange(judge.Hitpoints, 8 + 2, 8 + 3);
    }

    [Fact]
    public void MovementBehaviourTakesTheCheapestResourceAndStaysWhenSafe()
    {
        StartBoard();
        Place("Painter", P1, 23);
        Think();
        // For the Guitarist the resource tile one step ahead beats the one three steps ahead (cost); the Painter
        // already stands on one, so moving to another only costs.
        var walker = Place("Guitarist", P1, 18);
        var move = Apply<AIMoveAction>(new AIMovementBehavior { Mode = AIMovementBehavior.MovementMode.CaptureResources });
        Assert.Equal(32, move.Weight);
        Assert.Same(walker, move.Creature);
        Assert.Same(Tile(25), move.TargetNode);
        Run(move.Apply());
        Assert.Same(Tile(25), walker.Node);
    }

    [Fact]
    public void RuneBehaviourCastsWhereItsRuneTypeHelpsMost()
    {
        StartBoard();
        foreach (var id in new[] { 1, 3, 4 })
        {
            var rune = Object.Instantiate(Game.GetRune(id));
            rune.Owner = P1;
            P1.Runes.Add(rune);
        }
        var painter = Place("Painter", P1, 24);
        var ours = Place("Judge", P1, 22);
        Place("Judge", P2, 31);
        var weak = Place("Inquisitor", P2, 32);
        weak.Damage(2);
        Think();

        var strike = Apply<AIRuneAction>(new AIRuneBehavior { RuneType = Rune.Type.Damage, AttackSureKill = true });
        Assert.Same(Tile(32), strike.Node);
        Assert.Equal(AIRuneBehavior.KILL_WEIGHT + 30, strike.Weight);
        painter.Damage(6);
        Assert.Same(Tile(24), Apply<AIRuneAction>(new AIRuneBehavior { RuneType = Rune.Type.Heal, OffensiveRate = 100 }).Node);
        // Only a unit an enemy could kill outright is shielded: the Painter at 1 hitpoint, not the Judge.
        Assert.Same(Tile(24), Apply<AIRuneAction>(new AIRuneBehavior { RuneType = Rune.Type.Shield }).Node);
        Assert.Null(new AIRuneBehavior { RuneType = Rune.Type.Obstacle }.Apply());
        // Offensive healing weighs the gain against the hitpoints: 3 on the Judge's 4 beats 3 on the Painter's 7.
        painter.Heal(6);
        ours.Damage(5);
        Assert.Same(Tile(22), Apply<AIRuneAction>(new AIRuneBehavior { RuneType = Rune.Type.Heal, OffensiveRate = 100 }).Node);

        Run(strike.Apply());
        Assert.True(weak.IsKilled);
        Assert.Null(new AIRuneBehavior { RuneType = Rune.Type.Damage }.Apply()); // the Strike was replaced by a rune cooling down
    }

    [Fact]
    public void AttackAndStrongholdConditionsReadWhoCanReachWhom()
    {
        StartBoard();
        Place("Painter", P1, 45);
        var theirs = Place("Judge", P2, 16);
        Think();
        System.Func<AIAttackCondition.AttackConditionMode, bool> attack = mode => new AIAttackCondition { Mode = mode }.IsSet(true);
        Assert.True(attack(AIAttackCondition.AttackConditionMode.CanPlayerAttack));
        Assert.False(attack(AIAttackCondition.AttackConditionMode.PlayerCannotAttack));
        Assert.True(attack(AIAttackCondition.AttackConditionMode.PlayerCanAttackStronghold));
        Assert.True(attack(AIAttackCondition.AttackConditionMode.EnemyCanAttackStronghold));
        Assert.False(attack(AIAttackCondition.AttackConditionMode.PlayerHasSureKill));
        Assert.True(new AIAttackCondition { Mode = AIAttackCondition.AttackConditionMode.PlayerHasSureKill, SureKillTrue = false }.IsSet(true));
        var defend = new AIDefendStrongholdCondition();
        Assert.True(defend.IsSet(true));
        Assert.False(new AIDefendStrongholdCondition { IsThreatened = false }.IsSet(true));
        var sureKill = new AIDefendStrongholdCondition { SureKillOnly = true };
        Assert.False(sureKill.IsSet(true));
        var camp = (GameUnit)Tile(2).Units[0];
        camp.Damage(camp.Hitpoints - 3);
        Assert.True(sureKill.IsSet(true));
        Assert.True(attack(AIAttackCondition.AttackConditionMode.EnemyHasSureKill));

        // Without power nobody attacks.
        P1.Power = 0;
        Controller.UpdateCreatures();
        Assert.False(attack(AIAttackCondition.AttackConditionMode.CanPlayerAttack));
        Assert.True(attack(AIAttackCondition.AttackConditionMode.PlayerCannotAttack));
        theirs.Kill();
        Settle();
        Assert.False(defend.IsSet(true));
        Assert.True(attack(AIAttackCondition.AttackConditionMode.EnnemyCannotAttack));
    }

    [Fact]
    public void CountPowerAndDamageConditionsCompareAsConfigured()
    {
        StartBoard();
        Place("Painter", P1, 24);
        Place("Dancer", P1, 25);
        Place("Judge", P2, 31);
        Think();
        const int warrior = (int)UnitType.Warrior, assassin = (int)UnitType.Assassin, giant = (int)UnitType.Giant;
        System.Func<int, AICreatureCondition.CreatureCompareMode, CompareType, int, bool> count = (types, mode, compare, amount) =>
            new AICreatureCondition { Creatures = types, CompareMode = mode, Compare = compare, Amount = amount }.IsSet(true);
        Assert.True(count(warrior | assassin, AICreatureCondition.CreatureCompareMode.All, CompareType.Equal, 1));
        Assert.False(count(warrior | giant, AICreatureCondition.CreatureCompareMode.All, CompareType.Equal, 1));
        Assert.True(count(warrior | giant, AICreatureCondition.CreatureCompareMode.Any, CompareType.Equal, 1));
        Assert.True(count(warrior | assassin | giant, AICreatureCondition.CreatureCompareMode.Add, CompareType.Equal, 2));
        Assert.True(new AICreatureCondition { Creatures = warrior, Mode = AICreatureCondition.CreatureConditionMode.EnemyCreatures, Compare = CompareType.Equal, Amount = 1 }.IsSet(true));
        Assert.True(new AICreatureCondition { Creatures = assassin, Mode = AICreatureCondition.CreatureConditionMode.PlayerCreaturesVsEnemyCreatures, Compare = CompareType.Larger }.IsSet(true));
        Assert.False(new AICreatureCondition { Creatures = warrior, Mode = AICreatureCondition.CreatureConditionMode.PlayerCreaturesVsEnemyCreatures, Compare = CompareType.Larger }.IsSet(true));

        P2.Power = 4;
        Assert.True(new AIRavenpowerCondition { Amount = 10, Compare = CompareType.EqualLarger }.IsSet(true));
        Assert.False(new AIRavenpowerCondition { Amount = 10, Compare = CompareType.Larger }.IsSet(true));
        Assert.True(new AIRavenpowerCondition { Amount = 5, Compare = CompareType.Less, IsEnemy = true }.IsSet(true));

        // Own Painter and Dancer (2..3 each) give 4 low, 4 medium, 6 high; the enemy Judge (3..4) gives 3, 3, 4.
        System.Func<AIDamageCondition.DamageConditionType, Priority, Priority, bool> damage = (type, attack, defense) =>
            new AIDamageCondition { PriorityType = type, AttackPriority = attack, DefensePriority = defense }.IsSet(true);
        Assert.True(damage(AIDamageCondition.DamageConditionType.LargerThanEnemy, Priority.High, Priority.Low));
        Assert.False(damage(AIDamageCondition.DamageConditionType.LargerThanEnemy, Priority.Low, Priority.High));
        Assert.True(damage(AIDamageCondition.DamageConditionType.EqualAsEnemy, Priority.Low, Priority.High));
        Assert.False(damage(AIDamageCondition.DamageConditionType.LessThanEnemy, Priority.Medium, Priority.High));
        Assert.True(damage(AIDamageCondition.DamageConditionType.LessEqualThanEnemy, Priority.Medium, Priority.High));
    }

    [Fact]
    public void RandomConditionKeepsItsRollOnAnOpenPathAndRuneConditionsSeeReadiness()
    {
        StartBoard();
        Think();
        var random = new AIRandomCondition { Chance = 100 };
        Assert.True(random.IsSet(true));
        random.Chance = 0;
        Assert.True(random.IsSet(false));
        Assert.False(random.IsSet(true));

        var type = P1.Runes[0].RuneType;
        Assert.True(new AIRuneCondition { RuneType = type, ConditionMode = AIRuneCondition.RuneConditionMode.HasRune, IsReady = false }.IsSet(true));
        Assert.False(new AIRuneCondition { RuneType = type, ConditionMode = AIRuneCondition.RuneConditionMode.HasRune }.IsSet(true));
        Assert.True(new AIRuneCondition { RuneType = Rune.Type.Leech, ConditionMode = AIRuneCondition.RuneConditionMode.HasNotRune }.IsSet(true));
        for (int turn = 0; turn < 6; turn++) EndTurn(); // round 4: every cooldown (3 at most) is over
        Assert.True(new AIRuneCondition { RuneType = type, ConditionMode = AIRuneCondition.RuneConditionMode.HasRune }.IsSet(true));
        var enemyType = P2.Runes[0].RuneType;
        Assert.False(new AIRuneCondition { RuneType = enemyType, ConditionMode = AIRuneCondition.RuneConditionMode.EnemyHasNotRune }.IsSet(true));
    }

    [Fact]
    public void TreeFollowsOpenTransitionsByPriorityRechecksItsPathAndStopsLoops()
    {
        StartBoard();
        var log = new List<string>();
        var tree = new AIBehaviorTree(new TextAsset(Xml)) { Player = P1, Enemy = P2 };
        System.Func<string, Probe> probe = name => new Probe { BehaviorName = name, Log = log };
        Probe a = probe("A"), b = probe("B"), c = probe("C"), d = probe("D"), e = probe("E"), after = probe("AfterFinalize");
        var powerAtLeast5 = new AIRavenpowerCondition { Amount = 5, Compare = CompareType.EqualLarger };
        Link(tree.Root, a, 1);
        Link(tree.Root, b, 5, powerAtLeast5);
        Link(tree.Root, d, 3, new AIRavenpowerCondition { Amount = 20, Compare = CompareType.EqualLarger }); // closed
        Link(b, c, 1);
        Link(a, e, 1);
        Link(tree.Finalize, after, 1);
        // B spends power, so the path through it (power at least 5) no longer holds and C is not reached.
        b.OnApply = () => P1.Power = 3;
        Run(tree.Apply());
        Assert.Equal(new[] { "B", "A", "E", "AfterFinalize" }, log);

        // A cycle runs each side MAX_LOOPS - 1 times; with no power left the finalizer is skipped.
        log.Clear();
        var loop = new AIBehaviorTree(new TextAsset(Xml)) { Player = P1, Enemy = P2 };
        Probe x = probe("X"), y = probe("Y");
        Link(loop.Root, x, 1);
        Link(x, y, 1);
        Link(y, x, 1);
        Link(loop.Finalize, probe("Finalizer"), 1);
        P1.Power = 0;
        Run(loop.Apply());
        Assert.Equal(AIBehaviorTree.MAX_LOOPS - 1, log.Count(n => n == "X"));
        Assert.Equal(AIBehaviorTree.MAX_LOOPS - 1, log.Count(n => n == "Y"));
        Assert.DoesNotContain("Finalizer", log);
        Assert.Equal(0, x.LoopCount);
    }
}
