using System.Collections;
using UnityEngine;

/// <summary>
/// Casts one of the player's runes on a tile and waits until the cast has ended. (AIRuneAction.cs
/// holds the rune behaviour and condition, so this action has its own file.)
/// </summary>
public class AIRuneAction : AIAction
{
    /// <summary>
    /// Gives up waiting for a cast that never ends after this many seconds.
    /// </summary>
    public const float MAX_CAST_TIME = 10f;

    public AIRuneAction(Rune rune, TileNode node) : base(AIActionType.Rune)
    {
        Rune = rune;
        Node = node;
        Cost = rune != null ? rune.RavenCost : 0;
    }

    public Rune Rune { get; private set; }

    public TileNode Node { get; private set; }

    public override bool IsValid()
    {
        if (Rune == null || Node == null || Rune.Owner == null || Rune.IsCasting)
            return false;

        return Rune.IsReady && Rune.Owner.Power >= Rune.RavenCost && Rune.IsValidCastNode(Node);
    }

    public override IEnumerator Apply()
    {
        if (!IsValid())
            yield break;

        Rune.Cast(Node);

        var time = Time.realtimeSinceStartup;
        while (Rune != null && Rune.IsCasting)
        {
            if (Time.realtimeSinceStartup - time > MAX_CAST_TIME)
                yield break;
            yield return null;
        }
    }
}
