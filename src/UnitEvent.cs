/// <summary>
/// What happened to a unit, as GameController reads the event code of NaviUnit.UnitEventDelegate.
/// </summary>
public enum UnitEvent
{
    MovementStopped,
    AttackStart,
    AttackDone,
    Killed
}
