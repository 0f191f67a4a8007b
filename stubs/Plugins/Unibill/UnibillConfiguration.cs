// Stand-in for Unibill's PurchasableItem (with this app's extra fields), its inventory configuration
// (Unibill.Impl) and the Uniject helpers it is built with: the inventory is read from a data file.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PurchasableItem
{
	public string Id { get; set; }
	public string LocalId { get; set; }
	public string name { get; set; }
	public decimal priceInLocalCurrency { get; set; }
	public string isoCurrencySymbol { get; set; }
	public int coinsCost;
	public float usdPrice;
	public bool isBest;
	public bool isPopular;
	public bool isForOffer;
	public int abTestIndex;
	public string abTestConversionEvent;
	public string buttonNormal;
	public string buttonHover;
}

namespace Unibill.Impl
{
	public enum BillingPlatform
	{
		GooglePlay,
		AmazonAppstore,
		SamsungApps
	}

	public class UnibillConfiguration
	{
		public BillingPlatform billingPlatform = BillingPlatform.GooglePlay;
		public List<PurchasableItem> items = new List<PurchasableItem>();
		// Items grouped by abTestIndex; an item with a negative index (e.g. the buy-all) is in no group.
		public List<List<PurchasableItem>> abTestItems = new List<List<PurchasableItem>>();

		public UnibillConfiguration(string json)
		{
			Hashtable inventory = string.IsNullOrEmpty(json) ? null : JSON.JsonDecode(json) as Hashtable;
			if (inventory == null)
				return;
			string platform = inventory.Get<string>("androidBillingPlatform", string.Empty);
			// Unibill has more billing platforms than this enum; any of them, or an unknown name,
			// leaves GooglePlay.
			if (Enum.IsDefined(typeof(BillingPlatform), platform))
				billingPlatform = (BillingPlatform)Enum.Parse(typeof(BillingPlatform), platform);
			ArrayList list = inventory["items"] as ArrayList;
			if (list == null)
				return;
			foreach (Hashtable h in list)
			{
				PurchasableItem item = new PurchasableItem();
				item.Id = h.Get<string>("id", string.Empty);
				item.LocalId = h.Get<string>("localId", item.Id);
				item.name = h.Get<string>("name", item.Id);
				item.priceInLocalCurrency = Convert.ToDecimal(h.Get<float>("priceInLocalCurrency", 0f));
				item.isoCurrencySymbol = h.Get<string>("isoCurrencySymbol", string.Empty);
				item.coinsCost = h.Get<int>("coinsCost", 0);
				item.usdPrice = h.Get<float>("usdPrice", 0f);
				item.isBest = h.Get<bool>("isBest", false);
				item.isPopular = h.Get<bool>("isPopular", false);
				item.abTestIndex = h.Get<int>("abTestIndex", 0);
				item.abTestConversionEvent = h.Get<string>("abTestConversionEvent", string.Empty);
				item.buttonNormal = h.Get<string>("buttonNormal", string.Empty);
				item.buttonHover = h.Get<string>("buttonHover", string.Empty);
				items.Add(item);
				while (abTestItems.Count <= item.abTestIndex)
					abTestItems.Add(new List<PurchasableItem>());
				if (item.abTestIndex >= 0)
					abTestItems[item.abTestIndex].Add(item);
			}
		}
	}

	public class RemoteConfigManager
	{
		public const string InventoryFile = "unibillInventory";

		public UnibillConfiguration Config { get; private set; }

		// There is no remote inventory here, so the storage that would cache one stays unused.
		public RemoteConfigManager(Uniject.Impl.UnityResourceLoader loader, Uniject.Impl.UnityPlayerPrefsStorage storage, Uniject.Impl.UnityLogger logger, RuntimePlatform platform)
		{
			string json = loader.openTextFile(InventoryFile);
			if (json == null)
				logger.LogError("Unibill: no inventory at Resources/" + InventoryFile);
			Config = new UnibillConfiguration(json);
		}
	}
}

namespace Uniject.Impl
{
	public class UnityResourceLoader
	{
		public string openTextFile(string path)
		{
			TextAsset asset = Resources.Load(path) as TextAsset;
			return asset == null ? null : asset.text;
		}
	}

	public class UnityPlayerPrefsStorage
	{
	}

	public class UnityLogger
	{
		public void LogError(string message)
		{
			Debug.LogError(message);
		}
	}
}
