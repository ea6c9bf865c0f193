/*
 * Shows one campaign star, with an achieved or unachieved icon and a condition label. For the
 * all-other-stars condition on a node whose NextNodeId is -1, the label reads as completing the
 * campaign.
 */
using UnityEngine;

public class GUIPentagram : MonoBehaviour
{
    public UI2DSprite Icon;
    public Sprite AchievedSprite;
    public Sprite UnachievedSprite;
    public UILabel Label;

    public void Set(CampaignNode node, CampaignNode.Star star)
    {
        Icon.sprite2D = star.IsAchieved ? AchievedSprite : UnachievedSprite;
        if (star.Condition == CampaignNode.StarCondition.AchievedAllOtherStars && node.NextNodeId == -1)
        {
            Label.text = Localization.Get("STAR_CONDITION_COMPLETE_CAMPAIGN");
        }
        else
        {
            Label.text = GameExtensions.GetConditionString(star);
        }
    }
}
