/*
 * Shows one player's warlord choice and lets the player cycle through Game.Warlords with buttons
 * that wrap around. The choice is stored in Game.Player1Warlord or Game.Player2Warlord according
 * to PlayerSide. Update re-applies the display whenever that shared value is changed elsewhere. In
 * multiplayer, side 1 sends each new selection as a SelectWarlord packet carrying the id as one
 * byte. Side 2's buttons are hidden unless the game mode is CustomGame.
 */
using UnityEngine;

public class GUIWarlordSelect : MonoBehaviour
{
	public UITexture Image;

	public UILabel NameLabel;

	public UILabel DescriptionLabel;

	public UIButton NextButton;

	public UIButton PreviousButton;

	public TUIList SpellsList;

	private Warlord _selectedWarlord;

	public int PlayerSide = 1;

	private Warlord Warlord
	{
		get
		{
			if (PlayerSide == 1)
			{
				return Game.Player1Warlord;
			}
			return Game.Player2Warlord;
		}
		set
		{
			if (PlayerSide == 1)
			{
				Game.Player1Warlord = value;
			}
			else
			{
				Game.Player2Warlord = value;
			}
		}
	}

	private void SelectWarlord(Warlord warlord)
	{
		// Reselecting the current warlord does nothing, so no repeat packet is sent.
		if (_selectedWarlord != warlord)
		{
			_selectedWarlord = warlord;
			Warlord = warlord;
			Image.mainTexture = warlord.AvatarImageGameSetup.Texture;
			SetNameLabel();
			DescriptionLabel.text = warlord.Description;
			SpellsList.UpdateList(warlord.Runes);
			if (PlayerSide == 1 && Game.GameMode == GameMode.Multiplayer)
			{
				GameNetworkPacket packet = new GameNetworkPacket(PacketType.SelectWarlord);
				packet.Write((byte)warlord.Id);
				Game.Network.Send(packet);
			}
		}
	}

	private void SelectNext()
	{
		// IndexOf gives -1 for a warlord not in the list, so next starts at index 0; from the last
		// entry it wraps to 0.
		int next = Game.Warlords.IndexOf(_selectedWarlord) + 1;
		if (next >= Game.Warlords.Count)
		{
			next = 0;
		}
		SelectWarlord(Game.Warlords[next]);
	}

	private void SelectPrevious()
	{
		// From index 0, or from -1 for an unknown warlord, this goes negative and wraps to the
		// last entry.
		int previous = Game.Warlords.IndexOf(_selectedWarlord) - 1;
		if (previous < 0)
		{
			previous = Game.Warlords.Count - 1;
		}
		SelectWarlord(Game.Warlords[previous]);
	}

	private void SetNameLabel()
	{
		if (Game.GameMode == GameMode.Multiplayer)
		{
			if (PlayerSide == 1)
			{
				NameLabel.text = Game.Network.LocalPlayer.UserName;
			}
			else
			{
				NameLabel.text = Game.Network.RemotePlayer.UserName;
			}
		}
		else
		{
			NameLabel.text = Warlord.Name;
		}
	}

	public void Start()
	{
		// Without an earlier choice, side 1 defaults to the first warlord and side 2 to the
		// second.
		if (Warlord == null)
		{
			Warlord = Game.Warlords[PlayerSide - 1];
		}
		SelectWarlord(Warlord);
		if (PlayerSide == 1 || Game.GameMode == GameMode.CustomGame)
		{
			NextButton.onClick.Add(new EventDelegate(SelectNext));
			PreviousButton.onClick.Add(new EventDelegate(SelectPrevious));
			return;
		}
		NextButton.gameObject.SetActive(false);
		PreviousButton.gameObject.SetActive(false);
	}

	public void Update()
	{
		if (_selectedWarlord != Warlord)
		{
			SelectWarlord(Warlord);
		}
		// The name is retried every frame until it is non-empty.
		if (string.IsNullOrEmpty(NameLabel.text))
		{
			SetNameLabel();
		}
	}
}
