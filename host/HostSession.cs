using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>Plays the engine host and the phone: builds scenes, runs frames, takes typed commands, prints the screen.</summary>
public class HostSession
{
    /// <summary>Simulated seconds run after each command.</summary>
    public const float SecondsPerCommand = 0.5f;

    readonly TextWriter _out;

    public HostSession(TextWriter output) { _out = output; }

    public bool Finished { get { return Engine.QuitRequested; } }

    public void Start()
    {
        Scenes.RegisterAll();
        Engine.LoadLevelNow("UI-MainMenu");
        Engine.Step();
    }

    public void Stop() { PlayerPrefs.Save(); }

    public void Execute(string line)
    {
        var parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        string arg = string.Join(" ", parts.Skip(1));
        if (Run(parts[0].ToLowerInvariant(), arg) && !Finished) Engine.RunSeconds(SecondsPerCommand);
    }

    /// <summary>Runs one command; tells whether the usual frames should follow it.</summary>
    bool Run(string command, string arg)
    {
        switch (command)
        {
            case "wait":
                Engine.RunSeconds(float.Parse(arg, CultureInfo.InvariantCulture));
                return false;
            case "show":
                ScreenPrinter.Print(_out);
                return true;
            case "quit":
                Application.Quit();
                return false;
            default:
                _out.WriteLine("unknown command: " + command);
                return false;
        }
    }
}
