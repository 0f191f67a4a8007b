using System.Collections.Generic;
using System.IO;

public partial class SingleBookDownloader
{
  /// <summary>
  /// The four package archives of a book, named as DownloadBinding names them on the server, each
  /// downloaded into the caches folder of the current language as its book folder plus ".zip".
  /// </summary>
  public static List<DownloadItem> GetItemsToDownload(string book, string baseUrl)
  {
    AssetType[] types = DownloadBinding.bookPackages;
    string languageFolder = CustomFunctions.CombinePath(Singleton<iOSBinding>.instance.GetCachesDirectory(), LanguagesManager.sharedObject().currentLanguage);
    // The archives are written straight into this folder.
    if (!Directory.Exists(languageFolder))
      Directory.CreateDirectory(languageFolder);
    List<DownloadItem> items = new List<DownloadItem>();
    for (int i = 0; i < types.Length; i++)
    {
      string name = book + CustomFunctions.EnumStringValue(types[i]);
      string url = baseUrl + name + CustomFunctions.GetRightSuffix(types[i]) + ".zip";
      items.Add(new DownloadItem(url, CustomFunctions.CombinePath(languageFolder, name + ".zip"), i));
    }
    return items;
  }
}
