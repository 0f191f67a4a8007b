/*
 * Reads per-platform constants from a Resources text asset, decrypting it when it is encrypted,
 * and answers lookups for the default platform chosen by PlatformsManager. The asset is a
 * constants root whose child elements are named after platforms, each holding constant elements
 * with shortname and value children. saveAllConstants writes that same shape back, and the static
 * helpers reshape the dictionary for saving. Init must run before GetConstant.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System.IO;

public class ConstantDescr
{
	public string shortName = string.Empty;
	public string value = string.Empty;
}

public class ConstantsManager : Singleton<ConstantsManager>
{
	/// <summary>
	/// The outer key is the platform element name and the inner key is the constant's short name.
	/// </summary>
	private Dictionary<string, Dictionary<string, string>> constants;
	private Platforms defaultPlatform = null;
	
	public override void Init()
	{
		base.Init();
		constants = getAllConstants();
		
		defaultPlatform = PlatformsManager.sharedObject().GetDefaultPlatform();
	}
	
	public string GetConstant(string shortName)
	{
		
		// The platform's name field is matched against the element names from the asset, so the
		// two must be spelled alike. Any miss yields an empty string rather than an exception.
		// Both fields must already be set by Init.
		if (constants.ContainsKey(defaultPlatform.name) == true)
		{
			if (constants[defaultPlatform.name].ContainsKey(shortName) == true)
			{
				return constants[defaultPlatform.name][shortName].Trim();
			}
		}
		
		return string.Empty;
	}
	
	public static Dictionary<string, Dictionary<string, string>> getAllConstants()
	{
		string fileName =  "constants";
		TextAsset constantAsset = (TextAsset)Resources.Load(fileName, typeof(TextAsset));
		string constantText = constantAsset.text;
		// Any exception while decrypting is taken to mean the asset is plain XML, so the raw text
		// is parsed as is.
		try {
			Cryptography cryptography = new Cryptography ();
			cryptography.SetKey ("CONSTANTS_ENCRYPTION_KEY");
			constantText = cryptography.DecryptStringData (constantAsset.text);
		}
		catch
		{
			iOSBinding.instance.LogWarning("constants.xml is not ecrypted");
		}
		
		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.XmlResolver = null;
		xmlDoc.LoadXml(constantText);
		
		Dictionary<string, Dictionary<string, string>> dic = new Dictionary<string, Dictionary<string, string>>();
		
		XmlNode constantsNode = xmlDoc.GetElementsByTagName("constants").Item(0);	
		XmlNodeList constantsNodeList = constantsNode.ChildNodes;
		
		foreach (XmlNode platformNode in constantsNodeList)
		{	
			Dictionary<string, string> curDic = new Dictionary<string, string>();
			// Every child of a platform element counts as a constant, whatever its tag. A
			// duplicate short name within one platform, or a repeated platform element, makes Add
			// throw.
			foreach (XmlNode constantNode in platformNode)
			{
				ConstantDescr descr = new ConstantDescr();
				foreach (XmlNode constantDescr in constantNode)
				{
					if (constantDescr.Name == "shortname")
					{
						descr.shortName = constantDescr.InnerText;
					}
					else if (constantDescr.Name == "value")
					{
						descr.value = constantDescr.InnerText;
					}
				}
				
				curDic.Add(descr.shortName, descr.value);
				
			}
			
			dic.Add(platformNode.Name, curDic);
		}
		
		return dic;
	}
	
	public static void saveAllConstants(Dictionary<string, Dictionary<string, string>> constantsDic, bool encrypt)
	{
		string fullPath = Application.dataPath + "/Resources/constants.xml";
		XmlDocument xmldoc = new XmlDocument();
		XmlElement rootNode = xmldoc.CreateElement("constants");
		xmldoc.AppendChild(rootNode);
		
		foreach (string platform in constantsDic.Keys)
		{
			Dictionary<string, string> constants = constantsDic[platform];
			XmlElement platformNode = xmldoc.CreateElement(platform);
			
			foreach (string shortName in constants.Keys)
			{
				XmlElement constant = xmldoc.CreateElement("constant");
				XmlElement shortnameNode = xmldoc.CreateElement("shortname");
				shortnameNode.InnerText = shortName;
				XmlElement value = xmldoc.CreateElement("value");
				value.InnerText = constants[shortName];
				constant.AppendChild(shortnameNode);
				constant.AppendChild(value);
				platformNode.AppendChild(constant);
			}
			
			rootNode.AppendChild(platformNode);
		}
		// The output is encrypted with the same key the loader uses, so getAllConstants can read
		// either form back.
		if(encrypt){
			// 1. Create instance Cryptography
			Cryptography c = new Cryptography ();
			// 2. Set key
			c.SetKey("CONSTANTS_ENCRYPTION_KEY");
			// 3. Encrypt string, encrypted as string
			string encrypted = c.EncryptStringData(xmldoc.InnerXml);
			StreamWriter stream = new StreamWriter(fullPath);
			stream.Write(encrypted);
			stream.Flush();
			stream.Close();
		}
		else
		{
			xmldoc.Save(fullPath);
		}
	}
	
	/// <summary>
	/// Collects the union of short names across platforms in order of first appearance; platforms
	/// holding {x, y} and {y, z} give [x, y, z].
	/// </summary>
	public static List<string> GetAllShortNames(Dictionary<string, Dictionary<string, string>> constantsDic)
	{
		List<string> shortNames = new List<string>();
		foreach (string platform in constantsDic.Keys)
		{
			foreach (string shortName in constantsDic[platform].Keys)
			{
				if (shortNames.Contains(shortName) == false)
						shortNames.Add(shortName);
			}
		}
		
		return shortNames;
	}
	
	public static Dictionary<string, List<ConstantDescr>> FillDicToSave(Dictionary<string, Dictionary<string, string>> constantsDic, List<string> shortNames)
	{
		Dictionary<string, List<ConstantDescr>> fillData = new Dictionary<string, List<ConstantDescr>>();
		
		foreach (string platform in constantsDic.Keys)
		{
			Dictionary<string, string> shortNameValues = constantsDic[platform];
			
			List<ConstantDescr> listToSave = new List<ConstantDescr>();
			
			// Each platform gets one entry per name, in shortNames order. Continuing the example,
			// the first platform yields x, y and then z with an empty value; the second yields x
			// with an empty value, then y and z.
			foreach (string shortNameInSavedList in shortNames)
			{
				ConstantDescr desrc = new ConstantDescr();
				desrc.shortName = shortNameInSavedList;
				if (shortNameValues.ContainsKey(shortNameInSavedList) == false)
				{
					desrc.value = string.Empty;
				}
				else
				{
					desrc.value = shortNameValues[shortNameInSavedList];
				}
				
				listToSave.Add(desrc);
			}
			
			fillData.Add(platform, listToSave);
		}
		
		return fillData;
	}
}
