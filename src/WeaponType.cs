/// <summary>
/// What a creature attacks with.
/// </summary>
public enum WeaponType
{
    None
}
