using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A playable hero: its deck of creatures, the runes it draws from and the stronghold it builds.
/// </summary>
public class Warlord : ScriptableObject
{
    public int Id;
    public string Name;
    public string Description;
    /// <summary>
    /// 1 for Raven, 2 for Pigeon; picks the faction's outro video and HUD colour.
    /// </summary>
    public int FactionID = 1;
    public List<Creature> Creatures = new List<Creature>();
    public List<Rune> Runes = new List<Rune>();
    public Stronghold Stronghold;
    public Resource AvatarImage = new Resource();
    public Resource AvatarImageIngame = new Resource();
    public Resource AvatarImageGameSetup = new Resource();
}
