/*
 * Runs a deck editing screen for three saved decks, each with one hero slot, two tower slots and a
 * set of regular cards, shown next to the player's other owned cards and a section of cards not
 * yet owned. UpdateCards rebuilds every section from ProfileManager data through RenderCards and
 * InstantiateCardPrefabs, which reuse existing card controllers keyed by friendly ID per card type
 * and destroy the ones no longer needed. Drag events mark drop zones, and swap events exchange the
 * card data shown by two controllers, then refresh the lookup tables, the average cost and the
 * hero ability panel. The deck is read back from the deck content children and written to
 * ProfileManager before a sort change, a deck tab change, an accept or a screen stop. The dragging
 * flag set in OnCardPreSwap and cleared in OnCardSwap blocks deck switching and delays saving
 * until the swap completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using DG.Tweening;
using EPS;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zeus.UI;

namespace UI.Screens
{
    public class DeckSelectionUI : ScreenBase
    {
        [Header("General")]
        [SerializeField] private Button acceptButton;
        [Header("Deck")]
        [SerializeField] private RectTransform currentDeckContent;
        /// <summary>
        /// Indexed by deck number 0 to 2 in UpdateTabs, so it needs at least three entries.
        /// </summary>
        [SerializeField] private Image[] tabImages;
        [SerializeField] private Sprite activeTabImage;
        [SerializeField] private Sprite inactiveTabImage;
        /// <summary>
        /// Width given to SetWidth for cards placed under a deck slot parent; LibraryCardWidth is
        /// used for both the owned library and the uncollected section.
        /// </summary>
        [SerializeField] private float DeckCardWidth = 250;
        [SerializeField] private float LibraryCardWidth = 200;

        [SerializeField]
        [Tooltip("The width of this transform will be used as the basis for calculating the grid element size, so that it scales with aspect ratio")]
        private RectTransform gridSizeRelation;
        [SerializeField] private TextMeshProUGUI averageManaText;

        [Header("Unit Library")]
        [SerializeField] private RectTransform deckHeroContent;
        [SerializeField] private RectTransform deckTowerContent;
        [SerializeField] private RectTransform deckRegularContent;
        [SerializeField] private RectTransform libraryHeroContent;
        [SerializeField] private RectTransform libraryTowerContent;
        [SerializeField] private RectTransform libraryRegularContent;
        [SerializeField] private RectTransform allCardsContent;
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private TextMeshProUGUI sortingButtonText;
        [SerializeField] private TextMeshProUGUI collectionCounterText;

        [SerializeField] private GameObject availableCardsDivider;

        [Header("Hero")]
        [SerializeField] private PrefabLink activeHeroCardLink;
        /// <summary>
        /// Taken from the PrefabLink instance in StartScreen and then used by InflateCardPrefab as
        /// the template for every card of every type, not only the hero.
        /// </summary>
        private DeckCardController activeHeroCard;
        [SerializeField] private TextMeshProUGUI activeHeroAbilityTitle;
        [SerializeField] private TextMeshProUGUI activeHeroAbilityDescription;
        [SerializeField] private Image activeHeroAbilityIcon;
        [SerializeField] private GameObject heroCardsDivider;
        [SerializeField] private GameObject towerCardsDivider;

        /// <summary>
        /// Gets every owned card reference, deck and library, each time RenderCards runs;
        /// HandleUncollectedCards subtracts these from all base definitions, so it must run after
        /// the three RenderCards calls.
        /// </summary>
        readonly List<FrontendCardReference> cardRefLib = new List<FrontendCardReference>();
        readonly bool[] deckDirty = new bool[3];

        /// <summary>
        /// Starts at Cost, the first enum member.
        /// </summary>
        SortStrategy currentSortStrategy;
        HeroCardDefinition activeHeroCardDefinition;
        bool inReplaceMode;
        /// <summary>
        /// One table per section, mapping friendly ID to the controller showing that card; the keys
        /// creep, tower and hero match the card type strings passed to RenderCards. Each render
        /// replaces a table wholesale, and indexing with any other key throws KeyNotFoundException.
        /// </summary>
        readonly Dictionary<string, Dictionary<string, DeckCardController>> deckCardControllerLookup = new Dictionary<string, Dictionary<string, DeckCardController>>
        {
            {"creep", new Dictionary<string, DeckCardController>()},
            {"tower", new Dictionary<string, DeckCardController>()},
            {"hero", new Dictionary<string, DeckCardController>()},
            {"uncollected", new Dictionary<string, DeckCardController>()},
        };
        List<FrontendCardReference> currentDeck = new List<FrontendCardReference>();
        List<MetaCard> library;
        Transform replacedLibraryCard;
        FrontendCardReference replacedLibraryCardData;
        Transform selectedCard;

        [SerializeField] private float CardFlipDelay = 0.15f;
        /// <summary>
        /// Set only after the first UpdateCards in StartScreen; until then OnDeckAccept returns at
        /// once, so stopping a screen that never started saves nothing.
        /// </summary>
        private bool loaded;
        /// <summary>
        /// True from OnCardPreSwap until the end of OnCardSwap; while set, OnDeckChanged is ignored
        /// and OnDeckAccept hands off to SaveAsap.
        /// </summary>
        private bool dragging;

        public override void StartScreen()
        {
            base.StartScreen();

            // The linked instance is fetched before its holder is hidden, and the fetched
            // controller is the template cloned for each card.
            activeHeroCard = activeHeroCardLink.GetPrefabInstance().GetComponent<DeckCardController>();
            activeHeroCardLink.gameObject.SetActive(false);
            // Keyed by card Id; ToDictionary throws if two cards share an Id.
            state.CardLookupTable =
                DataStore.Instance.GameData.AllCards.ToDictionary(data => data.Id, data => data);

            // Rendered before NewCards is cleared, so FetchStructuredCardData can flag new cards
            // this time; later renders during this screen flag none.
            UpdateCards();
            ProfileManager.Instance.NewCards.Clear();
            ((Action<string>) state.FetchHandler(UIState.EventKeys.UpdateNavbar))("Deck");

            // Set after rendering so OnDeckAccept can now read a complete deck from the scene.
            loaded = true;

            StartCoroutine(DelayedStart());
        }

        /// <summary>
        /// Flips every deck card face down and waits one frame so layout runs first, then lets the
        /// Animator start and runs the staged flip. Each child of the three deck parents must carry
        /// a DeckCardController, or GetComponent returns null and UnflipCard throws.
        /// </summary>
        IEnumerator DelayedStart()
        {
            // on init, unflip these cards to ensure they're ready to unflip
            foreach (Transform _child in deckHeroContent)
                _child.GetComponent<DeckCardController>().UnflipCard();
            foreach (Transform _child in deckTowerContent)
                _child.GetComponent<DeckCardController>().UnflipCard();
            foreach (Transform _child in deckRegularContent)
                _child.GetComponent<DeckCardController>().UnflipCard();

            // a bit of delay here helps to ensure the deck re-layoutTransform code is called before
            // the cards are flipped
            yield return new WaitForEndOfFrame();

            GetComponent<Animator>().SetBool("ReadyToStart", true);

            StartCoroutine(PlayAnimation());
        }

        [PublicAPI]
        public void CycleSortingStrategy()
        {
            // Writes the scene's deck into the active deck before the re-render, because
            // UpdateCards rebuilds from ProfileManager and would otherwise drop swaps made since
            // the last save. At least two tower controllers must exist under the tower content, or
            // the index 1 lookup throws.
            var activeHero = deckHeroContent.GetComponentInChildren<DeckCardController>().cardReference.metaCard;
            var activeBackTower = deckTowerContent.GetComponentsInChildren<DeckCardController>()[1].cardReference.metaCard;
            var activeFrontTower = deckTowerContent.GetComponentsInChildren<DeckCardController>()[0].cardReference.metaCard;
            var deck = deckRegularContent.GetComponentsInChildren<DeckCardController>()
                .Select(c => c.cardReference.metaCard)
                .ToArray();
            ProfileManager.Instance.UpdateActiveDeck(activeHero, activeBackTower, activeFrontTower, deck);

            // Cycles through the members before END using END as the count: from Arena, (2 + 1) %
            // 3 gives 0, which is Cost again.
            currentSortStrategy = (SortStrategy) (((int) currentSortStrategy + 1) % (int) SortStrategy.END);

            // END never reaches this switch because the modulo above keeps the value below it.
            switch (currentSortStrategy)
            {
                case SortStrategy.Cost:
                    sortingButtonText.text = LocalisationManager.Instance.LookupString("deck.sort.cost");
                    break;
                case SortStrategy.Rarity:
                    sortingButtonText.text = LocalisationManager.Instance.LookupString("deck.sort.rarity");
                    break;
                case SortStrategy.Arena:
                    sortingButtonText.text = LocalisationManager.Instance.LookupString("deck.sort.arena");
                    break;
            }

            UpdateCards();
        }

        /// <summary>
        /// Order matters: the three owned-card handlers fill cardRefLib before
        /// HandleUncollectedCards subtracts it, and CalculateAverageMana runs last because it reads
        /// the freshly rebuilt creep table.
        /// </summary>
        public void UpdateCards()
        {
            /*
             * updates everything concerning cards
             */
            UpdateTabs();

            HandleRegularCards();
            HandleHeroCards(ProfileManager.Instance.GetActiveHeroCard());
            HandleTowerCards(ProfileManager.Instance.GetActiveFrontTower(), ProfileManager.Instance.GetActiveRearTower());
            HandleUncollectedCards();

            CalculateCardTotals();

            // A library section and its divider are hidden when the render left no children under
            // it.
            var isHero = libraryHeroContent.childCount > 0;
            heroCardsDivider.SetActive(isHero);
            libraryHeroContent.gameObject.SetActive(isHero);

            var isTower = libraryTowerContent.childCount > 0;
            towerCardsDivider.SetActive(isTower);
            libraryTowerContent.gameObject.SetActive(isTower);

            var isMinion = libraryRegularContent.childCount > 0;
            availableCardsDivider.SetActive(isMinion);
            libraryRegularContent.gameObject.SetActive(isMinion);

            CalculateAverageMana();
        }


        /// <summary>
        /// The id is the deck index to switch to. The current scene deck is saved into the old
        /// active deck before SetActiveDeck, then the sections are rebuilt from the new deck and
        /// the flip animation replays.
        /// </summary>
        [PublicAPI]
        public void OnDeckChanged(int id)
        {
            if (dragging) return;
            var activeHero = deckHeroContent.GetComponentInChildren<DeckCardController>().cardReference.metaCard;
            var activeBackTower = deckTowerContent.GetComponentsInChildren<DeckCardController>()[1].cardReference.metaCard;
            var activeFrontTower = deckTowerContent.GetComponentsInChildren<DeckCardController>()[0].cardReference.metaCard;
            var deck = deckRegularContent.GetComponentsInChildren<DeckCardController>()
                .Select(c => c.cardReference.metaCard)
                .ToArray();
            ProfileManager.Instance.UpdateActiveDeck(activeHero, activeBackTower, activeFrontTower, deck);

            ProfileManager.Instance.SetActiveDeck(id);

            UpdateCards();
            UpdateTabs();
            StartCoroutine(PlayAnimation());
        }

        /// <summary>
        /// Flips deck cards face up in seven stages, waiting CardFlipDelay between them: stage 0
        /// flips all hero cards, stages 1 and 2 flip tower children 0 and 1, and stages 3 to 6 each
        /// flip regular child i together with child i + 4. For example, stage 4 flips regular
        /// children 1 and 5. Regular children past index 7 are not flipped here.
        /// </summary>
        public IEnumerator PlayAnimation()
        {
            // on start, unflip these cards to ensure they're ready to unflip
            foreach (Transform _child in deckHeroContent)
                _child.GetComponent<DeckCardController>().UnflipCard();
            foreach (Transform _child in deckTowerContent)
                _child.GetComponent<DeckCardController>().UnflipCard();
            foreach (Transform _child in deckRegularContent)
                _child.GetComponent<DeckCardController>().UnflipCard();
            
            yield return new WaitForSeconds(CardFlipDelay);

            int stage = 0;
            while(stage < 7)
            {
                if(stage == 0)
                {
                    foreach (Transform _child in deckHeroContent)
                           _child.GetComponent<DeckCardController>().FlipCard();
                } else if(stage <= 2) {
                    // Needs at least two tower children; GetChild throws for a missing index.
                    deckTowerContent.GetChild(stage-1).GetComponent<DeckCardController>().FlipCard();
                } else {
                    int currentStage = (stage - 3);
                    // Stops early once the next regular index is past the last child, so a short
                    // deck ends the sequence without error.
                    if (deckRegularContent.childCount < currentStage + 1){
                        break;
                    }
                    deckRegularContent.GetChild(currentStage).GetComponent<DeckCardController>().FlipCard();

                    if (deckRegularContent.childCount > currentStage + 4)
                    {
                        deckRegularContent.GetChild(currentStage + 4).GetComponent<DeckCardController>().FlipCard();
                    }
                }

                yield return new WaitForSeconds(CardFlipDelay);
                stage++;
            }
        }

        void UpdateTabs()
        {
            // Active tab moves to last and inactive tabs to first in index order, so with deck 1
            // active the sibling order ends as 2, 0, 1.
            for (int i = 0; i < 3; i++) 
            {
                if (ProfileManager.Instance.activeDeck == i) 
                {
                    tabImages[i].rectTransform.SetAsLastSibling(); // move active deck to the end of the hierarchy which allows it to visually go over others
                    tabImages[i].sprite = activeTabImage;
                } else {
                    tabImages[i].rectTransform.SetAsFirstSibling(); // move inactive decks to the start of the hierarchy so they are drawn below the active one
                    tabImages[i].sprite = inactiveTabImage;
                }
            }
        }

        /// <summary>
        /// Needs activeHeroCardDefinition to be set first. Resources.Load returns null when no
        /// sprite exists at that path, which leaves the icon empty.
        /// </summary>
        void HandleHeroData()
        {
            activeHeroAbilityTitle.text = LocalisationManager.Instance.LookupString(activeHeroCardDefinition.localisedAbilityName);

            activeHeroAbilityDescription.text = LocalisationManager.Instance.LookupString(activeHeroCardDefinition.localisedabilityDesc);
            activeHeroAbilityIcon.sprite = UnityEngine.Resources.Load<Sprite>("HeroIcons/" + activeHeroCardDefinition.iconName);
        }

        /// <summary>
        /// Splits one card type into the deck part, taken from metaDeck in its given order, and the
        /// library part, meaning owned cards of that type whose IID matches no deck card, with
        /// disabled cards dropped. The sequences are lazy LINQ queries: nothing runs until the
        /// caller enumerates them, and each enumeration builds new FrontendCardReference objects.
        /// The new-card ID set is built right away from NewCards. Only the library is sorted, and
        /// the method always returns true.
        /// </summary>
        bool FetchStructuredCardData(MetaCard[] metaDeck, string cardType, out IEnumerable<FrontendCardReference> deck, out IEnumerable<FrontendCardReference> library)
        {
            var collection = ProfileManager.Instance.Cards(cardType);

            var deckCards = metaDeck.Where(c => c.Type() == cardType);
            var libraryCards = collection.Where(c1 => deckCards.All(c2 => c1.IID != c2.IID));

            var newCardIds = new HashSet<string>(ProfileManager.Instance.NewCards.Select(c => c.FID));

            deck = deckCards.Select(c =>
            {
                var o = new FrontendCardReference(c);
                o.isNewCard = newCardIds.Contains(o.FID);
                return o;
            });

            library = libraryCards.Select(c =>
            {
                var o = new FrontendCardReference(c);
                o.isNewCard = newCardIds.Contains(o.FID);
                return o;
            }).Where(c => !c.Disabled);

            // OrderBy is a stable sort, so cards with equal keys keep their collection order.
            switch (currentSortStrategy)
            {
                case SortStrategy.Arena:
                    library = library.OrderBy(c => c.DiscoveryArena);
                    break;
                case SortStrategy.Cost:
                    library = library.OrderBy(c => c.ElixirCost);
                    break;
                case SortStrategy.Rarity:
                    library = library.OrderBy(c => c.RaritySortVal);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Both the deck and the library take controllers from the same old table for this type, so
        /// a controller can move between deck and library parents without being rebuilt. Whatever
        /// is still in the old table after both passes was not needed this time and is destroyed.
        /// </summary>
        void RenderCards(MetaCard[] curDeck, string cardType, Transform deckSlotParent, Transform librarySlotParent)
        {
            /*
             * this method renders only the cards that the user owns, and caches renderer objects
             */
            IEnumerable<FrontendCardReference> deck;
            IEnumerable<FrontendCardReference> library;
            FetchStructuredCardData(curDeck, cardType, out deck, out library);

            // ToArray runs the lazy queries here; the later InstantiateCardPrefabs calls run them
            // again and get separate reference objects.
            cardRefLib.AddRange(deck.ToArray());
            cardRefLib.AddRange(library.ToArray());

            // Lookup table is built on the fly so that we can prune old cards
            var lookupTable = new Dictionary<string, DeckCardController>();
            InstantiateCardPrefabs(deck, deckSlotParent, DeckCardWidth, deckCardControllerLookup[cardType], lookupTable, true);
            InstantiateCardPrefabs(library, librarySlotParent, LibraryCardWidth, deckCardControllerLookup[cardType], lookupTable, false);

            // Destroy any card prefabs that were not required in this card rendering
            foreach (var kv in deckCardControllerLookup[cardType])
                Destroy(kv.Value.gameObject);

            // The table built during this render becomes the cache for the next one.
            deckCardControllerLookup[cardType] = lookupTable;
        }

        /// <summary>
        /// Reuses the controller cached under each friendly ID and removes it from the old table,
        /// or creates a new one. A reused controller is re-rendered only when it changes parent;
        /// otherwise it keeps its previous rendering and reference. If the same FID appears twice,
        /// the second one gets a new controller and Add on the new table throws ArgumentException.
        /// </summary>
        void InstantiateCardPrefabs(IEnumerable<FrontendCardReference> cards, Transform parent, float width, Dictionary<string, DeckCardController> lookupTable,
            Dictionary<string, DeckCardController> newLookupTable, bool isInDeck)
        {
            foreach (var rendererDef in cards)
            {
                DeckCardController prefab = null;
                if (lookupTable.ContainsKey(rendererDef.FID))
                {
                    prefab = lookupTable[rendererDef.FID];
                    lookupTable.Remove(rendererDef.FID);

                    if (prefab.transform.parent != parent)
                    {
                        prefab.transform.SetParent(parent, false);
                        // re-layout card for new parent
                        prefab.RenderCard(rendererDef, isInDeck);
                        // Zero-to-one anchors with zero offsets stretch the card to fill its new
                        // parent.
                        var rect = prefab.GetComponent<RectTransform>();
                        rect.anchorMin = Vector3.zero;
                        rect.anchorMax = Vector3.one;
                        rect.offsetMin = Vector3.zero;
                        rect.offsetMax = Vector3.zero;
                    }
                    prefab.transform.SetAsLastSibling(); // New cards have order 0 so we move the old cards to the end of the layoutTransform group to force them to have a greater priority order
                }
                else
                {
                    prefab = InflateCardPrefab(parent);
                    prefab.RenderCard(rendererDef, isInDeck);
                }

                // Width is applied on every pass, so a card moving between deck and library gets
                // the matching size.
                prefab.SetWidth(width);

                newLookupTable?.Add(rendererDef.FID, prefab);
            }
        }

        /// <summary>
        /// The hero deck section holds just the one active card. Its ability panel uses the base
        /// definition found through the card's friendly ID.
        /// </summary>
        void HandleHeroCards(MetaCard activeHeroCard)
        {
            RenderCards(new[] {activeHeroCard}, "hero", deckHeroContent, libraryHeroContent);

            this.activeHeroCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance
                .CardDefinition<HeroCardDefinition>(activeHeroCard.FID).GetBaseCard<HeroCardDefinition>();

            HandleHeroData();
        }

        /// <summary>
        /// An offset of zero means the element is already partly visible. Otherwise any inertia is
        /// stopped and the horizontal position tweens by the offset over 0.2 seconds, clamped to
        /// the 0 to 1 range.
        /// </summary>
        private void FocusScrollElement(RectTransform element)
        {
            float offset = rectTransformOffsetToAppearOnScreen(element);
            if (offset != 0)
            {
                scrollRect.StopMovement();
                DOTween.To(
                    () => scrollRect.horizontalNormalizedPosition,
                    (x) => scrollRect.horizontalNormalizedPosition = x,
                    Mathf.Clamp01(scrollRect.horizontalNormalizedPosition + offset),
                    0.2f);
            }
        }

        public Bounds GetScrollRectBounds()
        {
            return GetRectTransformSizeInBounds(scrollRect.GetComponent<RectTransform>(), scrollRect.transform);
        }

        /// <summary>
        /// Transforms the child's four world corners into the parent's local space and returns the
        /// axis-aligned box around them; starting min and max at the opposite float extremes lets
        /// the first corner set both.
        /// </summary>
        public Bounds GetRectTransformSizeInBounds(RectTransform child, Transform parent)
        {
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            var worldCorners = new Vector3[4];
            child.GetComponent<RectTransform>().GetWorldCorners(worldCorners);
            for (int corner = 0; corner < 4; ++corner)
            {
                Vector3 local = parent.worldToLocalMatrix.MultiplyPoint3x4(worldCorners[corner]);
                min = Vector3.Min(local, min);
                max = Vector3.Max(local, max);
            }
            var bounds = new Bounds(min, Vector3.zero);
            bounds.Encapsulate(max);
            return bounds;
        }

        /// <summary>
        /// Returns 0 as soon as any corner's x lies inside the scroll rect's horizontal extent.
        /// Otherwise it returns the element's centre distance from the viewport centre as a
        /// fraction of the viewport width. Example: viewport width 1000 centred at 0 and element
        /// centred at 1500 gives -1500 / 1000 = -1.5, returned as 1.5. Only the x axis is checked.
        /// </summary>
        public float rectTransformOffsetToAppearOnScreen(RectTransform objTransform)
        {
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            var scrollRectSize = GetScrollRectBounds();
            var worldCorners = new Vector3[4];
            objTransform.GetWorldCorners(worldCorners);
            for (int corner = 0; corner < 4; ++corner)
            {
                var local = scrollRect.transform.worldToLocalMatrix.MultiplyPoint3x4(worldCorners[corner]);

                if (local.x - scrollRectSize.min.x < scrollRectSize.size.x)
                {
                    if (local.x >= scrollRectSize.min.x)
                        return 0;
                }

                min = Vector3.Min(local, min);
                max = Vector3.Max(local, max);
            }
            var bounds = new Bounds(min, Vector3.zero);
            bounds.Encapsulate(max);
            var distanceFromCenter = scrollRectSize.center.x - bounds.center.x;
            var percentOffset = distanceFromCenter / scrollRectSize.size.x;
            return -percentOffset;
        }

        /// <summary>
        /// The array is built back tower first, then front tower, and that order carries through to
        /// the deck section.
        /// </summary>
        void HandleTowerCards(MetaCard frontTowerID, MetaCard backTowerID)
        {
            var metaDeck = new[] {backTowerID, frontTowerID};

            RenderCards(metaDeck, "tower", deckTowerContent, libraryTowerContent);
        }

        void HandleRegularCards()
        {
            // Renders the active regular cards into currentDeckContent, with the unused owned ones
            // in the regular library.
            RenderCards(ProfileManager.Instance.GetActiveRegularCards(), "creep", currentDeckContent, libraryRegularContent);
        }

        /// <summary>
        /// Collects base definitions, those with an empty baseID, of all three types, keyed by
        /// friendly ID; ToDictionary throws if two share one.
        /// </summary>
        void HandleUncollectedCards()
        {
            /*
             * this method renders all cards available in the game and caches renderer objects. The cards may or may not be owned by the user
             */

            // attempt to mix all card types together
            var library = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<CreepCardDefinition>().Where(c => string.IsNullOrEmpty(c.baseID))
                .Select(c => (GameCardDefinition) c).ToList();
            library.AddRange(MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<HeroCardDefinition>().Where(c => string.IsNullOrEmpty(c.baseID))
                .Select(c => (GameCardDefinition) c));
            library.AddRange(MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<TowerCardDefinition>().Where(c => string.IsNullOrEmpty(c.baseID))
                .Select(c => (GameCardDefinition) c));

            var dic = library.ToDictionary(c => c.friendlyID);
            // Owned FIDs are cut at the first underscore to match base friendly IDs, so an owned
            // card abc_3 removes key abc.
            foreach (var def in cardRefLib)
            {
                dic.Remove(def.FID.Split('_')[0]);
            }

            var lookupTable = new Dictionary<string, DeckCardController>();

            // Each remaining definition is shown through the FID made of its friendly ID plus _0,
            // then disabled ones are filtered and the current sort applied.
            IEnumerable<FrontendCardReference> enumerable = dic.Select(c => new FrontendCardReference(c.Value.friendlyID + "_0")).Where(c => !c.Disabled);

            switch (currentSortStrategy)
            {
                case SortStrategy.Arena:
                    enumerable = enumerable.OrderBy(c => c.DiscoveryArena);
                    break;
                case SortStrategy.Cost:
                    enumerable = enumerable.OrderBy(c => c.ElixirCost);
                    break;
                case SortStrategy.Rarity:
                    enumerable = enumerable.OrderBy(c => c.RaritySortVal);
                    break;
            }

            InstantiateCardPrefabs(enumerable,
                allCardsContent, LibraryCardWidth, deckCardControllerLookup["uncollected"], lookupTable, false);

            // Destroy any card prefabs that were not required in this card rendering
            foreach (var kv in deckCardControllerLookup["uncollected"])
                Destroy(kv.Value.gameObject);

            deckCardControllerLookup["uncollected"] = lookupTable;
        }

        /// <summary>
        /// Total counts base definitions of the three types; collected adds the lengths of the
        /// player's three owned card arrays. Both go into the localised deck.amount string.
        /// </summary>
        void CalculateCardTotals() 
        {
            int total = 0;
            int collected = 0;

            List<CreepCardDefinition> creeps = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<CreepCardDefinition>().Where(c => string.IsNullOrEmpty(c.baseID)).ToList();
            total += creeps.Count();
            
            List<TowerCardDefinition> towers = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<TowerCardDefinition>().Where(c => string.IsNullOrEmpty(c.baseID)).ToList();
            total += towers.Count();

            List<HeroCardDefinition> heroes = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinitions<HeroCardDefinition>().Where(c => string.IsNullOrEmpty(c.baseID)).ToList();
            total += heroes.Count();

            collected += ProfileManager.Instance.Cards("creep").Length;
            collected += ProfileManager.Instance.Cards("hero").Length;
            collected += ProfileManager.Instance.Cards("tower").Length;

            collectionCounterText.text = LocalisationManager.Instance.LookupString("deck.amount", collected, total);
        }

        /// <summary>
        /// Leaving the screen saves the deck, or defers the save through OnDeckAccept if a swap is
        /// still in progress.
        /// </summary>
        public override void StopScreen()
        { 
            base.StopScreen();
            OnDeckAccept();
        }

        /// <summary>
        /// END is only the member count used by the modulo in CycleSortingStrategy; member order
        /// sets the cycle order.
        /// </summary>
        private enum SortStrategy
        {
            Cost,
            Rarity,
            Arena,
            END
        }

        /// <summary>
        /// Clones the template, parents it without keeping world position, resets scale and
        /// subscribes this screen's drag, swap and upgrade handlers on every new card.
        /// </summary>
        [NotNull, Pure]
        DeckCardController InflateCardPrefab(Transform parent)
        {
            var obj = Instantiate(activeHeroCard);
            obj.gameObject.SetActive(true); // PrefabLink script deactivates the gameobject on awake so we need to re-activate it
            obj.transform.SetParent(parent, false);
            obj.transform.localScale = Vector3.one;
            obj.OnSwap += OnCardSwap;
            obj.PreSwap += OnCardPreSwap;
            obj.OnDragBegin += OnCardBeginsDragging;
            obj.OnDragEnd += OnCardsEndDragging;
            obj.UpgradeHandler += OnCardsUpgraded;

            return obj;
        }

        /// <summary>
        /// Asks the UI state for its backend refresh handler; the null-conditional call skips it
        /// when the handler cast gives null.
        /// </summary>
        void OnCardsUpgraded()
        {
            ((Action) state.FetchHandler(UIState.EventKeys.UpdateBackendData))?.Invoke();
        }

        /// <summary>
        /// GetComponentsInChildren without includeInactive skips inactive card objects.
        /// </summary>
        void MarkChildrenAsDropZone(RectTransform parent, bool dropZone)
        { 
            var cardControllers = parent.GetComponentsInChildren<DeckCardController>();
            foreach (var dcc in cardControllers)
                dcc.MarkAsDropZone(dropZone);
        }

        /// <summary>
        /// Dragging from the deck marks the matching library as targets and scrolls to it when the
        /// drag starts; troops dragged from the deck also mark the regular deck cards. Dragging
        /// from a library marks only the deck section of that type. The same sets are unmarked when
        /// the drag ends, with no scrolling.
        /// </summary>
        void MarkDropZones(DeckCardController card, bool dropZone)
        {
            switch (card.cardType)
            {
                case DeckCardController.Type.Troop:
                    if (card.isInDeck)
                    {
                        if (dropZone)
                        {
                            FocusScrollElement(libraryRegularContent);
                        }

                        MarkChildrenAsDropZone(libraryRegularContent, dropZone);
                        MarkChildrenAsDropZone(deckRegularContent, dropZone);
                    }
                    else
                    {
                        MarkChildrenAsDropZone(deckRegularContent, dropZone);
                    }
                    break;
                case DeckCardController.Type.Hero:
                    if (card.isInDeck)
                    {
                        if (dropZone)
                        {
                            FocusScrollElement(libraryHeroContent);
                        }

                        MarkChildrenAsDropZone(libraryHeroContent, dropZone);
                    }
                    else
                    {
                        MarkChildrenAsDropZone(deckHeroContent, dropZone);
                    }
                    break;
                case DeckCardController.Type.Tower:
                    if (card.isInDeck)
                    {
                        if (dropZone)
                        {
                            FocusScrollElement(libraryTowerContent);
                        }

                        MarkChildrenAsDropZone(libraryTowerContent, dropZone);
                    }
                    else
                    {
                        MarkChildrenAsDropZone(deckTowerContent, dropZone);
                    }
                    break;
            }
        }

        void OnCardBeginsDragging(DeckCardController card)
        {
            MarkDropZones(card, true);
        }

        void OnCardsEndDragging(DeckCardController card)
        {
            MarkDropZones(card, false);
        }

        void OnCardPreSwap(DeckCardController swap1, DeckCardController swap2)
        {
            // Blocks deck switching and direct saves until OnCardSwap clears it.
            dragging = true;

            var realDeck = currentDeck.ToList();
            // Horizontal scrolling and raycasts into the scroll view stay off until OnCardSwap
            // restores them; the scroll rect object needs a CanvasGroup.
            scrollRect.horizontal = false;
            scrollRect.GetComponent<CanvasGroup>().blocksRaycasts = false;

            if (swap1.isInDeck && swap2.isInDeck) return;
            if (realDeck.Contains(swap1.cardReference))
            {
                realDeck.Remove(swap1.cardReference);
                realDeck.Add(swap2.cardReference);
            }
            else
            {
                realDeck.Remove(swap2.cardReference);
                realDeck.Add(swap1.cardReference);
            }

            var uncollectedCards = cardRefLib.ToList();
            foreach (var card in realDeck)
            {
                uncollectedCards.Remove(card);
            }
        }

        /// <summary>
        /// Controllers stay in place and exchange the card data they show, so each keeps its own
        /// isInDeck and deck membership moves with the data. If swap1 shows A and swap2 shows B,
        /// afterwards the table maps B to swap1 and A to swap2, swap1 renders B and swap2 renders
        /// A. Both writes go to the table for swap2's card type.
        /// </summary>
        void OnCardSwap(DeckCardController swap1, DeckCardController swap2)
        {
            scrollRect.horizontal = true;
            scrollRect.GetComponent<CanvasGroup>().blocksRaycasts = true;
            var swap1Ref = swap1.cardReference;
            var swap2Ref = swap2.cardReference;
            deckCardControllerLookup[swap2Ref.CardType][swap2Ref.FID] = swap1;
            deckCardControllerLookup[swap2Ref.CardType][swap1Ref.FID] = swap2;


            swap1.RenderCard(swap2Ref, swap1.isInDeck);
            swap2.RenderCard(swap1Ref, swap2.isInDeck);

            // For heroes, the card now in the deck is the one the in-deck controller just
            // received: swap2's old data if swap1 is in the deck. Its internal ID resolves to a
            // friendly ID, then to a definition, whose baseID gives the base hero definition.
            switch (swap1.cardType)
            {
                case DeckCardController.Type.Troop:
                    CalculateAverageMana();
                    break;
                case DeckCardController.Type.Hero:
                    if (swap1.isInDeck)
                    {
                        activeHeroCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance
                            .CardDefinition<HeroCardDefinition>(MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<HeroCardDefinition>(
                                MonoSingletonAuto<CardDefinitionManager>.Instance.InternalIDToFriendlyID(swap2Ref.IID)).baseID);
                    }
                    else
                    {
                        activeHeroCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance
                            .CardDefinition<HeroCardDefinition>(MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<HeroCardDefinition>(
                                MonoSingletonAuto<CardDefinitionManager>.Instance.InternalIDToFriendlyID(swap1Ref.IID)).baseID);
                    }
                    HandleHeroData();
                    break;
            }
            // Cleared last, once lookups and panels match the new layout.
            dragging = false;
        }

        /// <summary>
        /// Averages ElixirCost over creep controllers marked as in the deck, shown with at most one
        /// decimal: costs 3, 4 and 4 give 11 / 3 = 3.67, shown as 3.7. With no deck creeps it is
        /// float 0 / 0, which is NaN.
        /// </summary>
        void CalculateAverageMana()
        {
            float average = 0;
            int cnt = 0;
            foreach (var en in deckCardControllerLookup["creep"])
            {
                if (en.Value.isInDeck)
                {
                    average += en.Value.cardReference.ElixirCost;
                    cnt++;
                }
            }

            averageManaText.text = (average / cnt).ToString("0.#");
        }

        /// <summary>
        /// Polls once per frame until the swap finishes, then calls OnDeckAccept again, which now
        /// saves.
        /// </summary>
        public IEnumerator SaveAsap()
        {
            while (this.dragging)
            {
                Debug.Log("Blocking whilst drag operation continues");
                yield return new WaitForEndOfFrame();
            }
            OnDeckAccept();
        }

        /// <summary>
        /// Rebuilds the deck from the scene, saves it and clears this screen's exit objection.
        /// During a swap it sets the objection and holds exit until SaveAsap completes.
        /// </summary>
        [PublicAPI]
        public void OnDeckAccept()
        {
            if (!this.loaded)
            {
                return;
            }
            if (this.dragging)
            {
                otherObjections = true;
                ReadyToExit = false;
                StartCoroutine(this.SaveAsap());
                return;
            }
            var activeHero = deckHeroContent.GetComponentInChildren<DeckCardController>().cardReference.metaCard;
            var activeBackTower = deckTowerContent.GetComponentsInChildren<DeckCardController>()[1].cardReference.metaCard;
            var activeFrontTower = deckTowerContent.GetComponentsInChildren<DeckCardController>()[0].cardReference.metaCard;
            var deck = deckRegularContent.GetComponentsInChildren<DeckCardController>()
                .Select(c => c.cardReference.metaCard)
                .ToArray();
            ProfileManager.Instance.UpdateActiveDeck(activeHero, activeBackTower, activeFrontTower, deck);
            ProfileManager.Instance.SaveDecks();
            otherObjections = false;
            // Exit is allowed only if the screen is not still animating out.
            ReadyToExit = !animatingOut;
        }

        [PublicAPI]
        public void OnBackgroundTap()
        {

        }
    }
}
