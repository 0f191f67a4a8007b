/*
 * Wraps Unibill purchases and restores. Init retries Unibiller.Initialise every five seconds while
 * online until OnBillerReady reports success. Purchase and Restore store the caller's callbacks,
 * show the activity indicator and ping the verification server before starting the store
 * operation. Unibill events then return to the handlers: a completed purchase is posted to the
 * verification server with its store receipt, and PurchaseVerified fires the success or
 * verification-failure callback for whichever operation is running, then clears its state. Flags
 * allow one purchase and one restore at a time, and standalone platforms skip both the ping and
 * the verification.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Billing : Singleton<Billing>
{
	private const string ADD_COINS_RESPONSE = "add_coins";
	private const string NO_COINS_RESPONSE = "no_coins";

	/// <summary>
	/// Set only by a successful OnBillerReady; it also ends the retry loop in InitializeUnibiller.
	/// </summary>
	public bool initialized = false;
	/// <summary>
	/// True from PurchaseStart until PurchaseDone; a Purchase call made during that time is
	/// cancelled at once.
	/// </summary>
	public bool pruchaseProcessing = false;
	public bool restoreProcessing = false;

	/// <summary>
	/// Held for a single purchase only; PurchaseDone nulls them, so events that arrive later find
	/// no callback.
	/// </summary>
	private Action onPurchaseSuccess;
	private Action onPurchaseCancel;
	private Action onPurchaseFail;
	private Action onPurchaseVerificationFail;

	private Action<PurchaseEvent> onRestoreInAppSuccess;
	private Action<PurchaseEvent> onRestoreInAppVerificationFail;

	private string verificationUrl =  "http://iap-verify.example/validateiap?key=YOUR_VERIFICATION_KEY";
	private string pingUrl = "http://iap-verify.example/ping?key=YOUR_VERIFICATION_KEY";

	public override void Init() 
	{
		base.Init();

		StartCoroutine(InitializeUnibiller());
	}

	/// <summary>
	/// Formats the symbol, a space and the price to two decimals with group separators, so "USD"
	/// and 1234.5 give "USD 1,234.50" under an English culture; returns empty before Unibill is
	/// ready.
	/// </summary>
	public string GetPrice(string purchasableId)
	{
		PurchasableItem item = Unibiller.GetPurchasableItemById(purchasableId);
		if(Unibiller.Initialised)
			return item.isoCurrencySymbol + " " + item.priceInLocalCurrency.ToString("N2");
		else
			return string.Empty;
	}

	public string GetCurrency(string purchasableId)
	{
		// Uses this class's initialized flag rather than Unibiller.Initialised.
		if( !initialized)
			return string.Empty;	

		PurchasableItem item = Unibiller.GetPurchasableItemById(purchasableId);
		return item.isoCurrencySymbol;
	}

	public List<PurchasableItem>  GetPurchasableItemsByABTestIndex(int abTestIndex)
	{
		if(!initialized)
			return new List<PurchasableItem>();
		
		return Unibiller.GetPurchasableItemsByABTestIndex(abTestIndex);
	}

	/// <summary>
	/// Returns without invoking any callback when a restore is already running, billing is not
	/// ready, or Unibill is not initialised; a failed ping ends the restore without callbacks too.
	/// </summary>
	public void Restore(Action<PurchaseEvent> onRestoreInAppSuccess, Action<PurchaseEvent> onRestoreInAppVerificationFail)
	{
		if(restoreProcessing)
		{
			return;
		}
		
		if(initialized)
		{
			if(!Unibiller.Initialised)
			{
				return;
			}

			this.onRestoreInAppSuccess = onRestoreInAppSuccess;
			this.onRestoreInAppVerificationFail = onRestoreInAppVerificationFail;

			RestoreStart();

			StartCoroutine(PingServer(delegate() {
				Unibiller.restoreTransactions();
			}, delegate() {
				RestoreDone();
			}));
		}
	}

	/// <summary>
	/// A purchase already in progress triggers onCancel, which is invoked without a null check, so
	/// callers must pass it; billing not ready or an unknown id triggers onFail.
	/// </summary>
	public void Purchase(string purchasableId, Action onSuccess, Action onCancel, Action onFail, Action onVerificationFail)
	{		
		if(pruchaseProcessing)
		{
			Singleton<iOSBinding>.instance.Log("OnCancel: " + pruchaseProcessing + "\t" + initialized);
			onCancel();
			return;
		}

		if(initialized)
		{
			if(!Unibiller.Initialised || Unibiller.GetPurchasableItemById(purchasableId) == null)
			{
				onFail();
				return;
			}

			onPurchaseSuccess = onSuccess;
			onPurchaseCancel = onCancel;
			onPurchaseFail = onFail;
			onPurchaseVerificationFail = onVerificationFail;

			PurchaseStart();

			// A successful ping starts the store purchase; a failed ping reports onFail and
			// releases the purchase state.
			StartCoroutine(PingServer(delegate() {
				Unibiller.initiatePurchase(purchasableId, string.Empty);
			}, delegate() {
				if(onPurchaseFail != null)
					onPurchaseFail();
				PurchaseDone();
			}));
		}
		else
		{
			onFail();
		}
	}

	private void PurchaseStart()
	{
		Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
		Handheld.StartActivityIndicator();
		pruchaseProcessing = true;
	}

	/// <summary>
	/// Clears the flag and callbacks together so that the next Purchase starts from a clean state.
	/// </summary>
	private void PurchaseDone()
	{
		Handheld.StopActivityIndicator();

		onPurchaseSuccess = null;
		onPurchaseCancel = null;
		onPurchaseFail = null;
		onPurchaseVerificationFail = null;
		pruchaseProcessing = false;
	}


	private void RestoreStart()
	{
		Singleton<iOSBinding>.instance.Log("RestoreStart");
		Handheld.SetActivityIndicatorStyle(AndroidActivityIndicatorStyle.Large);
		Handheld.StartActivityIndicator();
		restoreProcessing = true;
	}
	
	private void RestoreDone()
	{
		Singleton<iOSBinding>.instance.Log("RestoreDone");
		Handheld.StopActivityIndicator();
		
		onRestoreInAppSuccess = null;
		onRestoreInAppVerificationFail = null;
		restoreProcessing = false;
	}

	/// <summary>
	/// Platforms whose name contains "standalone" succeed at once; the others send a GET request to
	/// pingUrl.
	/// </summary>
	private IEnumerator PingServer(Action onSuccess, Action onFail)
	{
		Platforms platform = PlatformsManager.sharedObject().GetDefaultPlatform();
		
		if(platform.name.ToLower().Contains("standalone"))
		{
			onSuccess();
			yield break;
		}

		var www = new WWW(pingUrl);
		yield return www;

		// Fails on a request error or a body of exactly "false"; any other body counts as success.
		if (www.error != null || www.text == "false")
		{
			Singleton<iOSBinding>.instance.Log("Ping responce: " + www.text);
			Singleton<iOSBinding>.instance.Log("Ping error: " + www.error);
			onFail();
		}
		else
		{
			Singleton<iOSBinding>.instance.Log("Ping to server: " + www.text);
			onSuccess();
		}
	}
		
	/// <summary>
	/// Posts the item id, local id, bundle id, store name and receipt. A purchase counts as
	/// verified only when the body is exactly "true"; with any other billing platform, or an empty
	/// URL, nothing is posted and the result is unverified.
	/// </summary>
	private IEnumerator VerifyPurchase(PurchaseEvent e)
	{
		string serverResponse = string.Empty;
		bool verified = false;

		Platforms platformName = PlatformsManager.sharedObject().GetDefaultPlatform();
		
		if(platformName.name.ToLower().Contains("standalone"))
		{
			verified = true;
			PurchaseVerified(e, verified, serverResponse);
			yield break;
		}

		if(!string.IsNullOrEmpty(verificationUrl))
		{
			bool verify = true;

			var form = new WWWForm();
			
			form.AddField("id", e.PurchasedItem.Id);
			form.AddField("productid", e.PurchasedItem.LocalId);
			form.AddField("bundleid", PlatformsManager.sharedObject().GetDefaultPlatform().bundleID);

			var platform = Unibiller.BillingPlatform;

			if(platform == Unibill.Impl.BillingPlatform.GooglePlay)
			{
				// The Google Play receipt is JSON whose "json" field is itself a JSON string; only
				// the inner purchaseToken is sent.
				Hashtable hash = JSON.JsonDecode(e.Receipt) as Hashtable;

				var data = hash["json"] as string;

				Hashtable receipt = JSON.JsonDecode(data) as Hashtable;

				form.AddField("store", "google");
				form.AddField("receipt", receipt["purchaseToken"] as string);
			}
			else if(platform == Unibill.Impl.BillingPlatform.AmazonAppstore)
			{
				form.AddField("store", "amazon");
				form.AddField("receipt", e.Receipt);
			}
			else if(platform == Unibill.Impl.BillingPlatform.SamsungApps)
			{
				form.AddField("store", "samsung");
				form.AddField("receipt", e.Receipt);
			}
			else
			{
				verify = false;
			}

			if (verify)
			{
				var www = new WWW(verificationUrl, form);
				yield return www;
			
				if (www.error == null)
				{
					Singleton<iOSBinding>.instance.Log("Verify response: " + www.text);

					if(www.text == "true")
					{
						verified = true;
					}

					serverResponse = www.text;
				}
				else
				{
					Singleton<iOSBinding>.instance.Log("Verify error: " + www.error);
				}
			}
		}

		PurchaseVerified(e, verified, serverResponse);
	}

	
	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable means a disabled object receives no billing
	/// events.
	/// </summary>
	private void OnEnable()
	{
		Unibiller.onBillerReady += OnBillerReady;
		Unibiller.onPurchaseCancelled += OnCancelled;
		Unibiller.onPurchaseFailed += OnFailed;
		Unibiller.onPurchaseCompleteEvent += OnPurchased;
		Unibiller.onTransactionsRestored += OnRestored;
	}

	private void OnDisable()
	{
		Unibiller.onBillerReady -= OnBillerReady;
		Unibiller.onPurchaseCancelled -= OnCancelled;
		Unibiller.onPurchaseFailed -= OnFailed;
		Unibiller.onPurchaseCompleteEvent -= OnPurchased;
		Unibiller.onTransactionsRestored -= OnRestored;
	}

	#region EVENTS

	/// <summary>
	/// Only SUCCESS sets initialized and posts OnBillingInited; any other state keeps the retry
	/// loop going.
	/// </summary>
	private void OnBillerReady(UnibillState state)
	{
		Singleton<iOSBinding>.instance.Log("OnBillerReady: " + state);

		if (state == UnibillState.SUCCESS) 
		{
			initialized = true;
			Singleton<NotificationCenter>.instance.PostNotification(this, "OnBillingInited");
		}
	}

	/// <summary>
	/// Initialise is called only while online; the loop exits on the first check after initialized
	/// becomes true.
	/// </summary>
	IEnumerator InitializeUnibiller ()
	{
		while(!initialized)
		{
			Singleton<iOSBinding>.instance.Log("InitializeUnibiller.\tUnibiller.Initialise();\t" + Singleton<iOSBinding>.instance.hasInternetConnection());
			if(Singleton<iOSBinding>.instance.hasInternetConnection())
			{
				Unibiller.Initialise();
			}

			yield return new WaitForSeconds(5f);
		}
	}
	
	/// <summary>
	/// Every completed-purchase event is verified; PurchaseVerified routes the result according to
	/// which flag is set.
	/// </summary>
	private void OnPurchased(PurchaseEvent e)
	{
		Singleton<iOSBinding>.instance.Log("Purchase OK: " + e.PurchasedItem.Id);
		Singleton<iOSBinding>.instance.Log(string.Format("{0} has now been purchased {1} times.", e.PurchasedItem.name, Unibiller.GetPurchaseCount(e.PurchasedItem)));

		StartCoroutine(VerifyPurchase(e));
	}

	/// <summary>
	/// Ends the restore whatever the result is; the result is only logged to Flurry.
	/// </summary>
	private void OnRestored(bool result)
	{
		Singleton<Analytics>.instance.LogEvent("Restore result: " + result, AnalyticsType.FLURRY, false);
		RestoreDone();
	}

	private void OnCancelled(PurchasableItem item)
	{
		Singleton<iOSBinding>.instance.Log("Purchase cancelled: " + item.Id);

		if(onPurchaseCancel != null)
			onPurchaseCancel();
		PurchaseDone();
	}

	private void OnFailed(PurchasableItem item)
	{
		Singleton<iOSBinding>.instance.Log("Purchase failed: " + item.Id);

		if(onPurchaseFail != null)
			onPurchaseFail();
		PurchaseDone();
	}

	/// <summary>
	/// If both flags are set, both callback sets fire with the same result; if neither is set, the
	/// result is only logged.
	/// </summary>
	private void PurchaseVerified(PurchaseEvent e, bool verified, string response)
	{
		Singleton<iOSBinding>.instance.Log("PurchaseVerified" + e.PurchasedItem.name);
		Singleton<iOSBinding>.instance.Log("verified: " + verified);
		Singleton<iOSBinding>.instance.Log("response: " + response);

		if(pruchaseProcessing)
		{
			if(verified)
			{
				if(onPurchaseSuccess != null)
					onPurchaseSuccess();
			}
			else
			{
				if(onPurchaseVerificationFail != null)
					onPurchaseVerificationFail();
			}
			PurchaseDone();
		}

		if(restoreProcessing)
		{
			if(verified)
			{
				if(onRestoreInAppSuccess != null)
					onRestoreInAppSuccess(e);
			}
			else
			{
				if(onRestoreInAppVerificationFail != null)
					onRestoreInAppVerificationFail(e);
			}

			RestoreDone();
		}
	}
#endregion
}
