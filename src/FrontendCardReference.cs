/*
 * Builds a display record for one card from its definition and, when the card is owned, from the
 * player's MetaCard. Each constructor ends in SetBaseStats. It copies ownership data and fills
 * level, rarity and upgrade costs for game cards. It then dispatches on the card type string to a
 * builder that sets the card id, image path and type-specific values from the simulation data
 * store. Equals matches records by instance id when both have one, and otherwise by card id.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Zeus;
using Zeus.Core;
using Zeus.UI;
using TMPro;
using Zeus.Localisation;

/// <summary>
/// A class that is used to marshall data between the backend for deck managing and the frontend for displaying the deck and cards
/// </summary>
public class FrontendCardReference {

    /// <summary>
    /// Each channel is given in 0–255 and divided by 255 because Color takes floats from 0 to 1.
    /// </summary>
    public static Color COLOR_COMMON    = new Color(101f / 255.0f,  99f / 255.0f,  99f  / 255.0f);
    public static Color COLOR_RARE      = new Color(117f / 255.0f, 203f / 255.0f, 129f  / 255.0f);
    public static Color COLOR_EPIC      = new Color(166f / 255.0f,  77f / 255.0f, 198f  / 255.0f);
    public static Color COLOR_MYTHIC    = new Color(245f / 255.0f, 140f / 255.0f, 106f  / 255.0f);

    public MetaID IID;
    public bool isUnlocked;
    public bool isNewCard;
    public bool isPopularCard;

    public FrontendCardReference() {
    }

    public FrontendCardReference(CardDefinition definition, bool isPlayerOwned = true)
    {
        // A null definition leaves every field at its default.
        if (definition == null)
            return;

        if (isPlayerOwned)
        {
            // Looks up the player's copy by type and friendly id; finding none means the card is
            // not owned.
            var card = MonoSingletonAuto<ProfileManager>.Instance.CardByFriendlyID(definition.cardType, definition.friendlyID);
            isUnlocked = card != null ? true : false;

            SetBaseStats(definition, card);
        }
        else
        {
            // Non-owned references keep isUnlocked false and get no instance id or quantity.
            SetBaseStats(definition, null);
        }
    }
    
    /// <summary>
    /// Chains with isPlayerOwned true, so ownership is looked up.
    /// </summary>
    public FrontendCardReference(string friendlyId) :
        this(MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(friendlyId))
    {}

    public FrontendCardReference(MetaCard Card) {
        isUnlocked = true;        
        // The definition is found from the card's own friendly id, and SetBaseStats reads it
        // without a null check, so it must exist.
        var cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(Card.FID);
        SetBaseStats(cardDef, Card);
    }

    public int Id { get; set; }
    public string FID { get; set; }
    public int Level { get; set; }
    public int Qty { get; set; }
    public bool Disabled { get; private set; }
    public string CardType { get; set; }
    public int RaritySortVal { get; set; }

    public int ElixirCost { get; set; }
    public int NextLevelCost { get; set; }

    public int NextLevelCardsNeeded { get; set; }

    public bool isMaxLevel() {
        // Zero is also the default when no level-up cost names this card, so such cards count as
        // max level too.
        return NextLevelCardsNeeded == 0;
    }

    public int DiscoveryArena { get; set; }
    public string ImagePath { get; private set; }
    public string Rarity { get; private set; }
    public string FriendlyName { get; private set; }
    public MetaCard metaCard { get; private set; }

    #region Builders

    void SetBaseStats(CardDefinition definition, MetaCard card)
    {
        GameCardDefinition gameCardDef = definition as GameCardDefinition;
        metaCard = card;

        if (card != null)
        {
            IID = card.IID;
            // The card's VS value is rounded down to give the quantity.
            Qty = Mathf.FloorToInt(card.VS);
        }

        FID = definition.friendlyID;
        CardType = definition.cardType;

        isNewCard = MonoSingletonAuto<ProfileManager>.Instance.NewCards.Contains(card);

        // Level, rarity and upgrade figures are only filled for game card definitions; other
        // definitions keep the defaults.
        if (gameCardDef != null)
        {
            var baseCardDef = gameCardDef.GetBaseCard();

            Level = gameCardDef.level;
            Disabled = baseCardDef.disabled;
            FriendlyName = baseCardDef.friendlyName;
            DiscoveryArena = baseCardDef.discoveryArena;

            // Fallback total used when the rarity is missing or unrecognised.
            int totalMaxRarityForSort = 999999;

            if (baseCardDef.rarity != null)
            {
                // Matched in lower case, so "Epic" and "EPIC" both give sort value 2. An unknown
                // rarity leaves RaritySortVal at 0, while Rarity still keeps the original text.
                switch (baseCardDef.rarity.ToLower())
                {
                    case "common": 
                        RaritySortVal = 0;
                        totalMaxRarityForSort = MetaConstsManager.metaConsts.totalMaxCommonCards;
                        break;
                    case "rare":
                        RaritySortVal = 1;
                        totalMaxRarityForSort = MetaConstsManager.metaConsts.totalMaxRareCards;
                        break;
                    case "epic":
                        RaritySortVal = 2;
                        totalMaxRarityForSort = MetaConstsManager.metaConsts.totalMaxEpicCards;
                        break;
                    case "mythic":
                        RaritySortVal = 3;
                        totalMaxRarityForSort = MetaConstsManager.metaConsts.totalMaxMythicCards;
                        break;
                }

                Rarity = baseCardDef.rarity;
            }

            if (definition.levelUpCost != null)
            {
                foreach (var cost in definition.levelUpCost)
                {
                    // Each entry is "key:amount". For example, "commodityGold:500" sets
                    // NextLevelCost to 500, and an entry keyed by this card's own friendly id sets
                    // the cards needed. Int32.Parse throws if the amount is not an integer.
                    string[] cpKvp = cost.Split(':');

                    if (cpKvp[0] == "commodityGold")
                    {
                        NextLevelCost = Int32.Parse(cpKvp[1]);
                    }

                    if (cpKvp[0] == definition.friendlyID)
                    {
                        NextLevelCardsNeeded = Int32.Parse(cpKvp[1]);
                    }
                }
            }
            else if (card != null)
            {
                // With no cost list, the cards still needed are the rarity total minus those
                // already used: a total of 1000 with 400 used gives 600.
                NextLevelCardsNeeded = totalMaxRarityForSort - card.ValueUsed;
            }            
        }

        // The casts throw InvalidCastException if the definition object does not match its type
        // string. Any other type string skips the builders, leaving Id and ImagePath unset.
        switch (definition.cardType)
        {
            case "hero":
                BuildHeroCard((HeroCardDefinition)definition);
                break;
            case "creep":
                BuildCreepCard((CreepCardDefinition)definition);
                break;
            case "tower":
                BuildTowerCard((TowerCardDefinition)definition);
                break;
            case "commodity":
                BuildCommodityCard((CommodityCardDefinition)definition, card);
                break;
        }
    }
    
    /// <summary>
    /// Takes a TowerCardDefinition and builds a FrontendCardReference from it.
    /// </summary>
    /// <param name="definition"></param>
    void BuildTowerCard(TowerCardDefinition definition)
    {
        // A blank baseID means this definition is its own base.
        var baseDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<TowerCardDefinition>(string.IsNullOrEmpty(definition.baseID) ? definition.friendlyID : definition.baseID);

        Id = baseDefinition.id;
        Zeus.Simulation.CardData card = Data.DataStore.Instance.GameData.AllCards.FirstOrDefault(h => h.Id == Id);
        // Both lookups must find a match, since FirstOrDefault returns null and the next
        // dereference would then throw.
        Zeus.Simulation.TowerData heroData = Data.DataStore.Instance.GameData.AllTowers.FirstOrDefault(h => h.Id == card.CardId);
        // Spaces become underscores under a "Cards_" prefix, so a tower named "Stone Wall" maps to
        // "Cards/Cards_Stone_Wall".
        ImagePath = "Cards/Cards_" + heroData.Name.Replace(" ", "_");
    }

    /// <summary>
    /// Takes a CreepCardDefinition and builds a FrontendCardReference from it.
    /// </summary>
    /// <param name="definition">The definition.</param>
    void BuildCreepCard(CreepCardDefinition definition)
    {
        var baseDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CreepCardDefinition>(string.IsNullOrEmpty(definition.baseID) ? definition.friendlyID : definition.baseID);

        Id = baseDefinition.id;
        // Creeps are read from the lookup table by id. Unlike heroes and towers, they get an
        // elixir cost and an image path without the "Cards_" prefix.
        Zeus.Simulation.CardData card = Data.DataStore.Instance.CardLookupTable[Id];

        ElixirCost = card.Cost;
        ImagePath = "Cards/" + card.Name.Replace(" ", "_");
    }

    /// <summary>
    /// Takes a HeroCardDefinition and builds a FrontendCardReference from it.
    /// </summary>
    /// <param name="definition">The definition.</param>
    void BuildHeroCard(HeroCardDefinition definition)
    {
        // Heroes take their base from GetBaseCard instead of resolving baseID through the manager.
        var baseDefinition = definition.GetBaseCard();

        Id = baseDefinition.id;
        Zeus.Simulation.CardData card = Data.DataStore.Instance.GameData.AllCards.FirstOrDefault(h => h.Id == Id);
        Zeus.Simulation.HeroData heroData = Data.DataStore.Instance.GameData.AllHeroes.FirstOrDefault(h => h.Id == card.CardId);
        ImagePath = "Cards/Cards_" + heroData.Name.Replace(" ", "_");
    }

    /// <summary>
    /// Takes a CommodityCardDefinition and builds a FrontendCardReference from it/a>
    /// </summary>
    /// <param name="definition">The definition.</param>
    /// <param name="card">Card.</param>
    void BuildCommodityCard(CommodityCardDefinition definition, MetaCard card) {
        // Commodities have no level, marked by -1.
        Level = -1;
        // Qty comes from Value rather than VS, and is 0 when there is no card.
        Qty = card != null ? card.Value : 0;

        // These override the name and rarity set earlier from the base card; other commodity ids
        // keep those values and get no image path.
        switch (definition.friendlyID) {
            case "commodityGem":
                ImagePath = "StoreAssets/ShopIcons/GemPack1";
                FriendlyName = "Gems";
                RaritySortVal = 1;
                Rarity = "Rare";
                break;
            case "commodityGold":
                ImagePath = "StoreAssets/ShopIcons/CoinPack1";
                FriendlyName = "Gold";
                RaritySortVal = 0;
                Rarity = "Common";
                break;
        }
    }
    #endregion

    public override bool Equals(object obj) {
        FrontendCardReference other = obj as FrontendCardReference;

        if (other == null)
            return false;

        // Instance ids identify owned copies, so they decide equality when both sides have one.
        // Otherwise two references with the same card id are equal, even if their levels differ.
        if (IID != null && other.IID != null)
            return IID.Equals(other.IID);

        return Id.Equals(other.Id);
    }

    public override string ToString()
    {
        return string.Format(@"Card ID: {0}, Level: {1}, Quantity: {2}", Id, Level, Qty);
    }
}
