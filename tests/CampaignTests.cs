/*
 * Drives the campaign through the host's typed commands and through the campaign objects directly,
 * checking stage locking, star scoring, intro-video loading and that progress outlasts a new run
 * of the program. Play starts a host session on first use and returns only the text printed during
 * that call, so each assert reads the screen produced by its own commands. Stage and Pin look up
 * stages of the first loaded campaign and the map pins that show them. The first test depends on
 * its order: the battle is won, the result confirmed, and only then does Restart show that the
 * unlock was stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class CampaignTests : Fresh
{
    /// <summary>
    /// Always looks in the first loaded campaign, whichever campaign the map is showing.
    /// </summary>
    static CampaignNode Stage(int id) { return Game.Campaigns.First().GetNode(id); }

    static GUICampaignNodePin Pin(int id)
    {
        // Single fails the test unless exactly one pin shows this stage; pins without a node are
        // skipped before their id is read.
        return UnityEngine.Object.FindObjectsOfType<GUICampaignNodePin>().Single(p => p.Node != null && p.Node.Id == id);
    }

    [Fact]
    public void FirstStageFromTheMenuIsWonAndUnlocksTheNextStageForGood()
    {
        // Opens the campaign map, picks the first stage's pin and chooses the left side; "show"
        // prints the stage panel that the asserts search.
        var screen = Play("click Campaign", "click CampaignNodePin1", "click PlayLeft", "show");
        Assert.Contains("Warlord: \"Corvin the Conductor\"", screen);
        // The condition line sits under its star line at fixed indentation, so the expected text
        // includes the newline and spaces exactly.
        Assert.Contains("Star2 <not achieved>\n          Condition: \"Win within 6 rounds\"", screen);
        Assert.Contains("DrawDate: \"30 June\"\n                Prize: \"Concert ticket and after party pass City Arena 12 July", screen);
        screen = Play("click StartBattle", "show");
        Assert.Contains("Subtitle: \"Spring on the meadow.", screen);

        // The wait lets the loading screen pass, and the key press skips the opening so the game
        // counts as started.
        Play("wait 3", "key");
        var human = Controller.Player1;
        Assert.True(Controller.IsGameStarted);
        Assert.Equal(new[] { "Painter", "Keyboardist", "Dancer", "Raven" }, human.CreatureDeck.Select(c => c.Name));
        Assert.Equal(new[] { "Warden", "Bailiff", "Judge" }, Controller.Player2.CreatureDeck.Select(c => c.Name));
        Assert.False(Controller.Player2.IsHumanPlayer);
        // The computer side starts with only 2 life force, so a single camp worth 2 is enough to
        // end this battle.
        Assert.Equal(2, Controller.Player2.LifeForce);

        // Places a Keyboardist on tile 7 and ends the turn; the wait covers the computer side's
        // whole turn until the human may act again.
        Play("click Keyboardist", "tap 7", "tap 7", "click EndTurn1");
        Assert.True(Engine.RunUntil(() => Controller.CurrentPlayer == human && !Controller.IsActionsRunning(), 30f));
        // Set up: the camp in the Keyboardist's line is nearly down, so one shot destroys it (2 life force).
        var camp = Controller.Player2.Units.OfType<Stronghold>().Single(u => u.Node.Idx == 57);
        camp.Hitpoints = 1;
        // The Keyboardist on tile 7 fires at the 1-hitpoint camp on 57. Losing its 2 life force
        // takes the opponent from 2 to 0, so the game ends and the result screen is printed.
        screen = Play("tap 7", "tap 57", "tap 57", "wait 3", "show");
        Assert.Contains("Result: \"Corvin the Conductor wins!\"", screen);
        Assert.Contains("Epilogue: \"The wardens are routed.", screen);
        // Splitting on the marker gives one more piece than there are matches, so subtracting 1
        // counts exactly three achieved star icons.
        Assert.Equal(3, screen.Split("Icon <achieved>").Length - 1);
        Assert.DoesNotContain("Retry [button]", screen);

        // Continue shows the stage's closing subtitle; three seconds later the map is back, with
        // stage 2's pin unlocked.
        screen = Play("click Continue", "show");
        Assert.Contains("Subtitle: \"The camps burn", screen);
        screen = Play("wait 3", "show");
        Assert.Contains("[UI-CampaignMap]", screen);
        Assert.False(Pin(2).LockObject.activeSelf);
        Assert.Contains("Star1 <achieved>\n          Condition: \"Win the battle\"", Play("click CampaignNodePin1", "click PlayLeft", "show"));

        // A new run of the program on the same data folder.
        Restart();
        // Restart clears static state, so the 3/3 stars and unlocked stage 2 can only come from
        // saved data, while stage 3 stays locked.
        Assert.Contains("Name: \"Meadow\"\n        Stars: \"3/3\"", Play("click Campaign", "show"));
        Assert.False(Pin(2).LockObject.activeSelf);
        Assert.True(Pin(3).LockObject.activeSelf);
    }

    [Fact]
    public void MapShowsLockedUnlockedAndCompletedStagesAndALockedStageCannotStart()
    {
        // Progress is set on the stage objects before the map is opened, so the pins are built
        // from this state.
        Stage(1).Stars[0].IsAchieved = true;
        Stage(2).IsUnlocked = true;
        Play("click Campaign");
        Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<GUICampaignNodePin>().Length);
        // The label counts achieved stars out of three: one star gives "1/3".
        Assert.Equal("1/3", Pin(1).StarsLabel.text);
        Assert.False(Pin(1).LockObject.activeSelf);
        Assert.False(Pin(2).LockObject.activeSelf);
        Assert.Equal("0/3", Pin(2).StarsLabel.text);
        Assert.True(Pin(3).LockObject.activeSelf);

        // Stage 3 is locked, so PlayLeft is refused. The later commands then leave the scene on
        // the campaign map, and no stage is ever selected.
        var screen = Play("click CampaignNodePin3", "click PlayLeft", "click StartBattle", "wait 1", "show");
        Assert.Contains("cannot click PlayLeft", screen);
        Assert.DoesNotContain("SelectedStage", screen);
        Assert.Equal("UI-CampaignMap", Application.loadedLevelName);

        // PlayRight chooses the other side, so stage 2 records side 2 and shows the right-hand
        // warlord.
        screen = Play("click CampaignNodePin2", "click PlayRight", "show");
        Assert.Contains("Warlord: \"Chancellor Greyling\"", screen);
        Assert.Equal(2, Stage(2).SelectedSide);
    }

    [Fact]
    public void BattleWaitsForTheIntroVideoAndGoesOnAtOnceWithoutOne()
    {
        Play("click Campaign");
        // Stage 1 has an intro video: at 2.5 seconds the loader video scene is still running, and
        // by 3.5 seconds it has ended and the battle is loading.
        Game.LoadBattleground(Stage(1));
        Engine.RunSeconds(2.5f);
        Assert.True(GUIRootLoaderVideo.IsRunning);
        Assert.Equal("UI-LoaderVideo", Application.loadedLevelName);
        Engine.RunSeconds(1f);
        Assert.False(GUIRootLoaderVideo.IsRunning);
        Assert.NotEqual("UI-LoaderVideo", Application.loadedLevelName);
        // RunUntil returns false on timeout, so the assert fails if no controller with a first
        // player exists within two seconds.
        Assert.True(Engine.RunUntil(() => Controller != null && Controller.Player1 != null, 2f));
        Play("key");
        Assert.True(Controller.IsGameStarted);

        // A loss (the human surrenders) unlocks nothing and offers no Continue.
        Controller.SurrenderGame();
        // Two frames let the surrender reach the battle report, which for a loss leaves stage 1
        // incomplete, stage 2 locked and Continue hidden.
        Engine.Step();
        Engine.Step();
        Assert.False(Stage(1).IsCompleted);
        Assert.True(Stage(2).IsLocked);
        Assert.False(UnityEngine.Object.FindObjectOfType<GUIRootBattleReport>().ContinueButton.activeSelf);

        // Without an intro video the loader video scene is skipped, as two frames later shows.
        Stage(2).Battleground.IntroVideo = null;
        Game.LoadBattleground(Stage(2));
        Engine.Step();
        Engine.Step();
        Assert.False(GUIRootLoaderVideo.IsRunning);
        Assert.NotEqual("UI-LoaderVideo", Application.loadedLevelName);
    }

    [Fact]
    public void StarConditionsNextStageAndNextCampaignUnlock()
    {
        // A throwaway campaign of two stages, 900 leading to 901, lets star scoring be checked
        // apart from the game's data.
        var campaign = ScriptableObject.CreateInstance<Campaign>();
        var node = new CampaignNode { Id = 900, NextNodeId = 901 };
        var next = new CampaignNode { Id = 901 };
        campaign.Nodes.Add(node);
        campaign.Nodes.Add(next);
        // Each condition appears with a value it just meets and one it just misses, given the
        // stats below. With 60 seconds used, Time 60 passes and 59 fails; with 2 camps destroyed,
        // DestroyStrongholds 2 passes and 3 fails.
        var conditions = new (CampaignNode.StarCondition condition, int value, bool achieved)[]
        {
            (CampaignNode.StarCondition.Win, 0, true),
            (CampaignNode.StarCondition.Time, 60, true), (CampaignNode.StarCondition.Time, 59, false),
            (CampaignNode.StarCondition.Rounds, 4, true), (CampaignNode.StarCondition.Rounds, 3, false),
            (CampaignNode.StarCondition.CreaturesLost, 1, true), (CampaignNode.StarCondition.CreaturesLost, 0, false),
            (CampaignNode.StarCondition.CreatureCost, 20, true), (CampaignNode.StarCondition.CreatureCost, 19, false),
            (CampaignNode.StarCondition.CreatureCount, 3, true), (CampaignNode.StarCondition.CreatureCount, 2, false),
            (CampaignNode.StarCondition.Moves, 5, true), (CampaignNode.StarCondition.Moves, 4, false),
            (CampaignNode.StarCondition.DestroyStrongholds, 2, true), (CampaignNode.StarCondition.DestroyStrongholds, 3, false),
            (CampaignNode.StarCondition.ProtectStrongholds, 1, true), (CampaignNode.StarCondition.ProtectStrongholds, 0, false),
            (CampaignNode.StarCondition.UseCreature, 2, true), (CampaignNode.StarCondition.UseCreature, 3, false),
            (CampaignNode.StarCondition.CreatureType, 2, true), (CampaignNode.StarCondition.CreatureType, 1, false),
        };
        // Ids follow the array order, so stars can be compared with the expectations by position;
        // every star names Warrior as its creature type.
        for (int i = 0; i < conditions.Length; i++)
            node.Stars.Add(new CampaignNode.Star { Id = 9000 + i, Condition = conditions[i].condition, Value = conditions[i].value, CreatureType = UnitType.Warrior });

        var winner = new GameObject("Winner").AddComponent<GamePlayer>();
        var s = winner.Stats;
        s.TimeUsedOnTurns = 60; s.NumberOfLostCreatures = 1; s.RavenPowerUsedSummonCreatures = 20; s.NumberOfSummonedCreatures = 3;
        s.Moves = 5; s.NumberOfDestroyedStrongholds = 2; s.NumberOfLostStrongholds = 1;
        // Warrior used twice and Ranger once: UseCreature 2 passes and 3 fails, and CreatureType 2
        // passes and 1 fails.
        s.NumberOfTimesUsedCreature[UnitType.Warrior] = 2;
        s.NumberOfTimesUsedCreature[UnitType.Ranger] = 1;
        // Rounds are read from the game stats, not the player, so 4 rounds passes Rounds 4 and
        // fails Rounds 3.
        campaign.OnNodeCompleted(node, new GameStats { Winner = winner, RoundsPlayed = 4 });

        Assert.Equal(conditions.Select(c => c.achieved), node.Stars.Select(star => star.IsAchieved));
        Assert.True(next.IsUnlocked);
        // Completing the node both unlocks the next stage and makes it the current one.
        Assert.False(campaign.IsCurrentNode(node));
        Assert.True(campaign.IsCurrentNode(next));

        // A worse later result keeps the stars earned.
        campaign.OnNodeCompleted(node, new GameStats { Winner = new GameObject("Later").AddComponent<GamePlayer>(), RoundsPlayed = 99 });
        // After a 99-round result, Rounds 4 stays achieved and Rounds 3 still fails, so a worse
        // completion takes no star away.
        Assert.True(node.Stars[3].IsAchieved);
        Assert.False(node.Stars[4].IsAchieved);

        // The second campaign opens once every stage of the first has a star.
        var first = Game.Campaigns[0];
        var second = Game.Campaigns[1];
        Assert.False(second.IsUnlocked);
        // Winning every stage but the last leaves the second campaign locked; the final win opens
        // it, and every stage of the first ends up unlocked.
        foreach (var stage in first.Nodes.Take(first.Nodes.Count - 1))
            first.OnNodeCompleted(stage, new GameStats { Winner = winner });
        Assert.False(second.IsUnlocked);
        first.OnNodeCompleted(first.Nodes.Last(), new GameStats { Winner = winner });
        Assert.True(second.IsUnlocked);
        Assert.True(first.Nodes.All(n => n.IsUnlocked));
    }
}
