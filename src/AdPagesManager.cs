/*
 * Keeps a list of advertisement pages, saved as a JSON array in the caches directory, and turns
 * them into extra book pages. Ads fetched from a server are merged into the saved entries by name
 * and language. Resource folders whose link changed are deleted, and missing ones are downloaded.
 * ResetAdsList builds tmpList, the eligible ads sorted by remaining displayCount, and
 * GetAdvPageDescr takes its head to build a page. Page-flip and link-press callbacks reload the
 * file, update one entry and save it back, so the file, not adsList, carries state between calls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class AdPagesManager : Singleton<AdPagesManager>
{
  private static string AdsFileName = "m4-ad-turns.txt";
  /// <summary>
  /// Evaluated when the instance is constructed, so the iOSBinding singleton must already be usable
  /// at that point.
  /// </summary>
  private string filePath = Singleton<iOSBinding>.instance.GetCachesDirectory();
  /// <summary>
  /// One ad record. displayCount is how many more times it may be shown; ResetDisplayFrequency sets
  /// it back to frequency.
  /// </summary>
  public class Advertise
  {
    public string name;
    public string language;
    public string resourcesLink;
    public string urlLink;
    public string urlScheme;
    public int top;
    public int height;
    public int reward;
    public int version;
    public int frequency;
    public int displayCount;
    public bool isPressedLink;
    public bool isRewarded;
    public bool isSeen;
    public string advName;
    
    public Advertise()
    {
    }
    
    /// <summary>
    /// Numbers and booleans are stored as strings, the form loadFromDescription converts back with
    /// System.Convert.
    /// </summary>
    public Hashtable description()
    {
      Hashtable hash = new Hashtable();
      hash.Add("name", name);
      hash.Add("resourcesLink", resourcesLink);
      hash.Add("urlLink", urlLink);
      hash.Add("urlScheme", urlScheme);
      hash.Add("language", language);
      hash.Add("top", top.ToString());
      hash.Add("height", height.ToString());
      hash.Add("reward", reward.ToString());
      hash.Add("version", version.ToString());
      hash.Add("frequency", frequency.ToString());
      hash.Add("displayCount", displayCount.ToString());
      hash.Add("isPressedLink", isPressedLink.ToString());
      hash.Add("isRewarded", isRewarded.ToString());
      hash.Add("isSeen", isSeen.ToString());
      hash.Add("advName", advName);
      return hash;
    }
    
    /// <summary>
    /// Only keys present in the table are applied, so absent keys keep the ad's current values. A
    /// null table throws at the first ContainsKey.
    /// </summary>
    public void loadFromDescription(Hashtable hash)
    {
      if(hash.ContainsKey("name"))
      {
        name = hash["name"].ToString();
      }
      if(hash.ContainsKey("resourcesLink"))
      {
        resourcesLink = hash["resourcesLink"].ToString();
      }
      if(hash.ContainsKey("urlLink"))
      {
        urlLink = hash["urlLink"].ToString();
      }
      if(hash.ContainsKey("urlScheme"))
      {
        urlScheme = hash["urlScheme"].ToString();
      }
      if(hash.ContainsKey("language"))
      {
        language = hash["language"].ToString();
      }
      if(hash.ContainsKey("top"))
      {
        top = System.Convert.ToInt32(hash["top"]);
      }
      if(hash.ContainsKey("height"))
      {
        height = System.Convert.ToInt32(hash["height"]);
      }
      if(hash.ContainsKey("reward"))
      {
        reward = System.Convert.ToInt32(hash["reward"]);
      }
      if(hash.ContainsKey("version"))
      {
        version = System.Convert.ToInt32(hash["version"]);
      }
      if(hash.ContainsKey("frequency"))
      {
        frequency = System.Convert.ToInt32(hash["frequency"]);
      }
      if(hash.ContainsKey("displayCount"))
      {
        displayCount = System.Convert.ToInt32(hash["displayCount"]);
      }
      if(hash.ContainsKey("isPressedLink"))
      {
        isPressedLink = System.Convert.ToBoolean(hash["isPressedLink"]);
      }
      if(hash.ContainsKey("isRewarded"))
      {
        isRewarded = System.Convert.ToBoolean(hash["isRewarded"]);
      }
      if(hash.ContainsKey("isSeen"))
      {
        isSeen = System.Convert.ToBoolean(hash["isSeen"]);
      }
      if(hash.ContainsKey("advName"))
      {
        advName = hash["advName"].ToString();
      }
    }
    
    /// <summary>
    /// Copies only the server-controlled fields. name, language, advName and the per-device state
    /// (displayCount, isPressedLink, isRewarded, isSeen) are left as they were.
    /// </summary>
    public void copyImportantPropertiesFromAd(AdPagesManager.Advertise ad)
    {
      version = ad.version;
      frequency = ad.frequency;
      resourcesLink = ad.resourcesLink;
      urlLink = ad.urlLink;
      urlScheme = ad.urlScheme;
      top = ad.top;
      height = ad.height;
      reward = ad.reward;
    }
  }
  
  /// <summary>
  /// Holds only entries whose language equals the current language; every other stored entry sits
  /// in otherLanguageAds as its raw table.
  /// </summary>
  private List<AdPagesManager.Advertise> adsList = new List<AdPagesManager.Advertise>();
  private List<Hashtable> otherLanguageAds = new List<Hashtable>();
  public List<AdPagesManager.Advertise> tmpList = new List<AdPagesManager.Advertise>();
  /// <summary>
  /// Set by ResetDisplayFrequency: true when no ad has both a positive frequency and a non-empty
  /// resourcesLink.
  /// </summary>
  public bool zero;
  private bool isLoading = true;
  /// <summary>
  /// The book whose onPageFlipped event this manager is subscribed to, released by ResetIsSeen.
  /// </summary>
  private Book book;

  public override void Init()
  {
    base.Init();
    // In the editor outside play mode the file is not read.
    if(!Application.isEditor || Application.isPlaying)
    {
      adsList = loadAllAds();
    }
  }
  
  /// <summary>
  /// A missing file or JSON that is not an array gives an empty list. Every element is split by
  /// language so that saveAllAds can write the other-language ones back unchanged.
  /// </summary>
  private List<AdPagesManager.Advertise> loadAllAds()
  {
    List<AdPagesManager.Advertise> ads = new List<AdPagesManager.Advertise>();
    // Cleared first so that repeated loads do not pile up duplicate other-language entries.
    this.otherLanguageAds.Clear();
    string path = Path.Combine(filePath, AdPagesManager.AdsFileName);
    if (!File.Exists(path))
    {
      return ads;
    }
    using (StreamReader reader = new StreamReader(path))
    {
      string json = reader.ReadToEnd();
      ArrayList items = JSON.JsonDecode(json) as ArrayList;
      if (items == null)
      {
        return ads;
      }
      for (int i = 0; i < items.Count; i++)
      {
        AdPagesManager.Advertise ad = new AdPagesManager.Advertise();
        ad.loadFromDescription(items[i] as Hashtable);
        if(ad.language == LanguagesManager.sharedObject().currentLanguage)
        {
          ads.Add(ad);
        }
        else
        {
          this.otherLanguageAds.Add(items[i] as Hashtable);
        }
      }
    }
    return ads;
  }
  
  /// <summary>
  /// Overwrites the whole file: current-language entries first, then the kept other-language
  /// tables, so no language's data is dropped.
  /// </summary>
  private void saveAllAds(List<AdPagesManager.Advertise> ads)
  {
    ArrayList items = new ArrayList();
    for (int i = 0; i < ads.Count; i++)
    {
      Hashtable description = ads[i].description();
      items.Add(description);
    }
    items.AddRange(this.otherLanguageAds);
    using (StreamWriter writer = new StreamWriter(Path.Combine(filePath, AdPagesManager.AdsFileName), false))
    {
      writer.Write(JSON.JsonEncode(items));
      writer.Flush();
      writer.Close();
    }
  }
  
  /// <summary>
  /// Expects an object keyed by ad id, each value an array of {name, value} pairs. For example
  /// {"a1":[{"name":"name","value":"X"},{"name":"version","value":"3"}]} gives advName "a1", name
  /// "X", version 3. Unknown pair names are ignored. Returns null for an empty array or an empty or
  /// non-object result.
  /// </summary>
  private List<AdPagesManager.Advertise> downloadAds(string jsonResult)
  {
    List<AdPagesManager.Advertise> ads = new List<AdPagesManager.Advertise>();
    if (jsonResult == "[]")
    {
      return null;
    }
    Hashtable table = JSON.JsonDecode(jsonResult) as Hashtable;
    if (table == null || table.Count == 0)
    {
      return null;
    }
    foreach (string text in table.Keys)
    {
      AdPagesManager.Advertise ad = new AdPagesManager.Advertise();
      ArrayList fields = table[text] as ArrayList;
      ad.advName = text;
      for (int i = 0; i < fields.Count; i++)
      {
        Hashtable field = fields[i] as Hashtable;
        if(field["name"].ToString() == "name")
        {
          ad.name = field["value"].ToString();
        }
        if(field["name"].ToString() == "resources")
        {
          ad.resourcesLink = field["value"].ToString();
        }
        if(field["name"].ToString() == "url")
        {
          ad.urlLink = field["value"].ToString();
        }
        if(field["name"].ToString() == "urlScheme")
        {
          ad.urlScheme = field["value"].ToString();
        }
        if(field["name"].ToString() == "language")
        {
          ad.language = field["value"].ToString();
        }
        if(field["name"].ToString() == "top")
        {
          ad.top = System.Convert.ToInt32(field["value"]);
        }
        if(field["name"].ToString() == "height")
        {
          ad.height = System.Convert.ToInt32(field["value"]);
        }
        if(field["name"].ToString() == "reward")
        {
          ad.reward = System.Convert.ToInt32(field["value"]);
        }
        if(field["name"].ToString() == "version")
        {
          ad.version = System.Convert.ToInt32(field["value"]);
        }
        if(field["name"].ToString() == "frequency")
        {
          ad.frequency = System.Convert.ToInt32(field["value"]);
        }
      }
      ads.Add(ad);
    }
    return ads;
  }

  /// <summary>
  /// Runs only on the iPhone player and only while isLoading is false. A request or parse error is
  /// logged and leaves wwwAds null, so the local file is still reloaded, re-saved and its resources
  /// fetched.
  /// </summary>
  public IEnumerator LoadAdPages()
  {
    if (this.isLoading)
    {
      yield break;
    }
    if (Application.platform != RuntimePlatform.IPhonePlayer)
    {
      yield break;
    }
    bool adsChanged = false;
    this.isLoading = true;
    List<AdPagesManager.Advertise> newAds = new List<AdPagesManager.Advertise>();
    List<AdPagesManager.Advertise> wwwAds = null;
    string suffix = Singleton<ConstantsManager>.instance.GetConstant("advTag");
    WWW www = new WWW("http://books.example/wp-admin/admin-ajax.php?action=appscollectionslist" + suffix);
    yield return www;
    try
    {
      if (www.error != null)
      {
        Singleton<iOSBinding>.instance.Log("Error: " + www.error);
      }
      else
      {
        wwwAds = downloadAds(www.text);
      }
    }
    catch (System.Exception e)
    {
      Singleton<iOSBinding>.instance.Log("Error: " + e.Message);
    }
    www.Dispose();
    // Reloaded after the wait so that changes saved by callbacks during the request are merged
    // rather than overwritten.
    this.adsList = loadAllAds();
    if (wwwAds != null)
    {
      for (int i = 0; i < wwwAds.Count; i++)
      {
        bool found = false;
        for (int j = 0; j < this.adsList.Count; j++)
        {
          // Ads match on name plus language. A version change copies the server fields, and a
          // changed resource link also deletes the old folder so DownloadAdResources fetches it
          // again.
          if (this.adsList[j].name == wwwAds[i].name && this.adsList[j].language == wwwAds[i].language)
          {
            found = true;
            if (this.adsList[j].version != wwwAds[i].version)
            {
              adsChanged = true;
              string adPath = GetPath(this.adsList[j].name);
              // IsInAdsFolder limits deletion to a subfolder of the current-language cache
              // directory.
              if (this.adsList[j].resourcesLink != wwwAds[i].resourcesLink && IsInAdsFolder(adPath) && Directory.Exists(adPath))
              {
                Directory.Delete(adPath, true);
              }
              this.adsList[j].copyImportantPropertiesFromAd(wwwAds[i]);
            }
          }
        }
        // A match among other-language entries also counts as found, so such an ad is not added to
        // adsList.
        foreach (Hashtable other in this.otherLanguageAds)
        {
          if (other != null && other["name"] as string == wwwAds[i].name && other["language"] as string == wwwAds[i].language)
          {
            found = true;
          }
        }
        if (!found)
        {
          newAds.Add(wwwAds[i]);
          adsChanged = true;
        }
      }
    }
    for (int i = 0; i < newAds.Count; i++)
    {
      this.adsList.Add(newAds[i]);
    }
    // Any server change restarts every ad's display budget; otherwise the budget is restarted only
    // once it is used up.
    if (adsChanged)
    {
      this.ResetDisplayFrequency();
    }
    else
    {
      ResetDisplayFrequencyIfNeeded();
    }
    this.saveAllAds(this.adsList);
    // Downloads happen after saving, and isLoading is cleared only when all of them have finished.
    yield return StartCoroutine(this.DownloadAdResources());
    this.isLoading = false;
  }

  /// <summary>
  /// Resets only when every ad whose urlScheme cannot be opened has displayCount of zero or less;
  /// ads whose app opens are skipped. An empty list also resets.
  /// </summary>
  private void ResetDisplayFrequencyIfNeeded()
  {
    bool freqIsZero = true;
    foreach (Advertise adv in adsList)
    {
      if (Singleton<iOSBinding>.instance.canOpenUrl(adv.urlScheme)) continue;

      if (adv.displayCount > 0)
      {
        freqIsZero = false;
        break;
      }
    }

    if (freqIsZero)
    {
      ResetDisplayFrequency();
    }
  }

  private void ResetDisplayFrequency()
  {
    zero = true;
    foreach (Advertise adv in this.adsList)
    {
      adv.displayCount = adv.frequency;
      if (adv.frequency > 0 && adv.resourcesLink != string.Empty)
      {
        zero = false;
      }
    }
    this.saveAllAds(this.adsList);
  }
  
	/// <summary>
	/// Fetches resources one ad at a time, only for ads with a link and no existing folder. Paths
	/// outside the language folder are skipped.
	/// </summary>
	private IEnumerator DownloadAdResources()
  {
    for (int i = 0; i < this.adsList.Count; i++)
    {
      string path = GetPath(this.adsList[i].name);
      if (!IsInAdsFolder(path))
      {
        continue;
      }
      if (!Directory.Exists(path) && this.adsList[i].resourcesLink != string.Empty)
      {
        yield return StartCoroutine(Singleton<DownloadBinding>.instance.downloadAdvPages(this.adsList[i].resourcesLink, path));
      }
    }
  }
  
	/// <summary>
	/// Gives caches/currentLanguage/file, the folder where an ad's downloaded resources live.
	/// </summary>
	private string GetPath(string file)
  {
    return CustomFunctions.CombinePath(new string[] {
      Singleton<iOSBinding>.instance.GetCachesDirectory(),
      LanguagesManager.sharedObject().currentLanguage,
      file
    });
  }

  /// <summary>
  /// Both paths are normalized with GetFullPath. The trailing separator keeps a sibling folder that
  /// merely shares the prefix from matching, and the length check excludes the root itself. Any
  /// path error returns false.
  /// </summary>
  private bool IsInAdsFolder(string path)
  {
    try
    {
      string root = Path.GetFullPath(CustomFunctions.CombinePath(new string[] {
        Singleton<iOSBinding>.instance.GetCachesDirectory(),
        LanguagesManager.sharedObject().currentLanguage
      }));
      if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
      {
        root += Path.DirectorySeparatorChar;
      }
      string full = Path.GetFullPath(path);
      return full.StartsWith(root, System.StringComparison.Ordinal) && full.Length > root.Length;
    }
    catch (System.Exception)
    {
      return false;
    }
  }
  
	/// <summary>
	/// Sorts in descending order of displayCount: counts 1, 3, 0 become 3, 1, 0, so the
	/// most-remaining ad comes first.
	/// </summary>
	private int CompareAdvs(AdPagesManager.Advertise a1, AdPagesManager.Advertise a2)
  {
    return a2.displayCount.CompareTo(a1.displayCount);
  }

  public void ResetAdsList()
  {
    this.adsList = loadAllAds();
    if (this.adsList.Count == 0)
    {
      return;
    }
    this.tmpList.Clear();
    for (int i = 0; i < this.adsList.Count; i++)
    {
      // Coins are granted once, for an ad whose link was pressed and whose app URL now opens. The
      // file is saved at once so the reward is not granted again.
      if (this.adsList[i].isPressedLink && Singleton<iOSBinding>.instance.canOpenUrl(this.adsList[i].urlScheme) && !this.adsList[i].isRewarded)
      {
        Singleton<UserData>.instance.AddCoins(this.adsList[i].reward);
        this.adsList[i].isRewarded = true;
        this.saveAllAds(this.adsList);
      }
      // Only ads whose resource folder already exists can be shown.
      if (!IsInAdsFolder(GetPath(this.adsList[i].name)) || !Directory.Exists(GetPath(this.adsList[i].name)))
      {
        continue;
      }
      if (!this.adsList[i].isRewarded && !Singleton<iOSBinding>.instance.canOpenUrl(this.adsList[i].urlScheme) && this.adsList[i].resourcesLink != string.Empty && this.adsList[i].language != string.Empty)
      {
        this.tmpList.Add(this.adsList[i]);
      }
    }
    if (this.tmpList.Count == 0)
    {
      return;
    }
    this.tmpList.Sort(new System.Comparison<AdPagesManager.Advertise>(this.CompareAdvs));
    // The head holds the largest remaining count, so zero here means every candidate is used up.
    // After a reset the list is rebuilt, unless zero is set or no candidate has a positive
    // frequency, which ends the rebuilding.
    if (this.tmpList[0].displayCount == 0)
    {
      this.ResetDisplayFrequency();
      if (zero || !this.tmpList.Exists(a => a.frequency > 0))
      {
        return;
      }
      this.ResetAdsList();
    }
  }

  /// <summary>
  /// Matches the left-page texture name "name/name_L". Only the first unseen match is decremented,
  /// so an ad counts once per book session until ResetIsSeen.
  /// </summary>
  private void onPageFlipped(string textureName) {
    this.adsList = loadAllAds();
    foreach (Advertise adv in this.adsList) {
      string tex = adv.name + "/" + adv.name + "_L";
      if (textureName.Equals(tex) && !adv.isSeen) {
        adv.isSeen = true;
        adv.displayCount--;
        break;
      }
    }
    this.saveAllAds(this.adsList);
  }

  /// <summary>
  /// Clears every seen flag so the next session counts views again, and detaches from the book.
  /// </summary>
  public void ResetIsSeen() {
    this.adsList = loadAllAds();
    foreach (Advertise adv in this.adsList) {
        adv.isSeen = false;
    }
    this.saveAllAds(this.adsList);
    if (this.book != null) {
        this.book.onPageFlipped -= new OnPageFlipped(onPageFlipped);
    }
    this.book = null;
  }

  /// <summary>
  /// Only marks the press. The reward is granted later in ResetAdsList, once the ad's urlScheme can
  /// be opened.
  /// </summary>
  public void onLinkPress(string textureName) {
    this.adsList = loadAllAds();
    foreach (Advertise adv in this.adsList) {
      string tex = adv.name + "/" + adv.name + "_L";
      if (textureName.Equals(tex)) {
        adv.isPressedLink = true;
        break;
      }
    }
    this.saveAllAds(this.adsList);
  }

  /// <summary>
  /// A non-null cornerPage attaches the page-flip handler to the book. Returns null when no
  /// candidate is left, the head's frequency is zero, or its corner bundle is missing.
  /// </summary>
  public PageDescr GetAdvPageDescr(Page cornerPage, Book _book)
  {
    if (cornerPage) {
      this.book = _book;
      this.book.onPageFlipped += new OnPageFlipped(onPageFlipped);
    }
    if (this.tmpList.Count == 0)
    {
      return null;
    }
    AdPagesManager.Advertise ad = this.tmpList[0];
    if (ad.frequency == 0)
    {
      return null;
    }
    // caches/language/adName/corner_<currentBook>_<adName>.unity3d must exist before the page is
    // offered.
    string filepath = CustomFunctions.CombinePath(new string[] {
      Singleton<iOSBinding>.instance.GetCachesDirectory(),
      LanguagesManager.sharedObject().currentLanguage,
      ad.name,
      "corner_" + Singleton<BooksManager>.instance.currentBook + "_" + ad.name + ".unity3d"
    });
    if (!System.IO.File.Exists(filepath))
    {
      return null;
    }
    if (cornerPage != null)
    {
      cornerPage.rightTextureName = ad.name + "/corner_" + Singleton<BooksManager>.instance.currentBook + "_" + ad.name;
    }
    PageDescr pageDescr = new PageDescr();
    pageDescr.readVoice = string.Empty;
    // Left, right normal and right pressed textures all follow the "name/name_suffix" form that
    // onPageFlipped and onLinkPress compare against.
    pageDescr.leftTexture = ad.name + "/" + ad.name + "_L";
    pageDescr.rightTexture = ad.name + "/" + ad.name + "_R_normal";
    pageDescr.withRightContents = true;
    pageDescr.rightContents = new ContentsDescr();
    pageDescr.rightContents.texture = ad.name + "/" + ad.name + "_R_pressed";
    pageDescr.rightContents.items = new List<ContentItem>();
    ContentItem contentItem = new ContentItem();
    contentItem.top = ad.top;
    contentItem.height = ad.height;
    contentItem.url = ad.urlLink;
    // One link region on the right page, placed by the ad's top and height. targetPage -1 goes
    // with a url instead of a page jump.
    contentItem.targetPage = -1;
    pageDescr.rightContents.items.Add(contentItem);
    // The head is removed only when a page is returned, so the next call offers the next ad. The
    // early null returns leave it in place.
    this.tmpList.RemoveAt(0);
    return pageDescr;
  }
}
