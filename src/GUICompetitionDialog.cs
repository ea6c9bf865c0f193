/*
 * Shows a single lazily created dialog where the player signs up for competitions with an email
 * address, or changes the address already stored in CompetitionManager. Each time the dialog is
 * shown, OnEnable fills the text by sign-up state, shows only Close and subscribes to text edits;
 * OnDisable removes that subscription. Edits swap Close for Confirm and Cancel whenever the text
 * differs from the stored email. Confirm validates the text, then registers through PlayFab or
 * updates the stored email. It reports the outcome with GUIMessageDialog and hides this dialog.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;

public class GUICompetitionDialog : MonoBehaviour
{
	private static readonly string RESOURCE_PATH = "GUI/UI-CompetitionDialog";
    #region Control properties
	[SerializeField] private UILabel _headerLabel;
	[SerializeField] private UILabel _termsAndConditionsLabel;
	[SerializeField] private UILabel _competitionRulesLabel;
	[SerializeField] private UIInput _textField;

	[SerializeField] private UIButton _closeButton;
	[SerializeField] private UIButton _confirmButton;
	[SerializeField] private UIButton _cancelButton;

	[SerializeField] private UILabel _confirmButtonLabel;

	[SerializeField] private TUIGrid _buttonGrid;
	#endregion

	#region Members
	private static GUICompetitionDialog _instance;
	#endregion

	#region Static functions
	public static void Show()
	{
		if (_instance == null)
		{
			// The `as` cast yields null when the prefab can't be loaded, so _instance stays null
			// and the next Show tries the load again.
			_instance = Instantiate(Resources.Load(RESOURCE_PATH, typeof(GUICompetitionDialog))) as GUICompetitionDialog;
			if (_instance == null)
			{
				Debug.LogError("Missing prefab for GUICompetitionDialog!");
				return;
			}
		}

		// Reopening reuses the same instance; activating it runs OnEnable, which resets the
		// labels, field and buttons.
		_instance.SetGameObjectActive(true);
	}
	#endregion

	#region Private functions
	private void OnTextFieldChanged()
	{
		// Example: the stored email is shown, the player types one letter and this becomes true,
		// so Confirm and Cancel replace Close; deleting the letter restores Close.
		bool unsavedChanges = UIInput.current.value != CompetitionManager.Email;
		_closeButton.SetGameObjectActive(!unsavedChanges);
		_confirmButton.SetGameObjectActive(unsavedChanges);
		_cancelButton.SetGameObjectActive(unsavedChanges);
		if (CompetitionManager.IsEnabled)
		{
			_confirmButtonLabel.text = "update";
		}
		else
		{
			_confirmButtonLabel.text = "sign up";
		}
		// Buttons were shown or hidden above, so the grid must be laid out again or gaps remain.
		_buttonGrid.Reposition();
	}
	#endregion

	#region UI callbacks
	public void BTN_Close()
	{
		gameObject.SetActive(false);
	}

	public void BTN_Confirm()
	{
		// The null or empty check runs first, so IsValidEmail only sees text with content.
		if (String.IsNullOrEmpty(_textField.value) || !CompetitionManager.IsValidEmail(_textField.value))
		{
			GUIMessageDialog.Show("Invalid email address", "Your email address is invalid. Please enter a valid address.");
			// The dialog stays open with the field marked red so the player can correct it.
			_textField.defaultColor = Color.red;
		}
		else
		{
			_textField.defaultColor = Color.black;
			if (!CompetitionManager.IsEnabled)
			{
				// Registration finishes later, after this dialog has already been hidden by the
				// last step.
				CompetitionManager.Register(_textField.value, (LoginResult result) => 
				{
					GUIMessageDialog.Show("Success!", string.Format("You are now signed up for The Astonishing competitions with the email address\n\n[b]{0}[/b]", CompetitionManager.Email));
				},
				(PlayFabError error) => 
				{
					// Passing Show as the OK callback reopens this dialog once the error message
					// is dismissed.
					GUIMessageDialog.Show("Error", error.GenerateErrorReport(), Show);
				});
			}
			else
			{
				CompetitionManager.UpdateEmail(_textField.value);
				GUIMessageDialog.Show("Success!", string.Format("You are now signed up for The Astonishing competitions with the email address\n\n[b]{0}[/b]", CompetitionManager.Email));
			}
			// Hiding runs OnDisable, which removes the text-change handler.
			gameObject.SetActive(false);
		}
	}

	public void BTN_Cancel()
	{
		gameObject.SetActive(false);
	}

	public void BTN_TermsAndConditions()
	{
		Application.OpenURL("http://www.gamestudio.example/astonishing-game-terms/");
	}

	public void BTN_CompetitionRules()
	{
		Application.OpenURL("http://www.gamestudio.example/astonishing-game-prizes");
	}
	#endregion

	#region Unity callbacks
	public void OnEnable()
	{
		if (Platforms.IsMobilePlatform)
		{
			_competitionRulesLabel.text = "Tap here to read the competition rules";
		}
		else
		{
			_competitionRulesLabel.text = "Click here to read the competition rules";
		}
		if (CompetitionManager.IsEnabled)
		{
			_headerLabel.text = "You are signed up for The Astonishing competitions with the email below!";
			_textField.value = CompetitionManager.Email;
			_termsAndConditionsLabel.text = string.Format("When you signed up, you agreed to the");
			// The label text changed, so the table containing it is laid out again.
			_termsAndConditionsLabel.GetComponentInParent<UITable>().Reposition();
		}
		else
		{
			_headerLabel.text = "Sign up for The Astonishing competitions to win concert tickets and grand prizes!";
			_textField.value = "<insert email>";
			_termsAndConditionsLabel.text = string.Format("When signing up you agree to the");
			_termsAndConditionsLabel.GetComponentInParent<UITable>().Reposition();
		}
		// The field was just set, so the dialog starts with only Close until the player edits.
		_closeButton.SetGameObjectActive(true);
		_confirmButton.SetGameObjectActive(false);
		_cancelButton.SetGameObjectActive(false);
		_buttonGrid.Reposition();
		// The handler is added here and removed in OnDisable, so repeated show and hide cycles
		// never stack handlers.
		EventDelegate.Add(_textField.onChange, OnTextFieldChanged);
	}

	public void OnDisable()
	{
		EventDelegate.Remove(_textField.onChange, OnTextFieldChanged);
	}
	#endregion
}
