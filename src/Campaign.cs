/*
 * A campaign asset is an ordered set of CampaignNodes, and its progress lives in PlayerPrefs
 * through those nodes and their stars. OnNodeCompleted is the entry point after a battle. It
 * scores the node's stars from the GameStats and unlocks the node named by NextNodeId, and those
 * unlock states in turn decide IsCurrentNode. A campaign becomes unlocked once every node of the
 * campaign in UnlockedByCampaign is completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Campaign : ScriptableObject
{
    public int Id;
    public string Name;
    public string Description;
    public Campaign UnlockedByCampaign;
    public List<CampaignNode> Nodes = new List<CampaignNode>();
    public Texture2D PreviewImage;

    public bool IsUnlocked
    {
        get
        {
            // All returns true for an empty node list, so a predecessor campaign with no nodes
            // unlocks this one at once.
            return UnlockedByCampaign == null || UnlockedByCampaign.Nodes.All(n =>
            {
                return n.IsCompleted;
            });
        }
    }

    public bool HasUnlockAnimationPlayed
    {
        get
        {
            // The key is built from Id, so two campaigns sharing an Id also share this flag.
            return PlayerPrefs.GetInt("campaign_" + Id + "_animation_played", 0) != 0;
        }

        set
        {
            PlayerPrefs.SetInt("campaign_" + Id + "_animation_played", value ? 1 : 0);
        }
    }

    
    public void Reset()
    {
        foreach (CampaignNode node in Nodes)
            node.Reset();

        Game.CampaignNode = null;
        Game.LastCampaign = null;

        HasUnlockAnimationPlayed = false;
    }

    public void OnNodeCompleted(CampaignNode node, GameStats stats)
    {
        // Nodes from another campaign are ignored, so stats are never scored against a foreign
        // star list.
        if (node == null || !Nodes.Contains(node))
            return;

        // 1. Internal progress
        if (node.Stars != null && stats.Winner.IsHumanPlayer)
        {
            foreach (CampaignNode.Star star in node.Stars)
            {
                // An achieved star is never scored again, so a worse later result cannot take it
                // back.
                if (star.IsAchieved)
                    continue;

                // Free and AchievedAllOtherStars have no case here, so this method never sets
                // them.
                switch (star.Condition)
                {
                    case CampaignNode.StarCondition.Win:
                        star.IsAchieved = true;
                        break;

                    case CampaignNode.StarCondition.Time:
                        star.IsAchieved = stats.Winner.Stats.TimeUsedOnTurns <= star.Value;
                        break;

                    case CampaignNode.StarCondition.Rounds:
                        // Most conditions are upper limits. With Value 10, winning in 8 rounds
                        // earns the star, while 12 rounds leaves it unachieved for a later try.
                        star.IsAchieved = stats.RoundsPlayed <= star.Value;
                        break;

                    case CampaignNode.StarCondition.CreaturesLost:
						star.IsAchieved = stats.Winner.Stats.NumberOfLostCreatures <= star.Value;
                        break;

                    case CampaignNode.StarCondition.CreatureCost:
						star.IsAchieved = stats.Winner.Stats.RavenPowerUsedSummonCreatures <= star.Value;
                        break;

                    case CampaignNode.StarCondition.CreatureCount:
						star.IsAchieved = stats.Winner.Stats.NumberOfSummonedCreatures <= star.Value;
                        break;

                    case CampaignNode.StarCondition.Moves:
						star.IsAchieved = stats.Winner.Stats.Moves <= star.Value;
                        break;

                    case CampaignNode.StarCondition.DestroyStrongholds:
						// This is the only lower limit: the winner must destroy at least Value
						// strongholds.
						star.IsAchieved = stats.Winner.Stats.NumberOfDestroyedStrongholds >= star.Value;
                        break;

                    case CampaignNode.StarCondition.ProtectStrongholds:
						star.IsAchieved = stats.Winner.Stats.NumberOfLostStrongholds <= star.Value;
                        break;

                    case CampaignNode.StarCondition.UseCreature:
						var creatures = stats.Winner.Stats.NumberOfTimesUsedCreature;
                        // The creature type must appear in the usage table with at least Value
                        // uses. With Value 3, two uses fail.
                        star.IsAchieved = creatures.ContainsKey(star.CreatureType) && !(creatures[star.CreatureType] < star.Value);
                        break;

                    case CampaignNode.StarCondition.CreatureType:

						// Counts the distinct creature types used, so Value 2 allows at most two
						// kinds.
						star.IsAchieved = stats.Winner.Stats.NumberOfTimesUsedCreature.Keys.Count <= star.Value;
                        break;
                }
            }
        }

        // 2. Unlock next node, only after a win
        CampaignNode nextNode = GetNode(node.NextNodeId);
        // A loss leaves the next node untouched. The default NextNodeId of -1 finds no node unless
        // some node has that Id.
        if (nextNode != null && stats.Winner.IsHumanPlayer)
            nextNode.IsUnlocked = true;
    }

    public CampaignNode GetNextNode(CampaignNode currentNode)
    {
        return currentNode != null ? GetNode(currentNode.NextNodeId) : null;
    }

    public CampaignNode GetNode(int id)
    {
        // Returns the first node with a matching Id, or null, so a later node with a duplicate Id
        // is never reached.
        return Nodes.FirstOrDefault(n => n.Id == id);
    }

    public bool IsCurrentNode(CampaignNode node)
    {
        if (!Nodes.Contains(node))
            return false;

        CampaignNode next = GetNextNode(node);
        // && binds tighter than ||. An unlocked node is current if the next node is still locked,
        // or, when it is the last node, if none of its stars is achieved yet.
        return node.IsUnlocked && (next != null && next.IsLocked || next == null && !node.Stars.Any(s => s.IsAchieved));
    }
}
