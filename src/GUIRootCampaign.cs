/*
 * Sets up the campaign map: it makes sure Game is initialized, starts the menu music, and hides
 * the selected-node view, the pin template and the info panel. After 0.2 s it places one pin for
 * each campaign node. Selecting a pin hides it and shows SelectedCampaignNode for that node. The
 * left and right play buttons record side 1 or 2 and open the info panel. StartGame loads the
 * battleground for the panel's node.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(UIRoot))]
public class GUIRootCampaign : MonoBehaviour
{
	public MusicTrack MenuTrack;

	public GUICampaignNode SelectedCampaignNode;

	public GUICampaignNodePin CampaignNodePinTemplate;

	public GUICampaignNodeInfoPanel CampaignNodeInfoPanel;

	private GUICampaignNodePin _selectedNodePin;

	public void Awake()
	{
		if (! Game.IsInitialized) Game.Init();
	}

	public IEnumerator Start()
	{
		Game.MusicPlayer.Play(MenuTrack, 2f);

		SelectedCampaignNode.SetGameObjectActive(false);
		CampaignNodePinTemplate.SetGameObjectActive(false);
		CampaignNodeInfoPanel.SetGameObjectActive(false);

		yield return new WaitForSeconds(0.2f);

		var campaign = Game.Campaign;
		
		if (campaign != null)
		{
			var nodes = campaign.Nodes;
			if (nodes.Any())
			{
				for (var i = 0; i < nodes.Count; i++)
				{
					var node = nodes[i];
					if (node == null) continue;

					GUICampaignNodePin guiNodePin;
					// Every node before the last gets a clone of the template under the template's
					// parent, and the last one reuses the template itself: three nodes give two
					// clones plus the template.
					if (i < nodes.Count - 1)
					{
						guiNodePin = NGUITools.AddChild(CampaignNodePinTemplate.transform.parent.gameObject, CampaignNodePinTemplate.gameObject).GetComponent<GUICampaignNodePin>();
					}
					else
					{
						guiNodePin = CampaignNodePinTemplate;
					}

					if (guiNodePin != null)
					{
						guiNodePin.SetCampaignNode(node);
					}
				}
			}
		}
	}

	public void ReturnToCampaigns()
	{
		Game.LoadMenu();
	}

	public void SelectCampaignNode(GameObject sender)
	{
		var pin = sender.GetComponent<GUICampaignNodePin>();
		if (pin == null)
		{
			Debug.LogError("GUIRootCampaign::SelectCampaignNode - sender does not have GUICampaignNodePin component");
			return;
		}

		// Only one pin is hidden at a time: the previously selected pin is shown again before the
		// new one is hidden.
		if (_selectedNodePin != null)
		{
			_selectedNodePin.gameObject.SetActive(true);
		}
		_selectedNodePin = pin;
		_selectedNodePin.gameObject.SetActive(false);

		SelectedCampaignNode.SetCampaignNode(_selectedNodePin.Node);
		SelectedCampaignNode.gameObject.SetActive(true);
		SelectedCampaignNode.gameObject.PunchScale(Vector3.one*0.2f, 0.4f);
	}

	public void StartGame()
	{
		// Does nothing until the info panel has been given a node.
		if (CampaignNodeInfoPanel.Node != null)
		{
			Game.LoadBattleground(CampaignNodeInfoPanel.Node);
		}
	}

	public void BTN_DeselectCampaignNode()
	{
		if (_selectedNodePin != null)
		{
			_selectedNodePin.gameObject.SetActive(true);
		}
		SelectedCampaignNode.gameObject.SetActive(false);
	}

	public void BTN_PlayCampaignNodeLeft()
	{
		if (_selectedNodePin == null || _selectedNodePin.Node == null) return;
		// Side 1 is the left choice and side 2 the right one; the info panel then shows the node
		// with that side set.
		_selectedNodePin.Node.SelectedSide = 1;
		CampaignNodeInfoPanel.Show(_selectedNodePin.Node);
	}

	public void BTN_PlayCampaignNodeRight()
	{
		if (_selectedNodePin == null) return;
		_selectedNodePin.Node.SelectedSide = 2;
		CampaignNodeInfoPanel.Show(_selectedNodePin.Node);
	}
}
