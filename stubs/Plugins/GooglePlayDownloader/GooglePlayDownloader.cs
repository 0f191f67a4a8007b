// Stand-in for the Google Play OBB downloader plug-in (here a Singleton of the game): this device holds
// no expansion file and the store has none to fetch, so after a fetch the main OBB path is empty.
using System.IO;
using UnityEngine;

public class GooglePlayDownloader : Singleton<GooglePlayDownloader>
{
	bool fetched;

	public string GetExpansionFilePath()
	{
		return Path.Combine(Application.persistentDataPath, "obb");
	}

	// The main OBB in the folder if there is one; null while no fetch has run; empty once a fetch found none.
	public string GetMainOBBPath(string expansionFilePath)
	{
		if (expansionFilePath != null && Directory.Exists(expansionFilePath))
		{
			string[] files = Directory.GetFiles(expansionFilePath, "main.*.obb");
			if (files.Length > 0)
				return files[0];
		}
		return fetched ? string.Empty : null;
	}

	public void FetchOBB()
	{
		Debug.Log("GooglePlayDownloader: no expansion file to fetch for this app");
		fetched = true;
	}
}
