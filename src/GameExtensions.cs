/*
 * Helpers for UI widgets and campaign stars: the localized goal text of a star, a colour flash
 * that goes to a colour and back, and height tweens. The flash and the height tweens step once a
 * frame by Time.deltaTime and share Ease for their curve. Height tweens record, per widget in a
 * static map, the id of the latest one started. Each running routine checks that id every frame,
 * so starting a new tween on a widget makes the older one stop at its next step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class GameExtensions
{
    // The latest height tween per widget; an older one stops when a newer one starts.
    private static readonly Dictionary<UIWidget, int> _heightTweens = new Dictionary<UIWidget, int>();
    private static int _nextHeightTween;

    /// <summary>
    /// The localized goal of a campaign star: the text of STAR_CONDITION_&lt;CONDITION&gt; with {0}
    /// the star's Value and {1} the localized creature type (UNIT_TYPE_&lt;TYPE&gt;) for UseCreature.
    /// </summary>
    public static string GetConditionString(this CampaignNode.Star star)
    {
        // A null star gives an empty goal rather than an exception.
        if (star == null)
            return string.Empty;

        string key;
        switch (star.Condition)
        {
            case CampaignNode.StarCondition.Win: key = "STAR_CONDITION_WIN"; break;
            case CampaignNode.StarCondition.Time: key = "STAR_CONDITION_TIME"; break;
            case CampaignNode.StarCondition.Rounds: key = "STAR_CONDITION_ROUNDS"; break;
            case CampaignNode.StarCondition.CreaturesLost: key = "STAR_CONDITION_CREATURES_LOST"; break;
            case CampaignNode.StarCondition.CreatureCost: key = "STAR_CONDITION_CREATURE_COST"; break;
            case CampaignNode.StarCondition.CreatureCount: key = "STAR_CONDITION_CREATURE_COUNT"; break;
            case CampaignNode.StarCondition.Moves: key = "STAR_CONDITION_MOVES"; break;
            case CampaignNode.StarCondition.DestroyStrongholds: key = "STAR_CONDITION_DESTROY_STRONGHOLDS"; break;
            case CampaignNode.StarCondition.ProtectStrongholds: key = "STAR_CONDITION_PROTECT_STRONGHOLDS"; break;
            case CampaignNode.StarCondition.UseCreature: key = "STAR_CONDITION_USE_CREATURE"; break;
            case CampaignNode.StarCondition.CreatureType: key = "STAR_CONDITION_CREATURE_TYPE"; break;
            case CampaignNode.StarCondition.Free: key = "STAR_CONDITION_FREE"; break;
            case CampaignNode.StarCondition.AchievedAllOtherStars: key = "STAR_CONDITION_ACHIEVED_ALL_OTHER_STARS"; break;
            // A condition with no key here shows its enum name, unlocalized.
            default: return star.Condition.ToString();
        }

        // Only UseCreature fills {0}'s companion {1}; other goals get an empty string there.
        string creatureType = star.Condition == CampaignNode.StarCondition.UseCreature
            ? Localization.Get("UNIT_TYPE_" + star.CreatureType.ToString().ToUpperInvariant())
            : string.Empty;
        return string.Format(Localization.Get(key), star.Value, creatureType);
    }

    /// <summary>
    /// Turns the widget's colour to color over duration and back to what it was over the same
    /// time. Run it as a coroutine.
    /// </summary>
    public static IEnumerator Flash(this UIWidget widget, Color color, float duration, UITweener.Method method)
    {
        if (widget == null)
            yield break;

        Color original = widget.color;
        // Pass 0 goes from the original colour to color, pass 1 back. With duration 0 or less both
        // loops are skipped, so the colour ends at the original in the same frame.
        for (int pass = 0; pass < 2; pass++)
        {
            Color from = pass == 0 ? original : color;
            Color to = pass == 0 ? color : original;
            for (float t = 0f; t < duration; t += Time.deltaTime)
            {
                // The widget can be destroyed between frames; the flash then ends at once.
                if (widget == null)
                    yield break;
                widget.color = Color.Lerp(from, to, Ease(method, t / duration));
                yield return null;
            }
            if (widget == null)
                yield break;
            // Each pass ends exactly on its target, since the last frame's t stops short of
            // duration.
            widget.color = to;
        }
    }

    /// <summary>
    /// Changes the widget's height to height over duration.
    /// </summary>
    public static void TweenWidgetHeight(this UIWidget widget, int height, float duration, UITweener.Method method)
    {
        if (widget == null)
            return;
        // A new id each call, so any routine still running for this widget now fails
        // IsLatestHeightTween and stops.
        int id = ++_nextHeightTween;
        _heightTweens[widget] = id;
        // A duration of 0 or less sets the height at once and ends any running tween on the
        // widget.
        if (duration <= 0f)
        {
            widget.height = height;
            _heightTweens.Remove(widget);
            return;
        }
        TaskManager.StartTask(TweenHeightRoutine(widget, id, widget.height, height, duration, method));
    }

    private static IEnumerator TweenHeightRoutine(UIWidget widget, int id, int from, int to, float duration, UITweener.Method method)
    {
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            if (!IsLatestHeightTween(widget, id))
                yield break;
            // Example: from 100 to 200, Linear, halfway through gives 150; the height is rounded
            // to whole pixels.
            widget.height = Mathf.RoundToInt(Mathf.Lerp(from, to, Ease(method, t / duration)));
            yield return null;
        }
        if (!IsLatestHeightTween(widget, id))
            yield break;
        widget.height = to;
        // The entry is removed only by the tween that still owns it, so a newer tween's id is
        // never lost.
        _heightTweens.Remove(widget);
    }

    private static bool IsLatestHeightTween(UIWidget widget, int id)
    {
        // A destroyed widget ends the tween.
        if (widget == null)
        {
            _heightTweens.Remove(widget);
            return false;
        }
        int latest;
        return _heightTweens.TryGetValue(widget, out latest) && latest == id;
    }

    private static float Ease(UITweener.Method method, float t)
    {
        // t is clamped because the loops can pass t/duration slightly over 1.
        t = Mathf.Clamp01(t);
        switch (method)
        {
            // Starts slow: at t = 0.5 it gives about 0.29.
            case UITweener.Method.EaseIn: return 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - t));
            // Starts fast: at t = 0.5 it gives about 0.71.
            case UITweener.Method.EaseOut: return Mathf.Sin(0.5f * Mathf.PI * t);
            // Slow at both ends: at t = 0.25 it gives about 0.09, at 0.5 exactly 0.5.
            case UITweener.Method.EaseInOut: return t - Mathf.Sin(2f * Mathf.PI * t) / (2f * Mathf.PI);
            default: return t;
        }
    }
}
