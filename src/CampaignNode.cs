/*
 * Holds the serializable data for one campaign battle: the battleground, both warlords and their
 * creature decks, the text shown around the fight, and the stars that score it. Unlock state and
 * star progress are not stored with the asset. They are read and written through PlayerPrefs keys
 * built from the node and star Ids, so those Ids decide which saved progress an entry sees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class CampaignNode
{
    #region Fields

    public int Id;
    public string Name;
    public string ShortName;
    public Battleground Battleground;
    public Vector2 MapPosition;
    public TextAsset AIBehavior;
    public int StartingPlayerId;
    public string Prologue;
    public string Epilogue;
    public string Hymn;
    public Warlord Player1;
    public Warlord Player2;
    public List<Creature> Player1Creatures;
    public List<Creature> Player2Creatures;
    
    #endregion

    public bool StartsLocked = true;
    
    /// <summary>
    ///     The Id of the next node (if any). To be set in the node editor.
    /// </summary>
    public int NextNodeId = -1;

    /// <summary>
    ///     Play left to right when true, otherwise right to left.
    /// </summary>
    public bool PlayLeftToRight = true;

    public List<Star> Stars = new List<Star>();

    /// <summary>
    ///     The selected side. 1 for Raven, 2 for Pigeon
    /// </summary>
    [HideInInspector]
    public int SelectedSide = 1;

    public int LifeForce = 3;

    /// <summary>
    /// Gets or sets a value indicating whether this instance is unlocked.
    /// </summary>
    /// <value><c>true</c> if this instance is unlocked; otherwise, <c>false</c>.</value>
    public bool IsUnlocked
    {
        get
        {
            // A node with StartsLocked false is always unlocked, whatever is stored, so writing
            // false to it has no visible effect.
            return !StartsLocked || PlayerPrefs.GetInt("node_" + Id + "_unlocked", 0) != 0;
        }

        set
        {
            // Saved right away rather than waiting for PlayerPrefs to be written on quit.
            PlayerPrefs.SetInt("node_" + Id + "_unlocked", value ? 1 : 0);
            PlayerPrefs.Save();
        }
    }

    public bool IsLocked
    {
        get { return !IsUnlocked; }
        set { IsUnlocked = !value; }
    }

    public bool IsCompleted
    {
        get
        {
            // One achieved star is enough. A node with no stars can never count as completed,
            // which also keeps any campaign depending on it locked.
            return Stars.Any(s => s.IsAchieved);
        }
    }

    #region Nested Types

    [Serializable]
    public class Star
    {
        public int Id;
        public StarCondition Condition;
        public int Value;
        public UnitType CreatureType;
        public CompetitionInfo[] Competitions;

        public bool IsAchieved
        {
            get
            {
                // The key uses the star Id alone, not the node Id, so star Ids must differ across
                // all nodes and campaigns or stars will share one flag.
                return PlayerPrefs.GetInt("star_" + Id + "_achieved", 0) != 0;
            }

            set
            {
                PlayerPrefs.SetInt("star_" + Id + "_achieved", value ? 1 : 0);
                PlayerPrefs.Save();
            }
        }
    }

    [Serializable]
    public class CompetitionInfo
    {
        public string DrawDate;
        public string ShowDate;
        public string ShowVenue;
    }

    public enum StarCondition
    {
        Win,
        Time,
        Rounds,
        CreaturesLost,
        CreatureCost,
        CreatureCount,
        Moves,
        DestroyStrongholds,
        ProtectStrongholds,
        UseCreature,
        CreatureType,
        Free,
        AchievedAllOtherStars
    }

    #endregion

    public List<Creature> GetCreatureDeck(int playerID)
    {
        // SelectedSide swaps the decks: with SelectedSide 2, player 1 gets Player2Creatures. Any
        // id other than 1 is treated as the second player.
        if (playerID == 1)
            return SelectedSide == 1 ? Player1Creatures : Player2Creatures;

        return SelectedSide == 1 ? Player2Creatures : Player1Creatures;
    }

    public void Reset()
    {
        // Restores the starting unlock state rather than locking every node.
        IsUnlocked = !StartsLocked;

        foreach (Star star in Stars)
            star.IsAchieved = false;
    }
}
