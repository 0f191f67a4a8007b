/*
 * A serializable record that pairs a tab kind with its toggle button and content object.
 */
using UnityEngine;

[System.Serializable]
public class AlertKioskTab
{
	public AlertKioskTabType type;
	public UIToggle toggleButton;
	public GameObject content;
}
