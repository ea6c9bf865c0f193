/// <summary>
/// The action a tap on the hovered tile would perform; picks the action indicator's icon.
/// </summary>
public enum ActionType
{
    Invalid,
    Move,
    AttackMelee,
    AttackRanged,
    Heal,
    Rune,
    Spawn
}
