/*
 * Covers the competition sign-up, the credits, the quit dialog, and the pushing of campaign stars
 * to an account store kept as a JSON file in DataDir. Account and ServerStatistic read the first
 * account in that file, and EditAccount rewrites it as the server side would. Answers runs the
 * frames in which requests get their replies. Star statistics are keyed by "COMPETITION_" plus the
 * star's id and hold 1 once the star has been pushed.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class ServicesTests : Fresh
{
    static CampaignNode.Star[] FirstStars { get { return Game.Campaigns.First().Nodes[0].Stars.ToArray(); } }

    string AccountsFile { get { return Path.Combine(DataDir, "playfab-accounts.json"); } }

    JsonNode Account { get { return JsonNode.Parse(File.ReadAllText(AccountsFile))["Accounts"][0]; } }

    int? ServerStatistic(CampaignNode.Star star)
    {
        // Returns null when the account has no statistic for the star, so an unsent star can be
        // told apart from one set to 0.
        var value = Account["Statistics"]["COMPETITION_" + star.Id];
        return value == null ? (int?)null : value.GetValue<int>();
    }

    /// <summary>The server's side: rewrites the player's stored account.</summary>
    void EditAccount(System.Action<JsonNode> edit)
    {
        // Parses the whole store and writes it all back, so that other accounts and fields survive
        // the edit.
        var store = JsonNode.Parse(File.ReadAllText(AccountsFile));
        edit(store["Accounts"][0]);
        File.WriteAllText(AccountsFile, store.ToJsonString());
    }

    /// <summary>Runs the frames in which the server answers.</summary>
    static void Answers() { Engine.RunSeconds(0.3f); }

    [Fact]
    public void CompetitionSignUpCampaignWinAndNextStart()
    {
        // An invalid address brings up an error header and leaves competitions disabled.
        var screen = Play("click Competitions", "type EmailInput not-an-email", "click ConfirmButton", "show");
        Assert.Contains("HeaderLabel: \"Invalid email address\"", screen);
        Assert.False(CompetitionManager.IsEnabled);

        screen = Play("click OKButton", "click Competitions", "type EmailInput player@example.com", "click ConfirmButton", "wait 1", "show");
        Assert.Contains("[b]player@example.com[/b]", screen);
        Assert.True(CompetitionManager.IsLoggedIn);
        // A valid sign-up stores the address in the account's data.
        Assert.Equal("player@example.com", (string)Account["Data"]["email"]);

        // A won battle of the first campaign: EndGame pushes the stars it earned.
        Play("click OKButton", "click Campaign", "wait 2", "click CampaignNodePin1", "click PlayLeft", "click StartBattle", "wait 3", "key", "wait 2");
        Assert.True(Controller.IsGameStarted && Controller.Player1.IsHumanPlayer);
        // Ending the game with Player1 as the winner marks stars as earned, and each earned star
        // must reach the server as 1.
        Controller.EndGame(Controller.Player1);
        Play("wait 1");
        var earned = FirstStars.Where(s => s.IsAchieved).ToArray();
        Assert.NotEmpty(earned);
        Assert.All(earned, s => Assert.Equal(1, ServerStatistic(s)));

        // The next start signs in again (Game.Init) and gets the stars back from the server, with what changed there:
        // a star won on another device and a new address.
        var elsewhere = "COMPETITION_" + Game.Campaigns.First().Nodes[1].Stars[0].Id;
        EditAccount(account =>
        {
            account["Statistics"][elsewhere] = 1;
            account["Data"]["email"] = "new@example.com";
        });
        // After Restart, the game must take in both server changes: the earned stars show as sent,
        // the star set elsewhere shows as achieved, and the new address appears as the display
        // name and in the input field.
        Restart();
        Play("wait 1");
        Assert.All(earned, s => Assert.True(CompetitionManager.GetCompetition("COMPETITION_" + s.Id).NetworkState));
        Assert.True(CompetitionManager.GetCompetition(elsewhere).IsAchived);
        Assert.Equal("new@example.com", CompetitionManager.DisplayName);
        Assert.Contains("EmailInput [input: new@example.com]", Play("click Competitions", "show"));
    }

    [Fact]
    public void CreditsScrollBackToTheMenuAndATapSkipsThem()
    {
        var screen = Play("click Credits", "show");
        Assert.Contains("000: \"Example Studio\\n\"", screen);
        var table = GameObject.Find("Table").transform;
        // The credits table moves upward, so its y grows, and the menu returns once the 33 seconds
        // of waits have passed.
        float start = table.localPosition.y;
        Play("wait 10");
        Assert.True(table.localPosition.y > start);
        Play("wait 23");
        Assert.Equal("UI-MainMenu", Application.loadedLevelName);

        // Tapping the credits returns to the menu at once.
        Play("click Credits", "wait 1", "tap Credits");
        Assert.Equal("UI-MainMenu", Application.loadedLevelName);
    }

    [Fact]
    public void QuitAsksFirstAndEndsOnYes()
    {
        Assert.Contains("Do you want to quit the game?", Play("click Quit", "show"));
        Play("answer no", "wait 1");
        // Answering no keeps the game running.
        Assert.False(Engine.QuitRequested);
        Play("click Quit", "answer yes");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void AchievedStarsArePushedOnce()
    {
        var stars = FirstStars;
        stars[0].IsAchieved = true;
        CompetitionManager.CheckAndUpdateCompetitions(); // logged out: nothing is sent, so the sign-up sends it
        CompetitionManager.Register("player@example.com");
        Answers();
        // Only the star marked before sign-up is sent; the other star has no statistic yet.
        Assert.Equal(1, ServerStatistic(stars[0]));
        Assert.Null(ServerStatistic(stars[1]));

        // The server loses the value; a later check sends only what changed since.
        EditAccount(account => account["Statistics"]["COMPETITION_" + stars[0].Id] = 0);
        stars[1].IsAchieved = true;
        CompetitionManager.CheckAndUpdateCompetitions();
        Answers();
        // The star reset to 0 on the server is not sent again, because it did not change locally,
        // while the newly achieved star is sent.
        Assert.Equal(0, ServerStatistic(stars[0]));
        Assert.Equal(1, ServerStatistic(stars[1]));
    }

    [Fact]
    public void LongDisplayNameIsCutTo25Characters()
    {
        const string email = "a.rather.long.address.for.prizes@example.com";
        CompetitionManager.Register(email);
        Answers();
        // The display name keeps the first 24 characters and adds "+", making 25. The full address
        // stays as Email, and the account stores the shortened name.
        Assert.Equal("a.rather.long.address.fo+", CompetitionManager.DisplayName);
        Assert.Equal(email, CompetitionManager.Email);
        Assert.Equal("a.rather.long.address.fo+", (string)Account["DisplayName"]);
    }
}
