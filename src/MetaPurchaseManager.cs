using System;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// The store items bought with gold or gems, from the server's MetaPurchases.JSON. items lists what an
/// item gives as "id:quantity" entries.
/// </summary>
public class MetaPurchaseManager : MonoSingletonAuto<MetaPurchaseManager>
{
	public class PurchaseItem
	{
		public string purchaseId;
		public bool CanBuyWithGold;
		public int GoldCost;
		public bool CanBuyWithGems;
		public int GemCost;
		public string[] items;
	}

	private readonly Dictionary<string, PurchaseItem> purchaseItems = new Dictionary<string, PurchaseItem>();

	public void LoadData()
	{
		MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("MetaPurchases.JSON", delegate(string data)
		{
			purchaseItems.Clear();
			foreach (PurchaseItem item in JsonMapper.ToObject<PurchaseItem[]>(JsonMapper.ToObject(data)["purchaseItems"].ToJson()))
			{
				purchaseItems[item.purchaseId] = item;
			}
		});
	}

	/// <summary>
	/// Null for an unknown purchase id.
	/// </summary>
	public PurchaseItem GetPurchaseItem(string purchaseId)
	{
		PurchaseItem item;
		purchaseItems.TryGetValue(purchaseId, out item);
		return item;
	}

	/// <summary>
	/// Buys the item with gold when it can be and the gold is there, else with gems. Returns false, and
	/// sends nothing, when the player can't afford it.
	/// </summary>
	public bool RequestPurchase(string purchaseId, Action<bool> callback)
	{
		PurchaseItem item = GetPurchaseItem(purchaseId);
		ProfileManager profileManager = MonoSingletonAuto<ProfileManager>.Instance;
		if (item == null || !(item.CanBuyWithGold && profileManager.Gold() >= item.GoldCost || item.CanBuyWithGems && profileManager.Gems() >= item.GemCost))
		{
			return false;
		}
		profileManager.RequestPurchase(purchaseId, callback);
		return true;
	}
}
