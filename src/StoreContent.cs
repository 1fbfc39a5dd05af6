/*
 * Plain data for the store catalogue. A category holds an availability window, rank bounds, a VIP
 * flag and its items, and each item has the same filters plus payment and display details. The
 * copy constructor lets a caller trim a category's item list without touching the original list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StoreContentCategory
{
	public string CategoryName;
	public string CategoryStyle;
    public DateTime AvailabilityStarts;
    public DateTime AvailabilityEnds;
    public int MinLevel;
    public int MaxLevel;
    public bool VIPOnly;
    public List<StoreContentItem> Content;

	public StoreContentCategory(StoreContentCategory old)
	{
		CategoryName = old.CategoryName;
		CategoryStyle = old.CategoryStyle;
		AvailabilityStarts = old.AvailabilityStarts;
		AvailabilityEnds = old.AvailabilityEnds;
		MinLevel = old.MinLevel;
		MaxLevel = old.MaxLevel;
		VIPOnly = old.VIPOnly;

		// The list is copied but the StoreContentItem objects are shared. Removing entries stays
		// local, while editing an item changes the source.
		Content = new List<StoreContentItem> (old.Content.Count);
		Content.AddRange (old.Content);

	}

	public StoreContentCategory(){
	}
}

public class StoreContentItem
{
    public enum StoreContentItemPaymentType
    {
        IAP,
        Commodity
    }

    public string Name;
    public string Style;
    public string Image;
    public string PopupImage;
    public bool VIPOnly;
    public StoreContentItemPaymentType PaymentType;
    public string IapID;
    public string PurchaseID;
    public string CommodityCost;
    public string itemType;
    public string itemFID;
    public Color qtyColor;
    public DateTime AvailabilityStarts;
    public DateTime AvailabilityEnds;
    public int MinLevel;
    public int MaxLevel;
    public int Quantity;
}
