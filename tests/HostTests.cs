/*
 * Starts a host session that writes into a string buffer, checks that show prints the main menu,
 * then checks that quit finishes the session.
 */
using System.IO;
using Xunit;

public class HostTests : Fresh
{
    [Fact]
    public void HostStartsAnswersShowAndQuits()
    {
        var output = new StringWriter();
        var session = new HostSession(output);
        session.Start();
        session.Execute("show");
        Assert.Contains("[UI-MainMenu]", output.ToString());
        session.Execute("quit");
        Assert.True(session.Finished);
    }
}
