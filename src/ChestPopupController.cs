/*
 * Shows a popup describing a chest card in one of three modes: starting its timed unlock, opening
 * it early while it unlocks, or opening a different chest early. Each public static launcher
 * instantiates the prefab and calls a mode initialiser. That initialiser first runs
 * InitialiseCommon to load the chest's definition and levelled definition and fill the shared
 * labels, then shows its own panel. The two early modes set a flag so Update refreshes their gem
 * cost each frame. The button handlers send a gacha pull through ProfileManager and, on success,
 * run the callback registered with OnActionPerformed and close the popup.
 */
using System;
using Zeus.Localisation;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using log4net;

public class ChestPopupController : AbstractPopupController
{
	private const string prefabPath = "UIScreensTemp/Popup/ChestOpenPopup";

	[Header("Common Information")]

	[SerializeField]
	private TextMeshProUGUI ChestName;
	/// <summary>
	/// Set in InitialiseCommon from the card's FID, so callers can read it once a launcher has
	/// returned.
	/// </summary>
	public string ChestFID { get; private set; }

	[SerializeField]
	private TextMeshProUGUI ArenaIndicator;

	[SerializeField]
	private TextMeshProUGUI GoldRange;

	[SerializeField]
	private TextMeshProUGUI CardRange;

	[SerializeField]
	private Image ChestImage;


	[Header("Context Specific Panels")]
	[SerializeField]
	private GameObject OpenChestPanel;
	[SerializeField]
	private GameObject UnlockChestPanel;
	[SerializeField]
	private GameObject UnlockOtherChestPanel;

	[Header("Chest Info Panel")]
	[SerializeField]
	private GameObject ChestInfoPanel;
	[SerializeField]
	private TextMeshProUGUI RareCardsCount;
	[SerializeField]
	private TextMeshProUGUI EpicCardsCount;
	[SerializeField]
	private TextMeshProUGUI MythicCardsCount;
    [SerializeField]
    private GameObject RareCardsContainer;
    [SerializeField]
    private GameObject EpicCardsContainer;
    [SerializeField]
    private GameObject MythicCardsContainer;


    [Header("Open Chest Panel Settings")]

    [SerializeField] private TextMeshProUGUI UnlockTime;


	[Header("Unlock Early Panel Settings")]

	[SerializeField] private TextMeshProUGUI RemainingUnlockTime;
	[SerializeField] private TextMeshProUGUI UnlockEarlyCost;

	[Header("Unlock Other Early Panel Settings")]

	[SerializeField] private TextMeshProUGUI UnlockOtherEarlyCost;

	/// <summary>
	/// These two flags are set only by their matching initialiser and tell Update which refresher
	/// to run each frame.
	/// </summary>
	private bool isEarlyOpen;
	private bool isEarlyOpenOther;

	private MetaCard ChestCard;
	/// <summary>
	/// definition is the chest's own entry; levelledDefinition is found through
	/// definition.levelUpID and supplies the gold, card and guaranteed-rarity figures that are
	/// shown.
	/// </summary>
	private ChestCardDefinition definition;
	private ChestCardDefinition levelledDefinition;
	/// <summary>
	/// Stays null unless OnActionPerformed is called, so every use checks it first.
	/// </summary>
	private Action actionCallback;

	private static readonly ILog logger = LogManager.GetLogger(typeof(ChestPopupController));

	public static ChestPopupController LaunchForBeginningUnlock(MetaCard chestCard)
	{
		var popup = Launch();
		popup.InitialiseForBeginningUnlock(chestCard);
		return popup;
	}

	public static ChestPopupController LaunchForOpeningEarly(MetaCard chestCard)
	{
		var popup = Launch();
		popup.InitialiseForOpeningEarly(chestCard);
		return popup;
	}

	public static ChestPopupController LaunchForOpeningOtherEarly(MetaCard chestCard)
	{
		var popup = Launch();
		popup.InitialiseForOpeningOtherEarly(chestCard);
		return popup;
	}

	private static ChestPopupController Launch()
	{
		// Each call loads the prefab and makes a new copy, and nothing here stops several chest
		// popups from existing at once.
		return Instantiate(Resources.Load<ChestPopupController>(prefabPath));
	}



	private void InitialiseForBeginningUnlock(MetaCard chestCard)
	{
		InitialiseCommon(chestCard);
		OpenChestPanel.SetActive(true);

		// levelUpTime is read as seconds, so 3600 becomes a one-hour span formatted by MakeTime.
		UnlockTime.text = LocalisationManager.Instance.MakeTime(new TimeSpan(0, 0, definition.levelUpTime));

		UnlockChestPanel.SetActive(false);
		UnlockOtherChestPanel.SetActive(false);
	}

	private void InitialiseForOpeningEarly(MetaCard chestCard)
	{
		InitialiseCommon(chestCard);
		UnlockChestPanel.SetActive(true);
		OpenChestPanel.SetActive(false);
		UnlockOtherChestPanel.SetActive(false);

		isEarlyOpen = true;
		// Runs once right away so the labels have values before the first Update.
		UpdateEarlyOpenStats();
	}

	private void InitialiseForOpeningOtherEarly(MetaCard chestCard)
	{
		InitialiseCommon(chestCard);
		UnlockChestPanel.SetActive(false);
		OpenChestPanel.SetActive(false);
		UnlockOtherChestPanel.SetActive(true);
		// InitialiseCommon may have enabled the info panel, so this mode hides it after that call.
		ChestInfoPanel.SetActive(false);

		isEarlyOpenOther = true;
		// The cost comes from the chest's full unlock duration rather than a countdown, so each
		// frame recomputes the same value.
		UpdateOtherEarlyOpenStats();
	}

	void Update()
	{
		if (isEarlyOpen) {
			UpdateEarlyOpenStats();
		}
		
		if (isEarlyOpenOther) {
			UpdateOtherEarlyOpenStats();
		}

	}

	private void UpdateEarlyOpenStats()
	{


		// Update keeps calling this every frame, so the checks below run every frame until the
		// popup is gone.
		if (IsPopupClosing) {
			//If the user has pressed close, do not update the interface.
			return;
		}

		if (ChestCard == null) {
			logger.Error("Failed to update open chest UI cause Chest Card not yet set", new Exception("Just stack trace"));
			return;
		}
		//Don't want to be able to upgrade if the chest is in the unlocking queue because that causes no end of problems
		if (ChestCard.LevelUpTime == null) {
			//This chest has already begun unlocking from another context
			CloseButtonPressed();
			return;
		}



		// Remaining time is the level-up time minus the server time; a level-up time 600 seconds
		// ahead gives a 10-minute label and GetGemCostForTime of that span.
		var timeRemaining = ChestCard.LevelUpTime.Time() - ProfileManager.Instance.GetServerTime();
		// Once time has run out, the labels keep their last values and nothing here closes the
		// popup.
		if (timeRemaining.TotalSeconds > 0) {
			RemainingUnlockTime.text = LocalisationManager.Instance.MakeTime(timeRemaining);
			// The text begins with a TextMeshPro sprite tag for the currency icon, followed by the
			// integer cost in general format.
			UnlockEarlyCost.text = string.Format("<sprite name=\"IconCurrencyHard\"> {0:G}", CurrencyUtils.GetGemCostForTime(timeRemaining));
		}
	}

	private void UpdateOtherEarlyOpenStats()
	{
		var timeRemaining = new TimeSpan(0, 0, definition.levelUpTime);
		if (timeRemaining.TotalSeconds > 0) {
			UnlockOtherEarlyCost.text = string.Format("<sprite name=\"IconCurrencyHard\"> {0:G}", CurrencyUtils.GetGemCostForTime(timeRemaining));
		}
	}


	/// <summary>
	/// Must run before each mode's own setup, because it sets ChestCard and definition, which those
	/// steps read.
	/// </summary>
	private void InitialiseCommon(MetaCard chestCard)
	{

		//Allows the user to close with no response
		CanExitWithNoResponse = true;
		ChestCard = chestCard;

		definition = CardDefinitionManager.Instance.CardDefinition<ChestCardDefinition>(ChestCard.FID);
		levelledDefinition = CardDefinitionManager.Instance.CardDefinition<ChestCardDefinition>(definition.levelUpID);


		// Set common properties
		ChestName.text = LocalisationManager.Instance.LookupString(definition.localisedName);
		ChestFID = chestCard.FID;
		// The arena number is put into the key, so arena 3 looks up "matchmaking.arena3.name".
		ArenaIndicator.text = LocalisationManager.Instance.LookupString(string.Format("matchmaking.arena{0}.name", definition.arena));

		// Equal bounds show one number: 50 and 50 give "50", while 20 and 40 give "20 - 40".
		if (levelledDefinition.minGold == levelledDefinition.maxGold) {
			GoldRange.text = string.Format("{0}", levelledDefinition.minGold);
		} else {
			GoldRange.text = string.Format("{0} - {1}", levelledDefinition.minGold, levelledDefinition.maxGold);
		}

		CardRange.text = string.Format("{0}", levelledDefinition.totalCards);
		// The sprite path joins the definition's view with "Chest", so a view of "Gold" loads
		// "Chests/GoldChest".
		ChestImage.sprite = Resources.Load<Sprite>("Chests/" + definition.view + "Chest");

		// The info panel appears only when at least one guaranteed count is above zero, and each
		// rarity row is shown for its own positive count.
		if (levelledDefinition.guaranteedRares > 0f ||
			levelledDefinition.guaranteedEpics > 0f ||
			levelledDefinition.guaranteedMythics > 0f)
		{
				ChestInfoPanel.gameObject.SetActive(true);

				RareCardsContainer.gameObject.SetActive(levelledDefinition.guaranteedRares > 0f);
				EpicCardsContainer.gameObject.SetActive(levelledDefinition.guaranteedEpics > 0f);
				MythicCardsContainer.gameObject.SetActive(levelledDefinition.guaranteedMythics > 0f);

				// The counts are floats and are floored, so 1.7 shows as 1; all three labels are
				// filled even when their rows are hidden.
				RareCardsCount.text = LocalisationManager.Instance.LookupString("gacha.popup.cards.count", Mathf.FloorToInt(levelledDefinition.guaranteedRares));
				EpicCardsCount.text = LocalisationManager.Instance.LookupString("gacha.popup.cards.count", Mathf.FloorToInt(levelledDefinition.guaranteedEpics));
				MythicCardsCount.text = LocalisationManager.Instance.LookupString("gacha.popup.cards.count", Mathf.FloorToInt(levelledDefinition.guaranteedMythics));
		}
		else
		{
			ChestInfoPanel.gameObject.SetActive(false);
		}
	}




	/// <summary>
	/// Returns this so it can be chained onto a launcher, and replaces any callback set before.
	/// </summary>
	public ChestPopupController OnActionPerformed(Action callback)
	{
		actionCallback = callback;
		return this;
	}




	public void OnBeginUnlockPressed()
	{
		// The second argument is false here and true in both early-open handlers; on error the
		// popup stays open and the callback does not run.
		ProfileManager.Instance.RequestPullRegularGacha(ChestCard.IID, false, delegate (bool errorOccurred) {

			if (!errorOccurred) {

				if (actionCallback != null) {
					actionCallback();
				}
				CloseButtonPressed();
			}
		});
	}




	public void OnUnlockEarlyPressed()
	{
		// The cost is recomputed from the server time at the moment of the press instead of being
		// read from the label.
		var time = ChestCard.LevelUpTime.Time() - ProfileManager.Instance.GetServerTime();
		int gemCost = CurrencyUtils.GetGemCostForTime(time);

		// The gem check is local: a cost of 12 with 10 gems shows the notice and sends no request.
		if (gemCost > ProfileManager.Instance.Gems()) {
			PopupManager.LaunchPopup(GenericPopup.LaunchOneButtonPopup("Insufficient Gems", "You don't have enough gems to perform this action!", "Ok"));
			return;
		}

		ProfileManager.Instance.RequestPullRegularGacha(ChestCard.IID, true, delegate (bool error) {
			if (!error) {
				if (actionCallback != null) {
					actionCallback();
				}
				CloseButtonPressed();
			}
		});
	}

	public void OnUnlockEarlyOtherPressed()
	{
		// Uses the same full-duration cost as UpdateOtherEarlyOpenStats, so the charge matches the
		// label.
		var time = new TimeSpan (0, 0, definition.levelUpTime);
		int gemCost = CurrencyUtils.GetGemCostForTime(time);

		if (gemCost > ProfileManager.Instance.Gems()) {
			PopupManager.LaunchPopup(GenericPopup.LaunchOneButtonPopup("Insufficient Gems", "You don't have enough gems to perform this action.", "Ok"));
			return;
		}

		ProfileManager.Instance.RequestPullRegularGacha(ChestCard.IID, true, delegate (bool error) {
			if (!error) {
				if (actionCallback != null) {
					actionCallback();
				}
				CloseButtonPressed();
			}
		});
	}

	public override void SetInteractive(bool isInteractive)
	{
		//Do nothing
	}

	/// <summary>
	/// Destroying the object also stops the per-frame refresh in Update.
	/// </summary>
	public override void Close()
	{
		Destroy(gameObject);
	}
}
