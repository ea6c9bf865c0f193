/*
 * Plays the whole tutorial through scripted Play commands. ToTheFirstLesson opens it, and Lessons
 * holds every tap, click and wait in order, cut into slices so the state can be checked between
 * them. After the last lesson, the battle passes to the player as a custom game and the tutorial
 * achievement is written. Ending the battle then offers a Retry that starts the tutorial again.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class TutorialTests : Fresh
{
    static readonly string[] ToTheFirstLesson = { "click Tutorial", "wait 2", "key", "wait 3" };

    /// <summary>
    /// The test slices this array by position, so adding or removing entries moves where each slice
    /// stops.
    /// </summary>
    static readonly string[] Lessons =
    {
        "tap MessageBox", "wait 2",
        "tap MessageBox", "wait 1", "tap MessageBox", "wait 1", "tap MessageBox", "wait 1", "tap MessageBox", "wait 1",
        "tap MessageBox", "wait 1", "tap MessageBox", "wait 1", "tap MessageBox", "wait 1",
        "click Painter", "click Info", "wait 1",
        "tap MessageBox", "wait 1", "tap MessageBox", "wait 1",
        "click CloseButton", "wait 1",
        "tap MessageBox", "wait 1",
        "click Painter", "tap 9", "tap 9", "wait 2",
        "tap MessageBox", "wait 1",
        "click EndTurn1", "wait 8",
        "tap MessageBox", "wait 1", "tap MessageBox", "wait 1", "tap MessageBox", "wait 1", "tap MessageBox", "wait 1",
        "tap 16", "tap 16", "wait 2",
        "tap MessageBox", "wait 1", "tap MessageBox", "wait 1", "tap MessageBox", "wait 1", "tap MessageBox", "wait 1",
        "click Keyboardist", "tap 11", "tap 11", "wait 2",
        "click EndTurn1", "wait 10",
        "tap MessageBox", "wait 1",
        "tap 15", "tap 15", "wait 2",
        "tap MessageBox", "wait 1",
        "tap 27", "tap 48", "tap 48", "wait 4",
        "tap MessageBox", "wait 1",
        "click EndTurn1", "wait 8",
        "tap MessageBox", "wait 1", "tap MessageBox", "wait 1", "tap MessageBox", "wait 1",
        "click Spell1", "tap 47", "tap 47", "wait 3",
        "click Dancer", "tap 9", "tap 9", "wait 2",
        "click EndTurn1", "wait 8",
        "tap MessageBox", "wait 1",
        "tap 44", "tap 38", "tap 38", "wait 5",
        "tap 29", "tap 29", "wait 3",
        "click EndTurn1", "wait 8",
        "tap MessageBox", "wait 1",
        "tap 58", "tap 58", "wait 4",
        "tap 58", "tap 58", "wait 6",
        "tap MessageBox", "wait 1",
        "tap 24", "tap 24", "wait 5",
        "click EndTurn1", "wait 8",
        "tap MessageBox", "wait 1",
        "click Drummer", "tap 10", "tap 10", "wait 3",
        "tap 19", "tap 19", "wait 3",
        "tap 44", "tap 44", "wait 5",
        "twist 45", "wait 1",
        "tap MessageBox", "wait 1",
    };

    /// <summary>
    /// Builds the line that show prints for a message, using the localized text of the key.
    /// </summary>
    static string Shown(string key) { return "Message: \"" + Localization.Get(key) + "\""; }

    [Fact]
    public void TutorialTeachesEachStepHandsTheBattleToThePlayerAndRetryReplaysIt()
    {
        var screen = Play(ToTheFirstLesson.Concat(new[] { "show" }).ToArray());
        Assert.Contains(Shown("TUTORIAL_1"), screen);
        Assert.Contains("Continue: \"Tap to continue\"", screen);
        // The lessons dim the HUD to half its brightness and give it back at the end.
        var round = Controller.UI.GetComponentsInChildren<UIWidget>(true).First(w => w.name == "Round");
        // The color is set to 0.3 while the HUD is dimmed, and after the lessons it reads 0.6, so
        // the brightness comes back by doubling whatever color the widget holds.
        round.color = new Color(0.3f, 0.3f, 0.3f);

        // The first 28 entries reach step 13, where tapping tile 10 twice must not spawn anything.
        screen = Play(Lessons.Take(28).Concat(new[] { "tap 10", "tap 10", "show" }).ToArray());
        Assert.Contains(Shown("TUTORIAL_13"), screen);
        Assert.Contains("Hand <tap hint>", screen);
        Assert.Empty(Controller.Player1.Creatures);

        // Step 33 shows the spells, which stay locked until step 36 asks for them.
        int spellsShown = System.Array.IndexOf(Lessons, "click Spell1") - 6;
        // Six entries before the first spell click are three message taps with their waits, so
        // this slice stops at the step that shows the spells.
        Play(Lessons.Skip(28).Take(spellsShown - 28).ToArray());
        Assert.Contains("cannot click Spell1", Play("click Spell1"));
        Play(Lessons.Skip(spellsShown).ToArray());
        // After the last lesson, the mode changes to a custom game and the tutorial GUI is gone.
        Assert.Equal(GameMode.CustomGame, Game.GameMode);
        Assert.Null(Object.FindObjectOfType<GUIRootTutorial>());
        Assert.Contains("A_NEW_BEGINNING", File.ReadAllText(Directory.GetFiles(DataDir, "achievements-*.txt").Single()));
        Assert.Equal(new[] { "Painter", "Keyboardist", "Dancer", "Drummer" }, Controller.Player1.Creatures.Select(c => c.Name));
        // The creature tiles must match where the scripted moves left them.
        Assert.Equal(new[] { 50, 19, 44, 10 }, Controller.Player1.Creatures.Select(c => c.Node.Idx));
        Assert.Equal(9, Controller.Player2.LifeForce);
        Assert.Equal(0.6f, round.color.r, 3);

        int enemies = Controller.Player2.Creatures.Count;
        Play("click EndTurn1", "wait 8");
        Assert.Same(Controller.Player1, Controller.CurrentPlayer);
        // One more end of turn brings round 8 with Player1 to move, and the enemy must have
        // spawned.
        Assert.Equal(8, Controller.CurrentRound);
        Assert.True(Controller.Player2.Creatures.Count > enemies);

        // Killing every enemy camp must end the battle with Player1 as the winner.
        foreach (var camp in Controller.Player2.Units.OfType<Stronghold>().ToList()) camp.Kill();
        screen = Play("wait 3", "show");
        Assert.True(Controller.IsGameEnded);
        Assert.Same(Controller.Player1, Controller.Stats.Winner);
        Assert.Contains("Retry [button]", screen);

        // Retry switches back to tutorial mode and shows its first message again.
        screen = Play("click Retry", "wait 2", "key", "wait 3", "show");
        Assert.Equal(GameMode.Tutorial, Game.GameMode);
        Assert.Contains(Shown("TUTORIAL_1"), screen);
    }
}
