/// <summary>
/// How much an AI setting counts (success, survival, damage estimates). Stored by name in the
/// behaviour-tree XML.
/// </summary>
public enum Priority
{
    Low,
    Medium,
    High
}
