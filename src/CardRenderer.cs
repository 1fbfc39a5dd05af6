/*
 * Fills one store tile for a card. It picks the card definition: for the three black market
 * purchase IDs it reads a DataStore entry, and otherwise it uses the item's itemFID. From that
 * definition it sets the name, rarity colour, owned/needed progress, price, quantity and art. It
 * doesn't call ItemRenderer.ProcessData, so it stores item itself and makes its own price lookups.
 * DelaySpawnAnimation hides the tile and freezes its Animator for a delay, then shows it again.
 */
using UnityEngine;
using UnityEngine.UI;
using Zeus.Simulation;
using System.Collections;
using System.Collections.Generic;

public class CardRenderer : ItemRenderer
{
	
	private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(CardRenderer));

	[SerializeField]
	private Text RarityText = null;

	[SerializeField]
	private Text CardCount = null;

	[SerializeField]
	private Image CardCountBar = null;

	[SerializeField]
	private Sprite FullUpgradeSprite = null;

	[SerializeField]
	private Sprite MaxUpgradeSprite = null;

	public override void ProcessData(StoreContentItem data)
	{
		// Stored before the type check, so ItemPurchased still reports this item even when
		// rendering stops early.
		item = data;
		
		if (data.itemType != "card")
		{
			Logger.FatalFormat("CardRenderer couldn't render item {0}", data.Name);
			return;
		}

		CreepCardDefinition cardDef;
		// For these purchase IDs the card ID is the text before the first ':' in the matching
		// DataStore value, so "goblin:5" gives "goblin".
		if (data.PurchaseID == "blackMarketCommon" || data.PurchaseID == "blackMarketRare" || data.PurchaseID == "blackMarketEpic")
		{
			switch (data.PurchaseID)
			{
				case "blackMarketCommon":
					cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CreepCardDefinition>(Data.DataStore.Instance.BlackMarketCommon.Split(':')[0]);
					break;
				case "blackMarketRare":
					cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CreepCardDefinition>(Data.DataStore.Instance.BlackMarketRare.Split(':')[0]);
					break;
				case "blackMarketEpic":
					cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CreepCardDefinition>(Data.DataStore.Instance.BlackMarketEpic.Split(':')[0]);
					break;
				default:
					throw new System.Exception("This should be impossible");
			}
		}
		else
		{
			cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CreepCardDefinition>(data.itemFID);
		}
			
		var card = cardDef.GetBaseCard();
		// The displayed name comes from the DataStore lookup keyed by the base card's id, not from
		// the store item's Name.
		var instance = Data.DataStore.Instance.CardLookupTable[cardDef.GetBaseCard ().id];

		if (Title != null)
		{
			Title.text = instance.Name;
		}

		if (RarityText != null)
		{
			RarityText.text = card.rarity;

			switch (card.rarity.ToLower ()) {
				case "common":
					RarityText.color = FrontendCardReference.COLOR_COMMON;
					break;
				case "rare":
					RarityText.color = FrontendCardReference.COLOR_RARE;
					break;
				case "epic":
					RarityText.color = FrontendCardReference.COLOR_EPIC;
					break;
				case "mythic":
					RarityText.color = FrontendCardReference.COLOR_MYTHIC;
					break;
			}

			// An empty rarity falls back to "Common". No colour case matches it, so the Text keeps
			// its existing colour.
			if (string.IsNullOrEmpty(RarityText.text))
			{
				RarityText.text = "Common";
			}
		}

		var myCard = MonoSingletonAuto<ProfileManager>.Instance.CardLikeFriendlyID(cardDef.cardType, cardDef.friendlyID);
		// VS is rounded to the nearest whole card. A card the profile doesn't hold counts as 0
		// owned.
		var cardsOwned = myCard != null ? Mathf.RoundToInt (myCard.VS) : 0;
		
		// Cards that cannot upgrade show a target of 0, as in "7/0".
		var cardsNeeded = cardDef.canUpgrade ? cardDef.cardsForUpgrade : 0;

		if (CardCount != null)
		{
			CardCount.text = string.Format("{0}/{1}", cardsOwned, cardsNeeded);
		}

		if (CardCountBar != null)
		{
			// The float cast keeps the division from truncating, so 5 owned of 10 needed fills 0.5
			// of the bar.
			CardCountBar.fillAmount = cardsOwned/(float)cardsNeeded;

			if (!cardDef.canUpgrade) {
				CardCountBar.sprite = MaxUpgradeSprite;
			} else if (cardsOwned > cardsNeeded) {
				CardCountBar.sprite = FullUpgradeSprite;
			}
		}


		if (Cost != null)
		{
			if (!string.IsNullOrEmpty(data.IapID))
			{
				var itemList = MonoSingletonAuto<IAPManager>.Instance.IapItems;				
				var iapItem = itemList.Find ( x => x.ProductId == item.IapID );

				Cost.text = iapItem.LocalizedPriceString;
				CostUnits.gameObject.SetActive(false);
			}
			else if (!string.IsNullOrEmpty(data.PurchaseID))
			{
				var purchaseLookup = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(data.PurchaseID);

				// Gold wins when both currencies are allowed. If neither is allowed, the cost text
				// and icon stay as they were.
				if (purchaseLookup.CanBuyWithGold)
				{
					Cost.text = purchaseLookup.GoldCost.ToString();
					CostUnits.sprite = GoldCurrencyIcon;
				}
				else if (purchaseLookup.CanBuyWithGems)
				{
					Cost.text = purchaseLookup.GemCost.ToString();
					CostUnits.sprite = GemCurrencyIcon;
				}		
			}
		}

		if (Quantity != null)
		{
			if (data.Quantity > 0)
			{
				Quantity.text = data.Quantity.ToString();
			}
		}


		if (Icon != null)
		{
			// Art loads from Resources by card name with spaces turned into underscores, so "Fire
			// Imp" becomes "Cards/Fire_Imp".
			Icon.sprite = Resources.Load<Sprite>("Cards/" + instance.Name.Replace(" ", "_"));
		}
	}

	/// <summary>
	/// Hides every child, disables the tile's Image and stops the Animator for the delay, then
	/// restores all three. The spawn animation therefore doesn't advance until the delay ends.
	/// </summary>
	IEnumerator DelayAnimation(float delay){

		foreach(Transform e in transform){

			e.gameObject.SetActive(false);
		}

		GetComponent<Image>().enabled = false;
		GetComponent<Animator>().speed = 0;
		
		yield return new WaitForSeconds(delay);

		foreach(Transform e in transform){

			e.gameObject.SetActive(true);
		}
		
		GetComponent<Image>().enabled = true;
		GetComponent<Animator>().speed = 1;
	}

	/// <summary>
	/// The object needs Image and Animator components, and it must be active for StartCoroutine to
	/// run.
	/// </summary>
	public void DelaySpawnAnimation(float delay){

		StartCoroutine(DelayAnimation(delay));
	}


}
