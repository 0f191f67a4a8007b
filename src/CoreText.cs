/*
 * Loads localized strings from the XML resource named "text" into a list of dictionaries, one per
 * text element, each keyed by its child element names. Entries are then looked up by their
 * shortName child, either in the current language or in a given locale. The list is filled only by
 * sharedObject, on its first call, so lookups should go through that shared instance. saveAllTexts
 * does the reverse and writes one text element per dictionary into Resources/text.xml.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;

public class CoreText
{
	List< Dictionary<string, string> > textList;
	static CoreText sharedObj;
	
	/// <summary>
	/// Shared Data Access Object
	/// </summary>
	public static CoreText sharedObject()
	{
		if (sharedObj == null)
		{
			sharedObj = new CoreText();
			sharedObj.textList = getAllTexts();
		}
		return sharedObj;
	}
	
	/// <summary>
	/// Задает текст в соответствии с языковыми настройками
	/// </summary>
	public string getCurrentLocale(string shortName)
	{
		LanguagesManager lm = LanguagesManager.sharedObject();
		foreach (Dictionary<string, string> i in textList)
		{
			// An entry with no shortName child throws KeyNotFoundException here. The first
			// matching entry wins, and a shortName that is not found gives an empty string.
			if (i["shortName"] == shortName)
			{
				// Throws KeyNotFoundException when the matched entry has no element for the
				// current language.
				return i[lm.currentLanguage];
				
			}
		}
		return string.Empty;
	}
	
	
	public string getTextWithLocale( string shortName, string locale )
	{
		foreach (Dictionary<string, string> i in textList)
		{
			if (i["shortName"] == shortName)
			{
				return i[locale];
			}
		}
		return string.Empty;
	}
	
	
	public static List<Dictionary<string, string>> getAllTexts()
	{
		List<Dictionary<string, string>> texts = new List<Dictionary<string, string>>();
		
		// Resources.Load takes the name without its extension, so this reads the same text.xml
		// that saveAllTexts writes.
		TextAsset resText = (TextAsset)Resources.Load("text", typeof(TextAsset));
		
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.LoadXml( resText.text );
		
		XmlNodeList xmlTextList = xmlDoc.GetElementsByTagName( "text" );
		foreach ( XmlNode node in xmlTextList )
		{
			XmlNodeList nodes = node.ChildNodes;
			
			Dictionary<string, string> thisText = new Dictionary<string, string>();
			
			foreach ( XmlNode child in nodes )
			{
				// Each key is the child's XmlNode.Name, such as shortName or a language tag. Add
				// throws ArgumentException if a text element repeats a child name.
				thisText.Add( child.Name, child.InnerText );
			}
			
			texts.Add(thisText);
		}
		
		return texts;
	}
	
	public static void saveAllTexts ( List<Dictionary<string, string>> textList, List<string> languages )
	{
		// Application.dataPath is the Assets folder in the editor, so this path exists only in a
		// project layout.
		string filePath = Application.dataPath + "/Resources/text.xml";
		
		XmlDocument xmlDoc = new XmlDocument();
		
		XmlElement texts = xmlDoc.CreateElement ("texts");
		xmlDoc.AppendChild ( texts );
		
		for ( int i = 0; i < textList.Count; i++)
		{
			Dictionary<string, string> text = textList[i];
			
			XmlElement thisText = xmlDoc.CreateElement ( "text" );
			
			// Dictionaries without shortName are skipped entirely. Only the keys named in
			// languages are written, so any other keys are dropped from the file.
			if (!text.ContainsKey("shortName"))
				continue;
			
			XmlElement name = xmlDoc.CreateElement ( "shortName" );
			name.InnerText = text["shortName"];
			thisText.AppendChild ( name );
			
			for (int j = 0; j < languages.Count; j++)
			{
				if (!text.ContainsKey (languages[j]))
					continue;
				
				XmlElement lang = xmlDoc.CreateElement ( languages[j] );
				lang.InnerText = text[languages[j]];
				
				thisText.AppendChild ( lang );
			}
			
			texts.AppendChild ( thisText );
		}
		
		xmlDoc.Save(filePath);
	}
} // end of class: CoreText
