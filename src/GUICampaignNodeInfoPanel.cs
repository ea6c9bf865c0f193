using System.Text;
using UnityEngine;

/// <summary>
/// The stage panel shown before a campaign battle: the stage's name, prologue and star goals.
/// Its start button calls GUIRootCampaign.StartGame, which plays Node.
/// </summary>
public class GUICampaignNodeInfoPanel : MonoBehaviour
{
    public UILabel NameLabel;
    public UILabel PrologueLabel;
    /// <summary>
    /// One line per star: whether it is won, then its goal.
    /// </summary>
    public UILabel StarsLabel;
    /// <summary>
    /// The warlord played, from the node's SelectedSide.
    /// </summary>
    public UILabel WarlordLabel;
    /// <summary>
    /// Optional: the stars as the star widgets show them.
    /// </summary>
    public GUIStarSystem StarSystem;

    public CampaignNode Node { get; private set; }

    public void Show(CampaignNode node)
    {
        Node = node;
        if (node == null) return;

        if (NameLabel != null) NameLabel.text = Localization.Get(node.Name);
        if (PrologueLabel != null) PrologueLabel.text = string.IsNullOrEmpty(node.Prologue) ? string.Empty : Localization.Get(node.Prologue);

        if (StarsLabel != null)
        {
            var text = new StringBuilder();
            foreach (var star in node.Stars)
            {
                if (text.Length > 0) text.Append('\n');
                text.Append(node.IsUnlocked && star.IsAchieved ? "[x] " : "[ ] ");
                // As GUIStarSystem words it: a Free star on the last stage is completing the campaign.
                text.Append(star.Condition == CampaignNode.StarCondition.Free && node.NextNodeId == -1
                    ? Localization.Get("STAR_CONDITION_COMPLETE_CAMPAIGN")
                    : star.GetConditionString());
            }
            StarsLabel.text = text.ToString();
        }

        if (WarlordLabel != null)
        {
            var warlord = node.SelectedSide == 1 ? node.Player1 : node.Player2;
            WarlordLabel.text = warlord != null ? Localization.Get(warlord.Name) : string.Empty;
        }

        if (StarSystem != null) StarSystem.SetCampaignNode(node);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// The panel's close button.
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
