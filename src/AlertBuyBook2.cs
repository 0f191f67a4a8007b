/*
 * Offers a locked book for purchase with coins, or for reading through one of the free-reading
 * modes, above a scrolling banner showcase. OnOpen is subscribed on enable. It rebuilds the banner
 * scroller from asset bundles cached per language and book, sets the title and price, and picks
 * the mode the second button shows. The click handlers close the alert first, then deduct coins,
 * set reading flags or send the user to the coin store, reporting through onSuccess. Banners and
 * their bundles are released both on each open and on disable.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using LitJson;

public class AlertBuyBook2 : AlertBase
{
    public AlertKiosk alertKiosk;
    public AlertFreeCoins freeCoinsAlert;
    
    public GameObject bannerPrefab;
    public GameObject scrollerPrefab;
    public UIButton oneTimeRead;
    public UIButton buyToCoins;
    public UIButton getFreeCoins;
    public UISprite getFreeCoinsGlow;
    public UILabel title;
    public UILabel buyToCoinsText;
    public UILabel buyToCoinsPriceText;
    public GameObject oneTimeReadTextContainer;
    public UILabel oneTimeReadText;
    public UILabel oneTimePriceText;
    public UILabel oneTimeReadTryText;
    public UIGrid buttonsGrid;
    public UITable buyBookButtonTable;
    List<AlertBuyBannerItem> banners = new List<AlertBuyBannerItem>();
    /// <summary>
    /// Set in OnAwake and read by OnOpen for the current language, so OnAwake must run before the
    /// first open.
    /// </summary>
    protected LanguagesManager manager;
    /// <summary>
    /// Must be assigned before the alert opens; OnOpen reads its price, scene name and reading
    /// flags from it.
    /// </summary>
    [HideInInspector] public BookDescr bookItem;
    [HideInInspector] public UIGrid grid;
    [HideInInspector] public UIWrapContent wraper;
    [HideInInspector] public AlertBuyBookScrollArea scroll;
    /// <summary>
    /// Set to true by a completed coin purchase just before onSuccess runs; this class never resets
    /// it.
    /// </summary>
    [HideInInspector] public bool isBuyToCoins;
    public AlertCallback  onSuccess;
    public AlertCallback  onFailed;
    int price = 0;
    void OnEnable()
    {
        RepositionInvoke(); 
        // OnOpen is removed before being added, so repeated enables keep a single handler.
        onOpen -= new AlertCallback(OnOpen);
        onOpen += new AlertCallback(OnOpen);
    }

    void Start()
    {
        RepositionInvoke(); 
    }

    public override void OnAwake()
    {
        manager = LanguagesManager.sharedObject();
        RepositionInvoke();
    }

    public void OnOneTimeReadClick()
    {
        OneTimeRead();
    }

    public void OnBuyToCoinsClick()
    {
        buyBookToCoins();
    }

    void OnDisable()
    {
        StopGlow();
        // Each banner owns a texture and an asset bundle, and both are unloaded before the objects
        // are destroyed. Unload(true) also unloads the objects loaded from the bundle.
        foreach(AlertBuyBannerItem banner in banners)
        {
            Resources.UnloadAsset(banner.texture.mainTexture);
            banner.imageAsset.Unload(true);
            Destroy(banner.imageAsset);
            Destroy(banner.gameObject);
            Destroy(banner);
        }
        banners.Clear();
    }
    public void GetfreeCoinsClick()
    {
        
        Close(()=>
        {
            // Free coins are reached only through the bookstore parental gate; cancelling the gate
            // leaves the alert closed and does nothing.
            PCManager.instance.ShowAlertParentControl(EnvironmentType.BOOKSTORE, true, ()=>
            {
               if (iOSBinding.instance.hasInternetConnection())
                {
                    alertKiosk.Show(true, AlertKioskTabType.FREE_COINS, EnvironmentType.BOOKSTORE);
                    Analytics.instance.LogEvent("show FreeCoins", "from", "Buy Books", AnalyticsType.LOCALYTICS | AnalyticsType.HISTORY, false);
                }
                else
                {
                    // The callbacks are cleared so that handlers left from an earlier use of the
                    // shared error alert do not fire.
                    MainMenu.mainMenu.alertConnectionError.onSuccess = null;
                    MainMenu.mainMenu.alertConnectionError.onFailed = null;
                    MainMenu.mainMenu.alertConnectionError.Open();
                }
            },
           ()=>
            {
            });
        });
    }
    IEnumerator glowRoutine;
    void StopGlow()
    {
        if(glowRoutine != null)
        {
            StopCoroutine(glowRoutine);
            glowRoutine = null;
        }
    }
    protected void OnOpen()
    {
        // Only Russian shows the free-coins button, with a repeating glow; other languages hide
        // both the button and its glow.
        if(manager.currentLanguage == "ru")
        {
            StopGlow();
            glowRoutine = StartGlow(2.0f);
            StartCoroutine(glowRoutine);
        }
        else
        {
            getFreeCoins.gameObject.SetActive(false);
            getFreeCoinsGlow.gameObject.SetActive(false);
        }
        

        RepositionInvoke();
        // Banners from the previous open are released and the scroller is rebuilt from the prefab,
        // so each open starts with an empty grid.
        foreach(AlertBuyBannerItem banner in banners)
        {
            Resources.UnloadAsset(banner.texture.mainTexture);
            banner.imageAsset.Unload(true);
            Destroy(banner.imageAsset);
            Destroy(banner.gameObject);
            Destroy(banner);
        }
        banners.Clear();
        if(scroll != null)
        {
            Destroy(scroll.gameObject);
        }
        
        GameObject scrollGO = GameObject.Instantiate(scrollerPrefab) as GameObject;
        scroll = scrollGO.GetComponent<AlertBuyBookScrollArea>();

        scrollGO.transform.parent = this.transform;
        scrollGO.transform.localScale = Vector3.one;
        // The new scroller becomes a child of the alert at unit scale, offset 9 units down.
        scrollGO.transform.localPosition = new Vector3(0, -9, 0);
        
        grid = scroll.grid;
        wraper = scroll.wrapper;
        price = bookItem.coinsCost;
        
        CoreText ct = CoreText.sharedObject();
        title.text = ct.getCurrentLocale(bookItem.sceneName) + ct.getCurrentLocale("main_buybook_title");
        // Banners live under the caches directory in language/banners/scene name. If that folder
        // is missing, the showcase stays empty.
        string storagePath = CustomFunctions.CombinePath(iOSBinding.instance.GetCachesDirectory(), manager.currentLanguage, "banners", bookItem.sceneName);
        buyToCoinsText.text = ct.getCurrentLocale("main_buybook_buytocoins_title");
        buyToCoinsPriceText.text = price.ToString();

        if(Directory.Exists(storagePath))
        {
            // Each .unity3d bundle holds one texture named after its file; for example,
            // cover.unity3d is loaded as asset cover.
            string[] paths = Directory.GetFiles(storagePath, "*.unity3d");
            int days = ABTestPushParser.instance.GetOpenBooksAvailableDays();
            foreach(string path in paths)
            {
                GameObject banner = GameObject.Instantiate(bannerPrefab) as GameObject;
                AlertBuyBannerItem script = banner.GetComponent<AlertBuyBannerItem>();
                script.imageAsset = AssetBundle.CreateFromFile(path);
                script.texture.mainTexture = script.imageAsset.Load(Path.GetFileName(path).Replace(".unity3d", string.Empty)) as Texture2D;
                // Weekly-open books show an overlay on every banner with the remaining free days:
                // the title, then for example 3, then the localized day word chosen for 3.
                if(bookItem.isWeeklyOpen == true)
                {
                    script.panel.SetActive(true);
                    script.text.text = ct.getCurrentLocale("main_alertbuybook_openbooks_title") + " " + days + " " + ct.getCurrentLocale(CustomFunctions.GetDaysWithCase( days));
                }
                else
                {
                    script.panel.SetActive(false);
                }
                grid.AddChild(script.transform);
                banner.transform.localScale = Vector3.one;
                banner.transform.localPosition = Vector3.zero;
                banners.Add(script);
            }
            // The grid is repositioned once all banners are added, and then the wrap content
            // re-sorts its children for the new set.
            grid.repositionNow = true;
            grid.Reposition();
            wraper.SortBasedOnScrollMovement();
        }
        // Button mode precedence: a paid weekly-open book shows the try label. Otherwise one-time
        // read shows its coin price; otherwise open chapters shows the try label. With none of
        // these, the button is hidden.
        if(bookItem.isWeeklyOpen == true && bookItem.isFree == false)
        {
            oneTimeReadTextContainer.SetActive(false);
            oneTimeReadTryText.gameObject.SetActive(true);
            oneTimeReadTryText.text = ct.getCurrentLocale("main_buybook_openbooks");
        }
        else if(ABTestPushParser.instance.IsOneTimeRead())
        {
            oneTimeReadTextContainer.SetActive(true);
            oneTimeReadTryText.gameObject.SetActive(false);
            oneTimeReadText.text = ct.getCurrentLocale("main_buybook_onetimeread");
            oneTimePriceText.text = ABTestPushParser.instance.OneTimeReadCoins.ToString();

        }
        else if(ABTestPushParser.instance.IsOpenChapters())
        {
            oneTimeReadTryText.text = ct.getCurrentLocale("main_buybook_openchapters");
            oneTimeReadTextContainer.SetActive(false);
        }
        else
        {
            // different types of open books
            oneTimeRead.gameObject.SetActive(false);
        }
        RepositionInvoke();
        // The second layout pass is called by name through Invoke 0.2 s later, so renaming
        // RepositionInvoke would break only that call, and silently.
        Invoke("RepositionInvoke", 0.2f);
    }

    /// <summary>
    /// Lays out both the button grid and the button table; it is called on enable, start and awake,
    /// and twice per open.
    /// </summary>
    void RepositionInvoke()
    {
        buttonsGrid.repositionNow = true;
        buttonsGrid.Reposition();
        buyBookButtonTable.repositionNow = true;
        buyBookButtonTable.Reposition();
    }

    protected void buyBookToCoins()
    {
        // An equal balance is enough: 100 coins buys a 100-coin book. The reg-inform flag is saved
        // before the alert closes.
        if (UserData.instance.getCoins() >= price)
        {
            BookStorePrefs.instance.SetInt("ShowRegInformAlert", 1);
            BookStorePrefs.instance.Save();
            
            Close(()=>
            {
                Analytics.instance.LogEvent("Unlock", bookItem.sceneName, bookItem.coinsCost.ToString(), AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA | AnalyticsType.HISTORY, false);
                // Unlocking makes the book free, takes it out of weekly-open and saves it through
                // BooksManager. Then the price is deducted; for example, 150 coins minus 100
                // leaves 50.
                bookItem.isFree = true;
                bookItem.isWeeklyOpen = false;
                BooksManager.instance.UpdateBook(bookItem, false, true);
                UserData.instance.AddCoins(-price);
                Analytics.instance.LogEvent("Coins", "Unlock", (-price).ToString(), AnalyticsType.HISTORY, false);
                isBuyToCoins = true;
                if(onSuccess != null)
                {
                    onSuccess();
                }
                Analytics.instance.LogEvent("bookPurchased", AnalyticsType.AMAZON, false);
            });
        }
        else
        {
            Close(()=>
            {
                // With too few coins, the alert closes and opens the coin store, but only when
                // in-app items are loaded.
                if(BooksManager.instance.inAppList.Count > 0)
                {
                     MainMenu.mainMenu.OnBuyCoinsTap(null, 1);
                }
            });
        }
    }

    protected void OneTimeRead()
    {
        // Open chapters and weekly-open books read for free, and the log label prefers
        // OPEN_CHAPTERS when both apply. If no mode applies, the click does nothing.
        if(ABTestPushParser.instance.IsOpenChapters() || bookItem.isWeeklyOpen)
        {
            
            Close(()=>
            {
                if(onSuccess != null)
                {
                    onSuccess();
                }
                if(ABTestPushParser.instance.IsOpenChapters())
                {
                    Analytics.instance.LogEvent("Books_Most_Read", "OPEN_CHAPTERS", bookItem.name, AnalyticsType.LOCALYTICS | AnalyticsType.GA, false);
                }
                else
                {
                    Analytics.instance.LogEvent("Books_Most_Read", "OPEN_BOOKS", bookItem.name, AnalyticsType.LOCALYTICS | AnalyticsType.GA, false);
                }
            });
        }
        else if(ABTestPushParser.instance.IsOneTimeRead())
        {
            // One-time read needs OneTimeReadCoins. On success it marks the reading session and
            // the book in ABTestPushParser instead of unlocking the book.
            if (UserData.instance.getCoins() >= ABTestPushParser.instance.OneTimeReadCoins)
            {
                Analytics.instance.LogEvent("Books_Most_Read", "ONETIME_READ", bookItem.name, AnalyticsType.LOCALYTICS | AnalyticsType.GA, false);
                Close(()=>
                {
                    ABTestPushParser.instance.IsOneTimeReading = true;
                    ABTestPushParser.instance.OneTimeReadingBook = bookItem.sceneName;
                    if(onSuccess != null)
                    {
                        onSuccess();
                    }
                });
            }
            else
            {
                Close(()=>
                {
                    if(BooksManager.instance.inAppList.Count > 0)
                    {
                        MainMenu.mainMenu.OnBuyCoinsTap(null, 1);
                    }
                });
            }
        }
    }

    /// <summary>
    /// Loops without end: fades the glow in over time seconds, waits, fades out, waits. With time
    /// 2, a full cycle takes 4 s. It runs until StopGlow or until the object is disabled.
    /// </summary>
    IEnumerator StartGlow(float time)
    {
        Debug.Log("StartGlow");
        while(true)
        {
            TweenAlpha.Begin(getFreeCoinsGlow.gameObject, time, 1).method = UITweener.Method.EaseIn;
            yield return new WaitForSeconds(time);
            TweenAlpha.Begin(getFreeCoinsGlow.gameObject, time, 0.0f).method = UITweener.Method.EaseIn;
            yield return new WaitForSeconds(time);
        }
    }
}
