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

    /// <summary>How long `hold` keeps the finger down.</summary>
    public const float HoldSeconds = 1f;

    readonly TextWriter _out;

    public HostSession(TextWriter output) { _out = output; }

    public bool Finished { get { return Engine.QuitRequested; } }

    public void Start()
    {
        Scenes.RegisterAll();
        var input = new GameObject("FingerGestures");
        input.AddComponent<FingerGestures>();
        UnityEngine.Object.DontDestroyOnLoad(input);
        Engine.LoadLevelNow("UI-MainMenu");
        Engine.Step();
    }

    public void Stop() { PlayerPrefs.Save(); }

    public void Execute(string line)
    {
        var parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0) return;
        string arg = string.Join(" ", parts.Skip(1));
        try
        {
            if (Run(parts[0].ToLowerInvariant(), arg, parts) && !Finished) Engine.RunSeconds(SecondsPerCommand);
        }
        catch (FormatException)
        {
            _out.WriteLine("bad arguments: " + line);
        }
    }

    /// <summary>Runs one command; tells whether the usual frames should follow it.</summary>
    bool Run(string command, string arg, string[] parts)
    {
        switch (command)
        {
            case "wait":
                Engine.RunSeconds(Number(arg));
                return false;
            case "show":
                ScreenPrinter.Print(_out);
                return true;
            case "quit":
                Application.Quit();
                return false;
            case "click":
                var clicked = Find(arg);
                if (clicked == null || !CanBeHit(clicked) || !UICamera.HostClick(clicked)) _out.WriteLine("cannot click " + arg);
                return true;
            case "tap":
            case "hold":
                var target = Find(arg);
                if (target == null || !CanBeHit(target)) { _out.WriteLine("nothing to " + command + ": " + arg); return false; }
                Touch(target, command == "hold" ? HoldSeconds : 0f);
                return true;
            case "drag":
                FingerGestures.SimulateDrag(new Vector2(Number(parts[1]), Number(parts[2])));
                return true;
            case "pinch":
                FingerGestures.SimulatePinch(Number(arg));
                return true;
            case "twist":
                FingerGestures.SimulateTwist(Number(arg));
                return true;
            case "key":
                Input.Inject(null);
                return true;
            case "type":
                // type NAME TEXT: the text typed into that input field, whose onChange then runs.
                var field = parts.Length > 1 ? Find(parts[1]) : null;
                var input = field != null ? field.GetComponent<UIInput>() : null;
                if (input == null) { _out.WriteLine("no input to type in: " + arg); return false; }
                input.value = string.Join(" ", parts.Skip(2));
                return true;
            case "answer":
                if (!AndroidNativePopups.Answer(arg)) _out.WriteLine("nothing to answer " + arg);
                return true;
            default:
                _out.WriteLine("unknown command: " + command);
                return false;
        }
    }

    static float Number(string text) { return float.Parse(text, CultureInfo.InvariantCulture); }

    /// <summary>A finger down on the object, held for the given time, then lifted; UI objects also become NGUI's hit.</summary>
    static void Touch(GameObject target, float seconds)
    {
        var position = ScreenPosition(target);
        UICamera.HostTouchTarget = IsUI(target) ? target : null;
        int finger = FingerGestures.SimulateFingerDown(target, position);
        Engine.Step();
        if (seconds > 0f) Engine.RunSeconds(seconds);
        FingerGestures.SimulateFingerUp(finger);
        Engine.Step();
        UICamera.HostTouchTarget = null;
    }

    /// <summary>A touch cannot hit an object scaled to nothing, by itself or a parent (a hidden panel).</summary>
    static bool CanBeHit(GameObject go) { return go.transform.lossyScale.sqrMagnitude >= 1e-4f; }

    static bool IsUI(GameObject go) { return go.GetComponentInParent<UIRoot>() != null; }

    static Vector2 ScreenPosition(GameObject go)
    {
        var cam = Camera.main;
        if (cam == null || IsUI(go)) return new Vector2(Screen.width / 2f, Screen.height / 2f);
        var p = cam.WorldToScreenPoint(go.transform.position);
        return new Vector2(p.x, p.y);
    }

    /// <summary>The active object of that name (or path), or a board tile by its number.</summary>
    public static GameObject Find(string name)
    {
        if (int.TryParse(name, NumberStyles.Integer, CultureInfo.InvariantCulture, out int tile)) name = "Tile " + tile;
        var found = GameObject.Find(name);
        if (found != null) return found;
        var objects = Engine.Scenes().SelectMany(s => s).SelectMany(r => r.GetComponentsInChildren<Transform>())
            .Select(t => t.gameObject).ToList();
        found = objects.FirstOrDefault(g => g.name == name || PathOf(g).EndsWith("/" + name));
        if (found != null) return found;
        // Else the button whose label reads so, e.g. `click Painter` for the creature list's Painter.
        var label = objects.Select(g => g.GetComponent<UILabel>())
            .FirstOrDefault(l => l != null && l.enabled && l.text == name && l.GetComponentInParent<UIButton>() != null);
        return label != null ? label.GetComponentInParent<UIButton>().gameObject : null;
    }

    static string PathOf(GameObject go)
    {
        return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
    }
}
