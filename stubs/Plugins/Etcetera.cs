// Stand-in for the Android Etcetera plugin's alerts (EtceteraAndroid, EtceteraAndroidManager), written from the game's calls.
// showAlert records the alert; the host presses one of its buttons with PressAlertButton.
// Engine.Reset clears what they hold (accounts, records, event handlers), as a new run of the app would.
using System;
using UnityEngine;

public static class EtceteraAndroid
{
	public class Alert
	{
		public string title;

		public string message;

		public string[] buttons;
	}

	// The alert on screen, null when none.
	public static Alert alert;

	static EtceteraAndroid() { Engine.Resetting += () => alert = null; }

	public static void showAlert(string title, string message, string positiveButton, string negativeButton)
	{
		alert = new Alert { title = title, message = message, buttons = new string[] { positiveButton, negativeButton } };
	}

	// Host side: presses the shown alert's button with this text; false when no such button is on screen.
	public static bool PressAlertButton(string buttonText)
	{
		if (alert == null || Array.IndexOf(alert.buttons, buttonText) < 0)
		{
			return false;
		}
		alert = null;
		EtceteraAndroidManager.RaiseAlertButtonClicked(buttonText);
		return true;
	}
}

public static class EtceteraAndroidManager
{
	public static event Action<string> alertButtonClickedEvent;

	static EtceteraAndroidManager() { Engine.Resetting += () => alertButtonClickedEvent = null; }

	internal static void RaiseAlertButtonClicked(string buttonText) { alertButtonClickedEvent?.Invoke(buttonText); }
}
