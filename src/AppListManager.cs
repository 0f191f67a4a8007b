/*
 * Keeps the list of promoted apps: it loads a cached copy from a binary file in the caches
 * directory, then refreshes it from the Parse "AppList" class. Init reads the cache, sorts it by
 * app_index, indexes it by objectId and picks currentApp as the first app that is neither
 * installed nor flagged in prefs. It then starts LoadFromParse, which adds new uninstalled apps to
 * the same dictionary and overwrites the cache with the fresh, sorted list. For the "en" language
 * nothing is loaded or fetched.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Parse;

public class AppDescr
{
	public string objectId;
	public int app_index;
	public string app_name;
	public string package_name;
	public string app_url;
	public int install_bonus;
	public bool isInstalled;
	public string normal_url;
	public string hover_url;
	public string normal_fileName;
	public string hover_fileName;

	/// <summary>
	/// True only when both files exist; File.Exists returns false for a null path, and neither
	/// loader sets these names.
	/// </summary>
	public bool isPagesDownloaded()
	{
		if(File.Exists(normal_fileName) && File.Exists(hover_fileName))
			return true;
		else
			return false;
	}

	/// <summary>
	/// The keys match the field names; DeSerializeAppList reads back only objectId, app_index,
	/// app_name, package_name, app_url and install_bonus.
	/// </summary>
	public Hashtable GetHashTable()
	{
		Hashtable hash = new Hashtable();
		hash["objectId"] = objectId;
		hash["app_index"] = app_index;
		hash["app_name"] = app_name;
		hash["package_name"] = package_name;
		hash["app_url"] = app_url;
		hash["install_bonus"] = install_bonus;
		hash["isInstalled"] = isInstalled;
		hash["normal_url"] = normal_url;
		hash["hover_url"] = hover_url;
		hash["normal_fileName"] = normal_fileName;
		hash["hover_fileName"] = hover_fileName;
		return hash;
	}
}

public class AppDescrComparer : IComparer
{
	#region IComparer Members
	
	/// <summary>
	/// Ascending by app_index: indexes 3 and 1 give a positive result, so index 1 sorts first.
	/// Throws ArgumentException for any non-AppDescr element.
	/// </summary>
	public int Compare(object a, object b) 
	{ 
		AppDescr x, y; 
		if(a is AppDescr) x = a as AppDescr; 
		else throw new ArgumentException("Object is not of type AppDescr."); 
		if(b is AppDescr) y = b as AppDescr; 
		else throw new ArgumentException("Object is not of type AppDescr."); 
		return x.app_index.CompareTo(y.app_index); 
	} 
	
	#endregion
}

public class AppListManager : Singleton<AppListManager> 
{
	/// <summary>
	/// Keyed by objectId; holds every cached entry plus Parse entries that were not yet installed
	/// when fetched.
	/// </summary>
	private Dictionary<string,AppDescr> appDic = new Dictionary<string, AppDescr>();

	/// <summary>
	/// Filled only from the cache file in Init; LoadFromParse writes its list to disk and leaves
	/// this one unchanged.
	/// </summary>
	private ArrayList appList = new ArrayList();

	/// <summary>
	/// Set at most once per session, to the first qualifying app; it is never reset.
	/// </summary>
	private AppDescr currentApp;

	public AppDescr CurrentApp
	{
		get
		{
			return currentApp;
		}
	}

	protected LanguagesManager manager;

	private string filePath = string.Empty;

	public override void Init() 
	{
		base.Init();

		//Load From Serialized
		//Load From Parse

		manager = LanguagesManager.sharedObject();
		// Returning here leaves the list, dictionary and currentApp empty and starts no Parse
		// fetch.
		if(manager.currentLanguage == "en")
			return;

		filePath = Singleton<iOSBinding>.instance.GetCachesDirectory() + "/Parse.applist";

		if(File.Exists(filePath))
		{
			appList = DeSerializeAppList(filePath);
			// Sorting first makes the currentApp choice below follow app_index order.
			appList.Sort(new AppDescrComparer());
		}

		foreach(AppDescr app in appList)
		{
			// Dictionary.Add throws on a repeated key, so objectIds in the cache must be unique.
			appDic.Add(app.objectId, app);

			// An app qualifies when it is not installed and has no "installed_<package>" pref key;
			// for example, if index 1 is installed and index 2 is not, index 2 becomes current.
			if(currentApp == null 
				&& !CustomFunctions.IsAppInstalled(app.package_name)
				&& !Singleton<BookStorePrefs>.instance.HasKey("installed_" + app.package_name))
			{
				currentApp = app;
			}
		}

		StartCoroutine(LoadFromParse());
	}

	public void SerializeApplist(string filename, ArrayList appListToSerialize)
	{
		ArrayList tempAppList = new ArrayList();

		foreach (AppDescr appDescr in appListToSerialize) 
		{
			tempAppList.Add(appDescr.GetHashTable());
		}

		byte[] bytes = BinMsg.Encode(tempAppList);

		File.WriteAllBytes(filename, bytes);
	}

	public ArrayList DeSerializeAppList(string filename)
	{
		// ReadAllBytes throws on a missing file; Init checks File.Exists before calling.
		byte[] bytes = System.IO.File.ReadAllBytes(filename);

		ArrayList arrayList = BinMsg.Decode(bytes) as ArrayList;

		ArrayList appList = new ArrayList();

		// A missing key falls back to an empty string or 0; the URL, file-name and isInstalled
		// fields keep their defaults.
		foreach(Hashtable hash in arrayList)
		{
			AppDescr newAppDescr = new AppDescr();

			newAppDescr.objectId = hash.Get("objectId", string.Empty);
			newAppDescr.app_index = hash.Get("app_index", 0);
			newAppDescr.app_name = hash.Get("app_name", string.Empty);
			newAppDescr.package_name = hash.Get("package_name", string.Empty);
			newAppDescr.app_url = hash.Get("app_url", string.Empty);
			newAppDescr.install_bonus = hash.Get("install_bonus", 0);

			appList.Add(newAppDescr);
		}

		return appList;
	}

	/// <summary>
	/// Blocks overlapping fetches; it is cleared on a failed query and at the end of a successful
	/// one.
	/// </summary>
	bool isReceiving = false;

	IEnumerator LoadFromParse()
	{
		if(isReceiving)
			yield break;
		isReceiving = true;

		if(!Singleton<iOSBinding>.instance.hasInternetConnection())
			yield return null;

		ParseQuery<ParseObject> query = ParseObject.GetQuery("AppList").Limit(1000);
		var queryTask = query.FindAsync();

		// Polling once per frame keeps the code after the query on Unity's main thread.
		while(!queryTask.IsCompleted)
			yield return null;

		// On failure the cache file and the dictionary stay as they were.
		if(queryTask.IsCanceled || queryTask.IsFaulted)
		{
			isReceiving = false;
			yield break;
		}

		IEnumerable<ParseObject> parsedAppList = queryTask.Result;

		ArrayList newAppList = new ArrayList();
		foreach(ParseObject app in parsedAppList) 
		{
			AppDescr newAppDescr = new AppDescr();

			newAppDescr.objectId = app.ObjectId;
			newAppDescr.app_index = app.Get<int>("app_index");
			newAppDescr.app_name = app.Get<string>("app_name");
			newAppDescr.package_name = app.Get<string>("package_name");
			newAppDescr.app_url = app.Get<string>("app_url");
			newAppDescr.install_bonus = app.Get<int>("install_bonus");

			newAppList.Add(newAppDescr);

			// Results come in server order, so a currentApp set here is the first qualifying app
			// in that order, not by app_index.
			if(!appDic.ContainsKey(newAppDescr.objectId)
				&& !CustomFunctions.IsAppInstalled(newAppDescr.package_name)
				&& !Singleton<BookStorePrefs>.instance.HasKey("installed_" + newAppDescr.package_name))
			{
				appDic.Add(newAppDescr.objectId, newAppDescr);

				if(currentApp == null)
				{
					currentApp = newAppDescr;
				}
			}
		}

		newAppList.Sort(new AppDescrComparer());

		// The saved list includes installed apps; Init does the filtering when it loads.
		SerializeApplist(filePath, newAppList);

		isReceiving = false;
	}
}
