/*
 * Keeps one shared list of languages, read from a languages.xml file in the caches directory, and
 * tracks which one is current. On first use, or whenever the list is empty, the file is copied
 * there from the bundled data if it is absent, parsed into Language entries, and the entry flagged
 * isDefault becomes the current language. The lookups scan the list in file order.
 * setCurrentLanguage moves the isDefault flag and rewrites the whole file, so the choice is picked
 * up by the next load.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Security.Cryptography;


public class LanguagesManager
{
	/// <summary>
	/// One entry per language element; a field whose child element is missing keeps its default
	/// (null strings, isDefault false, enabled true).
	/// </summary>
	public class Language
	{
		public string name;
		public string shortName;
		public bool isDefault;
		public bool enabled = true;	
	}
	
	static private LanguagesManager sharedObj;
	
	public string currentLanguage
	{
		get
		{
			currentLanguage_ = "en";
			return currentLanguage_;
		}
	}
	
	private string currentLanguage_ = string.Empty;
	
	/// <summary>
	/// Languages in file order; null until initialize runs, and an empty list makes sharedObject
	/// load the file again.
	/// </summary>
	private	List<Language> lll;
	
	/// <summary>
	/// If the file yields no language elements, the list stays empty and every call rereads the
	/// file.
	/// </summary>
	static public LanguagesManager sharedObject ()
	{
		if(sharedObj == null)
		{
			sharedObj = new LanguagesManager();
		}
		
		if(sharedObj.lll == null || sharedObj.lll.Count == 0)
			sharedObj.initialize();
		
		return sharedObj;
	}
	
	public void initialize()
	{
		// Must run before the read below, because StreamReader throws FileNotFoundException when
		// the cached file does not exist.
		copyFileIfNeeded();
	
		lll = new List<Language>();
		string fileName = "languages.xml";
		string filePath = Path.Combine(iOSBinding.instance.GetCachesDirectory(), fileName);
		StreamReader sr = new StreamReader(filePath);
		string fileStr = sr.ReadToEnd();
		sr.Close();
		
        XmlDocument doc = new XmlDocument();
		// With a null resolver, no external DTDs or entities are fetched while the text is parsed.
		doc.XmlResolver = null;
		doc.LoadXml(fileStr);
		XmlNodeList list = doc.GetElementsByTagName("language");
		
		foreach (XmlNode nodeLang in list)
		{
			XmlNodeList childs = nodeLang.ChildNodes;
			Language lang = new Language();
			foreach (XmlNode nn in childs)
			{
				if (nn.Name == "shortName")
				{
					lang.shortName = nn.InnerText;
				}
				if (nn.Name == "name")
				{
					lang.name = nn.InnerText;
				}
				if (nn.Name == "isDefault")
				{
					// bool.Parse accepts "True" or "false" in any case and throws FormatException
					// otherwise; saveLanguagesToXml writes bool.ToString() values, so the saved
					// file parses back.
					lang.isDefault = bool.Parse(nn.InnerText);
				}
				if (nn.Name == "enabled")
				{
					lang.enabled = bool.Parse(nn.InnerText);
				}
			}
			
			lll.Add(lang);
		}
		
		// The loop keeps overwriting, so when several entries are flagged the last one wins; when
		// none is flagged, currentLanguage_ keeps its earlier value.
		foreach(Language l in lll)
		{
			if(l.isDefault)
				currentLanguage_ = l.shortName;
		}
	}
	
	/// <summary>
	/// Uses the same enabled filter and order as getAllLanguagesFullName, so index i in both lists
	/// refers to the same language.
	/// </summary>
	public List<string> getAllLanguages()
	{
		List<string> arr = new List<string>();
		for(int i = 0; i < lll.Count; i++)
		{
			if(lll[i].enabled)
				arr.Add(lll[i].shortName);	
		}
		
		return arr;
	}
	
	public List<string> getAllLanguagesFullName()
	{
		List<string> arr = new List<string>();
		for(int i = 0; i < lll.Count; i++)
		{
			if(lll[i].enabled)
				arr.Add(lll[i].name);	
		}
		
		return arr;
	}
	
	/// <summary>
	/// Also matches disabled entries; returns the first matching name, or an empty string when
	/// nothing matches.
	/// </summary>
	public string getFullNameToLanguage(string l)
	{
		for(int i = 0; i < lll.Count; i++)
		{
			if(lll[i].shortName == l)
				return lll[i].name;
		}
		
		return string.Empty;
	}	
	
	/// <summary>
	/// Every entry with a matching shortName is flagged. With no match, all flags are cleared and
	/// currentLanguage_ is unchanged, but the file is still saved.
	/// </summary>
	public void setCurrentLanguage(string shortName)
	{
		for(int i = 0; i < lll.Count; i++)
		{
			if(lll[i].shortName == shortName)
			{
				currentLanguage_ = shortName;
				lll[i].isDefault = true;
			}
			else
			{
				lll[i].isDefault = false;
			}
		}
		
		saveLanguagesToXml();
	}
	
	/// <summary>
	/// Rebuilds the document from the in-memory list and overwrites the cached file. initialize
	/// matches child elements by name, so their order here does not matter.
	/// </summary>
	void saveLanguagesToXml()
	{
		string fileName = "languages.xml";
		string filePath = Path.Combine(iOSBinding.instance.GetCachesDirectory(), fileName);
		iOSBinding.instance.Log("Lang file path:"+filePath);
		
		XmlDocument Doc = new XmlDocument();
		XmlElement Root = Doc.DocumentElement;
		Root = Doc.CreateElement("languages");
		Doc.AppendChild(Root);
		for (int cnt = 0; cnt < lll.Count; cnt++)
		{
			XmlElement LangNode = Doc.CreateElement("language");
			XmlElement name = Doc.CreateElement("name");
			name.InnerText = lll[cnt].name;
			
			XmlElement short_name = Doc.CreateElement("shortName");
			short_name.InnerText = lll[cnt].shortName;
			
			XmlElement enabled = Doc.CreateElement("enabled");
			enabled.InnerText = lll[cnt].enabled.ToString();
			
			XmlElement is_default = Doc.CreateElement("isDefault");
			is_default.InnerText = lll[cnt].isDefault.ToString();
			
			LangNode.AppendChild(name);
			LangNode.AppendChild(short_name);
			LangNode.AppendChild(enabled);
			LangNode.AppendChild(is_default);
			Root.AppendChild(LangNode);
		}
		
		Doc.Save(filePath);
		
	}
	
	/// <summary>
	/// Copies only when the cached file is missing, so the state saved by saveLanguagesToXml
	/// survives restarts. On iOS the source is dataPath/Raw; on other platforms it is the streaming
	/// assets folder.
	/// </summary>
	void copyFileIfNeeded()
	{
		string fileName = "languages.xml";
		string filePath = Path.Combine(iOSBinding.instance.GetCachesDirectory(), fileName);
		
		if (!File.Exists(filePath))
		{
			string fromPath;
			if (Application.platform == RuntimePlatform.IPhonePlayer)
			{
				fromPath = Path.Combine(Application.dataPath+"/Raw/", fileName);
			}
			else
			{
				fromPath = Path.Combine(Application.streamingAssetsPath, fileName);
			}
			// A source path with a URL scheme cannot be read with File APIs, so it is fetched
			// through WWW instead.
			if (fromPath.Contains("://"))
			{
				WWW www = new WWW(fromPath);
				while (!www.isDone);
				// On a download error nothing is written, and the read in initialize then finds no
				// file.
				if (string.IsNullOrEmpty(www.error))
				{
					File.WriteAllBytes(filePath, www.bytes);
				}
			}
			else
			{
				if (File.Exists(fromPath))
				{
					File.Copy(fromPath, filePath, true);
				}
				else
				{
					iOSBinding.instance.Log("ERROR: the file Languages named " + fileName  +
	                                " doesn't exist in the StreamingAssets Folder, please copy it there.");
				}
			}
		}
		
	}

}
