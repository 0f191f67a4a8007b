/*
 * Builds and shows the coin store, with one item per in-app product from BooksManager, each wired
 * to a Billing purchase. It works in the bookstore or inside a book. envType picks which
 * connection-error alert is used, whether the screen is blocked during a purchase, and whether the
 * free-coins button or the user's coin count is shown. Handlers are attached on enable and removed
 * on disable and destroy. A successful purchase adds the product's coins and refreshes the count,
 * and closeCallBack, hooked to onClose, runs the static closeAction and then
 * BooksManager.UpdateNotify.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlertBuyCoins2 : AlertBase
{
    public AlertConnectionError alertConnectionError;
    public AlertFreeCoins alertFreeCoins;
    public UIButton getFreeCoins;
    public UILabel userCoinsText;
    public GameObject itemToBuy;
    public UIGrid grid;
    public string[] iconsNames;
    public string[] stickersNames;
    List<AlertBuyCoinsItem> items = new List<AlertBuyCoinsItem>();
    /// <summary>
    /// The total width is shared equally among the item cells with integer division, so 900 over 4
    /// items gives 225 and 1000 over 3 gives 333.
    /// </summary>
    public int alertwidth;
    /// <summary>
    /// A snapshot of the product count taken in OnEnable; Show builds exactly this many items.
    /// </summary>
    private int itemsOnAlert;
    [HideInInspector]public EnvironmentType envType = EnvironmentType.BOOKSTORE;
    private List<PurchasableItem> inAppsList;
    /// <summary>
    /// Field initializers cannot reach instance members, so this callback uses only the static
    /// closeAction and the BooksManager singleton.
    /// </summary>
    private AlertCallback closeCallBack = new AlertCallback(() =>
        {
            if (closeAction != null)
            {
                closeAction();
            }
        Singleton<BooksManager>.instance.UpdateNotify();
    });
    private EventDelegate onGetFreeCoinsClick;
    /// <summary>
    /// Static, so every instance shares it; it stays set until it is cleared.
    /// </summary>
    public static System.Action closeAction = null;

    public override void OnAwake()
    {
        base.OnAwake();
        // Built once in OnAwake so the same delegate object can be added to and removed from the
        // button's onClick in OnEnable and OnDisable.
        onGetFreeCoinsClick = new EventDelegate(() =>
        {
            Close(()=>
            {
                if (iOSBinding.instance.hasInternetConnection())
                {
                    alertFreeCoins.Show(true);
                    Analytics.instance.LogEvent("show FreeCoins", "from", "Buy coins", AnalyticsType.LOCALYTICS | AnalyticsType.HISTORY, false);
                }
                else
                {
                    Close(()=>
                    {
                        // The bookstore uses the main menu's shared error alert. Inside a book,
                        // this alert's own error alert is shrunk to 0.65 scale and given
                        // book-specific positions.
                        if (envType == EnvironmentType.BOOKSTORE)
                        {
                            MainMenu.mainMenu.alertConnectionError.onSuccess = null;
                            MainMenu.mainMenu.alertConnectionError.onFailed = null;
                            MainMenu.mainMenu.alertConnectionError.Open();
                        }
                        else
                        {
                            alertConnectionError.gameObject.SetActive(true);
                            alertConnectionError.transform.localScale = new Vector3(0.65f, 0.65f, 1);
                            alertConnectionError.hidePosition = -16;
                            alertConnectionError.showPosition = -0.42f;
                            alertConnectionError.onSuccess = null;
                            alertConnectionError.onFailed = null;
                            alertConnectionError.Open();
                        }
                    });
                }
            });
        });
    }

    void OnEnable()
    {
        // The list is read fresh on each enable, so products loaded after the last enable appear
        // only after the next one.
        inAppsList = Singleton<BooksManager>.instance.inAppList;
        this.itemsOnAlert = inAppsList.Count;
        // Added on enable and removed on disable and destroy, so repeated enables do not stack
        // handlers.
        this.onClose += closeCallBack;
        getFreeCoins.onClick.Add(onGetFreeCoinsClick);
    }

    void OnDisable()
    {
        this.onClose -= closeCallBack;
        getFreeCoins.onClick.Remove(onGetFreeCoinsClick);
    }
    
    void OnDestroy()
    {
        this.onClose -= closeCallBack;
        getFreeCoins.onClick.Remove(onGetFreeCoinsClick);
    }


    public void Show(bool withPixel, EnvironmentType env = EnvironmentType.BOOKSTORE)
    {
        Analytics.instance.LogEvent("Buy coins screen view", AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA | AnalyticsType.HISTORY, false);
        // Items from the previous Show are destroyed, and then one item per product is created in
        // list order.
        foreach (AlertBuyCoinsItem item in items)
        {
            Destroy(item.gameObject);
        }
        items.Clear();
        int index = 0;

        for (int i = 0; i < itemsOnAlert; i++)
        {
            PurchasableItem inapp = inAppsList[i];
            AlertBuyCoinsItem script = null;

            GameObject item = GameObject.Instantiate(itemToBuy) as GameObject;
            script = item.GetComponent<AlertBuyCoinsItem>();
            grid.AddChild(item.transform);
            item.transform.localScale = Vector3.one;
            item.transform.localPosition = Vector3.zero;

            string lang = string.Empty;
            if(LanguagesManager.sharedObject().currentLanguage == "ru")
            {
                lang = "_ru";
            }
            else
            {
                lang = "_en";
            }
            // Sticker choice: popular uses stickersNames[0] and best uses stickersNames[1], each
            // with _ru or _en, so a popular item in Russian gets stickersNames[0] + "_ru". Other
            // items get "none", which deletes the sticker. Popular wins when both flags are set.
            if(inapp.isPopular)
            {
                // iconsNames is indexed by item position, since index stays 0, so it needs at
                // least as many entries as there are products.
                script.Init(inapp, iconsNames[index + i], stickersNames[0] + lang);
            }
            else if(inapp.isBest)
            {
                script.Init(inapp, iconsNames[index + i], stickersNames[1] + lang);
            }
            else
            {
                script.Init(inapp, iconsNames[index + i], "none");
            }

            script.Refresh();
            items.Add(script);
            if (script != null)
            {
                script.onClicked += OnInapTap;
            }
        }
        // Guarded so an empty product list does not divide by zero.
        if (items.Count > 0)
        {
            grid.cellWidth = (int)alertwidth / (items.Count);
        }
        grid.Reposition();
        grid.repositionNow = true;
        Open(withPixel);
        Analytics.instance.LogEvent("InAppListShowed", AnalyticsType.AMAZON, false);
        // Defaults to BOOKSTORE when env is omitted; purchases and error alerts read it
        // afterwards.
        envType = env;
        // Inside a book, the free-coins button is hidden and the coin count is shown. The
        // background is moved to the GUI layer and scaled by 0.7 on this call.
        if(envType == EnvironmentType.INSIDE_BOOK)
        {
            getFreeCoins.gameObject.SetActive(false);
            if(userCoinsText != null)
            {
                userCoinsText.gameObject.transform.parent.gameObject.SetActive(true);
            }
            GameObject background = this.transform.FindChild("background").gameObject;
            background.layer = LayerMask.NameToLayer("GUI");
            background.transform.localScale *= 0.7f;
            UpdateUserCoins();
        }
        else
        {
            getFreeCoins.gameObject.SetActive(true);
            if(userCoinsText != null)
            {
                userCoinsText.gameObject.transform.parent.gameObject.SetActive(false);
            }
        }
    }
    void OnInapTap(PurchasableItem inApp)
    {
        iOSBinding.instance.Log("OnInapTap: " + inApp.priceInLocalCurrency);
        if (iOSBinding.instance.hasInternetConnection())
        {
            BuyInApp(inApp);
        }
        else
        {
            // When offline, the store closes. Inside a book, the book is paused and its buttons
            // hidden until the error alert's success callback restores them.
            Close(()=>
            {
                if (envType == EnvironmentType.BOOKSTORE)
                {
                    MainMenu.mainMenu.alertConnectionError.onSuccess = null;
                    MainMenu.mainMenu.alertConnectionError.onFailed = null;
                    MainMenu.mainMenu.alertConnectionError.Open();
                }
                else
                {
                    Book.currentBook.isActive = false;
                    Book.currentBook.uimanager.HideAllButtons();
                    alertConnectionError.gameObject.SetActive(true);
                    alertConnectionError.transform.localScale = new Vector3(0.65f, 0.65f, 1);
                    alertConnectionError.hidePosition = -16;
                    alertConnectionError.showPosition = -0.42f;
                    AlertErrorCallback alertCallBack = new AlertErrorCallback(()=>
                    {
                        Book.currentBook.isActive = true;
                        Book.currentBook.uimanager.ShowAllButtons();
                    });
                    alertConnectionError.onSuccess = alertCallBack;
                    alertConnectionError.onFailed = null;
                    alertConnectionError.Open();
                }
            });
        }
    }

    public void BuyInApp(PurchasableItem inApp)
    {
        // Only the bookstore blocks the screen, and every outcome unblocks it again through
        // OnBuySuccess or OnBuyFailed.
        if (envType == EnvironmentType.BOOKSTORE)
        {
            MainMenu.mainMenu.buyBookAlert.blockScreen(true);
        }
        // Purchase takes four callbacks: success, cancel, failure and verification failure. Each
        // of the three failure callbacks logs its kind and calls OnBuyFailed.
        Billing.instance.Purchase(inApp.Id, () =>
        {
            iOSBinding.instance.Log("onSuccess");
            Analytics.instance.LogPurchase("Buy Coins", inApp.usdPrice, AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.FB | AnalyticsType.GA | AnalyticsType.HISTORY);
            Analytics.instance.LogEvent("Coins", "buy", inApp.coinsCost.ToString(), AnalyticsType.LOCALYTICS | AnalyticsType.GA | AnalyticsType.HISTORY, false);
            Analytics.instance.LogEvent(inApp.abTestConversionEvent, AnalyticsType.AMAZON, false);
            OnBuySuccess(inApp);
        }, () =>
        {
            Analytics.instance.LogEvent("Buy Coins", "cancel", inApp.coinsCost.ToString(), AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.FB | AnalyticsType.GA | AnalyticsType.HISTORY, false);
            iOSBinding.instance.Log("onCancel");
            OnBuyFailed();
        }, () =>
        {
            Analytics.instance.LogEvent("Buy Coins", "fail", inApp.coinsCost.ToString(), AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.FB | AnalyticsType.GA | AnalyticsType.HISTORY, false);
            iOSBinding.instance.Log("onFail");
            OnBuyFailed();
        }, () =>
        {
            Analytics.instance.LogEvent("Buy Coins", "verification fail", inApp.coinsCost.ToString(), AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.FB | AnalyticsType.GA | AnalyticsType.HISTORY, false);
            iOSBinding.instance.Log("onVerificationFail");
            OnBuyFailed();
        });
    }

    void OnBuySuccess(PurchasableItem inApp)
    {
        // Sets and saves the reg-inform flag, then credits the product's coinsCost; for example,
        // 500 coins on a balance of 1000 shows 1500 if the count label exists.
        BookStorePrefs.instance.SetInt("ShowRegInformAlert", 1);
        BookStorePrefs.instance.Save();
        if (envType == EnvironmentType.BOOKSTORE)
        {
            MainMenu.mainMenu.buyBookAlert.blockScreen(false);
        }
        UserData.instance.AddCoins(inApp.coinsCost);

        UpdateUserCoins();
    }

    void OnBuyFailed()
    {
        if (envType == EnvironmentType.BOOKSTORE)
        {
            MainMenu.mainMenu.buyBookAlert.blockScreen(false);
        }
    }
    
    /// <summary>
    /// Does nothing when no count label is assigned.
    /// </summary>
    void UpdateUserCoins()
    {
        if(userCoinsText != null)
        {
            userCoinsText.text = UserData.instance.getCoins().ToString();
        }
    }
}
