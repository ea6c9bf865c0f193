/*
 * Plays a skirmish against the computer from the menu. The human's cheapest creature is spawned at
 * tile 10, and the turn is ended so that the computer plays and round 2 passes back to the human.
 */
using System.Linq;
using Xunit;

public class SkirmishJobTests : Fresh
{
    [Fact]
    public void SkirmishAgainstTheComputerFromTheMenu()
    {
        Play("click Skirmish", "click Player1Next", "click GridNext", "click Start", "wait 2", "key");
        var human = Controller.Player1;
        Assert.True(Controller.IsGameStarted);
        // Each side starts with seven units.
        Assert.Equal(7, human.Units.Count);
        Assert.Equal(7, Controller.Player2.Units.Count);
        Assert.False(Controller.Player2.IsHumanPlayer);

        Play("wait 12");
        Assert.Same(human, Controller.CurrentPlayer);
        var creature = human.CreatureDeck.OrderBy(c => c.RavenCost).First();
        int power = human.Power;
        var screen = Play("click " + creature.Name, "tap 10", "tap 10", "show");
        // The board line shows the tile, two spaces, the first four letters of the name, and the
        // side number.
        Assert.Contains(" 10  " + creature.Name.Substring(0, 4) + "1", screen);
        Assert.Equal(power - creature.RavenCost, human.Power);

        // Ending the turn lets the computer spawn, then returns the turn to the human in round 2.
        Play("click EndTurn1", "wait 15");
        Assert.Same(human, Controller.CurrentPlayer);
        Assert.True(Controller.Player2.Creatures.Count > 0);
        Assert.Equal(2, Controller.CurrentRound);
    }
}
