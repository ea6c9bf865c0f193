/// <summary>
/// What an AIAction does when applied.
/// </summary>
public enum AIActionType
{
    Attack,
    Spawn,
    Rune,
    Move
}
