/*
 * Checks each rune kind on a board prepared by StartBoard. It covers where a rune may be cast,
 * what a cast does to creatures, tiles and power, and, for lasting runes, how the effect counts
 * down over turns and then undoes its change. NewRune clones a rune and gives it an owner. Cast
 * also checks that exactly the rune's cost was paid, then calls Settle so that effects finish
 * before the assertions run. The constants are rune ids passed to Game.GetRune, and tile numbers
 * are board indices, read back through Tile and Idx.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Each rune type's cast check, effect and (for lasting runes) the countdown that undoes it.</summary>
public class RuneRulesTests : BoardTestBase
{
    /// <summary>
    /// Rune ids for Game.GetRune; these tests use no rune with id 7.
    /// </summary>
    const int Strike = 1, Jump = 2, Mend = 3, Ward = 4, Barricade = 5, Slow = 6, Silence = 8, Rally = 9, Claim = 10,
        Inspire = 11, Drain = 12, Empower = 13, SoundWave = 14, Earthquake = 15, Dirge = 16;

    Rune NewRune(int id, GamePlayer owner)
    {
        // Instantiate gives each test its own copy, so cooldowns and fields such as RandomValue
        // change only that copy.
        var rune = Object.Instantiate(Game.GetRune(id));
        rune.Owner = owner;
        return rune;
    }

    /// <summary>
    /// Casts a fresh rune and asserts that the owner paid exactly its RavenCost; Settle then runs
    /// so that effects land before the caller checks them.
    /// </summary>
    void Cast(int id, GamePlayer owner, int tile)
    {
        int power = owner.Power;
        var rune = NewRune(id, owner);
        rune.Cast(Tile(tile));
        Assert.Equal(power - rune.RavenCost, owner.Power);
        Settle();
    }

    [Fact]
    public void UnitRunesNeedAnAllowedUnshieldedTargetWithoutAnotherLastingEffect()
    {
        StartBoard();
        Place("Painter", P1, 24);
        var enemy = Place("Judge", P2, 31);
        var strike = NewRune(Strike, P1);
        Assert.True(strike.IsValidCastNode(Tile(31)));
        Assert.True(strike.IsValidCastNode(Tile(59))); // enemy camp
        Assert.False(strike.IsValidCastNode(Tile(24)));
        Assert.False(strike.IsValidCastNode(Tile(17))); // a unit rune needs a unit
        // Strike lists the enemy creature's tile and the enemy camp tiles, never the owner's unit
        // or an empty tile.
        Assert.Equal(new[] { 31, 56, 57, 58, 59, 60, 61, 62 }, Idx(strike.GetValidCastNodes()));
        // A shield takes the target out of the valid tiles; the shield is cleared again for the
        // checks that follow.
        enemy.IsShielded = true;
        Assert.False(strike.IsValidCastNode(Tile(31)));
        enemy.IsShielded = false;

        // Mend is the reverse of Strike: it allows only the owner's units.
        var mend = NewRune(Mend, P1);
        Assert.True(mend.IsValidCastNode(Tile(24)));
        Assert.False(mend.IsValidCastNode(Tile(31)));

        // A lasting rune cannot go on a creature that already carries an effect; instant runes still can.
        Cast(Slow, P1, 31);
        Assert.NotNull(enemy.RuneEffect);
        Assert.False(NewRune(Slow, P1).IsValidCastNode(Tile(31)));
        Assert.True(strike.IsValidCastNode(Tile(31)));

        // Clearing summoning sickness needs a sick creature.
        var sick = Place("Raven", P1, 17, sick: true);
        // Inspire accepts the sick Raven, whose sickness is still on before any cast.
        var inspire = NewRune(Inspire, P1);
        Assert.True(inspire.IsValidCastNode(Tile(17)));
        Assert.True(sick.HasSummoningSickness);

        // No cast nodes while cooling down or when the power is short; a refused cast costs nothing.
        Assert.Equal(7, P1.Power);
        strike.Cast(Tile(31));
        Settle();
        Assert.Equal(3, P1.Power);
        Assert.False(strike.IsReady);
        Assert.Equal(2, strike.ReadyInRounds);
        // While cooling down, the rune returns null rather than an empty list.
        Assert.Null(strike.GetValidCastNodes());
        int hitpoints = enemy.Hitpoints;
        var second = NewRune(Strike, P1);
        // A new Strike is ready, but 3 power is short of its cost of 4, so it also returns null,
        // and its cast changes neither power nor hitpoints.
        Assert.Null(second.GetValidCastNodes());
        second.Cast(Tile(31));
        Settle();
        Assert.Equal(3, P1.Power);
        Assert.Equal(hitpoints, enemy.Hitpoints);
    }

    [Fact]
    public void TileRunesNeedAPlainOrResourceTileWithoutAnotherTileRune()
    {
        StartBoard();
        Place("Painter", P1, 24);
        var barricade = NewRune(Barricade, P1);
        Assert.True(barricade.IsValidCastNode(Tile(17)));
        Assert.False(barricade.IsValidCastNode(Tile(23))); // resource
        Assert.False(barricade.IsValidCastNode(Tile(9)));  // own spawn tile
        Assert.False(barricade.IsValidCastNode(Tile(51))); // enemy spawn tile
        Assert.False(barricade.IsValidCastNode(Tile(24))); // occupied
        // After a Barricade lands on 17, that tile refuses a second tile rune.
        Cast(Barricade, P1, 17);
        Assert.False(NewRune(Barricade, P1).IsValidCastNode(Tile(17)));

        var claim = NewRune(Claim, P1);
        // Claim lists only these four tiles, which include tile 23, the resource tile that
        // Barricade refused.
        Assert.Equal(new[] { 23, 25, 37, 39 }, Idx(claim.GetValidCastNodes()));
    }

    [Fact]
    public void InstantRunesDamageHealAndLeechOnce()
    {
        StartBoard();
        var own = Place("Painter", P1, 24);
        var enemy = Place("Judge", P2, 31);
        Cast(Strike, P1, 31);
        // Strike deals 3 of the Judge's 9 hitpoints.
        Assert.Equal(9 - 3, enemy.Hitpoints);
        own.Damage(4);
        // The Painter's 7 hitpoints minus 4 leave 3, and Mend adds 3 to reach 6.
        Cast(Mend, P1, 24);
        Assert.Equal(6, own.Hitpoints);

        // Leech heals the caster's units and harms the others; healing has no ceiling.
        int before = enemy.Hitpoints;
        Cast(Drain, P1, 31);
        Assert.Equal(before - 2, enemy.Hitpoints);
        // The extra power pays for the two Drain casts that follow.
        P1.Power = 10;
        Cast(Drain, P1, 24);
        Cast(Drain, P1, 24);
        // Each Drain adds 2 to the Painter's 6, ending at 10, which is above the 7 it started
        // with.
        Assert.Equal(10, own.Hitpoints);
    }

    [Fact]
    public void PushRunesMoveToTheFarthestFreeTileAndInspireEndsSickness()
    {
        StartBoard();
        // Side 2's back is towards higher rows.
        var enemy = Place("Judge", P2, 31);
        // Jump moves the enemy at 31 back to 38 and leaves 31 empty.
        Cast(Jump, P1, 31);
        Assert.Same(Tile(38), enemy.Node);
        Assert.Empty(Tile(31).Units);

        // Rally pushes two tiles forward, over an occupied tile, without using the creature's move.
        var own = Place("Painter", P1, 10);
        Place("Guitarist", P1, 17);
        // From 10, the Painter lands on 24, past the Guitarist on 17, and still has move tiles
        // because the push did not use its move.
        Cast(Rally, P1, 10);
        Assert.Same(Tile(24), own.Node);
        Assert.NotEmpty(own.MoveNodes);

        var blocked = Place("Judge", P2, 45);
        Place("Painter", P2, 52);
        P1.Power = 10;
        // With 52 taken, the Judge at 45 has no free tile behind it, so it stays put.
        Cast(Jump, P1, 45);
        Assert.Same(Tile(45), blocked.Node);

        var sick = Place("Raven", P1, 20, sick: true);
        // A sick creature has no move tiles until Inspire clears its sickness.
        Assert.Empty(sick.MoveNodes);
        Cast(Inspire, P1, 20);
        Assert.False(sick.HasSummoningSickness);
        Assert.NotEmpty(sick.MoveNodes);
    }

    [Fact]
    public void LastingUnitRunesCountDownEachTurnAndRestoreWhatTheyChanged()
    {
        StartBoard();
        var warded = Place("Painter", P1, 24);
        var slowed = Place("Judge", P2, 31);
        var silenced = Place("Enforcer", P2, 32);
        var empowered = Place("Bailiff", P2, 33);
        // P1 casts Ward, Slow and Silence, and P2 casts Empower on its own Bailiff.
        Cast(Ward, P1, 24);
        Cast(Slow, P1, 31);
        Cast(Silence, P1, 32);
        Cast(Empower, P2, 33);

        Assert.True(warded.IsShielded);
        // Damage on a shielded unit returns false, and the Painter keeps its 7 hitpoints.
        Assert.False(warded.Damage(3));
        Assert.Equal(7, warded.Hitpoints);
        Assert.Equal(2f, slowed.MoveCostMod);
        Assert.Equal(2f, slowed.moveSpeed);
        // Slow doubles the move cost and halves the speed from 4 to 2, so a move range of 3
        // becomes 1.
        Assert.Equal(1, slowed.GetMoveRange(3));
        // Silence sets both damage values to 1, while Empower raises the Bailiff's 2 and 3 by one
        // each.
        Assert.Equal(new[] { 1, 1 }, new[] { silenced.MinDamage, silenced.MaxDamage });
        Assert.Equal(new[] { 3, 4 }, new[] { empowered.MinDamage, empowered.MaxDamage });

        // Duration 1 lasts two turns (one round), duration 2 four.
        EndTurn();
        Assert.True(warded.IsShielded);
        Assert.Equal(1, warded.RuneEffect.Duration);
        EndTurn();
        // The second turn ends the duration-1 effects, and Settle lets each removal restore its
        // value; Empower still holds.
        Settle();
        Assert.False(warded.IsShielded);
        Assert.Null(warded.RuneEffect);
        Assert.Equal(1f, slowed.MoveCostMod);
        Assert.Equal(4f, slowed.moveSpeed);
        Assert.Equal(new[] { 3, 4 }, new[] { silenced.MinDamage, silenced.MaxDamage });
        Assert.Equal(new[] { 3, 4 }, new[] { empowered.MinDamage, empowered.MaxDamage });
        EndTurn();
        EndTurn();
        Settle();
        // Two more turns end Empower and give back 2 and 3.
        Assert.Equal(new[] { 2, 3 }, new[] { empowered.MinDamage, empowered.MaxDamage });
        Assert.Null(empowered.RuneEffect);

        // An effect removed twice (its unit dies as it expires) undoes its rune once.
        Cast(Empower, P2, 33);
        var effect = empowered.RuneEffect;
        // The second Remove must not take the bonus off again.
        effect.Remove();
        effect.Remove();
        Settle();
        Assert.Equal(new[] { 2, 3 }, new[] { empowered.MinDamage, empowered.MaxDamage });
    }

    [Fact]
    public void RunesRestoreEachCreaturesOwnValue()
    {
        StartBoard();
        var judge = Place("Judge", P2, 31);
        var enforcer = Place("Enforcer", P2, 32);
        // One Silence reaching two creatures gives each its own damage back.
        var silence = NewRune(Silence, P1);
        // After both removals, each creature must be back at its own minimum damage of 3.
        silence.ApplyEffect(judge);
        silence.ApplyEffect(enforcer);
        silence.RemoveEffect(judge);
        silence.RemoveEffect(enforcer);
        Assert.Equal(new[] { 3, 3 }, new[] { judge.MinDamage, enforcer.MinDamage });

        // A Slow or an Empower that rolls its value takes off what it put on.
        var slow = NewRune(Slow, P1);
        var empower = NewRune(Empower, P2);
        // With RandomValue set, the applied amount is rolled up to ValueMax 3. Eight rounds try
        // several rolls, and every removal must return the exact starting values.
        slow.RandomValue = empower.RandomValue = true;
        slow.ValueMax = empower.ValueMax = 3;
        for (int i = 0; i < 8; i++)
        {
            slow.ApplyEffect(judge);
            slow.RemoveEffect(judge);
            Assert.Equal(1f, judge.MoveCostMod);
            Assert.Equal(4f, judge.moveSpeed);
            empower.ApplyEffect(enforcer);
            empower.RemoveEffect(enforcer);
            Assert.Equal(new[] { 3, 4 }, new[] { enforcer.MinDamage, enforcer.MaxDamage });
        }
    }

    [Fact]
    public void ObstacleTileStopsMovesUntilItExpires()
    {
        StartBoard();
        var painter = Place("Painter", P1, 24);
        // With no obstacle, the Painter at 24 can reach 38.
        Assert.Contains(38, Idx(painter.MoveNodes));
        Cast(Barricade, P1, 31);
        Assert.True((Tile(31).TileTypesMask & TileNode.TileTypes.Obstacle) != 0);
        Assert.NotNull(Tile(31).RuneEffect);
        // The obstacle blocks 31 and also 38 beyond it, while 32 stays reachable.
        Assert.DoesNotContain(31, Idx(painter.MoveNodes));
        Assert.DoesNotContain(38, Idx(painter.MoveNodes));
        Assert.Contains(32, Idx(painter.MoveNodes));

        // Three turns leave the effect in place; the fourth ends it, and Settle turns the tile
        // back to Normal.
        for (int turn = 0; turn < 3; turn++) EndTurn();
        Assert.NotNull(Tile(31).RuneEffect);
        EndTurn();
        Settle();
        Assert.Equal(TileNode.TileTypes.Normal, Tile(31).TileTypesMask);
        Assert.Null(Tile(31).RuneEffect);
        // UpdateCreatures recomputes move tiles before the last check, so 38 shows up again.
        Controller.UpdateCreatures();
        Assert.Contains(38, Idx(painter.MoveNodes));
    }

    [Fact]
    public void CaptureTurnsAnEnemyTileNeutralAndANeutralTileOwn()
    {
        StartBoard();
        // Claiming the neutral resource tile raises P1's maximum power from 10 to 12.
        Cast(Claim, P1, 23);
        Assert.Same(P1, Tile(23).ControlledByPlayer);
        Assert.Equal(12, P1.MaxPower);
        // An enemy claim first makes the tile neutral and takes P1's extra 2 away; a second claim
        // makes the tile P2's.
        Cast(Claim, P2, 23);
        Assert.Null(Tile(23).ControlledByPlayer);
        Assert.Equal(10, P1.MaxPower);
        Cast(Claim, P2, 23);
        Assert.Same(P2, Tile(23).ControlledByPlayer);
        Assert.Equal(12, P2.MaxPower);
        // Tile 24 is not one of the tiles Claim allows.
        Assert.False(NewRune(Claim, P2).IsValidCastNode(Tile(24)));
    }

    [Fact]
    public void PatternsHitTheRowTrioOrEveryValidTile()
    {
        StartBoard();
        var row = new[] { 30, 31, 32 }.Select(i => Place("Judge", P2, i)).ToArray();
        var behind = Place("Judge", P2, 38);
        // The rune goes into P1's hand through AddSpell, so the card replacement after the cast
        // can be counted.
        Controller.AddSpell(P1, Game.GetRune(SoundWave), 0, true);
        P1.Runes[0].Cast(Tile(31));
        Settle();
        // Each Judge in the trio 30, 31, 32 loses 2 of its 9 hitpoints, while the one at 38 behind
        // them is not hit.
        Assert.All(row, judge => Assert.Equal(9 - 2, judge.Hitpoints));
        Assert.Equal(9, behind.Hitpoints);
        Assert.Equal(2, P1.Runes.Count); // the card is replaced once, not once a tile

        var mine = new[] { Place("Painter", P1, 24), Place("Dancer", P1, 10) };
        var camp = (GameUnit)Tile(3).Units[0];
        // P2's Earthquake takes the Painter from 7 to 6, the Dancer to 4, and P1's camp unit at
        // tile 3 to 8, but it leaves P2's own Judge untouched.
        Cast(Earthquake, P2, 24);
        Assert.Equal(new[] { 6, 4 }, mine.Select(c => c.Hitpoints));
        Assert.Equal(9, behind.Hitpoints);
        Assert.Equal(8, camp.Hitpoints);
    }

    [Fact]
    public void ContinuousEffectRepeatsEachTurnUntilItExpires()
    {
        StartBoard();
        var enemy = Place("Judge", P2, 31);
        // Dirge deals 1 when cast, taking the Judge from 9 to 8.
        Cast(Dirge, P1, 31);
        Assert.Equal(8, enemy.Hitpoints);
        EndTurn();
        // It deals 1 more when the next turn ends.
        Assert.Equal(7, enemy.Hitpoints);
        EndTurn();
        // On the second turn the effect expires without dealing damage.
        Settle();
        Assert.Equal(7, enemy.Hitpoints);
        Assert.Null(enemy.RuneEffect);
    }
}
