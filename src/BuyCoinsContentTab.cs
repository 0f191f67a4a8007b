/*
 * Builds the buy-coins tab, with one grid cell per in-app product from BooksManager showing an
 * icon and an optional sticker, and runs the purchase when a cell is tapped. OnEnable captures the
 * product list and its count, and Init relies on both to rebuild the cells from scratch. BuyInApp
 * hands the product to Billing with four callbacks. Success logs analytics and credits coins,
 * while cancel, failure and verification failure only log and release the in-book screen block.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuyCoinsContentTab : MonoBehaviour
{
    public AlertKiosk alertKiosk;
    public GameObject itemToBuy;
    public UIGrid grid;
    public string[] iconsNames;
    public string[] stickersNames;
    public int alertwidth;

    #region Data

    /// <summary>
    /// Copied from the product count in OnEnable; Init builds exactly this many cells.
    /// </summary>
    private int itemsOnAlert;
    private List<AlertBuyCoinsItem> items = new List<AlertBuyCoinsItem>();

    private List<PurchasableItem> inAppsList;

    #endregion

    void OnEnable()
    {
        inAppsList = Singleton<BooksManager>.instance.inAppList;
        itemsOnAlert = inAppsList.Count;
    }

    public void Init()
    {
        // Cells from an earlier Init are destroyed first, so repeated calls do not stack
        // duplicates.
        foreach (AlertBuyCoinsItem o in items)
        {
            Destroy(o.gameObject);
        }
        items.Clear();
        int j = 0;
        for (int i = 0; i < itemsOnAlert; i++)
        {
            PurchasableItem purchasableItem = inAppsList[i];

            GameObject itemIco = Instantiate(itemToBuy) as GameObject;
            AlertBuyCoinsItem itemCtrl = itemIco.GetComponent<AlertBuyCoinsItem>();

            grid.AddChild(itemIco.transform);
            itemIco.transform.localScale = Vector3.one;
            itemIco.transform.localPosition = Vector3.zero;

            string lang = string.Empty;

            // Sticker names get "_ru" for Russian and "_en" for every other language.
            if (LanguagesManager.sharedObject().currentLanguage == "ru")
                lang = "_ru";
            else
                lang = "_en";

            // Popular is checked before best, so a product flagged as both gets stickersNames[0].
            if (purchasableItem.isPopular)
            {
				// iconsNames is indexed by product position, since j stays 0, so it needs at least
				// as many entries as there are products.
				itemCtrl.Init(purchasableItem, iconsNames[j + i], stickersNames[0] + lang);
            }
            else if (purchasableItem.isBest)
            {
				itemCtrl.Init(purchasableItem, iconsNames[j + i], stickersNames[1] + lang);
            }
            else
            {
				itemCtrl.Init(purchasableItem, iconsNames[j + i], "none");
            }

            itemCtrl.Refresh();
            items.Add(itemCtrl);

            if (itemCtrl != null)
            {
                itemCtrl.onClicked += OnInapTap;
            }
        }
        // Integer division spreads the alert width over the cells, e.g. 900 / 4 = 225. With no
        // products this divides by zero.
        grid.cellWidth = alertwidth / items.Count;
        grid.Reposition();
        grid.repositionNow = true;
    }

    void OnInapTap(PurchasableItem inApp)
    {
        Singleton<iOSBinding>.instance.Log("OnInapTap: " + inApp.priceInLocalCurrency);

        if (Singleton<iOSBinding>.instance.hasInternetConnection())
        {
            BuyInApp(inApp);
        }
        else
        {
            alertKiosk.CloseNoConnection();
        }
    }

    public void BuyInApp(PurchasableItem inApp)
    {
        // Inside a book the screen stays blocked until a Billing callback releases it through
        // OnBuySuccess or OnBuyFailed.
        if (alertKiosk.envType == EnvironmentType.INSIDE_BOOK)
        {
            MainMenu.mainMenu.buyBookAlert.blockScreen(true);
        }

        // The callbacks are passed in this order: success, cancel, failure, then verification
        // failure, as their log texts show.
        Singleton<Billing>.instance.Purchase(inApp.Id, () =>
        {
            Singleton<iOSBinding>.instance.Log("onSuccess");

            Singleton<Analytics>.instance.LogPurchase("Buy Coins", inApp.usdPrice, AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.FB | AnalyticsType.GA | AnalyticsType.HISTORY);

            Singleton<Analytics>.instance.LogEvent("Coins", "buy", inApp.coinsCost.ToString(),
                AnalyticsType.LOCALYTICS | AnalyticsType.GA | AnalyticsType.HISTORY);

            Singleton<Analytics>.instance.LogEvent(inApp.abTestConversionEvent, AnalyticsType.AMAZON);

            OnBuySuccess(inApp);
        }, () =>
        {
            Singleton<Analytics>.instance.LogEvent("Buy Coins", "cancel", inApp.coinsCost.ToString(),
                AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.FB | AnalyticsType.GA | AnalyticsType.HISTORY);
            Singleton<iOSBinding>.instance.Log("onCancel");

            OnBuyFailed();
        }, () =>
        {
            Singleton<Analytics>.instance.LogEvent("Buy Coins", "fail", inApp.coinsCost.ToString(),
                AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.FB | AnalyticsType.GA | AnalyticsType.HISTORY);
            Singleton<iOSBinding>.instance.Log("onFail");

            OnBuyFailed();
        }, () =>
        {
            Singleton<Analytics>.instance.LogEvent("Buy Coins", "verification fail", inApp.coinsCost.ToString(),
                AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.FB | AnalyticsType.GA | AnalyticsType.HISTORY);
            Singleton<iOSBinding>.instance.Log("onVerificationFail");

            OnBuyFailed();
        });
    }

    void OnBuySuccess(PurchasableItem inApp)
    {
        // Marks the user as a buyer in prefs and saves them before subscribing to the "buyer" push
        // channel.
        Singleton<BookStorePrefs>.instance.SetInt("ShowRegInformAlert", 1);
        Singleton<BookStorePrefs>.instance.SetInt("isBuyer", 1);
        Singleton<BookStorePrefs>.instance.Save();

        Singleton<ParseNotificationPlugin>.instance.SubscribeToChannel("buyer");

        if (alertKiosk.envType == EnvironmentType.INSIDE_BOOK)
        {
            MainMenu.mainMenu.buyBookAlert.blockScreen(false);
        }

        // Credits coins equal to the product's coinsCost, then refreshes the kiosk view so it
        // shows the new balance.
        Singleton<UserData>.instance.AddCoins(inApp.coinsCost);

        alertKiosk.UpdateView();
    }

    void OnBuyFailed()
    {
        if (alertKiosk.envType == EnvironmentType.INSIDE_BOOK)
        {
            MainMenu.mainMenu.buyBookAlert.blockScreen(false);
        }
    }

}
