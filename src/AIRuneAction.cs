using System.Collections;

/// <summary>
/// Casts one of the player's runes on a tile and waits until the cast has ended.
/// </summary>
public class AIRuneAction : AIAction
{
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

        while (Rune != null && Rune.IsCasting)
            yield return null;
    }
}
