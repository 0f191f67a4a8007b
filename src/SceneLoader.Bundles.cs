using UnityEngine;
using System;
using System.Collections;
using System.IO;

public partial class SceneLoader
{
	/// <summary>
	/// Unpacks a pre-open book from the archives the OBB brought into destFolder: one per package,
	/// named like the banners archive (scene, package suffix, platform suffix, ".zip"), each into its
	/// book folder. progress runs from 0 to 1 over the four packages; a missing archive is skipped.
	/// The archives are deleted afterwards by loadScene.
	/// </summary>
	private IEnumerator ExtractZipBundles(string sceneName, string destFolder, Action<float> progress)
	{
		AssetType[] types = DownloadBinding.bookPackages;
		string password = Singleton<ConstantsManager>.instance.GetConstant("zippassword");
		for (int i = 0; i < types.Length; i++)
		{
			string folder = CustomFunctions.CombinePath(destFolder, sceneName + CustomFunctions.EnumStringValue(types[i]));
			string zip = folder + CustomFunctions.GetRightSuffix(types[i]) + ".zip";
			if (File.Exists(zip))
			{
				int part = i;
				yield return StartCoroutine(Singleton<DownloadBinding>.instance.unzip_File(zip, folder, password, delegate(int percent){
					progress((part + percent / 100f) / types.Length);
				}));
			}
			else
			{
				Debug.Log("ExtractZipBundles: no archive " + zip);
			}
			progress((i + 1f) / types.Length);
		}
	}
}
