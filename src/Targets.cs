using System;

/// <summary>
/// What a creature's attack or a rune may be aimed at, relative to its owner.
/// </summary>
[Flags]
public enum Targets
{
    OwnCreature = 1,
    EnemyCreature = 2,
    OwnStronghold = 4,
    EnemyStronghold = 8,
    NormalTile = 16,
    ResourceTile = 32,
    OwnSpawnTile = 64,
    EnemySpawnTile = 128
}
