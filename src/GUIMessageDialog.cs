/*
 * Shows one shared message dialog, loaded from a prefab on first use, with either an OK button or
 * Yes and No buttons. Every Show overload fills in defaults and ends in the eight-argument Show.
 * That overload sets text and button visibility, then stores the callbacks in static fields shared
 * by all callers. Calling Show again while the dialog is open replaces its text and drops the
 * earlier callbacks. The button handlers hide the dialog and run at most one stored callback.
 */
using UnityEngine;
using System;

public class GUIMessageDialog : MonoBehaviour
{
	public enum ButtonType
	{
		OK = 0,
		YesNo,
	}
	private static readonly string RESOURCE_PATH = "GUI/GUI Message Dialog";
    #region Control properties
	public UILabel HeaderLabel;
	public UILabel BodyLabel;

	public TUIGrid ButtonGrid;
	public GameObject OKButton;
	public GameObject YesButton;
	public GameObject NoButton;
	public UILabel OKButtonLabel;
	public UILabel YesButtonLabel;
	public UILabel NoButtonLabel;
	#endregion

	#region Members
	private static GUIMessageDialog _instance;
	private static Action _acceptedCallback;
	private static Action _rejectedCallback;
	#endregion

	/// <summary>
	/// False before the first Show and whenever the dialog object is inactive.
	/// </summary>
	public static bool IsVisible
	{
		get
		{
			return _instance != null && _instance.gameObject.activeInHierarchy;
		}
	}

	#region Static functions
	public static void Show(string header, string body)
	{
		Show(header, body, null);
	}

	public static void Show(string header, string body, Action acceptedCallback)
	{
		Show(header, body, ButtonType.OK, acceptedCallback, null);
	}

	public static void Show(string header, string body, ButtonType buttonType, Action acceptedCallback)
	{
		Show(header, body, buttonType, acceptedCallback, null);
	}

	/// <summary>
	/// Yes and No only; the OK label is left empty because that button is hidden.
	/// </summary>
	public static void Show(string header, string body, string yesButton, string noButton, Action acceptedCallback)
	{
		Show(header, body, ButtonType.YesNo, string.Empty, yesButton, noButton, acceptedCallback, null);
	}

	public static void Show(string header, string body, ButtonType buttonType, Action acceptedCallback, Action rejectedCallback)
	{
		// The button labels come from localization keys and are upper-cased.
		Show(header, body, buttonType, Localization.Get("GENERIC_OK").ToUpper(), Localization.Get("GENERIC_YES").ToUpper(), Localization.Get("GENERIC_NO").ToUpper(),
			 acceptedCallback, rejectedCallback);
	}

	public static void Show(string header, string body, ButtonType buttonType, string okButton, string yesButton, string noButton, Action acceptedCallback, Action rejectedCallback)
	{
		if (_instance == null)
		{
			// If the prefab is missing, _instance stays null and nothing is shown; the next call
			// tries the load again.
			_instance = Instantiate(Resources.Load(RESOURCE_PATH, typeof(GUIMessageDialog))) as GUIMessageDialog;
			if (_instance == null)
			{
				Debug.LogError("Missing prefab for GUIMessageDialog!");
				return;
			}
		}

		_instance.HeaderLabel.text = header;
		_instance.BodyLabel.text = body;

		_instance.OKButton.SetActive(buttonType == ButtonType.OK);
		_instance.OKButtonLabel.text = okButton;
		_instance.YesButton.SetActive(buttonType == ButtonType.YesNo);
		_instance.YesButtonLabel.text = yesButton;
		_instance.NoButton.SetActive(buttonType == ButtonType.YesNo);
		_instance.NoButtonLabel.text = noButton;
		// Button visibility changed, so the grid is laid out again.
		_instance.ButtonGrid.Reposition();

		// These overwrite callbacks from any dialog still awaiting an answer.
		_acceptedCallback = acceptedCallback;
		_rejectedCallback = rejectedCallback;

		_instance.gameObject.SetActive(true);
	}
	#endregion

	#region UI callbacks
	/// <summary>
	/// Hides and clears the callbacks before calling back, so each runs at most once and a callback
	/// can open a new dialog with callbacks of its own.
	/// </summary>
	public void BTN_OK()
	{
		gameObject.SetActive(false);
		var callback = _acceptedCallback;
		_acceptedCallback = null;
		_rejectedCallback = null;
		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Same pattern as BTN_OK, but runs the rejected callback; both callbacks are cleared either
	/// way.
	/// </summary>
	public void BTN_No()
	{
		gameObject.SetActive(false);
		var callback = _rejectedCallback;
		_acceptedCallback = null;
		_rejectedCallback = null;
		if (callback != null)
		{
			callback();
		}
	}
	#endregion
}
