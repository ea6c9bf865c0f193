using System;

/// <summary>
/// The class of a unit. Powers of two, so AI settings can hold several types in one int mask.
/// </summary>
[Flags]
public enum UnitType
{
    Assassin = 1,
    Beast = 2,
    Giant = 4,
    Healer = 8,
    Ranger = 16,
    Skirmisher = 32,
    Warrior = 64,
    Wizard = 128,
    Stronghold = 256
}
