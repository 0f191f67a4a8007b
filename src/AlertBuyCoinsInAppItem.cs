/*
 * Builds one row of the coin shop for a PurchasableItem and reports taps through onPressed with
 * that item. Create picks one of two layouts: a textured button with a hover fade, built by
 * BuildButton, or cloned coin and price texts with a copy of a template button. Copies of the icon
 * and the label are added unless the item is an offer. UpdatePrice later shows the price text once
 * the item has a local price.
 */
using System;
using UnityEngine;

public class AlertBuyCoinsInAppItem : MonoBehaviour
{
	public GKText coins_value;
	public GKText money_price;
	private GKObject coins_icon;
	private GKObject label;

	public PurchasableItem inApp;
	
	public GKButton inAppButton;

	[HideInInspector]
	public GKObject buttonNormal;
	
	[HideInInspector]
	public GKObject buttonHover;
	
	public Action<PurchasableItem> onPressed;

	/// <summary>
	/// Returns this so the call can be chained. The template button, icon and label are
	/// instantiated as copies and placed at the templates' local positions.
	/// </summary>
	public AlertBuyCoinsInAppItem Create(PurchasableItem inApp, GKButton button, GKObject icon, GKObject label = null, Texture2D buttonNormalTexture = null, Texture2D buttonHoverTexture = null)
	{
		this.inApp = inApp;
		if(button != null)
		{
			// The textured layout is used only when both textures are given; the coin and price
			// text objects are then destroyed.
			if(buttonNormalTexture != null && buttonHoverTexture != null)
			{
				BuildButton(buttonNormalTexture, buttonHoverTexture, buttonNormalTexture.width, buttonNormalTexture.height);
				UnityEngine.Object.Destroy(coins_value.gameObject);
				UnityEngine.Object.Destroy(money_price.gameObject);
				buttonNormal.transform.parent = transform;
				buttonNormal.transform.localPosition = button.transform.localPosition;
				buttonHover.opacity = 0f;
			}
			else
			{
				GKText coinsText = CustomFunctions.CloneGkText(coins_value, inApp.coinsCost.ToString("N0"));
				UnityEngine.Object.DestroyImmediate(coins_value.gameObject);
				coins_value = coinsText;
				GKText priceText = CustomFunctions.CloneGkText(money_price, Singleton<Billing>.instance.GetPrice(inApp.Id));
				UnityEngine.Object.DestroyImmediate(money_price.gameObject);
				money_price = priceText;
				// A zero local price hides the price text; UpdatePrice shows it once a non-zero
				// price arrives.
				if(inApp.priceInLocalCurrency == 0m)
				{
					money_price.opacity = 0f;
					money_price.gameObject.SetActive(false);
				}
				// Each row gets its own instance of the template button, whose tap goes to OnTap
				// and then to onPressed.
				inAppButton = (UnityEngine.Object.Instantiate(button.gameObject) as GameObject).GetComponent<GKButton>();
				inAppButton.transform.parent = transform;
				inAppButton.transform.localPosition = button.transform.localPosition;
				inAppButton.button.onTap += OnTap;
			}
		}
		if(icon != null && !inApp.isForOffer)
		{
			coins_icon = (UnityEngine.Object.Instantiate(icon.gameObject) as GameObject).GetComponent<GKObject>();
			coins_icon.transform.parent = transform;
			coins_icon.transform.localPosition = icon.transform.localPosition;
		}
		if(label != null && !inApp.isForOffer)
		{
			this.label = (UnityEngine.Object.Instantiate(label.gameObject) as GameObject).GetComponent<GKObject>();
			this.label.transform.parent = transform;
			this.label.transform.localPosition = label.transform.localPosition;
		}
		return this;
	}

	private void OnTap(GKBase self, int tapCount)
	{
		if(onPressed != null)
		{
			onPressed(inApp);
		}
	}

	/// <summary>
	/// Hides the hover overlay of inAppButton, which only Create's text layout or the inspector
	/// assigns.
	/// </summary>
	public void Reset()
	{
		inAppButton.buttonOver.gameObject.SetActive(false);
	}

	public void UpdatePrice(PurchasableItem _inApp)
	{
		inApp = _inApp;
		// A zero price returns early, so the text stays hidden and keeps its previous string.
		if(inApp.priceInLocalCurrency == 0m)
		{
			return;
		}
		money_price.opacity = 1f;
		money_price.gameObject.SetActive(true);
		money_price.text = Singleton<Billing>.instance.GetPrice(inApp.Id);
		money_price.ForceUpdateMesh();
	}

	private void BuildButton(Texture2D normal, Texture2D hover, float width, float height)
	{
		// The hover layer becomes fully visible on finger down. On finger up or out it fades to 0
		// over 0.3 seconds and is then deactivated. A tap calls onPressed with the current inApp.
		AlertOffer.CreateButtton(transform, out buttonNormal, out buttonHover, gameObject.name, normal, hover, width, height, -0.02f);
		buttonNormal.onFingerUp = (GKEvent)Delegate.Combine(buttonNormal.onFingerUp, new GKEvent(delegate
		{
			Tween.OpacityTo(new object[]
			{
				buttonHover,
				"to",
				0f,
				"time",
				0.3f,
				"oncomplete",
				new TweenCallback(delegate()
				{
					buttonHover.gameObject.SetActive(false);
				})
			});
		}));
		buttonNormal.onFingerDown = (GKEvent)Delegate.Combine(buttonNormal.onFingerDown, new GKEvent(delegate
		{
			buttonHover.gameObject.SetActive(true);
			buttonHover.opacity = 1f;
		}));
		buttonNormal.onFingerOut = (GKEvent)Delegate.Combine(buttonNormal.onFingerOut, new GKEvent(delegate
		{
			Tween.OpacityTo(new object[]
			{
				buttonHover,
				"to",
				0f,
				"time",
				0.3f,
				"oncomplete",
				new TweenCallback(delegate()
				{
					buttonHover.gameObject.SetActive(false);
				})
			});
		}));
		buttonNormal.onTap = (GKTapEvent)Delegate.Combine(buttonNormal.onTap, new GKTapEvent(delegate(GKBase a, int b)
		{
			if(onPressed != null)
			{
				onPressed(inApp);
			}
		}));
	}
}
