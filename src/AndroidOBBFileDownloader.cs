/*
 * On Android, makes sure the main expansion file has a known path before the "Book-Loader" scene
 * loads. It looks up the path and requests a fetch if there is none. It then polls every half
 * second until a path appears and stores it in PlayerPrefs. This happens when the cache folder for
 * the current language is missing or empty, or when the update manager asks for extraction. On
 * other platforms the scene loads at once.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class AndroidOBBFileDownloader : MonoBehaviour
{
  /// <summary>
  /// Stays null until a path is found; OnApplicationPause treats null as a sign to request the
  /// fetch again.
  /// </summary>
  string mainPath = null;
  string expPath;

  private IEnumerator Start()
  {
    Debug.Log("AndroidOBBFileDownloader Start()");
    string filepath = CustomFunctions.CombinePath(new string[] {
      Singleton<iOSBinding>.instance.GetCachesDirectory(),
      LanguagesManager.sharedObject().currentLanguage
    });

    if (Application.platform == RuntimePlatform.Android)
    {
      UpdateManager UM = Singleton<UpdateManager>.instance;
      if (!Directory.Exists(filepath) || Directory.GetFileSystemEntries(filepath).Length == 0 || UM.needToExtractObb)
      {
        expPath = Singleton<GooglePlayDownloader>.instance.GetExpansionFilePath();
        Debug.Log("expPath = " + expPath);
        mainPath = Singleton<GooglePlayDownloader>.instance.GetMainOBBPath(expPath);
        Debug.Log("mainPath = " + mainPath);
        if (mainPath == null)
        {
          Debug.Log("mainPath == null");
          Singleton<GooglePlayDownloader>.instance.FetchOBB();
          Debug.Log("after FetchOBB()");
        }
        // Start waits for the polling coroutine, so the scene loads only after a main path is
        // known.
        yield return StartCoroutine(this.DownloadOBBAndExtract());
      }
    }
    Debug.Log("Application.LoadLevel(Book-Loader)");
    Application.LoadLevel("Book-Loader");
    yield break;
  }

	protected IEnumerator DownloadOBBAndExtract()
  {
    Debug.Log("DownloadOBB start");
    string filepath = CustomFunctions.CombinePath(new string[] {
      Singleton<iOSBinding>.instance.GetCachesDirectory(),
      LanguagesManager.sharedObject().currentLanguage
    });
    // The first check comes after a 0.5 second wait, and polling continues for as long as the path
    // stays null.
    do
    {
      yield return new WaitForSeconds(0.5f);
      mainPath = Singleton<GooglePlayDownloader>.instance.GetMainOBBPath(expPath);
      Debug.Log("waiting mainPath " + mainPath);
    }
    while (mainPath == null);
    PlayerPrefs.SetString("ObbMainPath", mainPath);
    PlayerPrefs.Save();
  }

  private void OnApplicationPause(bool paused)
  {
    // On resume, while no path has been found yet, the fetch is requested again.
    if (this.mainPath == null && paused == false) Singleton<GooglePlayDownloader>.instance.FetchOBB();
  }
}
