// Stand-in for the Android native plugin: native pop-ups (dialogs and messages) that stay open until the host answers them.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public enum AndroidDialogResult { YES, NO, RATED, REMIND, DECLINED, CLOSED }

/// <summary>Result of a native activity (a Google Play screen) that the game opened and that has closed.</summary>
public class AndroidActivityResult
{
    internal AndroidActivityResult(bool succeeded) { IsSucceeded = succeeded; }

    public bool IsSucceeded { get; private set; }
}

/// <summary>A two-button pop-up: the first button answers YES, the second NO.</summary>
public class AndroidDialog
{
    public event Action<AndroidDialogResult> ActionComplete;

    public static AndroidDialog Create(string title, string message, string yes, string no)
    {
        var dialog = new AndroidDialog();
        AndroidNativePopups.Show(title, message, new[] { yes, no }, new Dictionary<string, Action>
        {
            ["yes"] = () => dialog.Complete(AndroidDialogResult.YES),
            ["no"] = () => dialog.Complete(AndroidDialogResult.NO),
        }, () => dialog.Complete(AndroidDialogResult.CLOSED));
        return dialog;
    }

    void Complete(AndroidDialogResult result) { ActionComplete?.Invoke(result); }
}

/// <summary>A one-button pop-up.</summary>
public class AndroidMessage
{
    public event Action OnComplete;

    public static AndroidMessage Create(string title, string message, string ok)
    {
        var dialog = new AndroidMessage();
        Action close = () => dialog.OnComplete?.Invoke();
        AndroidNativePopups.Show(title, message, new[] { ok ?? "OK" },
            new Dictionary<string, Action> { ["ok"] = close, ["yes"] = close, ["no"] = close }, close);
        return dialog;
    }
}

/// <summary>
/// Stand-in only (no plugin counterpart): the open native pop-ups, newest last, for the host to
/// print and answer. Answers: "yes" (first button), "no" (second button) or "ok" (closes a
/// one-button message; cancels the Google Play waiting room).
/// </summary>
public static class AndroidNativePopups
{
    public sealed class Popup
    {
        internal readonly Dictionary<string, Action> _answers;
        internal readonly Action _dismiss;

        internal Popup(string title, string message, string[] buttons, Dictionary<string, Action> answers, Action dismiss)
        {
            Title = title ?? "";
            Message = message ?? "";
            Buttons = buttons.Where(b => b != null).ToArray();
            _answers = answers;
            _dismiss = dismiss;
        }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public IReadOnlyList<string> Buttons { get; private set; }

        public override string ToString()
        {
            var keys = Buttons.Count == 2 ? new[] { "yes", "no" } : new[] { _answers.ContainsKey("ok") ? "ok" : "no" };
            var buttons = string.Join(" | ", Buttons.Select((b, i) => b + " = " + (i < keys.Length ? keys[i] : "?")));
            return Title + ": " + Message + " [" + buttons + "]";
        }
    }

    static readonly List<Popup> _open = new List<Popup>();

    /// <summary>The pop-up on top (the one Answer answers), or null when none is open.</summary>
    public static Popup Current { get { return _open.Count > 0 ? _open[_open.Count - 1] : null; } }

    /// <summary>Every open pop-up, oldest first.</summary>
    public static IReadOnlyList<Popup> Open { get { return _open.ToArray(); } }

    /// <summary>Answers the pop-up on top: closes it and raises its event. False if none is open or the answer does not fit it.</summary>
    public static bool Answer(string answer)
    {
        var popup = Current;
        if (popup == null || answer == null || !popup._answers.TryGetValue(answer.Trim().ToLowerInvariant(), out var action)) return false;
        _open.Remove(popup);
        action();
        return true;
    }

    /// <summary>Closes every open pop-up as if dismissed with the back key (dialogs report CLOSED); for test set-up.</summary>
    public static void CloseAll()
    {
        while (_open.Count > 0)
        {
            var popup = Current;
            _open.Remove(popup);
            popup._dismiss?.Invoke();
        }
    }

    internal static Popup Show(string title, string message, string[] buttons, Dictionary<string, Action> answers, Action dismiss)
    {
        var popup = new Popup(title, message, buttons, answers, dismiss);
        _open.Add(popup);
        Debug.Log("[Android pop-up] " + popup);
        return popup;
    }

    /// <summary>Closes a pop-up without an answer (the plug-in closed its own screen).</summary>
    internal static void Remove(Popup popup) { _open.Remove(popup); }
}
