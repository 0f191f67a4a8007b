/*
 * Shows one coin product with its icon, an optional sticker, the coin amount and the store price,
 * and reports that product when clicked.
 */
using System;
using UnityEngine;
using LitJson;

public class AlertBuyCoinsItem : MonoBehaviour
{
    public UISprite icon;
    public UISprite sticker;
    public UILabel coins_price;
    public UILabel usd_price;

    /// <summary>
    /// Item on which user clicked
    /// </summary>
    private PurchasableItem currentInApp;

    /// <summary>
    /// Action when user click on item
    /// </summary>
    public System.Action<PurchasableItem> onClicked;

    /// <summary>
    /// Must run before Refresh or a click, since both use the stored product. "none" destroys the
    /// sticker object. Coins use "N0", so 1500 shows as 1,500 in an English culture.
    /// </summary>
    public void Init(PurchasableItem inApp, string spriteName, string stickerName)
    {
        currentInApp = inApp;
        icon.spriteName = spriteName;
        if (stickerName == "none")
        {
            Destroy(sticker.gameObject);
        }
        else
        {
            sticker.spriteName = stickerName;
        }
        coins_price.text = inApp.coinsCost.ToString("N0");
        usd_price.text = Billing.instance.GetPrice(inApp.Id);
    }

    public void OnClick()
    {
        if (onClicked != null)
        {
            onClicked(currentInApp);
        }
    }
    
    public void Refresh()
    {
        coins_price.text = currentInApp.coinsCost.ToString("N0");
        // The price text comes from Billing each time, so Refresh picks up a changed store price.
        usd_price.text = Billing.instance.GetPrice(currentInApp.Id);
    }
}
