using System;

/// <summary>The start: loads the main menu, then runs one typed command a line from standard input.</summary>
public static class Program
{
    public static int Main(string[] args)
    {
        var session = new HostSession(Console.Out);
        session.Start();
        string line;
        while (!session.Finished && (line = Console.ReadLine()) != null)
            session.Execute(line);
        session.Stop();
        return 0;
    }
}
