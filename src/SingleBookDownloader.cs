/*
 * Runs a loading screen that downloads a book's zip files, extracts them and then loads the menu
 * scene. Awake picks Russian or other artwork and builds the background, caption, white overlay
 * and character sprites. It then registers the book's files as a batch with ContentDownloader and
 * starts the download once the overlay has faded. Progress drives a shader value whose top is held
 * back by one percent per file, and each extracted zip adds that percent back. A failed download
 * shows an alert whose button quits the app.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System;

[Serializable]
public class DownloadLocation
{
  public string language;
  public string loadingPath;
}

public partial class SingleBookDownloader : MonoBehaviour
{
  public float progress;
  public Material progressMaterial;
  public GameObject downloadTextContainer;
  public GameObject pixelContainer;
  public GameObject charsContainer;

  public DownloadLocation[] locations;

  private GKObject bg;
  private Texture2D bgTexture;

  private List<DownloadItem> downloadItems;

  private Texture2D downloadTextTexture;
  private GKObject downloadTextGK;

  private Texture2D whitePixelTexture;
  private GKObject whitePixelGK;

  private Texture2D charsTexture;
  private GKObject charsGK;

  private string bgPath = "SingleBookDownloader/ru_bg";
  private string charsPath = "SingleBookDownloader/chars_ru";
  public string whitePixeTexturelPath = "SingleBookDownloader/white";

  public Vector3 euroCharsOffset = Vector3.zero;
  public Vector3 russianChrsOffset = Vector3.zero;

  /// <summary>
  /// Token of the batch created in Awake; it is used to start the batch and later to destroy it.
  /// </summary>
  private string collectionToken = string.Empty;

  private string messageTitle;
  private string messageText;
  private string[] buttonTitles;

  /// <summary>
  /// Frame counter for the stripe scroll; it cycles from 0 to 59.
  /// </summary>
  private long offsetX = 0;

  void OnEnable()
  {
    // Subscribed while enabled and removed on disable, so alert clicks reach this object only
    // while it is active.
    EtceteraAndroidManager.alertButtonClickedEvent += alertButtonClicked;
  }

  void OnDisable()
  {
    EtceteraAndroidManager.alertButtonClickedEvent -= alertButtonClicked;
  }

  void Awake()
  {
    // 0.09 is the same floor OnProgress enforces, so the bar never shows less than that.
    progressMaterial.SetFloat("_Progress", 0.09f);

    if (BooksManager.instance.menuType == BookDescr.MenuType.RussianMenu)
    {
      bgPath = "SingleBookDownloader/ru_bg";
      charsPath = "SingleBookDownloader/chars_ru";
      charsContainer.transform.Translate(russianChrsOffset);
    }
    else
    {
      bgPath = "SingleBookDownloader/euro_bg";
      charsPath = "SingleBookDownloader/chars_euro";
      charsContainer.transform.Translate(euroCharsOffset);
    }
    bgTexture = AssetBundleManager2.instance.LoadResouce(bgPath) as Texture2D;
    bg = GameKitChild.CreateMobileDicedObject(gameObject.transform, "BG", bgTexture, GameKit.Anchor.CenterCenter, bgTexture.width * 1.5f, bgTexture.height * 1.5f);
    bg.gameObject.layer = LayerMask.NameToLayer("GUI");

    var language = LanguagesManager.sharedObject().currentLanguage;
    var downLoadPath = string.Empty;
    foreach (var location in locations)
    {
      // The first matching entry wins; later entries for the same language are ignored.
      if (location.language == language)
      {
        downLoadPath = location.loadingPath;
        break;
      }
    }

    downloadTextTexture = AssetBundleManager2.instance.LoadResouce(downLoadPath) as Texture2D;
    downloadTextGK = GameKitChild.CreateMobileDicedObject(downloadTextContainer.transform, "DOWNLOAD", downloadTextTexture, GameKit.Anchor.CenterCenter, downloadTextTexture.width * 0.65f, downloadTextTexture.height * 0.65f);
    downloadTextGK.gameObject.layer = LayerMask.NameToLayer("GUI");

    whitePixelTexture = AssetBundleManager2.instance.LoadResouce(whitePixeTexturelPath) as Texture2D;
    // Stretched to 1024 by 512 times its texture size, and faded out before downloading begins.
    whitePixelGK = GameKitChild.CreateMobileDicedObject(pixelContainer.transform, "PIXEL", whitePixelTexture, GameKit.Anchor.CenterCenter, whitePixelTexture.width * 1024, whitePixelTexture.height * 512);
    whitePixelGK.gameObject.layer = LayerMask.NameToLayer("GUI");

    charsTexture = AssetBundleManager2.instance.LoadResouce(charsPath) as Texture2D;
    charsGK = GameKitChild.CreateMobileDicedObject(charsContainer.transform, "CHARS", charsTexture, GameKit.Anchor.CenterCenter, charsTexture.width * 0.72f, charsTexture.height * 0.72f);
    charsGK.gameObject.layer = LayerMask.NameToLayer("GUI");

    var zipsBucketUrl = string.Empty;
    zipsBucketUrl = BooksManager.instance.zipsDownloadUrl;
    downloadItems = GetItemsToDownload(BooksManager.instance.standAloneBook, zipsBucketUrl);
    collectionToken = ContentDownloader.instance.CreateDownloadCollection();

    foreach (var item in downloadItems)
    {
      ContentDownloader.instance.AddItemToDownload(collectionToken, item.url, item.destinationPath);
    }

    //Tween fading
    Tween.OpacityTo(whitePixelGK, "to", 0, "time", 2, "oncomplete", (TweenCallback)(() =>
    {
      whitePixelGK.gameObject.SetActive(false);
      // The overlay is hidden and the download started only after the two-second fade ends.
      ContentDownloader.instance.StartDownload(collectionToken, OnProgress, OnFail, OnComplete);
    }));
  }

  private void OnFail()
  {
    iOSBinding.instance.Log("Download fail");

    var coreText = CoreText.sharedObject();
    messageTitle = coreText.getCurrentLocale("main_connection_title");
    messageText = coreText.getCurrentLocale("main_connection_text");
    buttonTitles = new string[] { coreText.getCurrentLocale("main_buycoins_ok") };

    EtceteraAndroid.showAlert(messageTitle, messageText, buttonTitles[0]);
  }
  private void OnComplete()
  {
    iOSBinding.instance.Log("Download complete");
    // The batch is destroyed before extraction; downloadItems still holds the paths ExtractZips
    // needs.
    ContentDownloader.instance.DestroyDownloadCollection(collectionToken);
    StartCoroutine(ExtractZips(downloadItems, () =>
        {
          LoadBook();
        }));
  }

  private void OnProgress(float progress)
  {
    // With 3 files, a raw 0.05 shows as 0.09 and a raw 0.99 is capped at 1 - 0.03 = 0.97. The
    // three extractions then each add 0.01 to reach 1.0.
    if (progress < 0.09f)
      progress = 0.09f;

    if (progress >= 1 - 0.01f * downloadItems.Count)
      progress = 1 - 0.01f * downloadItems.Count;

    progressMaterial.SetFloat("_Progress", progress);
  }

  void Update()
  {
    progressMaterial.SetTextureOffset("_Stripes", new Vector2(-offsetX / 15f, 0));
    // offsetX steps through 0 to 59, so the stripe offset moves from 0 down to -59/15 ≈ -3.93 and
    // then jumps back to 0.
    offsetX = (offsetX + 1) % 60;
  }

  public static bool IsAllZipsExtracted(List<DownloadItem> items)
  {
    foreach (var item in items)
    {
      // A zip counts as extracted when a folder exists at its path without ".zip", e.g.
      // books/a.zip becomes books/a.
      var destinationFolder = item.destinationPath.Replace(".zip", string.Empty);
      if (!Directory.Exists(destinationFolder))
        return false;
    }
    return true;
  }

  public static bool IsAllZipsDownloaded(List<DownloadItem> items)
  {
    foreach (var item in items)
    {
      if (!File.Exists(item.destinationPath))
        return false;
    }
    return true;
  }

  private IEnumerator ExtractZips(List<DownloadItem> items, Action onComplete = null)
  {
    var passsword = ConstantsManager.instance.GetConstant("zippassword");
    foreach (var item in items)
    {
      // Zips are extracted one after another, each into the folder named by its path without
      // ".zip". Each zip file is deleted after its extraction.
      yield return StartCoroutine(DownloadBinding.instance.unzip_File(item.destinationPath, item.destinationPath.Replace(".zip", string.Empty), passsword, null));
      float progress = progressMaterial.GetFloat("_Progress");
      progressMaterial.SetFloat("_Progress", progress + 0.01f);
      File.Delete(item.destinationPath);
    }

    if (onComplete != null)
      onComplete();

    iOSBinding.instance.Log("Extract complete");
  }

  private void LoadBook()
  {
    // Writes 2 under "Launch" and saves before the scene change, then loads the scene whose name
    // is the menu type's enum name.
    BookStorePrefs.instance.SetInt("Launch", 2);
    BookStorePrefs.instance.Save();
    Application.LoadLevel(BooksManager.instance.menuType.ToString());
  }

  protected void alertButtonClicked(string text)
  {
    // buttonTitles is filled in OnFail, and only a click on that button quits.
    if (text.Equals(buttonTitles[0]))
    {
      Application.Quit();
    }
  }
}
