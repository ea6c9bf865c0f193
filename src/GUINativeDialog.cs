/*
 * Wraps Android native dialogs: a two-button choice and a single-button message. A shared
 * _isShowing flag lets only one native dialog be open at a time. The flag is set when a dialog
 * opens and cleared when its completion event fires. Calls made while a dialog is open are dropped
 * without any callback.
 */
using System;

public static class GUINativeDialog
{
	private static bool _isShowing;

	public static void Show(string title, string message, string yes, string no, Action yesCallback)
	{
		Show(title, message, yes, no, yesCallback, null);
	}

	public static void Show(string title, string message, string yes, string no, Action yesCallback, Action noCallback)
	{
		if (_isShowing)
		{
			return;
		}
		_isShowing = true;
		AndroidDialog dialog = AndroidDialog.Create(title, message, yes, no);
		dialog.ActionComplete += delegate(AndroidDialogResult result)
		{
			_isShowing = false;
			// YES and RATED run the yes callback; NO, REMIND, DECLINED and CLOSED run the no
			// callback.
			switch (result)
			{
				case AndroidDialogResult.YES:
				case AndroidDialogResult.RATED:
					if (yesCallback != null)
					{
						yesCallback();
					}
					break;

				case AndroidDialogResult.NO:
				case AndroidDialogResult.REMIND:
				case AndroidDialogResult.DECLINED:
				case AndroidDialogResult.CLOSED:
					if (noCallback != null)
					{
						noCallback();
					}
					break;
			}
		};
	}

	public static void Show(string title, string message)
	{
		// The cast picks the overload that takes an Action callback.
		Show(title, message, (Action)null);
	}
	
	public static void Show(string title, string message, string ok)
	{
		Show(title, message, ok, null);
	}

	public static void Show(string title, string message, Action callback)
	{
		// The button label comes from the localized OK key, upper-cased.
		Show(title, message, Localization.Get("GENERIC_OK").ToUpper(), callback);
	}

	public static void Show(string title, string message, string ok, Action callback)
	{
		if (_isShowing)
		{
			return;
		}
		_isShowing = true;
		AndroidMessage dialog = AndroidMessage.Create(title, message, ok);
		dialog.OnComplete += delegate()
		{
			// Cleared before the callback runs, so the callback can open another native dialog.
			_isShowing = false;
			if (callback != null)
			{
				callback();
			}
		};
	}
}
