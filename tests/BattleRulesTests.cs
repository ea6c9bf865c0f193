using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Moves, attacks, kills, power and spawn tiles on a real board (side 1 faces towards higher rows).</summary>
public class BattleRulesTests : BoardTestBase
{
    [Fact]
    public void MoveTilesFollowDirectionsTriangularCostsAndBlockingUnits()
    {
        StartBoard();
        // Painter: forward, sides and forward diagonals; move cost mod 0.5, so 1..5 tiles cost 1, 2, 3, 5, 8.
        var painter = Place("Painter", P1, 24);
        Assert.Equal(new[] { 21, 22, 23, 25, 26, 27, 30, 31, 32, 36, 38, 40, 42, 45, 48, 52 }, Idx(painter.MoveNodes));
        Assert.Equal(new[] { 1, 2, 3, 5 }, new[] { 31, 38, 45, 52 }.Select(i => painter.GetMoveCost(Tile(i))));
        Assert.Equal(new[] { 5, 3, 1, 0 }, new[] { 10, 4, 1, 0 }.Select(painter.GetMoveRange));
        // A free move (cost mod 0) reaches no further than the board is long.
        painter.MoveCostMod = 0f;
        var free = System.Threading.Tasks.Task.Run(() => painter.GetMoveRange(1));
        Assert.True(free.Wait(2000));
        Assert.Equal(9, free.Result);
        painter.MoveCostMod = 0.5f;
        // The range cap wins over the power: the Judge could pay for 4 tiles but walks 2.
        var judge = Place("Judge", P1, 12);
        Assert.Equal(2, judge.GetMoveRange(10));
        Assert.Equal(1, judge.GetMoveRange(2));

        Assert.True(painter.MoveTo(Tile(38)));
        Assert.Equal(8, P1.Power);
        Settle();
        Assert.Same(Tile(38), painter.Node);
        Assert.Empty(Tile(24).Units);
        Assert.Empty(painter.MoveNodes);
        Assert.False(painter.MoveTo(Tile(45)));

        // Side 2 faces the other way: its forward line runs into the Painter and stops there.
        var enemy = Place("Painter", P2, 45);
        Assert.Contains(46, Idx(enemy.MoveNodes));
        Assert.DoesNotContain(31, Idx(enemy.MoveNodes));
        Assert.DoesNotContain(52, Idx(enemy.MoveNodes));
        // A flying Raven passes over both units in its forward line.
        var raven = Place("Raven", P1, 31);
        Assert.Contains(52, Idx(raven.MoveNodes));
        Assert.DoesNotContain(45, Idx(raven.MoveNodes));
    }

    [Fact]
    public void AttackTilesFollowRangePowerFixedCostsAndBlockedLines()
    {
        StartBoard();
        // Keyboardist: ranged along the four straight lines, range 9 - 3 rows, fixed cost 3 whatever the distance.
        var keys = Place("Keyboardist", P1, 24);
        Assert.Equal(6, keys.AttackRange);
        Assert.Equal(new[] { 10, 17, 21, 22, 23, 25, 26, 27, 31, 38, 45, 52, 59 }, Idx(keys.GetAttackNodes(Tile(24))));
        var judge = Place("Judge", P2, 38);
        Assert.Equal(new[] { 31, 38 }, Idx(keys.GetAttackNodes(Tile(24))).Where(i => i > 30));
        Assert.Equal(3, keys.GetAttackCost(Tile(38)));
        P1.Power = 2;
        Assert.Empty(keys.GetAttackNodes(Tile(24)));

        // Sentinel: cost mod 0.4, so 1..6 tiles cost 1, 2, 3, 4, 6, 9: four power reach four tiles.
        P1.Power = 4;
        var sentinel = Place("Sentinel", P1, 7);
        Assert.Equal(new[] { 14, 15, 21, 23, 28, 31, 35, 39 }, Idx(sentinel.GetAttackNodes(Tile(7))));
        P1.Power = 10;
        Assert.Equal(12, sentinel.GetAttackNodes(Tile(7)).Count);

        // A melee attack from a move tile pays the move there plus the attack.
        var painter = Place("Painter", P1, 16);
        Assert.True(painter.IsAttackNode(Tile(38)));
        Assert.Equal(3, painter.GetAttackCost(Tile(38), Tile(30)));
        Assert.True(painter.Attack(Tile(38), Tile(30)));
        Assert.Equal(7, P1.Power);
        Settle();
        Assert.Same(Tile(30), painter.Node);
        Assert.InRange(judge.Hitpoints, 6, 7);
        Assert.False(painter.Attack(Tile(38), Tile(30)));
    }

    [Fact]
    public void BackstabMultipliesDamageOnlyFromBehind()
    {
        StartBoard();
        var dancer = Place("Dancer", P1, 17);
        var enforcer = Place("Enforcer", P2, 31);
        // Side 2 faces lower rows, so its back is the row above it.
        Assert.True(dancer.IsAttackingFromBehind(Tile(31), Tile(38)));
        Assert.False(dancer.IsAttackingFromBehind(Tile(31), Tile(24)));
        var enemyDancer = Place("Dancer", P2, 45);
        Assert.True(enemyDancer.IsAttackingFromBehind(Tile(38), Tile(31)));

        // The flying Dancer goes round to the back (3 tiles for 2 power) and strikes for 2..3 times 2.
        Assert.True(dancer.Attack(Tile(31), Tile(38)));
        Assert.Equal(7, P1.Power);
        Settle();
        Assert.Same(Tile(38), dancer.Node);
        Assert.InRange(enforcer.Hitpoints, 12 - 6, 12 - 4);

        var front = Place("Dancer", P1, 23);
        var judge = Place("Judge", P2, 30);
        Assert.True(front.Attack(Tile(30), Tile(23)));
        Settle();
        Assert.InRange(judge.Hitpoints, 9 - 3, 9 - 2);
    }

    [Fact]
    public void AreaDamageFollowsTheAttackLineAndHitsFriends()
    {
        StartBoard();
        // Sculptor: the area is one tile further along the attack line.
        var sculptor = Place("Sculptor", P1, 24);
        var enforcer = Place("Enforcer", P2, 31);
        var friend = Place("Painter", P1, 38);
        Assert.Equal(new[] { 38 }, Idx(sculptor.GetAOENodes(Tile(24), Tile(31))));
        Assert.True(sculptor.HasFriendlyFire(Tile(24), Tile(31)));
        Assert.True(sculptor.Attack(Tile(31), Tile(24)));
        Settle();
        Assert.InRange(enforcer.Hitpoints, 12 - 5, 12 - 4);
        Assert.Equal(7 - 2, friend.Hitpoints);

        // Propagandist: the area is left and right of the target, turned with the line of attack.
        var caster = Place("Propagandist", P1, 9);
        Assert.Equal(new[] { 29, 31 }, Idx(caster.GetAOENodes(Tile(9), Tile(30))));
        Assert.Equal(new[] { 9, 23 }, Idx(caster.GetAOENodes(Tile(14), Tile(16))));
        Assert.False(caster.HasFriendlyFire(Tile(9), Tile(30)));
    }

    [Fact]
    public void StunLastsUntilTheTargetsTurnEndsButShieldsAndKillsPreventIt()
    {
        StartBoard();
        var bailiff = Place("Bailiff", P1, 24);
        bailiff.AttackStunChance = 1f;
        var judge = Place("Judge", P2, 31);
        Assert.True(bailiff.Attack(Tile(31), Tile(24)));
        Settle();
        Assert.True(judge.IsStunned);
        Assert.True(judge.IsSpent);
        EndTurn();
        Assert.True(judge.IsStunned);
        EndTurn();
        Assert.False(judge.IsStunned);

        var shielded = Place("Judge", P2, 32);
        shielded.IsShielded = true;
        shielded.Stun();
        Assert.False(shielded.IsStunned);
        var weak = Place("Inquisitor", P2, 30);
        weak.Damage(3);
        var other = Place("Bailiff", P1, 23);
        other.AttackStunChance = 1f;
        Assert.True(other.Attack(Tile(30), Tile(23)));
        Settle();
        Assert.True(weak.IsKilled);
        Assert.False(weak.IsStunned);
    }

    [Fact]
    public void KillsEmptyTheTileCountForTheKillerDrainLifeForceAndEndTheGame()
    {
        StartBoard();
        Assert.Equal(new[] { 7, 8, 9, 10, 11, 12, 13 }, Idx(P1.GetSpawnNodes()));
        Assert.Equal(new[] { 49, 50, 51, 52, 53, 54, 55 }, Idx(P2.GetSpawnNodes()));

        // A camp falls: its spawn tile goes, and the owner loses the stronghold score of 2.
        var raider = Place("Painter", P2, 9);
        Assert.True(P1.IsSpawnNode(Tile(9)));
        Assert.False(P1.IsValidSpawnNode(Tile(9)));
        var camp = (Stronghold)Tile(2).Units[0];
        camp.Damage(camp.Hitpoints - 1);
        Assert.True(raider.Attack(Tile(2), Tile(9)));
        Settle();
        Assert.True(camp.IsKilled);
        Assert.Empty(Tile(2).Units);
        Assert.DoesNotContain(camp, P1.Units);
        Assert.Equal(8, P1.LifeForce);
        Assert.Equal(1, P2.Stats.NumberOfDestroyedStrongholds);
        Assert.Equal(1, P1.Stats.NumberOfLostStrongholds);
        Assert.Equal(new[] { 7, 8, 10, 11, 12, 13 }, Idx(P1.GetSpawnNodes()));

        // A creature falls: the creature score of 1.
        var dancer = Place("Dancer", P1, 16);
        raider.Damage(raider.Hitpoints - 1);
        Assert.True(dancer.Attack(Tile(9), Tile(16)));
        Settle();
        Assert.Empty(Tile(9).Units);
        Assert.Equal(9, P2.LifeForce);
        Assert.Equal(1, P1.Stats.NumberOfKilledCreatures);
        P2.LifeForce = 11; // above the maximum: ignored
        Assert.Equal(9, P2.LifeForce);

        // The side whose life force reaches 0 loses.
        P2.LifeForce = 1;
        Place("Enforcer", P2, 45).Damage(100);
        Assert.True(Engine.RunUntil(() => Controller.IsGameEnded, 60f));
        Assert.Equal(0, P2.LifeForce);
        Assert.Same(P1, Controller.Stats.Winner);
        Assert.Same(P2, Controller.Stats.Loser);
    }

    [Fact]
    public void PowerClampsRefillsEachTurnAndHeldResourceTilesRaiseTheCap()
    {
        StartBoard();
        P1.Power = 15;
        Assert.Equal(10, P1.Power);
        P1.Power = -2;
        Assert.Equal(0, P1.Power);
        P1.Power = 10;
        P1.MaxPower = 6;
        Assert.Equal(6, P1.Power);
        P1.MaxPower = 10;

        // Standing on a resource tile when the side's turn begins takes it: 2 more power a round.
        var mine = Place("Painter", P1, 23);
        var theirs = Place("Painter", P2, 37);
        P1.Power = 3;
        EndTurn();
        Assert.Same(P2, Tile(37).ControlledByPlayer);
        Assert.Equal(12, P2.MaxPower);
        Assert.Null(Tile(23).ControlledByPlayer);
        EndTurn();
        Assert.Same(P1, Tile(23).ControlledByPlayer);
        Assert.Equal(12, P1.MaxPower);
        Assert.Equal(12, P1.Power);

        // An enemy on a held tile at its turn start only makes it neutral again.
        Assert.True(mine.MoveTo(Tile(22)));
        Settle();
        Assert.True(theirs.MoveTo(Tile(23)));
        Settle();
        EndTurn();
        Assert.Null(Tile(23).ControlledByPlayer);
        Assert.Equal(10, P1.MaxPower);
        Assert.Equal(12, P2.MaxPower);
    }

    [Fact]
    public void UnitsTurnAllTheWayAndStartWithoutAnOwner()
    {
        StartBoard();
        var painter = Place("Painter", P1, 24);
        painter.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        painter.ResetRotation(0.55f, 0f);
        Engine.RunSeconds(1f);
        Assert.False(painter.IsRotating);
        Assert.Equal(0f, Mathf.DeltaAngle(painter.transform.eulerAngles.y, 0f), 3);

        // A camp spawned with no side yet starts up to its spawn sound.
        Engine.Errors.Clear();
        NaviUnit.SpawnUnit(Resources.Load<GameObject>("Strongholds/Pigeon Camp"), Map, Tile(30));
        Engine.Step();
        Assert.Empty(Engine.Errors);
    }
}
