/*
 * Shows the coin purchase alert. OnEnable reads the in-app list and hooks up the ad button and the
 * close callback. Show then rebuilds one item per purchasable entry and lays the items out in a
 * row. A tap on an item goes through OnInapTap, which checks the connection, then BuyInApp, whose
 * billing callbacks end in OnBuySuccess or OnBuyFailed. OnEnable must run before Show, because
 * Show walks the entry count that OnEnable cached. envType, set by Show, decides whether the main
 * menu's screen blocker and connection error alert are used or this alert's own ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static GameKit;

public class AlertBuyCoinsNew : AlertBase
{
    /// <summary>
    /// Kept in a field so OnDisable and OnDestroy can remove the same instance that OnEnable added.
    /// It runs the static closeAction hook when one is set, then asks BooksManager to refresh its
    /// notification state.
    /// </summary>
    private AlertCallback closeCallBack = delegate {
        if (AlertBuyCoinsNew.closeAction != null) {
            AlertBuyCoinsNew.closeAction();
        }
        Singleton<BooksManager>.instance.UpdateNotify();
    };
    /// <summary>
    /// Recomputed on each Show: alertWidth is the usable width, itemWidth is each item's even share
    /// of it, and itemsOnAlert is the entry count cached by OnEnable.
    /// </summary>
    private float itemWidth;
    private float alertWidth;
    private int itemsOnAlert;
    public AlertConnectionError alertConnectionError;
    public GameObject prefabsContainer;
    public AlertBuyCoinsInAppItem itemPrefab;
    public GKButton inAppButton;
    /// <summary>
    /// Button graphics matched to inAppsList by index in Show, so this needs at least as many
    /// entries as the list.
    /// </summary>
    public GKObject[] inApps;
    public GKObject bestValue_label_ru;
    public GKObject mostPopular_label_ru;
    public GKObject bestValue_label_eng;
    public GKObject mostPopular_label_eng;
    public GKHMultiButtons advButton;
    public GKText title;
    public GKText advButtontitle;
    public string bonusNormal;
    public string bonusHover;
    public AlertCristmassBonus cristmasBonusAlert;
    /// <summary>
    /// The item whose Id is "bonus". Show holds it back and appends it after every other item, so
    /// it ends up in the rightmost slot.
    /// </summary>
    private AlertBuyCoinsInAppItem bonusInAppItem;
    private List<AlertBuyCoinsInAppItem> items = new List<AlertBuyCoinsInAppItem>();
    private List<Vector3> positions = new List<Vector3>();
    /// <summary>
    /// Captured in OnAwake. Show restores it before layout so an adaptorScale applied on an earlier
    /// INSIDE_BOOK showing does not carry over.
    /// </summary>
    private Vector3 initialScale = Vector3.one;
    private List<PurchasableItem> inAppsList;
    public GKText userCoinsText;
    [HideInInspector]
    public EnvironmentType envType;
    [HideInInspector]
    public float adaptorScale = 1f;

    /// <summary>
    /// Static, so it is shared by all instances; closeCallBack calls it when it is set.
    /// </summary>
    public static Action closeAction = null;

    private void OnEnable() {
   	    inAppsList = Singleton<BooksManager>.instance.inAppList;
   	    itemsOnAlert = inAppsList.Count;
   	    Debug.Log("Inapps count " + itemsOnAlert);
   	    if (advButton != null) {
   		    advButton.onTap = (TapEvent)Delegate.Combine(advButton.onTap, new TapEvent(OnShowAdv));
   	    }
   	    // Delegate.Combine appends to the existing onClose chain rather than replacing other
   	    // subscribers.
   	    onClose = (AlertCallback)Delegate.Combine(onClose, closeCallBack);
   	    title.text = CoreText.sharedObject().getCurrentLocale("buy_coins");
   	    if (advButton != null) {
   		    advButtontitle.text = CoreText.sharedObject().getCurrentLocale("get_free_coins");
   	    }
    }

    private void OnDisable() {
   	    if (advButton != null) {
   		    // Delegate.Remove matches by target and method, so a fresh TapEvent for OnShowAdv
   		    // removes the one added in OnEnable.
   		    advButton.onTap = (TapEvent)Delegate.Remove(advButton.onTap, new TapEvent(OnShowAdv));
   	    }
   	    onClose = (AlertCallback)Delegate.Remove(onClose, closeCallBack);
    }

    private void OnDestroy() {
   	    if (advButton != null) {
   		    advButton.onTap = (TapEvent)Delegate.Remove(advButton.onTap, new TapEvent(OnShowAdv));
   	    }
   	    onClose = (AlertCallback)Delegate.Remove(onClose, closeCallBack);
    }

    public void Show(bool withPixel, EnvironmentType env = EnvironmentType.BOOKSTORE) {
   	    // Reset first, because the INSIDE_BOOK branch below rescales the alert to adaptorScale.
   	    gameObject.transform.localScale = initialScale;
   	    Singleton<Analytics>.instance.LogEvent("Buy coins screen view", AnalyticsType.FLURRY | AnalyticsType.LOCALYTICS | AnalyticsType.GA | AnalyticsType.HISTORY);
   	    // Destroys the items from a previous Show so repeated calls don't stack duplicates.
   	    foreach (AlertBuyCoinsInAppItem current in items) {
   		    UnityEngine.Object.Destroy(current.gameObject);
   	    }
   	    items.Clear();
   	    OfferDescr currentOffer = Singleton<OffersManager>.instance.currentOffer;
   	    for (int i = 0; i < itemsOnAlert; i++) {
   		    PurchasableItem purchasableItem = inAppsList[i];
   		    AlertBuyCoinsInAppItem alertBuyCoinsInAppItem = null;
   		    GKObject label = null;
   		    // Picks the badge in the current language. Best value wins over most popular, so an
   		    // entry flagged as both gets the best-value label. The other language's labels are
   		    // switched off.
   		    if (LanguagesManager.sharedObject().currentLanguage == "ru") {
   			    if (purchasableItem.isBest) {
   				    label = bestValue_label_ru;
   			    }
   			    else {
   				    if (purchasableItem.isPopular) {
   					    label = mostPopular_label_ru;
   				    }
   			    }
   			    bestValue_label_eng.gameObject.SetActive(false);
   			    mostPopular_label_eng.gameObject.SetActive(false);
   		    }
   		    else {
   			    if (purchasableItem.isBest) {
   				    label = bestValue_label_eng;
   			    }
   			    else {
   				    if (purchasableItem.isPopular) {
   					    label = mostPopular_label_eng;
   				    }
   			    }
   			    bestValue_label_ru.gameObject.SetActive(false);
   			    mostPopular_label_ru.gameObject.SetActive(false);
   		    }
   		    // Each new item gets the entry, the shared button template, the graphic at the same
   		    // index i and the chosen label, or null for no label.
   		    alertBuyCoinsInAppItem = (UnityEngine.Object.Instantiate(this.itemPrefab) as AlertBuyCoinsInAppItem).Create(purchasableItem, this.inAppButton, this.inApps[i], label, null, null);
   		    if (alertBuyCoinsInAppItem != null) {
   			    alertBuyCoinsInAppItem.onPressed += OnInapTap;
   			    alertBuyCoinsInAppItem.transform.parent = transform;
   			    alertBuyCoinsInAppItem.transform.localPosition = Vector3.zero;
   			    if (purchasableItem.Id != "bonus") {
   				    items.Add(alertBuyCoinsInAppItem);
   			    }
   			    else {
   				    bonusInAppItem = alertBuyCoinsInAppItem;
   			    }
   		    }
   	    }
   	    if (bonusInAppItem != null) {
   		    // The bonus item shows no hover button.
   		    bonusInAppItem.buttonHover.gameObject.SetActive(false);
   		    items.Add(bonusInAppItem);
   	    }
   	    Open(withPixel);
   	    // Measured after Open: the background's rendered width, trimmed to 95%, is split evenly
   	    // among the items.
   	    alertWidth = gkbg.renderer.bounds.size.x * 0.95f;
   	    itemWidth = alertWidth / items.Count;
   	    // For a width of 10 and 4 items, itemWidth is 2.5 and the centres are -3.75, -1.25, 1.25
   	    // and 3.75.
   	    positions = GetPositions(items.Count, alertWidth, itemWidth);
   	    for (int j = 0; j < items.Count; j++) {
   		    items[j].transform.localPosition = positions[j];
   		    // Each item shrinks to 90% of its current scale and moves 0.6 down along its own axes.
   		    items[j].transform.localScale = items[j].transform.localScale * 0.9f;
   		    items[j].transform.Translate(0f, -0.6f, 0f);
   	    }
   	    if (prefabsContainer != null) {
   		    CustomFunctions.SetActiveRecursively(prefabsContainer, false);
   	    }
   	    Singleton<Analytics>.instance.LogEvent("InAppListShowed", AnalyticsType.AMAZON);
   	    envType = env;
   	    // Inside a book, the balance counter is shown and the alert is scaled by adaptorScale.
   	    // Elsewhere the counter is hidden.
   	    if (envType == EnvironmentType.INSIDE_BOOK) {
   		    if (userCoinsText != null) {
   			    userCoinsText.gameObject.transform.parent.gameObject.SetActive(true);
   		    }
   		    gameObject.transform.localScale = new Vector3(adaptorScale, adaptorScale, 1f);
   		    UpdateUserCoins();
   	    }
   	    else {
   		    if (userCoinsText != null) {
   			    userCoinsText.gameObject.transform.parent.gameObject.SetActive(false);
   		    }
   	    }
    }

    private void UpdateUserCoins() {
   	    if (userCoinsText != null) {
   		    // ForceUpdateMesh makes the new balance render at once.
   		    userCoinsText.text = Singleton<UserData>.instance.getCoins().ToString();
   		    userCoinsText.ForceUpdateMesh();
   	    }
    }

    /// <summary>
    /// Returns x centres for itemsCount equal slots across alertWidth, measured from the alert's
    /// middle. Slot i sits at itemWidth*(i+0.5)-alertWidth/2. Zero items give an empty list.
    /// </summary>
    private List<Vector3> GetPositions(int itemsCount, float alertWidth, float itemWidth) {
   	    List<Vector3> list = new List<Vector3>();
   	    for (int i = 0; i < itemsCount; i++) {
   		    list.Add(new Vector3(itemWidth * (i + 0.5f) - alertWidth / 2f, 0f, 0f));
   	    }
   	    return list;
    }

    private void OnShowAdv(GKBase self, int tapCount) {
   	    // Only closes the alert; the empty callback does nothing further.
   	    base.Close(delegate {});
    }

    private void OnInapTap(PurchasableItem inApp) {
   	    Singleton<iOSBinding>.instance.Log("OnInapTap: " + inApp.priceInLocalCurrency);
   	    // With a connection, the purchase starts at once. Without one, the alert closes first and
   	    // the error alert opens in its close callback.
   	    if (Singleton<iOSBinding>.instance.hasInternetConnection()) {
   		    this.BuyInApp(inApp);
   		    return;
   	    }
   	    base.Close(delegate {
   		    if (envType == EnvironmentType.BOOKSTORE) {
   			    // Handlers are cleared so that callbacks left on the shared error alert don't fire
   			    // when it is dismissed.
   			    MainMenu.mainMenu.alertConnectionError.onSuccess = null;
   			    MainMenu.mainMenu.alertConnectionError.onFailed = null;
   			    MainMenu.mainMenu.alertConnectionError.Open();
   		    }
   		    else {
   			    // The local error alert takes this alert's position and slide positions and is
   			    // drawn at 65% scale.
   			    alertConnectionError.gameObject.SetActive(true);
   			    alertConnectionError.transform.localPosition = this.gameObject.transform.localPosition;
   			    alertConnectionError.transform.localScale = new Vector3(0.65f, 0.65f, 1f);
   			    alertConnectionError.hidePosition = hidePosition.y;
   			    alertConnectionError.showPosition = showPosition.y;
   			    alertConnectionError.onSuccess = null;
   			    alertConnectionError.onFailed = null;
   			    alertConnectionError.Open();
   		    }
   	    });
    }

    public void BuyInApp(PurchasableItem inApp) {
   	    // In the bookstore, the main menu screen is blocked while the purchase is pending;
   	    // OnBuySuccess and OnBuyFailed release it.
   	    if (envType == EnvironmentType.BOOKSTORE) {
   		    MainMenu.mainMenu.buyBookAlert.blockScreen(true);
   	    }
   	    // The four callbacks are success, cancel, failure and verification failure. The three
   	    // non-success paths log with the coin amount and end in OnBuyFailed, so the block is
   	    // released either way.
   	    Singleton<Billing>.instance.Purchase(inApp.Id, delegate {
   		    Singleton<iOSBinding>.instance.Log("onSuccess");
   		    Singleton<Analytics>.instance.LogPurchase("Buy Coins", inApp.usdPrice, AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.FB | AnalyticsType.GA | AnalyticsType.HISTORY);
   		    Singleton<Analytics>.instance.LogEvent("Coins", "buy", inApp.coinsCost.ToString(), AnalyticsType.LOCALYTICS | AnalyticsType.GA | AnalyticsType.HISTORY);
   		    Singleton<Analytics>.instance.LogEvent(inApp.abTestConversionEvent, AnalyticsType.AMAZON);
   		    this.OnBuySuccess(inApp);
   	    }, delegate {
   		    Singleton<Analytics>.instance.LogEvent("Buy Coins", "cancel", inApp.coinsCost.ToString(), AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.FB | AnalyticsType.GA | AnalyticsType.HISTORY);
   		    Singleton<iOSBinding>.instance.Log("onCancel");
   		    this.OnBuyFailed();
   	    }, delegate {
   		    Singleton<Analytics>.instance.LogEvent("Buy Coins", "fail", inApp.coinsCost.ToString(), AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.FB | AnalyticsType.GA | AnalyticsType.HISTORY);
   		    Singleton<iOSBinding>.instance.Log("onFail");
   		    this.OnBuyFailed();
   	    }, delegate {
   		    Singleton<Analytics>.instance.LogEvent("Buy Coins", "verification fail", inApp.coinsCost.ToString(), AnalyticsType.LOCALYTICS | AnalyticsType.APPSFLYER | AnalyticsType.FB | AnalyticsType.GA | AnalyticsType.HISTORY);
   		    Singleton<iOSBinding>.instance.Log("onVerificationFail");
   		    this.OnBuyFailed();
   	    });
    }

    private void OnBuySuccess(PurchasableItem inApp) {
   	    if (envType == EnvironmentType.BOOKSTORE) {
   		    MainMenu.mainMenu.buyBookAlert.blockScreen(false);
   	    }
   	    // Credits coinsCost and refreshes the counter, which only has an effect when userCoinsText
   	    // is set.
   	    Singleton<UserData>.instance.AddCoins(inApp.coinsCost);
   	    UpdateUserCoins();
    }

    private void OnBuyFailed() {
   	    if (envType == EnvironmentType.BOOKSTORE) {
   		    MainMenu.mainMenu.buyBookAlert.blockScreen(false);
   	    }
    }

    public override void OnAwake() {
   	    base.OnAwake();
   	    // Base setup runs first, then the editor-set scale is stored for Show to restore.
   	    initialScale = gameObject.transform.localScale;
    }
}
