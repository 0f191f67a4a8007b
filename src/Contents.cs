/*
 * Handles a table-of-contents page. Init copies each link description into a Cell, OnTouch
 * highlights the row under a finger, and OnTap runs the row's action: a page jump, a read mode, a
 * URL behind the parental alert, or an in-app purchase. Hit tests use only the vertical
 * coordinate, scaled by height. The page texture is loaded on first request and released one
 * second after the component is disabled, unless it is requested again in between.
 */
using UnityEngine;

using System.IO;
using System.Collections.Generic;

///This class used for initiazing/work TOC pages.

public class Contents : MonoBehaviour {
	public event OnLinkPress onLinkPress;
    public bool IsTexturesFromResources{ get; set; }
    private Page page;  ///Page which use this TOC

    private Texture2D texture;  ///Using texture
	public string textureName;  ///Using texture path

	public int height;  ///Texture height
	public int width;   ///Texture width

	public int activeIndex = -1; ///Pressed link now

	public List<Cell> cells;    ///Link each element

	public bool isTouching; ///Is touching TOC

	public bool isReadMode; ///Is it main TOC and is it consist single ReadMode button?

	public bool isBookContents;

	private AlertCallback onClose;
	private UIManager uimanager;
	/// <summary>
	/// Rebuilds cells from the description; pages named Page-adv use the stand-alone URL instead of
	/// each item's own. isReadMode and isBookContents become true once any cell has a positive
	/// readMode or targetPage, and this method does not reset them.
	/// </summary>
	public void Init(ContentsDescr contentsDescr, Page parentPage, bool adv = false)
	{
		page = parentPage;
		uimanager = page.book.uimanager;
		cells = new List<Cell>();
		for(int i = 0; i < contentsDescr.items.Count; ++i)
		{
			ContentItem itemDesht = contentsDescr.items[i];
			Cell item = new Cell();
			item.height = itemDesht.height;
			item.width = itemDesht.width;
			item.left = itemDesht.left;
			item.top = itemDesht.top;
			item.targetPage = itemDesht.targetPage;
			
			if(page.name == "Page-adv")
			{
				item.url = Singleton<BooksManager>.instance.standAloneURL;
			}
			else
			{
				item.url = itemDesht.url;
			}
				            
			item.readMode = itemDesht.readMode;
			item.inappID = itemDesht.inappID;
			
			cells.Add(item);
			if(item.readMode > 0)
				isReadMode = true;
			if(item.targetPage > 0)
				isBookContents = true;
		}
	}

	public Texture2D getTexture()
	{
		// Any request cancels the delayed unload set by OnDisable, so the texture is kept.
		CancelInvoke("unloadResources");
		if(texture == null)
		{
            // Textures from resources whose extension contains png go through LoadPNG at 768 by
            // 1152; others come from the asset bundle manager. unloadResources makes the same
            // choice when releasing them.
            if (IsTexturesFromResources)
            {
                string formatPNG = Path.GetExtension(textureName);
                if (formatPNG.Trim().Contains("png"))
                {
                    texture = CustomFunctions.LoadPNG(textureName, TextureFormat.ARGB32, 768, 1152);
                }
                else
                {
                    texture = Singleton<AssetBundleManager2>.instance.LoadResouce(textureName) as Texture2D;
                }
            }
            else
            {
                texture = Singleton<AssetBundleManager2>.instance.GetResource(textureName) as Texture2D;
            }                
                        
		}
		return texture;
	}

	public void unloadTextures()
	{
		unloadResources();
	}

	private void unloadResources()
	{
		if(texture != null)
        {
            if (IsTexturesFromResources)
            {                
                string formatPNG = Path.GetExtension(textureName);
                // Loaded PNG textures are not passed to the asset bundle manager to unload; they
                // are destroyed here.
                if (!formatPNG.Trim().Contains("png"))
                {
                    Singleton<AssetBundleManager2>.instance.UnloadResourceAsset(texture);
                }
                else
                {
                    Destroy(texture);
                }
            }
            else
            {
                Singleton<AssetBundleManager2>.instance.unloadAsset(texture);
            }            
        }            
		texture = null;
	}
	
	/// <summary>
	/// The delay lets a quick disable and re-enable reuse the texture, since getTexture cancels
	/// this pending unload.
	/// </summary>
	private void OnDisable()
	{
		Invoke("unloadResources", 1f);
	}

	private void OnEnable()
	{
		activeIndex = -1;
	}
	
	private void ContentsDisableActive()
	{
		activeIndex = -1;
	}

	public int getIndexesCount() { return cells.Count; }
	public Cell getRowAtIndex(int index)
	{
		if (index < cells.Count && index >= 0)
		{
			return cells[index];
		}
		else
		{
			return null;
		}
	}
	
	public void OnTouch(float x, float y)
	{
		if(page.book == null || !page.book.isActive || page.book.is_flipping || cells.Count == 0)	return;
		if(cells == null || cells.Count == 0)	return;
		// y is scaled by height into texture rows. With height 1000 and y 0.25, knownY is 250, and
		// a cell with top 200 and height 100 matches, since it covers rows 200 to 299. The first
		// matching cell wins and x is not used.
		int knownY = (int)(y*height);
		for(int i = 0; i < cells.Count; ++i)
		{
			if(knownY >= cells[i].top && knownY < cells[i].top+cells[i].height)
				{
					activeIndex = i;
					// Flags the cover as changed once a row is highlighted; a touch outside every
					// row leaves activeIndex as it was.
					page.book.cover.changed = true;
					break;
				}
		}

	}
	
	public void OnFingerOut()
	{
		activeIndex = -1;
		page.book.cover.changed = true;
	}
	
	/// <summary>
	/// Returns false for book contents. Otherwise it is true when a cell with no URL and no read
	/// mode has an in-app ID, which are the same cells OnTap sends to BuyInApp.
	/// </summary>
	public bool hasInApp()
	{
		if(isBookContents)	return false;
		for(int i = 0; i < cells.Count; i++)
		{
			if(cells[i].url.Length > 0 || cells[i].readMode > 0)	continue;
			if(cells[i].inappID.Length > 0)	return true;
			else	continue;
		}
		return false;
	}
	
	public void OnTap(float x, float y)
	{
		if(page.book == null || !page.book.isActive || page.book.is_flipping || cells.Count == 0)	return;
		int knownY = (int)(y*height);
		int foundedIndex = -1;
		for(int i = 0; i < cells.Count; ++i)
		{
			if(knownY >= cells[i].top && knownY < cells[i].top+cells[i].height)
				{
					activeIndex = i;
					foundedIndex = i;
					break;
				}
		}
		if(foundedIndex < 0)	return;
		
		page.book.cover.changed = true;
		Invoke("ContentsDisableActive", 0.3f);
		
		// Book contents take precedence over the read mode, URL and in-app fields of the tapped
		// cell.
		if(isBookContents)
		{
			int targetPage = cells[foundedIndex].targetPage;
			Platforms platform = PlatformsManager.sharedObject().GetDefaultPlatform();

			if (platform.name.ToLower().Contains("standalone"))
			{
				// On a platform whose name contains standalone, the target is shifted down by one.
				targetPage--;
			}

			// In a free book, any row past the second jumps to one before the second row's target,
			// replacing the shift above. With cells[1].targetPage 5, tapping row 3 goes to page 4.
			if(page.book.isFree)
			{
				if (foundedIndex>1)
				{
					targetPage = cells[1].targetPage-1;
				}
			}

			page.book.GotoPage(targetPage);
		}
		else if(cells[foundedIndex].readMode > 0)
		{
			changeReadMode(foundedIndex);
		}
		else if(cells[foundedIndex].url.Length > 0)
		{
			openUrl(foundedIndex);
		}
		else if(cells[foundedIndex].inappID.Length > 0)
		{
			page.book.BuyInApp();
		}
		ContentsDisableActive();
	}
	
	private void changeReadMode(int foundedIndex)
	{
		// readMode is stored as an int and cast to ReadMode; readToMe becomes readWithoutStop when
		// the autoPageFlip preference is 1.
		page.book.readMode = (ReadMode)cells[foundedIndex].readMode;
		if(page.book.readMode == ReadMode.readToMe && Singleton<BookStorePrefs>.instance.GetInt("autoPageFlip") == 1)
			page.book.readMode = ReadMode.readWithoutStop;
		uimanager.StartRead(page.book.readMode, false);
		// Names are picked by the enum's numeric value, so their order must follow ReadMode.
		string[] readStates = new string[]{"None", "Read myself", "Read me", "Read without stop"};
		Singleton<Analytics>.instance.LogEvent("Read mode", "mode", readStates[(int)page.book.readMode], AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA, false);
	}
	
	private void openUrl(int foundedIndex)
	{
        Debug.Log("openUrl");
        // Input is suspended while the parental alert is up; the confirm and cancel callbacks both
        // restore the book and the buttons.
        uimanager.HideAllButtons();
        page.book.isActive = false;
		Singleton<PCManager>.instance.ShowAlertParentControl(EnvironmentType.INSIDE_BOOK, true,
              delegate()
              {
                  // The confirm action depends on the page name. PageAdv-rate records an app entry
                  // with a bonus of 2000, opens the URL and quits the application.
                  if (page.name == "PageAdv-rate")
                  {
                      CoreText coreText = CoreText.sharedObject();
                      AppDescr app_descr = new AppDescr();
                      app_descr.app_index = 0;
                      app_descr.app_name = coreText.getCurrentLocale("app_install_app_name");
                      app_descr.install_bonus = 2000;
                      app_descr.package_name = coreText.getCurrentLocale("app_install_package_name");
                      app_descr.app_url = cells[foundedIndex].url.Trim();
                      Singleton<AppsInstallsStorage>.instance.AddToAppList(app_descr);
                      Application.OpenURL(cells[foundedIndex].url.Trim());
                      page.book.isActive = true;
						uimanager.ShowAllButtons();
                      Application.Quit();
                  }
                  else if (page.name == "Page-rate")
                  {
                      // Marks the book as rated and adds the coin reward read from a constant,
                      // which int.Parse requires to be a whole number. It then logs the reward,
                      // opens the rating URL and removes the rate page.
                      Singleton<Analytics>.instance.LogEvent("Pages.RateUs(Clicked)", AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA, false);
                      Singleton<BookStorePrefs>.instance.SetInt("IsRated_v.1.0.0", 1);
                      Singleton<BookStorePrefs>.instance.Save();
					
					  int rewardValue = int.Parse(Singleton<ConstantsManager>.instance.GetConstant("rateUsCoinsValue"));
					  Singleton<UserData>.instance.AddCoins(rewardValue);
                      Singleton<Analytics>.instance.LogEvent("Coins", "Rate Us", Singleton<ConstantsManager>.instance.GetConstant("rateUsCoinsValue"), AnalyticsType.HISTORY, false);
                      Singleton<BookStorePrefs>.instance.SetInt("Pages.RateUs.Rewarded", rewardValue);
                      Singleton<Analytics>.instance.LogEvent("Pages.RateUs(Rewarded)", AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA, false);
                      Application.OpenURL(Singleton<BooksManager>.instance.rateUsUrl);
                      page.book.removeRatePage();
                      page.book.isActive = true;
                      uimanager.ShowAllButtons();
                  }
                  else if (page.name == "Page-adv")
                  {
                      Application.OpenURL(Singleton<BooksManager>.instance.standAloneURL.Trim());
                      page.book.isActive = true;
                      uimanager.ShowAllButtons();
                  }
                  else
                  {
                      // Other pages report the left texture name to listeners before opening the
                      // cell's URL.
                      if(onLinkPress != null)
					onLinkPress.Invoke(page.leftTextureName);
                      Application.OpenURL(cells[foundedIndex].url.Trim());
                      page.book.isActive = true;
                      uimanager.ShowAllButtons();
                  }
              },
              delegate()
              {
                  page.book.isActive = true;
					uimanager.ShowAllButtons();
              }
          );
	}
	
	[System.Serializable]
	public class Cell
	{
		/// <summary>
		/// left and width are copied from the description, but hit tests read only top and height.
		/// </summary>
		public int left;    ///Link position left coordinate
		public int width;   ///Link width
		
		public int height;  ///Link height
		public int top;     ///Link position top coordinate

        public int targetPage; ///Target page
        public string url; ///Target URL
        public int readMode; ///Target ReadMode
        public string inappID; ///In-app product ID
	}
}
