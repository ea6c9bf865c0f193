using System.Linq;
using UnityEngine;

/// <summary>
/// The selected stage on the campaign map, shown in place of its pin: its name, stars and the two
/// sides to choose from (the side buttons call GUIRootCampaign).
/// </summary>
public class GUICampaignNode : MonoBehaviour
{
    public UILabel NameLabel;
    public UILabel StarsLabel;
    /// <summary>
    /// The warlords of side 1 (left) and side 2 (right).
    /// </summary>
    public UILabel Player1Label;
    public UILabel Player2Label;

    public void SetCampaignNode(CampaignNode node)
    {
        if (node == null) return;

        transform.localPosition = new Vector3(node.MapPosition.x, node.MapPosition.y, transform.localPosition.z);

        if (NameLabel != null) NameLabel.text = Localization.Get(node.Name);

        if (StarsLabel != null)
        {
            var achieved = node.IsUnlocked ? node.Stars.Count(s => s.IsAchieved) : 0;
            StarsLabel.text = string.Format("{0}/{1}", achieved, node.Stars.Count);
        }

        if (Player1Label != null) Player1Label.text = node.Player1 != null ? Localization.Get(node.Player1.Name) : string.Empty;
        if (Player2Label != null) Player2Label.text = node.Player2 != null ? Localization.Get(node.Player2.Name) : string.Empty;
    }
}
