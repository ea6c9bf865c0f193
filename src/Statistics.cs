/*
 * Plain counters for one player's play and for a whole game, with no logic beyond one derived sum.
 */
using System.Collections.Generic;

public class PlayerStats
{
    public float TimeUsedOnTurns;
    public int Moves;
    public int NumberOfTurns;

    /// <summary>
    /// Kills are derived from creature kills plus destroyed strongholds, while NumberOfLostUnits is
    /// stored separately.
    /// </summary>
    public int NumberOfKilledUnits { get { return NumberOfKilledCreatures + NumberOfDestroyedStrongholds; } }
    public int NumberOfLostUnits;
    public int NumberOfLostCreatures;
    public int NumberOfLostStrongholds;
    public int NumberOfKilledCreatures;
    public int NumberOfDestroyedStrongholds;
    public int NumberOfSummonedCreatures;
    public int RavenPowerUsedTotal;
    public int RavenPowerUsedSummonCreatures;
    /// <summary>
    /// Counts uses per unit type and starts empty.
    /// </summary>
    public Dictionary<UnitType, int> NumberOfTimesUsedCreature = new Dictionary<UnitType, int>();
}

public class GameStats
{
    public float TimePlayed;
    public int RoundsPlayed;

    public GamePlayer Winner;
    public GamePlayer Loser;
}
