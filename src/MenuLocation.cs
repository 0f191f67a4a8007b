/*
 * Serializable record pairing a language string with five GKButton references, so Unity can save
 * and edit them together.
 */
using UnityEngine;

[System.Serializable]
public class MenuLocation {
	[SerializeField]
	public string language;
	[SerializeField]
	public GKButton ReadToMe;
	[SerializeField]
	public GKButton AutoPlay;
	[SerializeField]
	public GKButton ReadMySelf;
	[SerializeField]
	public GKButton Policy;
	[SerializeField]
	public GKButton Restore;
}
