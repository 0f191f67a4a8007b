/*
 * Loads platform descriptions from platforms.xml and writes them back; each description holds
 * store and bundle settings and a list of in-app products. PlatformsManager is a lazily created
 * shared instance. getPlatformsList parses the XML on its first call and caches the result, and
 * the ID list, the name list and the default-platform lookup all read that cache. savePlatforms
 * emits the same element names the parser reads.
 */
using UnityEngine;
using System.Xml;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Describes one platform entry; any field whose element is missing from the XML keeps the default
/// shown here.
/// </summary>
public class Platforms
{
	public string name;
	public string id;
	public bool isDefault;
	public string buyAllInAppID = string.Empty;
	public int buyAllInAppPrice;
	public float buyAllInAppUSDPrice;
	public string rateUsUrl = string.Empty;
	public string appName = string.Empty;
	public string bundleID = string.Empty;
	public string bundleVersion = "1.0.0";
	public string zipBundlesPath = "http://bundles.example/";
	public string zipBundlesLocalPath = "http://10.7.7.7/Unity/";
	public List<InAppDescr> inAppList = new List<InAppDescr>();
	public string currency = string.Empty;
}

/// <summary>
/// Describes one in-app product of a platform, filled from an inApp element.
/// </summary>
public class InAppDescr
{
	public string id = string.Empty;
	public int cost;
	public bool isBest;
	public bool isPopular;
	public bool isForOffer;
	public string buttonNormal = string.Empty;
	public string buttonHover = string.Empty;
	public float price;
	public float usdPrice;
	public int abTestIndex = 0;
	public string abTestConversionEvent;
}

public class PlatformsManager
{
	/// <summary>
	/// Created on the first sharedObject call and then kept for the life of the process.
	/// </summary>
	private static PlatformsManager sharedObj;
	/// <summary>
	/// Null until the first getPlatformsList call; after that it holds the parsed list, and every
	/// later caller gets the same object.
	/// </summary>
	private List<Platforms> pls;
	private static string fileName = "platforms.xml";


	public static PlatformsManager sharedObject()
	{
		if (sharedObj == null)
			sharedObj = new PlatformsManager();
		return sharedObj;
	}

	public List<string> getPlatformIDsList()
	{
		// IDs come back in file order, one per platform, and are null for any platform that had no
		// id element.
		List<Platforms> platforms = getPlatformsList();
		List<string> res = new List<string>();
		for (int i=0; i<platforms.Count; i++)
		{
			res.Add(platforms[i].id);
		}

		return res;
	}

	public List<string> getPlatformNamesList()
	{
		// Names come in the same order as the IDs list, so index i in both lists refers to the
		// same platform.
		List<Platforms> platforms = getPlatformsList();
		List<string> res = new List<string>();
		for (int i=0; i<platforms.Count; i++)
		{
			res.Add(platforms[i].name);
		}
		
		return res;
	}
	
	public List<Platforms> getPlatformsList()
	{
		if (pls == null)
		{
			List<Platforms> resList = new List<Platforms>();
		
			string fullPath;

			// On iPhone the XML sits under the app's Raw folder. Elsewhere the streaming assets
			// path is used, which on Android is a URL inside the package rather than a plain file
			// path.
			if(Application.platform == RuntimePlatform.IPhonePlayer)
				fullPath = System.IO.Path.Combine(Application.dataPath + "/Raw/" ,fileName);
			else
				fullPath = System.IO.Path.Combine(Application.streamingAssetsPath ,fileName);

			string result = string.Empty;
			
			if (fullPath.Contains("://"))
			{
				iOSBinding.instance.Log("getPlatformsList Android started");
				WWW www = new WWW(fullPath);
				while (!www.isDone)
				{
					
				}
				
				if(string.IsNullOrEmpty(www.error))
				{
					result = www.text;
				}
				else
				{
					// On error the failure is only logged, result is left unset, and parsing still
					// follows.
					iOSBinding.instance.Log ("ERROR: the XML file named " + fileName + " doesn't exist in the StreamingAssets Folder, please copy it there.");
				}
			}
			else
			{
				StreamReader sr = new StreamReader(fullPath); 
				result = sr.ReadToEnd(); 
				sr.Close();
			}
			
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml(result);
			
			XmlNode platformsNode = xmlDoc.GetElementsByTagName("platforms").Item(0);	
			XmlNodeList platformsNodeList = platformsNode.ChildNodes;
			
			// Every child of the platforms root becomes a Platforms entry, whatever its tag.
			// Detail elements with other names are ignored, and the parser does not depend on
			// element order.
			foreach (XmlNode platformNode in platformsNodeList)
			{
				Platforms platform = new Platforms();
				foreach (XmlNode platformDetail in platformNode)
				{
					if (platformDetail.Name == "name")
					{
						platform.name = platformDetail.InnerText;
					}
					else if (platformDetail.Name == "id")
					{
						platform.id = platformDetail.InnerText;
					}
					else if (platformDetail.Name == "buyAllInAppID")
					{
						platform.buyAllInAppID = platformDetail.InnerText;
					}
					else if (platformDetail.Name == "rateUsUrl")
					{
						platform.rateUsUrl = platformDetail.InnerText;
					}
					else if (platformDetail.Name == "buyAllInAppPrice")
					{
						// int.Parse and float.Parse throw on text that is not a number and follow
						// the current culture. They therefore read back what the ToString calls in
						// savePlatforms write when both run under the same culture.
						platform.buyAllInAppPrice = int.Parse(platformDetail.InnerText);
					}
					else if (platformDetail.Name == "buyAllInAppUSDPrice")
					{
						platform.buyAllInAppUSDPrice = float.Parse(platformDetail.InnerText);
					}
					else if (platformDetail.Name == "isDefault")
					{
						// Only the exact text True sets the flag, and savePlatforms writes True or
						// False. The inApp flags below use bool.Parse instead, which also accepts
						// other casing.
						if (platformDetail.InnerText == "True")
							platform.isDefault = true;
						else
							platform.isDefault = false;
					}
					else if (platformDetail.Name == "bundleID")
					{
						platform.bundleID = platformDetail.InnerText;
					}
					else if (platformDetail.Name == "bundleVersion")
					{
						platform.bundleVersion = platformDetail.InnerText;
					}
					else if (platformDetail.Name == "appName")
					{
						platform.appName = platformDetail.InnerText;
					}
					else if (platformDetail.Name == "zipBundlesPath")
					{
						platform.zipBundlesPath = platformDetail.InnerText;
					}
					else if (platformDetail.Name == "zipBundlesLocalPath")
					{
						platform.zipBundlesLocalPath = platformDetail.InnerText;
					}
					else if (platformDetail.Name == "currency")
					{
						platform.currency = platformDetail.InnerText;
					}
					else if (platformDetail.Name == "inAppList")
					{
						XmlNodeList inAppLists = platformDetail.ChildNodes;
						foreach (XmlNode inAppNode in inAppLists)
						{
							// Only inApp children are read, and each one becomes one InAppDescr
							// appended in file order.
							if (inAppNode.Name == "inApp")
							{
								InAppDescr desc = new InAppDescr();
								XmlNodeList inAppDescr = inAppNode.ChildNodes;
								foreach (XmlNode descNode in inAppDescr)
								{
									if (descNode.Name == "id")
										desc.id = descNode.InnerText;
									else if (descNode.Name == "cost")
										desc.cost = int.Parse(descNode.InnerText);
									else if (descNode.Name == "isBest")
										desc.isBest = bool.Parse(descNode.InnerText);
									else if (descNode.Name == "isPopular")
										desc.isPopular = bool.Parse(descNode.InnerText);
									else if (descNode.Name == "buttonNormal")
										desc.buttonNormal = descNode.InnerText;
									else if (descNode.Name == "buttonHover")
										desc.buttonHover = descNode.InnerText;
									else if (descNode.Name == "price")
										desc.price = float.Parse(descNode.InnerText);
									else if (descNode.Name == "usdPrice")
										desc.usdPrice = float.Parse(descNode.InnerText);
									else if (descNode.Name == "abTestIndex")
										desc.abTestIndex = int.Parse(descNode.InnerText);
									else if (descNode.Name == "abTestConversionEvent")
										desc.abTestConversionEvent = descNode.InnerText;
								}
								
								platform.inAppList.Add(desc);
							}
							
						}
					}
				}
			
				resList.Add(platform);
			}

			// The cache is filled once. Later changes to the XML, including those made by
			// savePlatforms, are not reread by this instance.
			pls = resList;
			return resList;
		}
		return pls;
	}
	
	public void savePlatforms (List<Platforms> devices)
	{
		// Writes under the streaming assets folder on every runtime platform, while the read path
		// switches to the Raw folder on iPhone.
		string fullPath = System.IO.Path.Combine(Application.streamingAssetsPath, fileName);

		XmlDocument xmldoc = new XmlDocument();
		XmlElement rootNode = xmldoc.CreateElement("platforms");
		xmldoc.AppendChild(rootNode);
		
		
		for(int i = 0; i < devices.Count; i++)
		{
			Platforms platform = devices[i];
			// The platform element is appended before the name check, so an entry with an empty
			// name still leaves an empty platform element. Reading that element back gives a
			// Platforms with all defaults and a null name.
			XmlElement deviceNode = xmldoc.CreateElement("platform");
			rootNode.AppendChild(deviceNode);
			
			if (platform.name == string.Empty)
				continue;
			
			XmlElement codeNode = xmldoc.CreateElement("id");
			codeNode.InnerText = platform.id;
			deviceNode.AppendChild(codeNode);
			
			XmlElement descrNode = xmldoc.CreateElement("name");
			descrNode.InnerText = platform.name;
			deviceNode.AppendChild(descrNode);

			XmlElement buyAllInAppIDNode = xmldoc.CreateElement("buyAllInAppID");
			buyAllInAppIDNode.InnerText = platform.buyAllInAppID;
			deviceNode.AppendChild(buyAllInAppIDNode);

			XmlElement rateUsNode = xmldoc.CreateElement("rateUsUrl");
			rateUsNode.InnerText = platform.rateUsUrl;
			deviceNode.AppendChild(rateUsNode);
			
			XmlElement buyAllInAppPNode = xmldoc.CreateElement("buyAllInAppPrice");
			buyAllInAppPNode.InnerText = platform.buyAllInAppPrice.ToString();
			deviceNode.AppendChild(buyAllInAppPNode);

			XmlElement buyAllInAppUSDPNode = xmldoc.CreateElement("buyAllInAppUSDPrice");
			buyAllInAppUSDPNode.InnerText = platform.buyAllInAppUSDPrice.ToString();
			deviceNode.AppendChild(buyAllInAppUSDPNode);

			XmlElement bundleIDNode = xmldoc.CreateElement("bundleID");
			bundleIDNode.InnerText = platform.bundleID;
			deviceNode.AppendChild(bundleIDNode);
			
			XmlElement bundleVersionNode = xmldoc.CreateElement("bundleVersion");
			bundleVersionNode.InnerText = platform.bundleVersion;
			deviceNode.AppendChild(bundleVersionNode);
			
			XmlElement appNameNode = xmldoc.CreateElement("appName");
			appNameNode.InnerText = platform.appName;
			deviceNode.AppendChild(appNameNode);
			
			XmlElement zipBundlesPathNode = xmldoc.CreateElement("zipBundlesPath");
			zipBundlesPathNode.InnerText = platform.zipBundlesPath;
			deviceNode.AppendChild(zipBundlesPathNode);
			
			XmlElement zipBundlesLocalPathNode = xmldoc.CreateElement("zipBundlesLocalPath");
			zipBundlesLocalPathNode.InnerText = platform.zipBundlesLocalPath;
			deviceNode.AppendChild(zipBundlesLocalPathNode);
			
			XmlElement currencyNode = xmldoc.CreateElement("currency");
			currencyNode.InnerText = platform.currency;
			deviceNode.AppendChild(currencyNode);
			
			// The inAppList element is written only when there are products; when it is absent,
			// the loader leaves the list empty.
			if (platform.inAppList.Count > 0)
			{
				XmlElement inAppList = xmldoc.CreateElement("inAppList");
				foreach (InAppDescr inAppDescr in platform.inAppList)
				{
					XmlElement inAppNode = xmldoc.CreateElement("inApp");
					
					
					XmlElement inAppIDNode = xmldoc.CreateElement("id");
					inAppIDNode.InnerText = inAppDescr.id;
					
					XmlElement inAppCostNode = xmldoc.CreateElement("cost");
					inAppCostNode.InnerText = inAppDescr.cost.ToString();
					
					XmlElement inAppIsBestNode = xmldoc.CreateElement("isBest");
					inAppIsBestNode.InnerText = inAppDescr.isBest.ToString();
					
					XmlElement inAppIsPopularNode = xmldoc.CreateElement("isPopular");
					inAppIsPopularNode.InnerText = inAppDescr.isPopular.ToString();
					
					XmlElement inAppButtonNormalNode = xmldoc.CreateElement("buttonNormal");
					inAppButtonNormalNode.InnerText = inAppDescr.buttonNormal;

					XmlElement inAppButtonHoverNode = xmldoc.CreateElement("buttonHover");
					inAppButtonHoverNode.InnerText = inAppDescr.buttonHover;
					
					XmlElement inAppPrice = xmldoc.CreateElement("price");
					inAppPrice.InnerText = inAppDescr.price.ToString();

					XmlElement inAppUSDPrice = xmldoc.CreateElement("usdPrice");
					inAppUSDPrice.InnerText = inAppDescr.usdPrice.ToString();

					XmlElement inAppabTestIndex = xmldoc.CreateElement("abTestIndex");
					inAppabTestIndex.InnerText = inAppDescr.abTestIndex.ToString();

					XmlElement bAbTestConversionEvent = xmldoc.CreateElement("abTestConversionEvent");
					bAbTestConversionEvent.InnerText = inAppDescr.abTestConversionEvent;
					
					// Children are appended in a fixed order, but the parser matches them by name,
					// so the order only affects the layout of the XML.
					inAppNode.AppendChild(inAppIDNode);
					inAppNode.AppendChild(inAppCostNode);
					inAppNode.AppendChild(inAppIsBestNode);
					inAppNode.AppendChild(inAppIsPopularNode);
					inAppNode.AppendChild(inAppButtonNormalNode);
					inAppNode.AppendChild(inAppButtonHoverNode);
					inAppNode.AppendChild(inAppPrice);
					inAppNode.AppendChild(inAppUSDPrice);
					inAppNode.AppendChild(inAppabTestIndex);
					inAppNode.AppendChild(bAbTestConversionEvent);
					
					inAppList.AppendChild(inAppNode);
				}
				
				deviceNode.AppendChild(inAppList);
			}

			// isDefault is written last, as True or False, which is the exact text the loader
			// checks.
			XmlElement isDefaultNode = xmldoc.CreateElement("isDefault");
			if (platform.isDefault)
				isDefaultNode.InnerText = "True";
			else
				isDefaultNode.InnerText = "False";
			deviceNode.AppendChild(isDefaultNode);
		}
		
		xmldoc.Save(fullPath);
	}

	/// <summary>
	/// Returns the first platform flagged as default, in file order, or null when none is flagged.
	/// If two entries are flagged, the second is never returned.
	/// </summary>
	public Platforms GetDefaultPlatform()
	{
		List<Platforms> platforms = getPlatformsList();
		if (platforms != null)
		{
			foreach (Platforms platform in platforms)
			{
				if (platform.isDefault)
					return platform;
			}
		}
		return null;
	}

}
