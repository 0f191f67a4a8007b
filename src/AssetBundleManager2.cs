/*
 * Loads assets from per-language .unity3d bundle files in the caches directory and counts
 * references, so a bundle is unloaded only when its last handed-out asset is released. Three
 * dictionaries share this state: asset to bundle, file path to bundle, and bundle to the number of
 * GetResource calls. GetResource raises the count and unloadAsset lowers it. A separate list
 * applies the same counting to objects loaded through Resources. Initialize creates all the
 * containers and must run before any other call; Init runs it except in the editor outside play
 * mode.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AssetBundleManager2 : Singleton<AssetBundleManager2>
{	
	private string persPath;
	private Dictionary<object, AssetBundle> assetsContainer;
	private Dictionary<string, AssetBundle> assetBundlesContainer;
	/// <summary>
	/// Counts GetResource calls per bundle, not distinct assets, so each call needs a matching
	/// unloadAsset.
	/// </summary>
	private Dictionary<AssetBundle, int> assetsCounter;
	private List<ResourcesInfo> resourcesList;

	string unityExtension = ".unity3d";
	
	public AssetBundleManager2 ()
	{
	}	
	
	public void Initialize()
	{
		assetsContainer = new Dictionary<object, AssetBundle>();
		assetBundlesContainer = new Dictionary<string, AssetBundle>();
		assetsCounter = new Dictionary<AssetBundle, int>();
		resourcesList = new List<ResourcesInfo>();
		persPath = iOSBinding.instance.GetCachesDirectory();
	}
	
	public override void Init ()
	{
		base.Init ();
		
		// In the editor outside play mode the containers stay null.
		if(!Application.isEditor || Application.isPlaying)
		{	
			Initialize();
		}
	}
	
	#region Copy and extract
	/// <summary>
	/// Coroutine. A path containing "://" is downloaded with WWW; otherwise an existing local file
	/// is copied. Either way the archive is written to dataPath + ".zip" and unpacked into
	/// dataPath. If the download reports an error, nothing is written or extracted.
	/// </summary>
	public IEnumerator CopyAndExtractAssetBundle(string zipPath, string dataPath)
	{		
		if(zipPath.Contains("://"))
		{
			WWW www = new WWW(zipPath);
			 
			//loading
			while (!www.isDone)
			{
				yield return null;
			}

			if (string.IsNullOrEmpty(www.error))
			{
				System.IO.File.WriteAllBytes(dataPath + ".zip", www.bytes);
				ZipArchive zip = new ZipArchive();
				zip.Unarchive(dataPath + ".zip", dataPath, "YOUR_ARCHIVE_PASSWORD");
			}
		}
		else if (System.IO.File.Exists(zipPath))
		{
			System.IO.File.Copy(zipPath, dataPath + ".zip", true);
			// Extraction of a local archive runs on a ThreadedAction, and the coroutine waits
			// until it completes.
			ThreadedAction action = new ThreadedAction(() => 
			{
				ZipArchive zip = new ZipArchive();
				zip.Unarchive(dataPath + ".zip", dataPath, "YOUR_ARCHIVE_PASSWORD");
			});
			yield return StartCoroutine(action.WaitForComplete());
		}
		
		// The temporary archive is deleted after both branches, so only the extracted files
		// remain.
		if (System.IO.File.Exists(dataPath + ".zip"))
		{
			System.IO.File.Delete(dataPath + ".zip");
		}
	}
		
	string GetStreamingPath (string localPath)
	{
		return CustomFunctions.CombinePath(Application.streamingAssetsPath, localPath + unityExtension);
	}

	string GetPath (string localPath)
	{
		// The bundle file is the caches directory, then the current language folder, then
		// localPath with .unity3d added.
		return CustomFunctions.CombinePath(persPath, LanguagesManager.sharedObject().currentLanguage, localPath + unityExtension);
	}

	string GetFileName (string fileName)
	{
		// Keeps the last segment as the asset name: "ui/icons/star" gives "star", and a name
		// without '/' is returned whole.
		string[] processedFileNameSplit = fileName.Split ('/');
		return processedFileNameSplit [processedFileNameSplit.Length - 1];
	}
	#endregion
	
	#region Get Resource and Unload	
	
	public object GetResource(string localPath) 
	{		
		// While a book is in progress the asset comes straight from Resources. It is not counted,
		// so unloadAsset will ignore it.
		if (BooksManager.instance.inProgress)
		{
			return Resources.Load(LanguagesManager.sharedObject().currentLanguage + "/" + localPath);
		}
		
		string path = GetPath(localPath);
		
		if (!System.IO.File.Exists(path))
		{
			iOSBinding.instance.Log("file not found: " + path);
			return null;
		}
		
		string fileName = GetFileName(localPath);
		
		AssetBundle assetBundle;
		
		// A bundle already opened for this path is reused rather than opened a second time.
		if (assetBundlesContainer.ContainsKey(path))
		{
			assetBundle = assetBundlesContainer[path];
		}
		else
		{
			assetBundle = AssetBundle.CreateFromFile(path);
		}
		
		object obj = assetBundle.Load(fileName);
		
		if (!assetsContainer.ContainsKey(obj))
		{
			assetsContainer.Add(obj, assetBundle);
		}
		
		if (!assetBundlesContainer.ContainsKey(path))
		{
			assetBundlesContainer.Add(path, assetBundle);
		}
		
		if (assetsCounter.ContainsKey(assetBundle))
		{
			// Loading the same path twice leaves the count at 2, so the bundle survives the first
			// unloadAsset.
			assetsCounter[assetBundle] = assetsCounter[assetBundle] + 1;
		}
		else
		{
			assetsCounter.Add(assetBundle, 1);
		}
		
		return obj;
	}
	
	public void unloadAsset(object obj)
	{
		if (obj == null || !assetsContainer.ContainsKey(obj))
		{
			return;
		}
			
		
		AssetBundle bundle = assetsContainer[obj];
		
		if (bundle == null)
		{
			iOSBinding.instance.Log("AssetBundle is NULL");
		}
		
		// Above one, only the count drops. At the last reference the path entry, the count and
		// this object's entry are removed, and the bundle is unloaded along with its loaded
		// objects.
		if (assetsCounter[bundle] > 1)
		{
			assetsCounter[bundle] = assetsCounter[bundle] - 1;
		}
		else
		{
			Dictionary<string, AssetBundle>.KeyCollection keys = assetBundlesContainer.Keys;
			
			foreach(string key in keys)
			{
				if (assetBundlesContainer[key] == bundle)
				{
					assetBundlesContainer.Remove(key);
					// The break is required: removing from the dictionary and then continuing the
					// foreach would throw.
					break;
				}
			}
			
			assetsCounter.Remove(bundle);
			assetsContainer.Remove(obj);
			
			bundle.Unload(true);
			
			GameObject.Destroy(bundle);
		}
	}
	
	/// <summary>
	/// Returns null for a null or empty path or for anything Resources cannot find. Repeat requests
	/// for the same path return the cached object and raise its count.
	/// </summary>
	public UnityEngine.Object LoadResouce(string path)
	{
		if(path == null || path.Length < 1 || path.Equals(string.Empty))
		{
			return null;
		}
		
		foreach(ResourcesInfo info in resourcesList)
		{
			if(info.path == path)
			{
				info.count = info.count + 1;
				return info.resource;
			}
		}
		
		UnityEngine.Object res = Resources.Load(path);
		
		if(res != null)
		{
			ResourcesInfo info = new ResourcesInfo(path, res, 1);
			resourcesList.Add(info);
			return res;
		}
		
		return null;
	}
	
		
	public void UnloadResourceAsset(UnityEngine.Object obj)
	{
		if(obj == null)
		{
			return;
		}
		
		foreach(ResourcesInfo info in resourcesList)
		{
			if(info.resource.Equals(obj))
			{
				if(info.count > 1)
				{
					info.count = info.count - 1;
				}
				else
				{
					Resources.UnloadAsset(obj);
					info.resource = null;
					resourcesList.Remove(info);
					// Leaving the foreach right after Remove avoids iterating a list that has just
					// been modified.
					break;
				}
			}
		}
	}
	
	public void unloadAllAssets() 
	{
		List<AssetBundle> bundles = new List<AssetBundle>();
		
		foreach(AssetBundle bundle in assetsCounter.Keys)
		{
			if (bundle != null)
			{
				bundles.Add(bundle);
			}
		}
			
		for (int i=0; i<bundles.Count; i++)
		{
			// Setting every count to zero makes each following unloadAsset take its last-reference
			// branch.
			assetsCounter[ bundles[i] ] = 0;
		}
		
		bundles.Clear();
		
		List<object> assets = new List<object>();
		
		foreach(object obj in assetsContainer.Keys)
		{
			assets.Add(obj);
		}
			
		for (int i=0; i<assets.Count; i++)
		{
			// Keys were copied first because unloadAsset changes the dictionaries. Assets whose
			// bundle was already unloaded by an earlier iteration fail this check, and Clear below
			// removes them.
			if (assetsContainer.ContainsKey(assets[i]) && assetsCounter.ContainsKey(assetsContainer[assets[i]]))
			{
				unloadAsset( assets[i] );
			}
		}
		
		assets.Clear();
		assetsContainer.Clear();
		
		// Resources objects are unloaded regardless of their remaining counts.
		for(int i=0; i<resourcesList.Count; i++)
		{
			ResourcesInfo info = resourcesList[i];
			
			if(info.resource != null)
			{
				Resources.UnloadAsset(info.resource);
			}
			
			info.count = 0;
		}
		
		resourcesList.Clear();
	}	
	#endregion
	
	/// <summary>
	/// One cached Resources.Load result, with its path and the number of outstanding LoadResouce
	/// calls.
	/// </summary>
	private class ResourcesInfo
	{
		public string path;
		public UnityEngine.Object resource;
		public int count;
		
		public ResourcesInfo()
		{
			path = string.Empty;
			resource = null;
			count = 0;
		}
		
		public ResourcesInfo(string _path, UnityEngine.Object obj, int _count)
		{
			path = _path;
			resource = obj;
			count = _count;
		}
	}
}
