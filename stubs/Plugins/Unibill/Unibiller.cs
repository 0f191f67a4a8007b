// Stand-in for Unibill's Unibiller (store front of the in-app billing plug-in): an unpaid store over the
// inventory in Resources/unibillInventory.json. Purchases are cancelled, restores bring nothing back.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Unibill.Impl;

public enum UnibillState
{
	SUCCESS,
	CRITICAL_ERROR
}

public class PurchaseEvent
{
	public PurchasableItem PurchasedItem { get; private set; }
	public string Receipt { get; private set; }

	public PurchaseEvent(PurchasableItem item, string receipt)
	{
		PurchasedItem = item;
		Receipt = receipt;
	}
}

public static class Unibiller
{
	public static event Action<UnibillState> onBillerReady;
	public static event Action<PurchasableItem> onPurchaseCancelled;
	public static event Action<PurchasableItem> onPurchaseFailed;
	public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
	public static event Action<bool> onTransactionsRestored;

	// For tests only (nothing in the app or the host sets it): the next purchase of a known item is
	// paid and completes with a test receipt; after that the store answers unpaid again.
	public static bool approveNextPurchaseForTest;

	static UnibillConfiguration config;
	static bool initialised;
	/// <summary>
	/// Counts live only in memory, so they start at zero on each launch. Unibill keeps them in its
	/// PlayerPrefs-backed storage.
	/// </summary>
	static Dictionary<string, int> purchaseCounts = new Dictionary<string, int>();

	static UnibillConfiguration Config
	{
		get
		{
			if (config == null)
				config = new RemoteConfigManager(new Uniject.Impl.UnityResourceLoader(), new Uniject.Impl.UnityPlayerPrefsStorage(), new Uniject.Impl.UnityLogger(), Application.platform).Config;
			return config;
		}
	}

	public static bool Initialised
	{
		get { return initialised; }
	}

	public static BillingPlatform BillingPlatform
	{
		get { return Config.billingPlatform; }
	}

	public static void Initialise()
	{
		initialised = Config.items.Count > 0;
		Debug.Log("Unibill: " + Config.items.Count + " items, store " + BillingPlatform);
		if (onBillerReady != null)
			onBillerReady(initialised ? UnibillState.SUCCESS : UnibillState.CRITICAL_ERROR);
	}

	public static PurchasableItem GetPurchasableItemById(string id)
	{
		if (!initialised)
			return null;
		foreach (PurchasableItem item in Config.items)
		{
			if (item.Id == id)
				return item;
		}
		return null;
	}

	public static List<PurchasableItem> GetPurchasableItemsByABTestIndex(int index)
	{
		List<PurchasableItem> result = new List<PurchasableItem>();
		if (initialised && index >= 0 && index < Config.abTestItems.Count)
			result.AddRange(Config.abTestItems[index]);
		return result;
	}

	public static int GetPurchaseCount(PurchasableItem item)
	{
		int count;
		purchaseCounts.TryGetValue(item.Id, out count);
		return count;
	}

	public static void initiatePurchase(string purchasableId, string developerPayload)
	{
		PurchasableItem item = GetPurchasableItemById(purchasableId);
		if (item == null)
		{
			Debug.Log("Unibill: unknown item " + purchasableId + ", purchase failed");
			if (onPurchaseFailed != null)
				onPurchaseFailed(new PurchasableItem() { Id = purchasableId });
			return;
		}
		if (!approveNextPurchaseForTest)
		{
			Debug.Log("Unibill: purchase of " + item.Id + " not paid, cancelled");
			if (onPurchaseCancelled != null)
				onPurchaseCancelled(item);
			return;
		}
		approveNextPurchaseForTest = false;
		purchaseCounts[item.Id] = GetPurchaseCount(item) + 1;
		string token = "test-" + item.LocalId + "-" + purchaseCounts[item.Id];
		string receipt = token;
		if (BillingPlatform == BillingPlatform.GooglePlay)
		{
			Hashtable json = new Hashtable();
			json["purchaseToken"] = token;
			Hashtable outer = new Hashtable();
			outer["json"] = JSON.JsonEncode(json);
			receipt = JSON.JsonEncode(outer);
		}
		Debug.Log("Unibill: purchase of " + item.Id + " approved by the test");
		if (onPurchaseCompleteEvent != null)
			onPurchaseCompleteEvent(new PurchaseEvent(item, receipt));
	}

	public static void restoreTransactions()
	{
		Debug.Log("Unibill: restore, no paid transactions");
		if (onTransactionsRestored != null)
			onTransactionsRestored(true);
	}
}
