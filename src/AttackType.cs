/// <summary>
/// How a creature attacks; the AI treats a Healer's attack as healing its own units.
/// </summary>
public enum AttackType
{
    Standard,
    Melee,
    Ranged,
    SpellCaster,
    Healer
}
