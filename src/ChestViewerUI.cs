/*
 * Plays a chest-opening sequence: a chest prefab is shown, each tap reveals the next card from a
 * supplied list with a flip-and-arc animation, sound, effects and an info box, and a tap after the
 * last card lays all cards out in one or two summary rows. OpenWithChestView seeds the shared
 * state (the card list, cardsRemaining, currentCardIndex, isSummaryVisible and the completion
 * callback), and from then on Update turns debounced mouse clicks into onTap calls. onTap moves
 * through three phases in order: DrawNextCard while cards remain, ShowSummary once they run out,
 * then the completion callback and CleanUp. Each draw loads the card sprite first and only then
 * starts the reveal tweens, whose end triggers the info box, counters, progress bar and effects.
 * Tweens that a new card would disturb are kept in fields so they can be killed before the next
 * reveal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Zeus.Views;
using TMPro;
using Dravetor.Patterns;

public class ChestViewerUI : MonoBehaviour
{
    /// <summary>
    /// Prefix joined with the card's ImagePath and ".png" to form the sprite path passed to the
    /// asset manager in CardSetup, and also used for the fallback image.
    /// </summary>
    private const string CARD_ART_PATH = "Resources/" ;

    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger (typeof (ChestViewerUI));

    [Header ("Timing")]
    [SerializeField]
    private float bringInTime = 0.3f;

    [SerializeField]
    private float delayTime = 0.3f;

    [SerializeField]
    private float progressBarAnimationTime = 1.5f;

    [Header ("Card Reveal")]
    [SerializeField]
    private Sprite cardBackSprite;

    [SerializeField]
    private Transform chestNode;

    [SerializeField]
    private Vector3 cardRevealScale = new Vector3 (1, 1, 1);

    [SerializeField]
    private Vector3 cardRevealPosition = new Vector3 (300, 100, -500);

    [SerializeField]
    private Vector3 initialCardRotation = new Vector3 (0, -180, 0);

    [SerializeField]
    private GameObject cardRevealedContainer;

    [SerializeField]
    private Image cardRevealedFrontImg;

    [SerializeField]
    private Image cardRevealedBackImg;

    [SerializeField]
    private Canvas cardCountLabelCanvas;

    [SerializeField]
    private Canvas cardQuantitytLabelCanvas;

    [SerializeField]
    private Image newBanner;

    [SerializeField]
    private Image cardRarityGlow;

    [SerializeField]
    private Sprite cardRarityGlowEpic;

    [SerializeField]
    private Sprite cardRarityGlowMythic;

    [SerializeField]
    private float ChestSummaryPadding = 1f;

    [SerializeField]
    private float timeBetweenTaps = 0.4f;

    /// <summary>
    /// Time of the last accepted tap in real seconds since startup; Update ignores clicks until
    /// timeBetweenTaps has passed since this value, and OpenWithChestView sets it to float.MaxValue
    /// to block taps entirely while the chest comes in.
    /// </summary>
    private float lastTapTime = 0f;

    [Header ("UI Elements")]
    [SerializeField]
    private TextMeshProUGUI cardNameLabel;

    [SerializeField]
    private TextMeshProUGUI cardCountLabel;

    [SerializeField]
    private TextMeshProUGUI cardQuantityLabel;

    [SerializeField]
    private TextMeshProUGUI cardRarityLabel;

    [SerializeField]
    private TextMeshProUGUI cardLevelLabel;

    [SerializeField]
    private TextMeshProUGUI cardExperienceLabel;

    [SerializeField]
    private TextMeshProUGUI youGotLabel;

    [SerializeField]
    private Image levelUpIcon;

    [SerializeField]
    private CanvasGroup cardInfoBoxCanvasGroup;

    [SerializeField]
    private CanvasGroup gemsInfoBoxCanvasGroup;

    [Header ("Progress Bar Settings")]
    [SerializeField]
    private Slider levelUpProgressBar;

    [SerializeField]
    private Image levelUpProgressBarBgImage;

    [SerializeField]
    private Sprite progressBarNormalSprite;

    [SerializeField]
    private Sprite progressBarReadySprite;

    /// <summary>
    /// Animator on the progress bar's object, found in Awake; it may be null, which
    /// SetReadyToUpgrade checks before setting its flag.
    /// </summary>
    private Animator progressBarAnimator;

    [SerializeField]
    private TextMeshProUGUI gemsCountLabel;

    [SerializeField]
    private Image iconCurrency;

    [SerializeField]
    private Sprite currencyGoldSprite;

    [SerializeField]
    private Sprite currencyGemsSprite;

    [Header ("Card Summary")]
    [SerializeField]
    private GameObject cardSummaryRow1;

    [SerializeField]
    private GameObject cardSummaryRow2;

    [SerializeField]
    private CardSummaryItemUI cardSummaryItem;

    [Space (10)]
    [Header ("Particle Effects - VFX")]
    [SerializeField]
    private GameObject upgradeReadyEffectInstance;
    [SerializeField]
    private GameObject itemCommonEffectInstance;
    [SerializeField]
    private GameObject itemRareEffectInstance;
    [SerializeField]
    private GameObject itemEpicEffectInstance;
    [SerializeField]
    private GameObject itemMythicEffectInstance;

    [Space (10)]
    [Header ("Sound Effects")]
    [SerializeField]
    private string commonCardRevealedSoundId;
    [SerializeField]
    private string rareCardRevealedSoundId;
    [SerializeField]
    private string epicCardRevealedSoundId;
    [SerializeField]
    private string mythicCardRevealedSoundId;

    private ChestView chestView = null;
    /// <summary>
    /// One entry per card kind in the chest: Quantity is how many were drawn now, while the code
    /// treats Card.Qty as the owned total including this draw, so Card.Qty minus Quantity is the
    /// count before it. AssociatedSprite is filled by CardSetup when the card is drawn and reused
    /// by the summary.
    /// </summary>
    public class CardCollection
    {
        public int Quantity { get; set; }
        public FrontendCardReference Card { get; set; }
        public Sprite AssociatedSprite { get; set; }
    }

    /// <summary>
    /// cardsRemaining drops when a draw starts, while currentCardIndex rises only after the sprite
    /// has loaded, so between those moments the index still points at the card being drawn.
    /// </summary>
    private int cardsRemaining;
    private int currentCardIndex;
    private bool isSummaryVisible;
    private Action onComplete;
    private List<CardCollection> listOfCardsInChest;

    /// <summary>
    /// Kept so a new reveal can kill the previous card's scale and arc tweens before it resets the
    /// card's transform.
    /// </summary>
    private Tween tweenScale, tweenPosition;
    /// <summary>
    /// Curve parameter from 0 to 1 driven by tweenPosition; the start and target are the card's
    /// local positions at the two ends of the arc.
    /// </summary>
    private float tweenPositionTime;
    private Vector3 startChestPosition;
    private Vector3 targetChestPosition;

    [SerializeField]
    private Vector3 summaryCardSmallScale = new Vector3 (0.9f, 0.9f, 0.9f);

    /// <summary>
    /// More cards than this shrinks summary items to summaryCardSmallScale; with the default 3, a
    /// four-card chest is shown at 0.9 scale.
    /// </summary>
    [SerializeField]
    private int FullScaleCardLimit = 3;

    /// <summary>
    /// Every summary item created by FillSummaryRow, so CleanUp can destroy them.
    /// </summary>
    private List<GameObject> summaryItems = new List<GameObject> () ;

    /// <summary>
    /// Chests with more cards than this split the summary across two rows.
    /// </summary>
    private const int SingleRowLayoutCardCount = 4;

    /// <summary>
    /// Starts the opening on this component; onCompleteAction runs on the tap that follows the
    /// summary.
    /// </summary>
    public void StartOpenChestCoroutine(string chestName, List<CardCollection> cardsInChest, Action onCompleteAction) {
        StartCoroutine(OpenWithChestView(chestName, cardsInChest, onCompleteAction));
    }

    /// <summary>
    /// The chest and card UI are reset before anything is shown, and ResetInfoBox clears labels
    /// left over from a previous opening.
    /// </summary>
    IEnumerator OpenWithChestView(string chestName, List<CardCollection> cardsInChest, Action onCompleteAction) {
        listOfCardsInChest = cardsInChest;
        isSummaryVisible = false;
        cardsRemaining = listOfCardsInChest.Count;
        currentCardIndex = 0;
        onComplete = onCompleteAction;

        cardRevealedContainer.transform.localScale = Vector3.zero;

        cardInfoBoxCanvasGroup.gameObject.SetActive(false);
        cardQuantitytLabelCanvas.gameObject.SetActive(true);
        cardRevealedContainer.gameObject.SetActive(true);
        cardCountLabelCanvas.gameObject.SetActive(false);
        cardSummaryRow1.SetActive(false);
        cardSummaryRow2.SetActive(false);
        youGotLabel.gameObject.SetActive(false);

        ResetInfoBox();

        GameObject chestPrefab = Resources.Load<GameObject>("Chests/Prefabs/" + chestName);
        // If no prefab exists for chestName, chestView stays null, no first card is drawn
        // automatically, and the taps draw the cards from the chest node without a chest.
        if (chestPrefab != null) {
            GameObject instance = Instantiate(chestPrefab);
            chestView = instance.GetComponent<ChestView>();
            chestView.transform.SetParent(chestNode);
            chestView.transform.localPosition = Vector3.zero;
            chestView.transform.localScale = Vector3.one;
            chestView.transform.eulerAngles = new Vector3(10.0f, 155.0f, -5.0f);

            // Taps are held off until the automatic first tap stamps the time.
            lastTapTime = float.MaxValue;

            // Bring the chest in
            chestView.BringIn(true);

            // Waits for the delay the chest view reports, then reveals the first card without a
            // click.
            yield return new WaitForSeconds(chestView.GetOpenDelaySec());

            cardInfoBoxCanvasGroup.gameObject.SetActive(true);
            onTap();
        }

        // Allows taps again, counted from now; with a chest the first card has already been
        // started, so the next click must wait timeBetweenTaps.
        lastTapTime = Time.realtimeSinceStartup;
        cardCountLabelCanvas.overrideSorting = true;
        cardQuantitytLabelCanvas.overrideSorting = true;

        // These run right after the first draw has been started, well before the delayed reveal
        // finishes and onCardRevealed fills the quantity label and fades the info box in.
        cardQuantityLabel.text = string.Empty;
        cardInfoBoxCanvasGroup.alpha = 0;
    }

    void Awake()
    {
        progressBarAnimator = levelUpProgressBar.GetComponent<Animator>();
    }

    // Update is called once per frame
    public void Update()
    {
        // Real time is used so the tap gap does not depend on Time.timeScale. Example with
        // timeBetweenTaps 0.4 and a tap at 10.0 s: a click at 10.3 is ignored, one at 10.5 calls
        // onTap. While lastTapTime is float.MaxValue the difference is negative and every click is
        // ignored.
        float timeDelta = Time.realtimeSinceStartup - lastTapTime;
        if (timeDelta < timeBetweenTaps)
        {
            return;
        }

        if(Input.GetMouseButtonDown(0))
        {
            onTap();
        }

    }

    /// <summary>
    /// Each accepted tap advances one step; the time is stamped first so the debounce counts from
    /// this tap, including the automatic first one.
    /// </summary>
    private void onTap()
    {
        lastTapTime = Time.realtimeSinceStartup;

        if(isSummaryVisible)
        {
            // The callback is cleared before it runs, so it fires at most once per opening even if
            // another tap reaches this branch.
            Action action = onComplete;
            onComplete = null;
            action?.Invoke();

            CleanUp();
        }
        else
        {
            if (cardsRemaining > 0)
            {
                DrawNextCard();
            }
            else
            {
                ShowSummary();
            }
            // Effects of the previously revealed card are switched off; the new card's effects
            // start only in onCardRevealed after its delayed arc ends, so they are not cut here.
            StopVFX();
        }
    }

    /// <summary>
    /// Example with three cards: the first three taps leave cardsRemaining at 2, 1 and 0, and only
    /// the last tells the chest view that this is its final opening; a fourth tap shows the
    /// summary.
    /// </summary>
    private void DrawNextCard()
    {
        cardsRemaining -= 1;
        if (chestView != null) { chestView.Open(cardsRemaining == 0); }

        CardSetup(listOfCardsInChest[currentCardIndex], () =>
        {

            // The index is read here, after the sprite is ready, and advanced only at the end of
            // this callback.
            CardCollection itemDrawn = listOfCardsInChest[currentCardIndex];

            // The previous card's gem and progress bar tweens are killed so they stop writing into
            // the labels and bar that the new card reuses.
            if (this.gemTweener != null)
            {
                gemTweener.Kill();
            }
            if (this.progressTweener != null)
            {
                progressTweener.Kill();
            }

            PlayCardSound(itemDrawn);
            AnimateCardReveal(itemDrawn);
            currentCardIndex++;
        });
    }


    private void AnimateCardCounter()
    {

        cardCountLabelCanvas.gameObject.SetActive(true);
        cardCountLabel.text = $"{cardsRemaining}";

        // Punches the scale by 5% of its current size over 0.2 s, then sets it back to one so
        // repeated punches start from the same size.
        cardCountLabelCanvas.transform.DOPunchScale(cardCountLabelCanvas.transform.localScale * 1.05f, 0.2f, 10, 1.0f)
        .OnComplete(() =>
        {
            cardCountLabelCanvas.transform.localScale = Vector3.one;
        });
    }


    /// <summary>
    /// Case-sensitive comparison; only a CardType of exactly "commodity" counts as a currency card.
    /// </summary>
    private bool isGemsCard(CardCollection cardCollection) {
        return cardCollection.Card.CardType.Equals("commodity");
    }

    private Tweener gemTweener; 

    private void AnimateGemsCount(CardCollection card)
    {

        // Any commodity whose FID is not exactly "commodityGold" gets the gems icon.
        iconCurrency.overrideSprite = card.Card.FID.Equals("commodityGold") ? currencyGoldSprite : currencyGemsSprite;

        // Counts up from the total before this draw to Card.Qty over progressBarAnimationTime; for
        // example Qty 150 and Quantity 50 show 100 rising to 150. The label stays empty until the
        // tween first updates, and the gems box appears when the tween starts.
        int animatedCounter = card.Card.Qty - card.Quantity;

        gemsCountLabel.text = string.Empty;
        gemTweener = DOTween.To(()=> { return animatedCounter; }, x=> { animatedCounter = x; gemsCountLabel.text=x.ToString(); }, card.Card.Qty, this.progressBarAnimationTime).OnStart( ()=>
        {
            gemsInfoBoxCanvasGroup.gameObject.SetActive(true);
        });
    }

    private DG.Tweening.Core.TweenerCore<float, float, DG.Tweening.Plugins.Options.FloatOptions> progressTweener;
    /// <summary>
    /// Shows the card's progress toward its next level, starting from the count before this draw.
    /// Example: Qty 12, Quantity 4, NextLevelCardsNeeded 10: the label counts 8/10 up to 12/10, the
    /// bar starts at 0.8 and tweens to min(12/10, 1) = 1, and on completion the bar turns ready.
    /// </summary>
    private void AnimateCardLevel(CardCollection card)
    {
        // Turn on to allow for DoTween
        cardInfoBoxCanvasGroup.gameObject.SetActive(true);

        int currentCards = card.Card.Qty;
        int cardLeftInStack = currentCards - card.Quantity;

        // Max Level 
        float progress = 0;
        // A max-level card targets a full bar and shows no count label.
        if(card.Card.isMaxLevel())
        {
            progress = 1;
            cardExperienceLabel.text = string.Empty;
        }
        else
        {
            int currentCardLimit = card.Card.NextLevelCardsNeeded;
            int animatedCounter = cardLeftInStack;
            cardExperienceLabel.text = string.Empty;
            DOTween.To(() => { return animatedCounter; }, x => { animatedCounter = x; cardExperienceLabel.text = $"{x}/{currentCardLimit}"; }, card.Card.Qty, 1.5f);

            // A limit of zero or less leaves the target progress at 0.
            if (currentCardLimit > 0)
            {
                progress = System.Math.Min((float)currentCards / currentCardLimit, 1.0f);
            }
        }


        // If the count before this draw already met the requirement, the bar is set to ready at
        // once with no tween.
        if(cardLeftInStack >= card.Card.NextLevelCardsNeeded)
        {
            SetReadyToUpgrade();
        }
        else
        {
            levelUpProgressBarBgImage.overrideSprite = progressBarNormalSprite;
            // The bar jumps to the before-draw fraction so the tween animates only the gain from
            // this draw.
            levelUpProgressBar.value = System.Math.Min((float)cardLeftInStack / card.Card.NextLevelCardsNeeded, 1.0f);
            if(this.progressTweener != null)
            {
                this.progressTweener.Kill();
            }
            progressTweener = DOTween.To(() => { return levelUpProgressBar.value; }, x => levelUpProgressBar.value = x, progress, 1.5f).OnComplete(()=>
            {
                if(progress>=1)
                {
                    SetReadyToUpgrade();
                }
            }) ;
        }
    }

    /// <summary>
    /// Fills the bar, switches to the ready sprite and shows the level-up icon; the animator flag
    /// is set only when an animator exists and is initialized.
    /// </summary>
    private void SetReadyToUpgrade()
    {
        levelUpProgressBar.value = 1;
        levelUpProgressBarBgImage.overrideSprite = progressBarReadySprite;
        levelUpIcon.gameObject.SetActive(true);

        // Set the bool on the animator
        if (progressBarAnimator != null && progressBarAnimator.isInitialized)
        {
            progressBarAnimator.SetBool("readyToUpgrade", true);
        }
    }

    /// <summary>
    /// Loads the card's sprite and runs onSetupComplete once it is available. If ImagePath is empty
    /// an error is logged and the callback does not run, so nothing is revealed for that tap and
    /// currentCardIndex stays where it was.
    /// </summary>
    private void CardSetup(CardCollection cardCollection, Action onSetupComplete)
    {
        if (string.IsNullOrEmpty(cardCollection.Card.ImagePath))
        {
            Debug.LogError("Card Asset Path failed to be set.");
            return;
        }

        string cardAssetPath = CARD_ART_PATH + cardCollection.Card.ImagePath + ".png";
        Debug.Log(cardAssetPath);
        
        AssetBundleManager.Instance.GetAssetFromResources<Sprite>(cardAssetPath, false)
            .Catch( e =>
            {
                // When loading the card's own image is rejected, the shared fallback image is
                // requested instead; its sprite is stored and the callback run in the same way.
                AssetBundleManager.Instance.GetAssetFromResources<Sprite>(CARD_ART_PATH + "CardFallback.png", false)
                    .Catch(e2 =>
                    {
                        logger.Error("Card fallback", e2);
                    }).Done(sprite =>
                    {
                        cardCollection.AssociatedSprite = sprite;
                        if (onSetupComplete != null)
                        {
                            // The callback runs inside try/catch, so an exception while revealing
                            // a card is logged rather than escaping the load's completion handler.
                            try
                            {
                                onSetupComplete();
                            }
                            catch (Exception ex)
                            {
                                logger.Error("Error while drawing a card from the chest:" + cardAssetPath, ex);
                            }
                        }
                    });
            }).Done(sprite =>
            {
                cardCollection.AssociatedSprite = sprite;
                if (onSetupComplete != null)
                {
                    try
                    {
                        onSetupComplete();
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Error loading card image for card: " + cardAssetPath, ex);
                    }
                }
            });
    }

    /// <summary>
    /// Places the card at the chest's card location, or the chest node when there is no chest view,
    /// at zero scale and turned to initialCardRotation with its back showing. With the default 0.3
    /// s timings: after the 0.3 s delay the card grows until 0.45 s, turns edge-on at -90 degrees
    /// by 0.525 s, swaps to its front and faces forward by 0.6 s, while the arc runs from 0.3 s to
    /// 0.6 s and then calls onCardRevealed.
    /// </summary>
    private void AnimateCardReveal(CardCollection card)
    {

        ResetInfoBox();

        Vector3 origin = chestView != null ? chestView.InitialCardLocation : chestNode.position;

        cardRevealedContainer.transform.position = origin;
        cardRevealedContainer.transform.localScale = Vector3.zero;
        cardRevealedContainer.transform.localEulerAngles = initialCardRotation;

        // Killing the previous tweens keeps an unfinished reveal from overwriting the reset scale
        // and position.
        if(tweenPosition!=null)
        {
            tweenPosition.Kill() ;    
        }
        if(tweenScale!=null)
        {
            tweenScale.Kill();    
        }
        cardRevealedFrontImg.gameObject.SetActive(false);
        cardRevealedBackImg.gameObject.SetActive(true);

        tweenScale = DOTween.To(()=>
        {
            return cardRevealedContainer.transform.localScale;

        }, x=>
        {
            cardRevealedContainer.transform.localScale = x;

        }, cardRevealScale, bringInTime * 0.5f).SetDelay(delayTime).OnComplete(()=>
        {
            // Faces are swapped while the card is edge-on at -90 degrees, where neither face can
            // be seen.
            cardRevealedContainer.transform.DORotate( new Vector3(0, -90, 0), bringInTime*0.25f ).OnComplete( ()=>
            {
                cardRevealedFrontImg.gameObject.SetActive(true);
                cardRevealedBackImg.gameObject.SetActive(false);
                cardRevealedContainer.transform.DORotate( new Vector3(0, 0, 0), bringInTime*0.25f);
            });
        });

        tweenPositionTime = 0;
        // The start is read after the card was moved to the origin, so the arc begins where the
        // card appears.
        startChestPosition = cardRevealedContainer.transform.localPosition;
        targetChestPosition = cardRevealPosition;

        tweenPosition = DOTween.To(()=>
        {
            return tweenPositionTime;
        }, x=>
        {
            tweenPositionTime = x;
            cardRevealedContainer.transform.localPosition = GetPositionAtTime(tweenPositionTime);

        }, 1, bringInTime).SetDelay(delayTime).OnComplete(()=>
        {
            onCardRevealed(card);
        });

        // The front sprite is set now while it is still hidden; it becomes visible at the flip.
        cardRevealedFrontImg.sprite = card.AssociatedSprite;

        // This check is case-sensitive, unlike the rarity switches used for sound, effects and the
        // rarity label.
        bool showGlow = card.Card.Rarity == "Epic" || card.Card.Rarity == "Mythic";
        cardRarityGlow.gameObject.SetActive(showGlow);
        switch(card.Card.Rarity)
        {
            case "Epic":
            cardRarityGlow.sprite = cardRarityGlowEpic;
            break;
            case "Mythic":
            cardRarityGlow.sprite = cardRarityGlowMythic;
            break;
        }
        // Cant seem to tween the alpha because of animations
        cardInfoBoxCanvasGroup.alpha = 0;
    }

    /// <summary>
    /// Runs once the card's arc ends. A card with NextLevelCardsNeeded of zero or less gets the
    /// upgrade-ready effect; currency cards get the count-up and others the level bar, and both
    /// update the remaining-cards counter.
    /// </summary>
    private void onCardRevealed(CardCollection card)
    {
        bool readyToUpgrade = card.Card.NextLevelCardsNeeded <= 0 ;
        PlayCardVFX(card, readyToUpgrade);

        newBanner.gameObject.SetActive(card.Card.isNewCard);
        SetInfoBox(card);

        if(this.isGemsCard(card))
        {
            AnimateGemsCount(card);
        }
        else
        {
            AnimateCardLevel(card);
        }
        AnimateCardCounter();
    }

    /// <summary>
    /// Currency cards get no effects. Rarity is lowercased and a null rarity becomes empty, which
    /// matches no case, so no rarity effect plays; unassigned rarity effect objects are skipped.
    /// </summary>
    private void PlayCardVFX(CardCollection card, bool readyToUpgrade)
    {
        if (!isGemsCard(card))
        {
            upgradeReadyEffectInstance.gameObject.SetActive(readyToUpgrade);

            switch ((card.Card.Rarity ?? string.Empty).ToLower())
            {
                case "common":
                    if (itemCommonEffectInstance != null) { itemCommonEffectInstance.gameObject.SetActive(true); }
                    break;
                case "rare":
                    if (itemRareEffectInstance != null) { itemRareEffectInstance.gameObject.SetActive(true); }
                    break;
                case "epic":
                    if (itemEpicEffectInstance != null) { itemEpicEffectInstance.gameObject.SetActive(true); }
                    break;
                case "mythic":
                    if (itemMythicEffectInstance != null) { itemMythicEffectInstance.gameObject.SetActive(true); }
                    break;
            }
        }
    }

    private void PlayCardSound(CardCollection card)
    {
        // Matches rarity regardless of case; an unknown or missing rarity plays no sound.
        switch ((card.Card.Rarity ?? string.Empty).ToLower())
        {
            case "common":  PlaySound(commonCardRevealedSoundId); break;
            case "rare":    PlaySound(rareCardRevealedSoundId);   break;
            case "epic":    PlaySound(epicCardRevealedSoundId);   break;
            case "mythic":  PlaySound(mythicCardRevealedSoundId); break;
        }
    }

    private void PlaySound(string soundEventId)
    {
        // An empty or unset sound id posts no event.
        if (!string.IsNullOrEmpty(soundEventId))
            Fabric.EventManager.Instance.PostEvent(soundEventId);
    }

    /// <summary>
    /// Deactivates each assigned effect object, including the upgrade-ready one; PlayCardVFX turns
    /// on only the ones the next card needs.
    /// </summary>
    private void StopVFX()
    {
        // Stop Previous VFX
        if (upgradeReadyEffectInstance != null) { upgradeReadyEffectInstance.gameObject.SetActive(false); }
        if (itemCommonEffectInstance != null) { itemCommonEffectInstance.gameObject.SetActive(false); }
        if (itemRareEffectInstance != null) { itemRareEffectInstance.gameObject.SetActive(false); }
        if (itemEpicEffectInstance != null) { itemEpicEffectInstance.gameObject.SetActive(false); }
        if (itemMythicEffectInstance != null) { itemMythicEffectInstance.gameObject.SetActive(false); }
    }

    /// <summary>
    /// Control point for the card's arc: parabolicMidpointPercentage places it along the straight
    /// line from start to target, and parabolicMidpointHeight lifts it on y.
    /// </summary>
    [Header ("Curve Settings")]
    [SerializeField]
    private float parabolicMidpointPercentage = 0.5f;
    [SerializeField]
    private float parabolicMidpointHeight = 10f;

    /// <summary>
    /// Quadratic Bézier from startChestPosition at t = 0 to targetChestPosition at t = 1 with the
    /// raised midpoint as control point. Example with start (0,0,0), target (300,100,-500) and
    /// defaults 0.5 and 10: the midpoint is (150,60,-250), and at t = 0.5 the card is at 0.25·start
    /// + 0.5·mid + 0.25·target = (150,55,-250), 5 units above the straight line. strength scales
    /// the lift and defaults to 1.
    /// </summary>
    private Vector3 GetPositionAtTime(float t, float strength = 1)
    {
        Vector3 midpoint = Vector3.Lerp(startChestPosition, targetChestPosition, parabolicMidpointPercentage);
        midpoint.y += parabolicMidpointHeight * strength;

        Vector3 p = (1 - t) * (1 - t) * startChestPosition
                        + 2 * t * (1 - t) * midpoint
                        + t * t * targetChestPosition;

        return p;
    }

    /// <summary>
    /// Hides both info boxes and clears the name, quantity and level labels, the new banner and the
    /// level-up icon; the rarity and experience labels are left as they were.
    /// </summary>
    private void ResetInfoBox()
    {
        // Hide the box first
        cardInfoBoxCanvasGroup.gameObject.SetActive(false);
        // Hide the box first
        gemsInfoBoxCanvasGroup.gameObject.SetActive(false);
        cardNameLabel.text = string.Empty;
        cardQuantityLabel.text = string.Empty;
        newBanner.gameObject.SetActive(false);
        levelUpIcon.gameObject.SetActive(false);
        cardLevelLabel.text = string.Empty;
    }

    private void SetInfoBox(CardCollection card)
    {
        // TextMeshPro size tags draw a small "x" followed by the number at full size, so Quantity
        // 3 shows a smaller "x" then "3".
        cardQuantityLabel.text = $"<size=70%>x<size=100%>{card.Quantity}";
        // FriendlyName is used as the localisation key.
        cardNameLabel.text = LocalisationManager.Instance.LookupString(card.Card.FriendlyName);
        cardQuantityLabel.transform.DOPunchScale(cardQuantityLabel.transform.localScale * 1.2f, 0.2f, 10, 1.0f)
        .OnComplete(() =>
        {
            cardQuantityLabel.transform.localScale = Vector3.one;
        });

        // A NextLevelCardsNeeded of exactly 0 shows the max label; otherwise the next level, Level
        // + 1, is passed to the level string.
        cardLevelLabel.text = card.Card.NextLevelCardsNeeded == 0 ? LocalisationManager.Instance.LookupString("deck.card.max") : LocalisationManager.Instance.LookupString("deck.card.level", card.Card.Level + 1);

        string rarity = string.Empty;
        // A missing rarity is logged and shown as Common; any other unrecognised rarity leaves the
        // label empty with its previous color.
        if(string.IsNullOrEmpty(card.Card.Rarity))
        {
            logger.Warn("No card rarity set for " + card.Card.FriendlyName);
            rarity = "common";
        }
        else
        {
            rarity = card.Card.Rarity.ToLower();
        }

        switch (rarity)
        {
            case "common":
                cardRarityLabel.text = "Common";
                cardRarityLabel.color = FrontendCardReference.COLOR_COMMON;
                break;
            case "rare":
                cardRarityLabel.text = "Rare";
                cardRarityLabel.color = FrontendCardReference.COLOR_RARE;
                break;
            case "epic":
                cardRarityLabel.text = "Epic";
                cardRarityLabel.color = FrontendCardReference.COLOR_EPIC;
                break;
            case "mythic":
                cardRarityLabel.text = "Mythic";
                cardRarityLabel.color = FrontendCardReference.COLOR_MYTHIC;
                break;
            default:
                cardRarityLabel.text = string.Empty;
                break;
        }
        // Fades the info box in over 0.3 s from the alpha of 0 that AnimateCardReveal set.
        DOTween.To(() => { return cardInfoBoxCanvasGroup.alpha; }, x => cardInfoBoxCanvasGroup.alpha = x, 1, 0.3f);
    }

    /// <summary>
    /// Shifts the chest node along world x by ChestSummaryPadding: true moves it left for the
    /// summary, false moves it back. The shift is relative, so each true must be matched by one
    /// false; with padding 1, x goes 2 → 1 → 2. ShowSummary and CleanUp make that pair.
    /// </summary>
    private void SetChestSummaryMode(bool value)
    {
        float chestPosition = value ? chestNode.position.x - ChestSummaryPadding : chestNode.position.x + ChestSummaryPadding;
        chestNode.position = new Vector3(chestPosition, chestNode.position.y, chestNode.position.z);
    }

    /// <summary>
    /// Hides the reveal UI and lays all cards out. Example with 7 cards: more than
    /// FullScaleCardLimit, so items use summaryCardSmallScale, and more than
    /// SingleRowLayoutCardCount, so row 1 takes ceil(7/2) = 4 cards and row 2 the other 3. With 3
    /// cards row 1 takes all at full scale and row 2 stays hidden; an empty list gives empty rows.
    /// </summary>
    private void ShowSummary()
    {
        isSummaryVisible = true;
        if (chestView != null) { chestView.Dismiss(); }
        SetChestSummaryMode(true);
        // Hide the box
        cardInfoBoxCanvasGroup.gameObject.SetActive(false);
        cardQuantitytLabelCanvas.gameObject.SetActive(false);
        cardRevealedContainer.gameObject.SetActive(false);
        cardCountLabelCanvas.gameObject.SetActive(false);
        cardSummaryRow1.SetActive(true);
        youGotLabel.gameObject.SetActive(true);

        Vector3 targetCardScale = listOfCardsInChest.Count > FullScaleCardLimit ? summaryCardSmallScale : Vector3.one;
        SetSummaryCellSize(targetCardScale);

        int count = listOfCardsInChest.Count > SingleRowLayoutCardCount ? (int)System.Math.Ceiling(listOfCardsInChest.Count/2.0) : listOfCardsInChest.Count;

        FillSummaryRow(targetCardScale, cardSummaryRow1.transform, listOfCardsInChest.GetRange(0, System.Math.Min(listOfCardsInChest.Count, count)), 0);
        cardSummaryRow2.SetActive(listOfCardsInChest.Count > count);

        if (listOfCardsInChest.Count>count)
        {
            // Row 2's start index continues from row 1's count, so the staggered appearance runs
            // on across both rows.
            FillSummaryRow(targetCardScale, cardSummaryRow2.transform, listOfCardsInChest.GetRange(count, listOfCardsInChest.Count - count), count);
        }
        // The template item is hidden so only its clones show.
        cardSummaryItem.gameObject.SetActive(false);
    }

    /// <summary>
    /// Each clone is parented to the row, recorded in summaryItems for CleanUp, and kept hidden
    /// until its punch tween starts after index × 0.2 s; with 7 cards the sixth one (index 5)
    /// appears at 1.0 s.
    /// </summary>
    private void FillSummaryRow(Vector3 cardScale, Transform parentRow, List<CardCollection> cards, int index)
    {
        foreach (CardCollection card in cards)
        {
            CardSummaryItemUI newItem = Instantiate(cardSummaryItem);
            newItem.transform.SetParent(parentRow);
            summaryItems.Add(newItem.gameObject);
            newItem.gameObject.SetActive(false);
            newItem.transform.localScale = cardScale;
            newItem.transform.localPosition = Vector3.zero;
            newItem.init(card.Quantity, card.AssociatedSprite, card.Card.Rarity, card.Card.isNewCard);
            newItem.gameObject.SetActive(false);
            newItem.transform.DOPunchScale( newItem.transform.localScale*1.05f, 0.2f, 10, 1).SetDelay(index*0.2f).OnStart(()=>
                {
                    newItem.gameObject.SetActive(true);
                });
            index++;
        }
    }

    /// <summary>
    /// Sets both rows' grid cells to the template's rect size times the scale, so a 200×300
    /// template at 0.9 gets 180×270 cells.
    /// </summary>
    private void SetSummaryCellSize(Vector3 cardScale)
    {
        GridLayoutGroup glg = cardSummaryRow1.GetComponent<GridLayoutGroup>();
        RectTransform rect = cardSummaryItem.GetComponent<RectTransform>();
        if (glg != null && rect != null)
        {
            glg.cellSize = new Vector2(rect.rect.width * cardScale.x, rect.rect.height * cardScale.y);
        }

        GridLayoutGroup glg2 = cardSummaryRow2.GetComponent<GridLayoutGroup>();
        if (glg2 != null)
        {
            glg2.cellSize = new Vector2(rect.rect.width * cardScale.x, rect.rect.height * cardScale.y);
        }
    }

    /// <summary>
    /// Releases the chest's effects, moves the chest node back from summary mode, destroys the
    /// chest object and every summary item, and empties the list so the next opening starts with
    /// none.
    /// </summary>
    private void CleanUp()
    {
        // Release all VFX
        if (chestView != null) { chestView.ReleaseVFX(); }

        SetChestSummaryMode(false);

        // Remove
        if (chestView != null) { Destroy(chestView.gameObject); }
  
        foreach(GameObject o in summaryItems)
        {
            Destroy(o);
        }
        summaryItems.Clear();
    }

}
