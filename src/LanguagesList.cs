/*
 * Serializable data holders for the language set: LanguagesList is a ScriptableObject asset
 * holding an array of Language records, each with names, an id string and default and enabled
 * flags.
 */
using UnityEngine;

[System.Serializable]
public class LanguageItem
{
	public GKObject Icon;
	public GKObject ActiveIcon;
	public string Name;
	
	public void changeLacale()
	{
	}
}

[System.Serializable]
public class Language 
{
	public string name;
	public string shortName;
	public string guid;
	public bool isDefault = false;
	public bool enabled = true;
}

[System.Serializable]
public class LanguagesList : ScriptableObject
{		
	public Language[] languages;
}
