/*
 * Fills a player profile popup either from the local player's data or from a MetaProfilePeek of
 * another player. Create instantiates the prefab and calls LoadProfile at once, which first builds
 * the card views from their prefab links and then renders name, arena, trophies, hero, two towers,
 * deck cards and statistics. The own-profile path reads everything from ProfileManager and locks
 * each card view as non-interactive; the other path sorts the peeked card IDs by card type. Both
 * paths end in LoadStats.
 */
using Dravetor.DataModels.Meta;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerProfileUIController : AbstractPopupController
{
    private const string prefabPath = "UIScreensTemp/Popup/PlayerProfilePopup";

#pragma warning disable 0649
    public Image ProfileImage;
    public TextMeshProUGUI PlayerName;
    public TextMeshProUGUI AdminID;
    public TextMeshProUGUI ClanName;
    public TextMeshProUGUI TrophyCount;
    public TextMeshProUGUI ArenaNumber;
    public Image ArenaImage;

    public EPS.PrefabLink HeroCardLink;
    public EPS.PrefabLink RearTowerLink;
    public EPS.PrefabLink FrontTowerLink;
    public EPS.PrefabLink[] DeckLinks;

    /// <summary>
    /// Card views created by initprefabs; they stay null until LoadProfile runs, so every render
    /// call must come after it.
    /// </summary>
    private UI.DeckCardController HeroCard, RearTower, FrontTower;
    private UI.DeckCardController[] Deck;

    public TextMeshProUGUI HeroAbilityName;
    public TextMeshProUGUI HeroAbilityDesc;
    public Image HeroAbilityIcon;

    [Header("Stats")]
    public TextMeshProUGUI Wins;
    public TextMeshProUGUI FiveShields;
    public TextMeshProUGUI WinStreak;
    public TextMeshProUGUI HighestTrophies;
    public TextMeshProUGUI FavCard;
    public TextMeshProUGUI FoundCards;
    public TextMeshProUGUI TotalWinnings;
    public TextMeshProUGUI TotalDonations;

#pragma warning restore 0649

    /// <summary>
    /// Asks each PrefabLink for an instance and takes its DeckCardController; Deck gets one view
    /// per DeckLinks entry, in the same order.
    /// </summary>
    private void initprefabs()
    {
        HeroCard = HeroCardLink.GetPrefabInstance().GetComponent<UI.DeckCardController>();
        RearTower = RearTowerLink.GetPrefabInstance().GetComponent<UI.DeckCardController>();
        FrontTower = FrontTowerLink.GetPrefabInstance().GetComponent<UI.DeckCardController>();
        Deck = new UI.DeckCardController[DeckLinks.Length];
        
        for (int i = 0; i < DeckLinks.Length; i++)
        {
            Deck[i] = DeckLinks[i].GetPrefabInstance().GetComponent<UI.DeckCardController>();
        }
    }

    public static PlayerProfileUIController Create(bool isSelf, MetaProfilePeek profile)
    {
        PlayerProfileUIController playerProfileUIController = Instantiate(Resources.Load<PlayerProfileUIController>(prefabPath));
        playerProfileUIController.LoadProfile(isSelf, profile);
        return playerProfileUIController;
    }

    private void LoadProfile(bool isSelf, MetaProfilePeek profile)
    {
        // Runs before either branch because both render into the card views it creates.
        initprefabs();
        if (isSelf) { LoadProfileForSelf(); }
        else
        {
            PlayerName.text = profile.Name;
            // The profile image's Button is made non-interactable when another player's profile is
            // shown.
            ProfileImage.GetComponent<Button>().interactable = false;
            ClanName.text = profile.CartelName;
            // The sprite path is built from the rank: rank 3 loads "ArenaNames/Arena3Title" and
            // the label reads "Arena 3".
            ArenaImage.sprite = Resources.Load<Sprite>("ArenaNames/Arena" + profile.PlayerRank + "Title");
            ArenaNumber.text = string.Format("Arena {0}", profile.PlayerRank);
            // "G" on an integer gives plain digits without separators, e.g. 1500 shows as "1500".
            TrophyCount.text = profile.TrophyCount.ToString("G");

            bool frontTowerShown = false;
            int deckSlot = 0;
            // The first tower goes to the front view and any later one to the rear; creeps fill
            // deck slots in order, other types are ignored. For cards [towerA, creepX, towerB]:
            // front towerA, Deck[0] creepX, rear towerB.
            foreach (string card in profile.Cards)
            {
                // The cast through object with as yields null instead of throwing, so unknown or
                // other-typed definitions are skipped.
                GameCardDefinition gameCard = ((object)MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(card)) as GameCardDefinition;
                if (gameCard == null) { continue; }
                switch (gameCard.cardType)
                {
                    case "hero":
                        HeroCard.RenderHero(new FrontendCardReference(gameCard, false), true);
                        break;
                    case "tower":
                        if (!frontTowerShown)
                        {
                            FrontTower.RenderTower(new FrontendCardReference(gameCard, false), true);
                            frontTowerShown = true;
                        }
                        else
                        {
                            RearTower.RenderTower(new FrontendCardReference(gameCard, false), true);
                        }
                        break;
                    case "creep":
                        Deck[deckSlot].RenderRegularCard(new FrontendCardReference(gameCard, false), true);
                        deckSlot += 1;
                        break;
                }
            }


            LoadStats(profile.Stats);
        }
    }

    private void LoadProfileForSelf()
    {
        PlayerName.text = MonoSingletonAuto<ProfileManager>.Instance.GetName();
        ClanName.text = string.Empty;
        TrophyCount.text = MonoSingletonAuto<ProfileManager>.Instance.Trophies().ToString("G");

        Profile profile = MonoSingletonAuto<ProfileManager>.Instance.GetProfile();
        // The avatar is replaced only when AvatarName is non-empty; otherwise the prefab's image
        // stays.
        if (!string.IsNullOrEmpty(profile.AvatarName))
            ProfileImage.sprite = Resources.Load<Sprite>(profile.AvatarName);

        ArenaImage.sprite = Resources.Load<Sprite>("ArenaNames/Arena" + profile.PlayerRank + "Title");
        ArenaNumber.text = string.Format("Arena {0}", profile.PlayerRank);

        MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.GetActiveHeroCard();
        // The active hero's definition is read only for its baseID; ability name, description and
        // icon come from the base definition.
        HeroCardDefinition heroCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<HeroCardDefinition>(card.FID);
        HeroCard.RenderHero(new FrontendCardReference(card), true);
        HeroCard.Interactive = false;
        HeroCard.ShouldShowCardCurrencyReq(false);
        HeroCard.ShouldShowCardQuantity(false);

        HeroCardDefinition variant = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<HeroCardDefinition>(heroCardDef.baseID);
        HeroAbilityName.text = LocalisationManager.Instance.LookupString(variant.localisedAbilityName);
        HeroAbilityDesc.text = LocalisationManager.Instance.LookupString(variant.localisedabilityDesc);
        HeroAbilityIcon.sprite = Resources.Load<Sprite>("HeroIcons/" + variant.iconName);

        // card is reused for each tower; each view is rendered, then locked with currency and
        // quantity hidden.
        card = MonoSingletonAuto<ProfileManager>.Instance.GetActiveFrontTower();
        FrontTower.RenderTower(new FrontendCardReference(card), true);
        FrontTower.Interactive = false;
        FrontTower.ShouldShowCardCurrencyReq(false);
        FrontTower.ShouldShowCardQuantity(false);

        card = MonoSingletonAuto<ProfileManager>.Instance.GetActiveRearTower();
        RearTower.RenderTower(new FrontendCardReference(card), true);
        RearTower.Interactive = false;
        RearTower.ShouldShowCardCurrencyReq(false);
        RearTower.ShouldShowCardQuantity(false);

        RenderDeck();

        LoadStats(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().Stats);
    }

    public void PickAvatar()
    {
        AvatarSelectPopup avatarSelectPopup = AvatarSelectPopup.CreatePopup();
        avatarSelectPopup.CanExitWithNoResponse = true;

        // When the avatar popup is accepted, the image is reloaded from the profile's AvatarName;
        // dismissing it changes nothing.
        avatarSelectPopup.OnAcceptButtonClickSignal
            += () =>
            {
                ProfileImage.sprite = Resources.Load<Sprite>(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().AvatarName);
            };

        PopupManager.LaunchPopup(avatarSelectPopup);
    }
    private void LoadStats(Profile.ProfileStats stats)
    {
        Wins.text = stats.PlayerWinCount.ToString("G");
        FiveShields.text = stats.FiveShieldVictories.ToString("G");
        WinStreak.text = stats.WinStreak.ToString("G");
        HighestTrophies.text = stats.HighestTrophies.ToString("G");
        // Any exception in the favourite card chain, such as a null card or a definition that
        // isn't a GameCardDefinition, is logged and the label shows "none"; the remaining stats
        // still fill.
        try
        {
            MetaCard card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(stats.FavouriteCard);
            GameCardDefinition gameCard = ((object)MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(card.FID)) as GameCardDefinition;
            FavCard.text = LocalisationManager.Instance.LookupString(gameCard.GetBaseCard().friendlyName);
        }
        catch (Exception e)
        {
            logger.ErrorFormat("Failed to load Favorite card with ID" + stats.FavouriteCard, e);
            FavCard.text = "none";
        }
        
        FoundCards.text = stats.CardsFound.ToString("G");
        TotalWinnings.text = stats.TotalWinnings.ToString("G");
        TotalDonations.text = stats.TotalDonations.ToString("G");
    }

    private void RenderDeck()
    {
        MetaCard[] cards = MonoSingletonAuto<ProfileManager>.Instance.GetActiveRegularCards();
        // Fills deck views in the order GetActiveRegularCards returns; views beyond the card count
        // are left as they are.
        for (int i = 0; i < cards.Length; i++)
        {
            Deck[i].ShouldShowCardCurrencyReq(false);
            Deck[i].ShouldShowCardQuantity(false);
            Deck[i].RenderRegularCard(new FrontendCardReference(cards[i]), true);
            Deck[i].Interactive = false;
        }
    }

    public override void Close()
    {
        Destroy(gameObject);
    }

    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(PlayerProfileUIController));
}
