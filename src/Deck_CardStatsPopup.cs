/*
 * Shows a card's name, rarity, type, stat rows and an upgrade button with its gold cost. Create
 * refuses to run while the static isOpen flag is set; otherwise it instantiates the prefab and
 * calls LoadCard. LoadCard picks a creep or tower definition and passes it to RenderCard, which
 * fills the labels, caches the matching game-data record and builds one stat row per stat visual.
 * OnUpgradeButton sends a level-up request and, on success, re-renders with the upgraded card,
 * raises UpgradeAction, closes the popup and opens the upgrade screen. Close clears isOpen; the
 * flag is static and protected, so the hero subclass shares it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using System.Linq;
using JetBrains.Annotations;
using log4net;
using TMPro;
using Zeus.Localisation;
using Zeus.Simulation;
using UI;
using EPS;

[RequireComponent(typeof(CanvasGroup))]
public class Deck_CardStatsPopup : AbstractPopupController
{
	/// <summary>
	/// Taken in Awake, and RequireComponent makes sure it exists; SetInteractive switches its
	/// raycast blocking.
	/// </summary>
	private CanvasGroup canvasGroup;

	private const string prefabPath = "UIScreensTemp/Popup/Deck_CardPopup";
	/// <summary>
	/// Shared by every instance and subclass, so only one card or hero popup can be open at a time.
	/// </summary>
	protected static bool isOpen = false;

	protected const string CardArtPath = "Resources/Cards/";

	//Data associated with the card being represented.
	protected CardData card;
	protected FrontendCardReference cardReference;
	/// <summary>
	/// Each of these is assigned only in the RenderCard branch that matches the card type.
	/// </summary>
	protected UnitData troopData;
	protected SpellData targetedSpellData;
	protected HeroData heroData;
	protected ObstacleData heroObstacleData;
	protected TowerData towerData;
	/// <summary>
	/// FID of the next-level definition, used to build the upgraded card reference after a
	/// successful level-up.
	/// </summary>
	protected string LevelUpID;
	protected bool IsTower;

	/// <summary>
	/// The controller is resolved in Start, and also in LoadCard and RenderCard, because Create
	/// calls LoadCard right after Instantiate, before Start has run.
	/// </summary>
	[SerializeField] protected PrefabLink cardControllerLink;
	protected DeckCardController cardController;

	[SerializeField]
	protected TextMeshProUGUI CardNameText;
	[SerializeField]
	protected TextMeshProUGUI CardRarityText;
	[SerializeField]
	protected TextMeshProUGUI CardTypeText;
	[SerializeField]
	protected TextMeshProUGUI CardTypeDesc;
	[SerializeField]
	protected LocalisedTextMeshPro UpgradeCostText;
	[SerializeField]
	protected Button UpgradeButton;

	[SerializeField]
	protected Sprite StatBackgroundDark;
	[SerializeField]
	protected StatPanelItem StatPanelTemplate;
	[SerializeField]
	protected Transform StatPanelContainer;

	public event Action UpgradeAction;

	private static readonly ILog Logger = LogManager.GetLogger(typeof(Deck_CardStatsPopup));


	public void Start() {
		cardController = cardControllerLink.GetPrefabInstance().GetComponent<DeckCardController>();
	}

	/// <summary>
	/// Raycast blocking starts off here, so the popup takes no input until SetInteractive(true) is
	/// called.
	/// </summary>
	public void Awake()
	{
		 canvasGroup = GetComponent<CanvasGroup> ();

		CanExitWithNoResponse = true;
		SetInteractive (false);
	}
    
    public static Deck_CardStatsPopup Create(FrontendCardReference reference, bool isTower)
    {
        // Returns null while another popup is open, so callers must check the result.
        if (isOpen)
        {
            return null;
        }

        Deck_CardStatsPopup instance = Instantiate(Resources.Load<Deck_CardStatsPopup>(prefabPath));        
		instance.LoadCard(reference,isTower);
        // Set after LoadCard here, while the hero subclass sets it before instantiating.
        isOpen = true;
        return instance;
    }

    protected virtual void LoadCard(FrontendCardReference reference, bool isTower)
    {
		//Start Stupid
		if (cardController == null) {
			cardController = cardControllerLink.GetPrefabInstance ().GetComponent<DeckCardController>();
		}
		//End Stupid
		cardController.RenderCard (reference, false);
		cardController.Interactive = false;

		IsTower = isTower;
		// Any card that is not a tower is loaded as a creep definition.
		if (!isTower) {
			CreepCardDefinition definition = CardDefinitionManager.Instance.CardDefinition<CreepCardDefinition> (reference.FID);
			RenderCard (reference, definition);
		} else {
			TowerCardDefinition definition = CardDefinitionManager.Instance.CardDefinition<TowerCardDefinition> (reference.FID);
			RenderCard (reference, definition);
		}
    }

	protected virtual void RenderCard(FrontendCardReference reference, GameCardDefinition definition) {
		//Start Stupid
		if (cardController == null) {
			cardController = cardControllerLink.GetPrefabInstance ().GetComponent<DeckCardController>();
		}
		//End Stupid

		GameCardDefinition baseDefinition = definition.GetBaseCard();

		cardReference = reference;
		// Needs both the definition's flag and enough copies: Qty 10 against 8 needed gives true.
		// Gold is not checked here.
		bool canUpgrade = definition.canUpgrade && cardReference.Qty >= cardReference.NextLevelCardsNeeded;

		CardNameText.text = LocalisationManager.Instance.LookupString(baseDefinition.friendlyName);

		LevelUpID = definition.levelUpID;

        // The key is the sort value plus one, so value 1 looks up "deck.popup.rarity2".
        CardRarityText.text = LocalisationManager.Instance.LookupString("deck.popup.rarity"+(reference.RaritySortVal+1));

        UpgradeButton.gameObject.SetActive(reference.isUnlocked);

        // Values 0 to 3 only set the color; 4 also replaces the text with the rarity3 key. Other
        // values keep the text's current color.
        switch (reference.RaritySortVal)
        {
            case 0:
                CardRarityText.color = FrontendCardReference.COLOR_COMMON;
                break;
            case 1:
                CardRarityText.color = FrontendCardReference.COLOR_RARE;
                break;
            case 2:
                CardRarityText.color = FrontendCardReference.COLOR_EPIC;
                break;
            case 3:
                CardRarityText.color = FrontendCardReference.COLOR_MYTHIC;
                break;
            case 4:
                CardRarityText.text = LocalisationManager.Instance.LookupString("deck.popup.rarity3");
                CardRarityText.color = FrontendCardReference.COLOR_MYTHIC;
                break;
        }

        CardTypeText.text = LocalisationManager.Instance.LookupString(baseDefinition.friendlyType);
        CardTypeDesc.text = LocalisationManager.Instance.LookupString(baseDefinition.description);

        // The data entry is found by the reference's Id; the hero branch then matches heroes and
        // maps by the entry's CardId.
        CardData card = Data.DataStore.Instance.GameData.GetDatabaseEntry<CardData>(cardReference.Id);

        if (definition.cardType == "tower")
        {
			cardController.RenderTower(reference, false);
            towerData = Data.DataStore.Instance.GameData.AllTowers.FirstOrDefault(t => t.Id == reference.Id);
        }
        else if (definition.cardType == "hero")
        {
			cardController.RenderHero (reference, false);
            heroData = Data.DataStore.Instance.GameData.AllHeroes.FirstOrDefault(h => h.Id == card.CardId);
            MapData map = Data.DataStore.Instance.GameData.AllMaps.FirstOrDefault(m => m.Id == card.CardId);

            // Takes the first Castle-type obstacle on the hero's map as heroObstacleData.
            foreach (MapData.MapItem mi in map.ObstacleItems)
            {
                ObstacleData ob = Data.DataStore.Instance.GameData.GetDatabaseEntry<ObstacleData>(mi.obstacleId);
                if (ob.ObstacleType == ObstacleData.Type.Castle)
                {
                    heroObstacleData = ob;
                    break;
                }
            }
        }
        else
        {
            cardController.RenderRegularCard(reference, false);
            // Card types other than targeted spells and troops get no cached data record.
            switch (card.CardType)
            {
                case CardData.Type.TargetedSpell:
                    targetedSpellData = Data.DataStore.Instance.GameData.GetDatabaseEntry<SpellData>(card.CardId);
                    break;
                case CardData.Type.Troop:
                    troopData = Data.DataStore.Instance.GameData.GetDatabaseEntry<UnitData>(card.CardId);
                    break;
            }
        }

		// With enough copies the cost is shown, in red if gold falls short (cost 500 with 300
		// gold); otherwise the disabled label receives the cost as an argument.
		if(cardReference.Qty >= cardReference.NextLevelCardsNeeded)
		{
			if (cardReference.NextLevelCost > ProfileManager.Instance.Gold()) {
				UpgradeCostText.Localise("<color=red>"+reference.NextLevelCost+"</color>");
			} else {
				UpgradeCostText.Localise(reference.NextLevelCost.ToString());
			}
		}
		else
		{
			UpgradeCostText.text = LocalisationManager.Instance.LookupString("deck.popup.buttonDisabled", reference.NextLevelCost.ToString());
		}
		// Only canUpgrade controls this, so the button stays clickable without enough gold, and
		// OnUpgradeButton handles that case.
		UpgradeButton.interactable = canUpgrade;

		StatPanelTemplate.gameObject.SetActive(false);
		if(card.Levels[definition.level].StatVisuals != null)
		{
			// Child 0 is kept and every later child is destroyed. Unity delays Destroy to the end
			// of the frame, so childCount does not shrink during the loop.
			if(StatPanelContainer.childCount > 1) {
				for (int i = 1; i < StatPanelContainer.childCount; i++) {
					Destroy(StatPanelContainer.GetChild(i).gameObject);
				}
			}

			int index = 0;
			foreach(KeyValuePair<string, string> stat in card.Levels[definition.level].StatVisuals)
			{
				StatPanelItem item = Instantiate(StatPanelTemplate) as StatPanelItem;
				item.gameObject.SetActive(true);
				item.transform.SetParent(StatPanelContainer, false);
				// index % 4 > 1 gives dark backgrounds to rows 2, 3, 6 and 7, so the shading
				// changes every two rows.
				if (index % 4 > 1) {
					item.Background.sprite = StatBackgroundDark;
				}
				// When an upgrade is possible, the next level's value for the same key is
				// compared; otherwise the value is compared with itself, so no increase is shown.
				StatValueTicker valueTicker = StatValueTicker.FindStatValueTickerForValue(stat.Value, canUpgrade ? card.Levels[definition.level+1].StatVisuals[stat.Key] : stat.Value);
				RenderStat(stat.Key, valueTicker.GetValue(0), item, valueTicker.GetValue(0) != valueTicker.GetValue(1), "+"+valueTicker.GetIncrease());
				index++;
			}
		}
	}

	protected void RenderStat(string stat, string value, StatPanelItem panel, bool isUpgradable, string upgradeText)
	{
		// The icon name is the last dot segment, so "stats.unit.hp" loads "StatIcons/hp"; the full
		// key is used for the label.
		string[] statSegments = stat.Split(new char[]{'.'});
		panel.Icon.sprite = Resources.Load<Sprite>("StatIcons/" + statSegments[statSegments.Length-1]);
		panel.Label.text = LocalisationManager.Instance.LookupString(stat);
		panel.Value.text = value;
		if(isUpgradable) {
			panel.SetUpgradable(upgradeText);
		} else {
			panel.SetNotUpgradable();
		}
	}

	[PublicAPI]
	public void OnUpgradeButton()
	{
		// Captured before the request because LoadCard replaces cardReference on success, and the
		// upgrade screen needs the values from before the upgrade.
		var initQty = cardReference.Qty;
		var initFID = cardReference.FID;
		string finalFID = LevelUpID;
		if (cardReference.NextLevelCost <= ProfileManager.Instance.Gold())
		{
			// A press while server requests are still queued does nothing.
			if (ServerDataManager.Instance.RequestsInQueue() > 0)
			{
				return;
			}

			ProfileManager.Instance.RequestLevelUp(cardReference.IID, 1, false, delegate(bool error)
			{   
				if (error)
				{
					Debug.Log("Error upgrading card");
				}
				else
				{
					// Re-renders this popup with the next-level card before closing, so
					// CardNameText holds the upgraded card's name when the upgrade screen reads
					// it.
					var upgradedCard = new FrontendCardReference(LevelUpID);
	                LoadCard(upgradedCard, IsTower);
	                Analytics.Instance.Send(AnalyticsEvents.Metagame.CardUpgraded(upgradedCard.FID, upgradedCard.Level, upgradedCard.NextLevelCost));

					if (UpgradeAction != null) {
						UpgradeAction();
					}
					CloseButtonPressed();
					GlobalMenuController.Instance.Dismiss(0.4f);
					FindObjectOfType<Zeus.UI.UIManager>().ShowNewScreen("CardUpgradeUI", delegate (Zeus.UI.ScreenBase sceenBase) {
							var screen = sceenBase as CardUpgradeUI;
							if (screen != null) {
								screen.Init(initQty, 
									CardDefinitionManager.Instance.CardDefinition(initFID) as GameCardDefinition, 
									CardDefinitionManager.Instance.CardDefinition(finalFID) as GameCardDefinition, 
									CardNameText.text);
							}
						});
				}
			});
		}
		else
		{
			// The gold check is local, so no request is sent when gold is short.
			PopupManager.LaunchPopup(GenericPopup.LaunchOneButtonPopup("Insufficient Gold", "You don't have enough gold to upgrade this card.", "Ok"));	
		}
	}

	public override void SetInteractive(bool isInteractive)
	{
		canvasGroup.blocksRaycasts = isInteractive;	
	}

	public override void Close()
	{
		// Clearing the shared flag lets Create, or the hero Create, open a popup again.
		isOpen = false;
		Destroy(gameObject);
	}

	public event popupClosing OnPopupClosing;
}
