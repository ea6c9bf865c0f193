/// <summary>
/// Event codes that GameUnit sends through NaviUnit.UnitEventDelegate.
/// </summary>
public static class NaviUnitEvent
{
    public const int Kill = (int)UnitEvent.Killed;
}
