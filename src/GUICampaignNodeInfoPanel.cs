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
    /// The warlord played, from the node's SelectedSide.
    /// </summary>
    public UILabel WarlordLabel;
    public GUIStarSystem StarSystem;

    public CampaignNode Node { get; private set; }

    public void Show(CampaignNode node)
    {
        Node = node;
        if (node == null) return;

        NameLabel.text = Localization.Get(node.Name);
        PrologueLabel.text = string.IsNullOrEmpty(node.Prologue) ? string.Empty : Localization.Get(node.Prologue);

        var warlord = node.SelectedSide == 1 ? node.Player1 : node.Player2;
        WarlordLabel.text = warlord != null ? Localization.Get(warlord.Name) : string.Empty;

        StarSystem.SetCampaignNode(node);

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
