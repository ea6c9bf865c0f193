/*
 * Drives whole battles through scripted input strings passed to Play, then checks the controller,
 * the saved preferences and the shown screen text.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleJobTests : Fresh
{
    [Fact]
    public void HotSeatTurnsAlternateBetweenTwoHumans()
    {
        Play("click Local", "click Start", "wait 2", "key", "wait 2");
        Assert.True(Controller.Player1.IsHumanPlayer && Controller.Player2.IsHumanPlayer);
        Assert.Same(Controller.Player1, Controller.CurrentPlayer);

        // Each tile is tapped twice to place the chosen creature. The screen dump after EndTurn1
        // should already offer the second player's "Raven".
        var screen = Play("click War Pigeon", "tap 9", "tap 9", "click EndTurn1", "wait 3", "show");
        Assert.Same(Controller.Player2, Controller.CurrentPlayer);
        Assert.Contains("Name: \"Raven\"", screen);

        Play("click Raven", "tap 51", "tap 51", "click EndTurn2", "wait 3");
        Assert.Same(Controller.Player1, Controller.CurrentPlayer);
        // The round counter only advances once both players have ended a turn, so the first
        // player's second turn is round 2.
        Assert.Equal(2, Controller.CurrentRound);
        Assert.Single(Controller.Player1.Creatures);
        Assert.Single(Controller.Player2.Creatures);
    }

    [Fact]
    public void OptionsInfoWindowsCameraSurrenderAndRestart()
    {
        Play("click Local", "click Start", "wait 2", "key", "wait 2", "click OptionsButton", "click Music", "click 2DMode");
        Assert.True(Game.MuteMusic);
        Assert.True(Game.Use2DMode);
        // Toggling options is expected to write PlayerPrefs.json in DataDir at once, with each
        // flag stored as 1.
        var saved = System.IO.File.ReadAllText(System.IO.Path.Combine(DataDir, "PlayerPrefs.json"));
        Assert.Contains("\"MuteMusic\":1", saved);
        Assert.Contains("\"2DMode\":1", saved);
        // Switches 2D mode back off so the camera gestures below run in the normal view.
        Play("click 2DMode");

        Assert.Contains("QuoteLabel", Play("click Sentinel", "click Info", "show"));
        Assert.DoesNotContain("UI-UnitInfoWindow", Play("click CloseButton", "show"));
        // Clicking Spell1 twice opens the info window of a rune that is still cooling down.
        Assert.Contains("TurnsUntilReadyLabel", Play("click Spell1", "click Spell1", "show"));
        Play("click CloseButton");

        var camera = Camera.main.transform;
        var before = camera.position;
        Play("drag 100 0", "click Spell2", "pinch 80", "twist 45");
        Assert.NotEqual(before, camera.position);
        Assert.Empty(Engine.Errors); // a pinch with a rune selected that is not ready yet

        var controller = Controller;
        Assert.Contains("Do you want to give up this battle?", Play("click Surrender", "show"));
        Assert.False(controller.IsGameEnded);
        // After surrendering, the result shown names the other side as the winner.
        Assert.Contains("Result: \"Corvin the Conductor wins!\"", Play("click YesButton", "wait 2", "show"));

        Play("click Retry", "wait 4", "key", "wait 2");
        // Retry builds a new controller, so the instance captured before must differ from the
        // current one.
        Assert.NotSame(controller, Controller);
        Assert.True(Controller.IsGameStarted);
        Play("click OptionsButton", "click Restart", "wait 4");
        Assert.True(Controller.IsStarted);
    }
}
