/*
 * Base tile for one store item. ProcessData fills the title, price, quantity and icon from a
 * StoreContentItem, and ItemPurchased raises OnPurchaseItem with the stored item. IAP items are
 * priced through IAPManager and in-game purchases through MetaPurchaseManager.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Linq;

public class ItemRenderer : MonoBehaviour
{
    public delegate void PurchaseItem(StoreContentItem item);

    public Image Icon;
    public Text Title;
    public Text Quantity;
    public Text Cost;
	public Image CostUnits;
	public event PurchaseItem OnPurchaseItem;

	protected StoreContentItem item;

	[SerializeField]
	protected Sprite GemCurrencyIcon = null;

	[SerializeField]
	protected Sprite GoldCurrencyIcon = null;

    public virtual void ProcessData(StoreContentItem data)
	{
		item = data;
		
		if (Title != null) {
			Title.text = LocalisationManager.Instance.LookupString(data.Name);
		}
		
		if (Quantity != null)
		{
			Quantity.color = data.qtyColor;
		}
		
		if (Cost != null)
		{
			if (!string.IsNullOrEmpty(data.IapID)) {
				var itemList = MonoSingletonAuto<IAPManager>.Instance.IapItems;				
				var iapItem = itemList.Find ( x => x.ProductId == item.IapID );

				if (iapItem != null) {
					Cost.text = iapItem.LocalizedPriceString;
					CostUnits.gameObject.SetActive (false);

					// Set Gem quantity
					if (Quantity != null) {
						var offer = MonoSingletonAuto<OfferManager>.Instance.GetOfferByIAP (iapItem.ProductId);
						int gems = offer.gems;
						// For an IAP item the quantity is the gem count of the offer tied to the
						// product, so 1200 gems shows x1,200 with a smaller x.
						Quantity.text = "<size=26>x</size>" + gems.ToString("#,##0");
					}
				}
				else
				{
					// An IAP product that is missing from IAPManager's list removes the tile after
					// 0.1 s.
					Destroy(gameObject, 0.1f);
				}
			}
			else if (!string.IsNullOrEmpty(data.PurchaseID)) {
				var purchaseLookup = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(data.PurchaseID);
				if( purchaseLookup==null)
				{
					Debug.Log("Can't find item with purchase id: "+data.PurchaseID);
				}
				if (purchaseLookup.CanBuyWithGold) {
					Cost.text = purchaseLookup.GoldCost.ToString("N0");
					CostUnits.sprite = GoldCurrencyIcon;
				} else if (purchaseLookup.CanBuyWithGems) {
					Cost.text = purchaseLookup.GemCost.ToString("N0");
					CostUnits.sprite = GemCurrencyIcon;
				}

				// Set Content quantity
				if (Quantity != null) {
					// Each purchase entry is "name:count" or a bare name that counts as 1, and the
					// largest count is shown. So {"gold:500","chest"} shows 500.
					int total = purchaseLookup.items.Select ( i => {
						
						var split = i.Split (':');

						if (split.Length >= 2) {
							return int.Parse (split [1]);
						}
						return 1;
					}).Max();

					Quantity.text = "<size=26>x</size>" + total.ToString("#,##0");	
				}	
			}
		}
		
		if (Icon != null)
		{
			// Icons load from Resources/StoreAssets, named by the item's Image field.
			Icon.sprite = Resources.Load<Sprite>("StoreAssets/" + data.Image);
		}
		
    }
    
    /// <summary>
    /// Passes the item from the last ProcessData call to subscribers, and does nothing when none
    /// are attached.
    /// </summary>
    public virtual void ItemPurchased()
    {
        if (OnPurchaseItem != null)
        {
            OnPurchaseItem(item);
        }
    }
}
