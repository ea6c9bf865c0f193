using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Base of every test: a freshly reset engine, the game's static state cleared, an empty data folder.</summary>
public abstract class Fresh : IDisposable
{
    protected readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
    protected readonly StringWriter Output = new StringWriter();
    HostSession _host;

    protected Fresh()
    {
        Directory.CreateDirectory(DataDir);
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
        Engine.Reset();
        AndroidNativePopups.CloseAll();
        ResetStatics();
    }

    static void ResetStatics()
    {
        foreach (var type in typeof(Game).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition))
            foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                if (!field.IsLiteral && !field.IsInitOnly)
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
    }

    /// <summary>Ends this run of the program (prefs saved, as on quitting); the next Play starts a new run on the same data folder.</summary>
    protected void Restart()
    {
        PlayerPrefs.Save();
        Engine.Reset();
        ResetStatics();
        _host = null;
    }

    /// <summary>Starts the host (main menu) and runs the typed commands; returns what was printed.</summary>
    protected string Play(params string[] commands)
    {
        if (_host == null)
        {
            _host = new HostSession(Output);
            _host.Start();
        }
        var start = Output.ToString().Length;
        foreach (var command in commands) _host.Execute(command);
        return Output.ToString().Substring(start);
    }

    protected static GameController Controller { get { return Game.Controller; } }

    public virtual void Dispose()
    {
        Engine.Reset();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
