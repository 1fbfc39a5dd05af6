/*
 * Loads the store catalogue from a server JSON file and filters it per player. LoadData requests
 * StoreData.JSON, keeps the raw text, and turns each top-level key into a category with its items.
 * It appends these to AllCategories and AllItems. GetActiveCategories returns copies of the
 * categories that the player's rank, the server time and the VIP level allow, with hidden items
 * removed. Filtering sees nothing until the load callback has run, and every LoadData call adds to
 * the lists rather than replacing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StoreContentManager
{
	/// <summary>
	/// A separate static object from the lazily created Instance, and the two hold separate lists.
	/// </summary>
	public static readonly StoreContentManager otherInstance = new StoreContentManager();
	private static StoreContentManager m_inst;
    public string StoreFile { get; private set; }

    private readonly List<StoreContentCategory> AllCategories = new List<StoreContentCategory>();
    private readonly List<StoreContentItem> AllItems = new List<StoreContentItem>();

    public StoreContentManager()
    {
     
    }

    public static StoreContentManager Instance
    {
        get { return m_inst ?? (m_inst = new StoreContentManager()); } 
    }

    public int BootFileEnumerator()
    {
    	return 1;
    }

    public StoreContentCategory[] GetActiveCategories()
    {
        var playerCard = MonoSingletonAuto<ProfileManager>.Instance.GetCards("player").FirstOrDefault();
        // At least one player card must exist in the profile, or the method throws before any
        // filtering.
        if (playerCard == null) throw new NullReferenceException("Client has no player card!");
        
        int playerRank = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank;

        DateTime currDate = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
        // An availableTil of 0 loads as exactly this epoch value, which means the entry has no end
        // date.
        DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);

        var cats = new List<StoreContentCategory>();
        foreach (var cat in AllCategories)
        {
            // A bound of 0 means no limit. MinLevel 5 hides the category at rank 4, and MaxLevel
            // 10 hides it at rank 11.
            if (cat.MinLevel != 0 && cat.MinLevel > playerRank) continue;
            if (cat.MaxLevel != 0 && cat.MaxLevel < playerRank) continue;
            if (cat.AvailabilityStarts > currDate) continue;
            if (cat.AvailabilityEnds != epoch && cat.AvailabilityEnds < currDate) continue;
            if (cat.VIPOnly && (MonoSingletonAuto<ProfileManager>.Instance.VIP() <= 0)) continue;
            
            // Items are removed from a copy, so AllCategories keeps every item for later calls.
            var newCategory = new StoreContentCategory(cat);
            
            // Walking backwards means RemoveAt doesn't shift the entries still waiting to be
            // checked.
            for (int i = newCategory.Content.Count - 1; i >= 0; --i)
            {
                var item = newCategory.Content[i];
                
                bool show = true;
                
                if (item.MinLevel != 0 && item.MinLevel > playerRank) show = false;
                if (item.MaxLevel != 0 && item.MaxLevel < playerRank) show = false;
                if (item.AvailabilityStarts > currDate) show = false;
                if (item.AvailabilityEnds != epoch && item.AvailabilityEnds < currDate) show = false;
                if (item.VIPOnly && (MonoSingletonAuto<ProfileManager>.Instance.VIP() <= 0)) show = false;
                
                if (!show)
                {
                    newCategory.Content.RemoveAt(i);
                }
            }
            
            // A category whose items were all filtered out is still returned, with an empty list.
            cats.Add(newCategory);
        }

        return cats.ToArray();
    }

    private static long LoadLong(object jsonVal)
    {
		if(jsonVal==null)return 0;

    	// The unboxing cast only works for a value boxed as long, and a missing key gives 0.
    	return (long) jsonVal;
    }

    private static int LoadInt(object jsonVal)
    {
    	return (int) LoadLong(jsonVal);
    }

	private static Color LoadColor(object jsonVal)
	{
		// A missing colour gives white. Otherwise the text must be "#RRGGBB", so "#FF8000" gives
		// (255,128,0) at full alpha.
		if(jsonVal==null)return Color.white;

		string colorHex = (string)jsonVal;
		if (colorHex [0] != '#') {
			Debug.LogError("Colour is not a hex code");
			return Color.white;
		}

		byte r = Convert.ToByte(colorHex.Substring(1, 2), 16);
		byte g = Convert.ToByte(colorHex.Substring(3, 2), 16);
		byte b = Convert.ToByte(colorHex.Substring(5, 2), 16);
		return new Color32(r, g, b, 255);
	}

    public void LoadData()
    {
        // Everything below runs in the download callback, so the lists fill only after the file
        // arrives.
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("StoreData.JSON", data => {
			StoreFile = data;

            var root = new WyrmTale.JSON();
            root.serialized = data;
            foreach (var category in root.fields)
            {
                var newCat = new StoreContentCategory();
                newCat.CategoryName = category.Key;
                
                var cat = category.Value as WyrmTale.JSON;
                // Top-level values that aren't JSON objects are skipped.
                if (cat == null) continue;
                newCat.CategoryStyle = cat["categoryStyle"] as string;
                
                newCat.MinLevel = LoadInt(cat["minLevel"]);
                newCat.MaxLevel = LoadInt(cat["maxLevel"]);
                
                // An absent isVIP means false, and a present value must be a bool.
                newCat.VIPOnly = (bool)(cat["isVIP"] ?? false);

                long start = LoadLong(cat["availableFrom"]);
                long end = LoadLong(cat["availableTil"]);
                // Times are Unix seconds added to the same epoch that GetActiveCategories compares
                // against, so 0 lands exactly on it.
                newCat.AvailabilityStarts = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(start);
                newCat.AvailabilityEnds = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(end);
                
                var items = cat.ToArray<WyrmTale.JSON>("items");
                newCat.Content = new List<StoreContentItem>(items.Length);
                foreach (var item in items)
                {
                    var newItem = new StoreContentItem();
                    newItem.Name = item["name"] as string;
                    newItem.IapID = item["iap"] as string;
                    newItem.PurchaseID = item["purchaseId"] as string;
                 	newItem.Image = item["image"] as string;
                    newItem.PopupImage = item["popupImage"] as string;
                    newItem.Style = item["itemStyle"] as string;
                    
                    newItem.MinLevel = LoadInt(item["minLevel"]);
                    newItem.MaxLevel = LoadInt(item["maxLevel"]);	

                	newItem.qtyColor = LoadColor(item["qtyColour"]);
	                newItem.Quantity = LoadInt( item["quantity"]);
                    
                    newItem.VIPOnly = (bool)(item["isVIP"] ?? false);

                    long itemStart = LoadLong(item["availableFrom"]);
                    long itemEnd = LoadLong(item["availableTil"]);
                    newItem.AvailabilityStarts = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(itemStart);
                    newItem.AvailabilityEnds = new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(itemEnd);
                    
					newItem.itemType = item["itemType"] as string;
					newItem.itemFID = item["itemFID"] as string;

                    newCat.Content.Add(newItem);
                    // AllItems shares the same objects as the category lists.
                    AllItems.Add(newItem);
                }
                
                AllCategories.Add(newCat);
            }
        });
    }
}
