using System.Linq;
using UnityEngine;

/// <summary>
/// A stage's pin on the campaign map: its name, whether it is locked and how many of its stars are
/// won. Clicking it selects the stage on the map.
/// </summary>
public class GUICampaignNodePin : MonoBehaviour
{
    public UILabel NameLabel;
    /// <summary>
    /// Shown while the stage is locked.
    /// </summary>
    public GameObject LockObject;
    public UILabel StarsLabel;

    public CampaignNode Node { get; private set; }

    public void SetCampaignNode(CampaignNode node)
    {
        Node = node;
        if (node == null) return;

        // Named after the stage so that each pin can be told apart.
        name = "CampaignNodePin" + node.Id;
        transform.localPosition = new Vector3(node.MapPosition.x, node.MapPosition.y, transform.localPosition.z);

        if (NameLabel != null)
        {
            NameLabel.text = Localization.Get(string.IsNullOrEmpty(node.ShortName) ? node.Name : node.ShortName);
        }

        if (LockObject != null)
        {
            LockObject.SetActive(node.IsLocked);
        }

        if (StarsLabel != null)
        {
            // A locked stage shows no stars won, as GUIStarSystem does.
            var achieved = node.IsUnlocked ? node.Stars.Count(s => s.IsAchieved) : 0;
            StarsLabel.text = string.Format("{0}/{1}", achieved, node.Stars.Count);
        }

        // The template is hidden before the pins are copied from it, so every pin shows itself here.
        gameObject.SetActive(true);
    }

    /// <summary>
    /// The pin's button: selects its stage on the campaign map unless the stage is locked.
    /// </summary>
    public void Select()
    {
        if (Node == null || Node.IsLocked) return;

        var root = gameObject.GetComponentInParent<GUIRootCampaign>() ?? FindObjectOfType<GUIRootCampaign>();
        if (root != null)
        {
            root.SelectCampaignNode(gameObject);
        }
    }
}
