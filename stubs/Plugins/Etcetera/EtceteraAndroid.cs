// Stand-in for Prime31's Etcetera Android plug-in: native dialogs are written to the log; the host or a
// test presses a button with EtceteraAndroidManager.pressAlertButton, which raises alertButtonClickedEvent.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class EtceteraAndroid
{
	// The buttons of the alert on screen; empty when none is open.
	public static List<string> alertButtons = new List<string>();

	public static void showAlert(string title, string message, string positiveButton)
	{
		showAlert(title, message, positiveButton, null);
	}

	public static void showAlert(string title, string message, string positiveButton, string negativeButton)
	{
		alertButtons.Clear();
		alertButtons.Add(positiveButton);
		if (negativeButton != null)
			alertButtons.Add(negativeButton);
		Debug.Log("Alert: " + title + " | " + message + " | buttons: " + string.Join(", ", alertButtons.ToArray()));
	}

	public static void showProgressDialog(string title, string message)
	{
		Debug.Log("Progress dialog: " + title + " | " + message);
	}
}

public static class EtceteraAndroidManager
{
	public static event Action<string> alertButtonClickedEvent;

	// Presses a button of the open alert; returns false when no open alert has that button.
	public static bool pressAlertButton(string text)
	{
		if (!EtceteraAndroid.alertButtons.Contains(text))
			return false;
		EtceteraAndroid.alertButtons.Clear();
		Debug.Log("Alert button pressed: " + text);
		if (alertButtonClickedEvent != null)
			alertButtonClickedEvent(text);
		return true;
	}
}
