/*
 * Shows the game-network sign-in state and a pop-up menu of signed-in actions. Start hides the
 * menu, subscribes to authentication changes and calls the handler once so the panel matches the
 * current state. The sign-in button either toggles the menu or starts sign-in; sign-in and the
 * service screens show a spinner and block input. OnAuthenticationChanged always clears both,
 * updates the name label and hides the menu when signed out. The modal collider is active only
 * while the menu is open, so a tap outside it closes the menu.
 */
using UnityEngine;

public class GUINetworkServicePanel : MonoBehaviour
{
	#region Properties, exposed to inspector
	public UILabel DisplayNameLabel;
	public GameObject SignedInButtons;
	public GameObject ModalCollider;
	#endregion

	#region Members
	private bool _isButtonsVisible;
	#endregion

	#region Unity callbacks
	public void Start()
	{
		if (SignedInButtons != null)
		{
			// Scale zero hides the menu so ShowButtons can tween it open.
			SignedInButtons.transform.localScale = Vector3.zero;
		}
		if (ModalCollider != null)
		{
			ModalCollider.SetActive(false);
		}
		Game.Network.AuthenticationChanged += OnAuthenticationChanged;
		OnAuthenticationChanged(Game.Network);
	}

	public void OnDestroy()
	{
		if (Game.Network != null)
		{
			// The null check lets teardown proceed when the network service is already gone.
			Game.Network.AuthenticationChanged -= OnAuthenticationChanged;
		}
	}
	#endregion

	#region UI callbacks
	public void BTN_SignIn_Clicked()
	{
		if (Game.Network.IsSignedIn)
		{
			if (_isButtonsVisible)
			{
				HideButtons();
			}
			else
			{
				ShowButtons();
			}
		}
		else
		{
			// The spinner and blocked input stay until OnAuthenticationChanged runs.
			Handheld.StartActivityIndicator();
			Game.EnableInput(false);
			Game.Network.SignIn();
		}
	}

	public void BTN_Achievements_Clicked()
	{
		// The spinner and blocked input are cleared by OnAuthenticationChanged, which the service
		// raises again when its screen closes.
		Handheld.StartActivityIndicator();
		Game.EnableInput(false);
		Game.Network.ShowAchievements();
	}

	public void BTN_Leaderboards_Clicked()
	{
		Handheld.StartActivityIndicator();
		Game.EnableInput(false);
		Game.Network.ShowLeaderboards();
	}

	public void BTN_SignOut_Clicked()
	{
		Game.Network.SignOut();
	}

	public void ModalCollider_Clicked()
	{
		HideButtons();
	}
	#endregion

	#region Private functions
	private void OnAuthenticationChanged(IGameNetworkService gameNetworkService)
	{
		Handheld.StopActivityIndicator();
		Game.EnableInput(true);
		if (gameNetworkService.IsSignedIn)
		{
			if (DisplayNameLabel != null)
			{
				DisplayNameLabel.text = gameNetworkService.LocalPlayer.DisplayName;
			}
		}
		else
		{
			if (DisplayNameLabel != null)
			{
				DisplayNameLabel.text = string.Format("[{0}]", Localization.Get("SIGN_IN"));
			}
			HideButtons();
		}
	}

	private void HideButtons()
	{
		if (SignedInButtons == null)
		{
			return;
		}
		// The flag keeps repeated calls from restarting the tween.
		if (_isButtonsVisible)
		{
			TweenScale.Begin(SignedInButtons, 0.1f, Vector3.zero);
			_isButtonsVisible = false;
			ModalCollider.SetActive(false);
		}
	}

	private void ShowButtons()
	{
		if (SignedInButtons == null)
		{
			return;
		}
		if (!_isButtonsVisible)
		{
			TweenScale.Begin(SignedInButtons, 0.1f, Vector3.one);
			_isButtonsVisible = true;
			ModalCollider.SetActive(true);
		}
	}
	#endregion
}
