/*
 * Shows a campaign node's stars, each with an achieved or unachieved sprite, a condition text and
 * a competition list, then repositions the enclosing table. Setting a null node leaves the display
 * as it was.
 */
using UnityEngine;

public class GUIStarSystem : MonoBehaviour
{
  public UI2DSprite[] Stars;
  public UILabel[] Labels;
  public TUIList[] CompetitionInfos;
  public Sprite AchievedStarSprite;
  public Sprite UnachievedStarSprite;

  private CampaignNode _node;

  public void SetCampaignNode(CampaignNode node)
  {
    _node = node;
    if (_node != null)
    {
      Refresh();
    }
  }

  private void Refresh()
  {
    // Stars must have at least as many entries as the node has stars; Labels and CompetitionInfos
    // are bounds-checked and may be shorter.
    for (int i = 0; i < _node.Stars.Count; i++)
    {
      CampaignNode.Star star = _node.Stars[i];
      UI2DSprite sprite = Stars[i];
      // A locked node shows every star as unachieved.
      sprite.sprite2D = _node.IsUnlocked && star.IsAchieved ? AchievedStarSprite : UnachievedStarSprite;

      if (Labels.Length > i)
      {
        UILabel label = Labels[i];
        if (label != null)
        {
          if (star.Condition == CampaignNode.StarCondition.Free &&
              _node.NextNodeId == -1)
          {
            label.text = Localization.Get("STAR_CONDITION_COMPLETE_CAMPAIGN");
          }
          else
          {
            label.text = star.GetConditionString();
          }
        }
      }

      if (CompetitionInfos.Length > i)
      {
        CompetitionInfos[i].UpdateList(star.Competitions);
      }
    }

    UITable table = GetComponentInChildren<UITable>();
    if (table != null)
    {
      table.Reposition();
    }
  }
}
