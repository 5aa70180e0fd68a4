// Stand-in for the Unibill store plug-in (Unibiller, PurchasableItem, PurchaseType, UnibillState,
// UnibillError). Initialise reads the game's inventory file Inventory.json, found next to this
// assembly or in the application's base directory: an object keyed by item id, each item with name,
// description, price and type (a PurchaseType name). This store takes no payment: every purchase of
// a known item fails, unless a test has set CompleteNextPurchaseForTest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public enum PurchaseType
{
	Consumable,
	NonConsumable,
	Subscription
}

public enum UnibillState
{
	SUCCESS,
	SUCCESS_WITH_ERRORS,
	CRITICAL_ERROR
}

public enum UnibillError
{
	UNIBILL_AMAZON_USER_CANCELLED_PURCHASE,
	UNIBILL_ANDROID_EXCEPTION_DURING_PURCHASE,
	UNIBILL_ATTEMPTING_TO_PURCHASE_UNAVAILABLE_ITEM,
	UNIBILL_BILLER_INITIALIZATION_FAILED,
	UNIBILL_FAIL_INFO_CACHE_FILE_NOT_LOADED,
	UNIBILL_IAP_DISABLED,
	UNIBILL_INVALID_OPERATION_WITH_INFOCACHE_EMPTY_ATTEMPTING_WRITE,
	UNIBILL_INVALID_PURCHASABLE_INVENTORY,
	UNIBILL_INVALID_PURCHASABLE_ITEM_ID,
	UNIBILL_INVALID_PURCHASE_RESPONSE,
	UNIBILL_INVALID_REQUEST_TO_IS_PURCHASED,
	UNIBILL_INVALID_SUBSCRIPTION_ITEM,
	UNIBILL_INVENTORIES_NOT_PRESENT,
	UNIBILL_INVENTORIES_UNEQUAL_LENGTHS,
	UNIBILL_IOS_EMPTY_RECEIPT,
	UNIBILL_IOS_EXCEPTION_DURING_PURCHASE,
	UNIBILL_IOS_EXCEPTION_DURING_RESTORE,
	UNIBILL_IOS_FAILED_TO_RETREIVE_RECEIPT,
	UNIBILL_IOS_UNRECOGNISED_TRANSACTION,
	UNIBILL_ITEM_ALREADY_PURCHASED,
	UNIBILL_ITEM_MULTIPLIED_IN_STORE_INVENTORY,
	UNIBILL_ITEM_UNAVAILABLE,
	UNIBILL_NOT_INITIALISED,
	UNIBILL_NO_ITEMS_AVAILABLE_FOR_PURCHASE,
	UNIBILL_POSSIBLE_INTERNET_CONNECTION_FAILURE,
	UNIBILL_STORE_ERROR,
	UNIBILL_USER_CANCELLED,
	UNIBILL_USER_PREVIOUSLY_CANCELLED,
	UNISTORE_INVENTORY_MERGE_ISSUE_MANY_TO_ONE,
	UNISTORE_INVENTORY_MISALIGNED,
	UNISTORE_INVENTORY_MISALIGNED_ITEM_MISSING_FROM_STORE_INVENTORY
}

public class PurchasableItem
{
	public string Id { get; internal set; }
	public string LocalId { get; internal set; }
	public PurchaseType PurchaseType { get; internal set; }
	public string name { get; internal set; }
	public string description { get; internal set; }
	public string localizedTitle { get; internal set; }
	public string localizedDescription { get; internal set; }
	public string localizedPriceString { get; internal set; }
}

public static class Unibiller
{
	const string InventoryFile = "Inventory.json";

	static PurchasableItem[] s_Items = new PurchasableItem[0];
	static readonly Dictionary<string, List<string>> s_Receipts = new Dictionary<string, List<string>>();

	public static event Action<UnibillState> onBillerReady;
	public static event Action<PurchasableItem> onPurchaseCancelled;
	public static event Action<PurchasableItem> onPurchaseComplete;
	public static event Action<PurchasableItem> onPurchaseFailed;
	public static event Action<PurchasableItem> onPurchaseRefunded;

	/// <summary>
	/// Set by a test only: the next purchase of a known item completes (with a receipt) instead of
	/// failing; it is cleared by that purchase.
	/// </summary>
	public static bool CompleteNextPurchaseForTest;

	public static UnibillError[] Errors { get; private set; } = new UnibillError[0];

	public static PurchasableItem[] AllPurchasableItems
	{
		get { return s_Items; }
	}

	/// <summary>
	/// Loads the inventory and reports ready at once: SUCCESS, or CRITICAL_ERROR with the error in
	/// Errors when the file is missing or is not an object of items.
	/// </summary>
	public static void Initialise()
	{
		var errors = new List<UnibillError>();
		var items = new List<PurchasableItem>();
		string path = new[] { Path.GetDirectoryName(typeof(Unibiller).Assembly.Location), AppDomain.CurrentDomain.BaseDirectory }
			.Select(directory => Path.Combine(directory, InventoryFile)).FirstOrDefault(File.Exists);
		var inventory = path != null ? MiniJSON.Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object> : null;
		if (path == null)
			errors.Add(UnibillError.UNIBILL_INVENTORIES_NOT_PRESENT);
		else if (inventory == null)
			errors.Add(UnibillError.UNIBILL_INVALID_PURCHASABLE_INVENTORY);
		else
		{
			try
			{
				foreach (var entry in inventory)
				{
					var fields = (Dictionary<string, object>)entry.Value;
					items.Add(new PurchasableItem
					{
						Id = entry.Key,
						LocalId = entry.Key,
						name = (string)fields["name"],
						description = (string)fields["description"],
						localizedTitle = (string)fields["name"],
						localizedDescription = (string)fields["description"],
						localizedPriceString = (string)fields["price"],
						PurchaseType = (PurchaseType)Enum.Parse(typeof(PurchaseType), (string)fields["type"])
					});
				}
			}
			catch (Exception e)
			{
				Debug.LogError("Unibill: invalid inventory " + path + ": " + e.Message);
				items.Clear();
				errors.Add(UnibillError.UNIBILL_INVALID_PURCHASABLE_INVENTORY);
			}
		}
		s_Items = items.ToArray();
		Errors = errors.ToArray();
		Debug.Log("Unibill: " + s_Items.Length + " items from " + (path ?? InventoryFile + " (not found)"));
		if (onBillerReady != null)
			onBillerReady(errors.Count == 0 ? UnibillState.SUCCESS : UnibillState.CRITICAL_ERROR);
	}

	public static PurchasableItem GetPurchasableItemById(string id)
	{
		return s_Items.FirstOrDefault(item => item.Id == id);
	}

	public static string[] GetAllPurchaseReceipts(PurchasableItem item)
	{
		List<string> receipts;
		return item != null && s_Receipts.TryGetValue(item.Id, out receipts) ? receipts.ToArray() : new string[0];
	}

	public static void clearTransactions()
	{
		s_Receipts.Clear();
	}

	/// <summary>
	/// This store is Google Play's, not Amazon's.
	/// </summary>
	public static bool isAmazonAndroid()
	{
		return false;
	}

	/// <summary>
	/// An unknown id only records UNIBILL_INVALID_PURCHASABLE_ITEM_ID in Errors. A known item fails at
	/// once (no payment is taken), unless CompleteNextPurchaseForTest is set.
	/// </summary>
	public static void initiatePurchase(string purchasableId)
	{
		PurchasableItem item = GetPurchasableItemById(purchasableId);
		if (item == null)
		{
			Errors = Errors.Concat(new[] { UnibillError.UNIBILL_INVALID_PURCHASABLE_ITEM_ID }).ToArray();
			Debug.LogError("Unibill: unknown item " + purchasableId);
		}
		else if (CompleteNextPurchaseForTest)
		{
			CompleteNextPurchaseForTest = false;
			if (!s_Receipts.ContainsKey(item.Id))
				s_Receipts[item.Id] = new List<string>();
			s_Receipts[item.Id].Add(item.Id + ":" + Guid.NewGuid().ToString("N"));
			Debug.Log("Unibill: purchase of " + item.Id + " complete");
			if (onPurchaseComplete != null)
				onPurchaseComplete(item);
		}
		else
		{
			Debug.Log("Unibill: purchase of " + item.Id + " failed: no payment taken");
			if (onPurchaseFailed != null)
				onPurchaseFailed(item);
		}
	}
}
