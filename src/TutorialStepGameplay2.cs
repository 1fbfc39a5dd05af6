/*
 * Runs the second scripted battle tutorial. In the frontend it steers the player to the home
 * screen, then the main duel button, then an arena's join button. Inside the match it shows cost
 * and elixir tips, tells the bot to use its hero power, points the player at their own hero power
 * and then lets normal play run with a timer. Execute drives all of this and blocks on named
 * messages by setting waitForMessage, which RecieveMessage clears when that message arrives.
 * gameOverState decides whether the step ends Completed or Incomplete.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zeus;
using Zeus.Core;
using Zeus.Gameplay;
using Zeus.Simulation;
using Zeus.UI;
using Zenrilin.UI;

public class TutorialStepGameplay2 : GameplayTutorialStep
{
	/// <summary>
	/// Instantiated under the GameplayUI once the game starts; it must carry a GameplayTutorialUI
	/// component.
	/// </summary>
	public GameObject tutorialUIObject;

	/// <summary>
	/// The text fields are localisation keys, looked up through LocalisationManager when shown.
	/// </summary>
	public string step1Text;

	public string step2Text;

	public string heroPower1Text;

	public string heroPower2Text;

	public string heroPower3Text;

	public string continuePlayText;

	/// <summary>
	/// Reused in the frontend if a TutorialPointer already exists; a separate instance is always
	/// created for the match.
	/// </summary>
	public TutorialPointer pointerPrefab;

	public GameObject cardDraggedMarkerPrefab;

	/// <summary>
	/// Sent around the Home prompt and the duel button prompt in the frontend loop.
	/// </summary>
	[SerializeField]
	private FunnelEvents PromptGoToHome;

	[SerializeField]
	private FunnelEvents GoToHome;

	[SerializeField]
	private FunnelEvents PromptPressDuelButton;

	[SerializeField]
	private FunnelEvents PressDuelButton;

	private static readonly ILog Logger = LogManager.GetLogger(typeof(TutorialStepGameplay2));

	/// <summary>
	/// Found by polling at the start of Execute; the screen checks and WaitForScreen read its
	/// currentScreen.
	/// </summary>
	private UIManager uiManager;

	/// <summary>
	/// Name of the message Execute is waiting for; null means no wait is pending.
	/// </summary>
	private string waitForMessage;

	/// <summary>
	/// Offsets passed to StartTapAnimation for the Home button, the duel button and the arena item.
	/// </summary>
	protected readonly Vector3 NavBarOffset = new Vector3(-0.53f, 0f);

	protected readonly Vector3 DuelButtonOffset = new Vector3(-1.06f, -0.08f);

	protected readonly Vector3 ArenaOffset = new Vector3(3.62f, -1.48f);

	public TutorialStepGameplay2()
	{
		// The frontend loop later adds DisableNavBar and removes PreventFrontendLoad as the player
		// moves between screens.
		StateFlags = Tutorial.TutorialController.StateFlags.OverrideJoinGameButton | Tutorial.TutorialController.StateFlags.HideGameUI | Tutorial.TutorialController.StateFlags.HideTimer | Tutorial.TutorialController.StateFlags.NoTimeLimit | Tutorial.TutorialController.StateFlags.BotBattle2;
	}

	public override string StepName
	{
		get
		{
			return "Gameplay Tutorial Step 2";
		}
	}

	public override void RecieveMessage(string message, params object[] parameters)
	{
		base.RecieveMessage(message, parameters);
		// Only an exact match releases the wait; every message still reaches the base handler
		// first.
		if (waitForMessage == message)
		{
			waitForMessage = null;
		}
	}

	public override IEnumerator Execute(Action earlyComplete)
	{
		// Defaults to Completed and only a lost game turns it to Incomplete. gameOverState is
		// reset so a value left from an earlier game cannot end the wait near the end.
		Result = Tutorial.TutorialController.StepResult.Completed;
		gameOverState = GameOverState.None;
		// Polls every half second until a UIManager exists, since every later screen check needs
		// it.
		while (null == uiManager)
		{
			uiManager = UnityEngine.Object.FindObjectOfType<UIManager>();
			yield return new WaitForSeconds(0.5f);
		}
		bool upgraded = false;
		bool finished = false;
		TutorialPointer pointerInstance = UnityEngine.Object.FindObjectOfType<TutorialPointer>();
		if (null == pointerInstance)
		{
			pointerInstance = UnityEngine.Object.Instantiate(pointerPrefab);
		}
		UI.Screens.StartupUI startScreen = null;
		bool disableCards = false;
		// Each pass guides the player home, to the duel button and into an arena; the loop ends
		// when an arena's join button is pressed.
		while (!finished)
		{
			yield return new WaitForEndOfFrame();
			// Waits out the card upgrade screen before checking where the player is.
			while (uiManager.currentScreen.Equals("CardUpgradeUI"))
			{
				yield return new WaitForEndOfFrame();
			}
			if ("NewStartupUI" != uiManager.currentScreen)
			{
				// On the deck selection screen, deck cards that hold a card reference are made
				// non-interactive, once for the whole step.
				if (!disableCards && uiManager.currentScreen == "New Deck Selection UI 1")
				{
					UI.DeckCardController[] deckCards = UnityEngine.Object.FindObjectsOfType<UI.DeckCardController>();
					foreach (UI.DeckCardController cardController in deckCards)
					{
						if (!(null == cardController.cardReference))
						{
							cardController.Interactive = false;
						}
					}
					disableCards = true;
				}
				// Lets the frontend load and taps the pointer on Home, then locks the nav bar
				// again once the startup screen is reached.
				StateFlags &= ~Tutorial.TutorialController.StateFlags.PreventFrontendLoad;
				Tutorial.TutorialController.Instance.SetFlags(StateFlags);
				Transform navbarButton = UnityEngine.Object.FindObjectOfType<NavbarController>().transform.FindChild("Home");
				pointerInstance.StartTapAnimation(navbarButton.transform, TutorialPointer.States.UpRight, NavBarOffset);
				MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PromptGoToHome));
				yield return WaitForScreen("NewStartupUI");
				MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(GoToHome));
				StateFlags |= Tutorial.TutorialController.StateFlags.DisableNavBar;
				Tutorial.TutorialController.Instance.SetFlags(StateFlags);
				pointerInstance.State = TutorialPointer.States.None;
			}
			startScreen = UnityEngine.Object.FindObjectOfType<UI.Screens.StartupUI>();
			startScreen.UpdateBackendControlledData();
			Button button = Helper.FindInChildren<Button>(startScreen, "MainButton");
			// A duel press sets upgraded, and reaching ArenaSelectUI by any route also ends the
			// 0.1 s poll below.
			button.onClick.AddListener(delegate
			{
				upgraded = true;
				MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PressDuelButton));
			});
			yield return new WaitForSeconds(1f);
			MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PromptPressDuelButton));
			pointerInstance.StartTapAnimation(button.transform, TutorialPointer.States.UpRight, DuelButtonOffset);
			while (!upgraded)
			{
				if (uiManager.currentScreen == "ArenaSelectUI")
				{
					upgraded = true;
					pointerInstance.State = TutorialPointer.States.None;
				}
				yield return new WaitForSeconds(0.1f);
			}
			ArenaItemController arena = null;
			// Polls every 0.1 s for an arena item; the body runs at least once, so there is always
			// one wait before the join handler is attached.
			do
			{
				arena = UnityEngine.Object.FindObjectOfType<ArenaItemController>();
				yield return new WaitForSeconds(0.1f);
			}
			while (null == arena);
			arena.OnJoinButtonPressed += delegate
			{
				finished = true;
			};
			pointerInstance.StartTapAnimation(arena.transform, TutorialPointer.States.UpLeft, ArenaOffset);
			while (!finished)
			{
				yield return new WaitForSeconds(0.1f);
			}
		}
		pointerInstance.State = TutorialPointer.States.None;
		// Waits for GameStarted before building the overlay, because GameplayUI and GameManager
		// are looked up right after.
		yield return ShowBotNameOnGameStart();
		waitForMessage = "GameStarted";
		while (null != waitForMessage)
		{
			yield return null;
		}
		GameObject tutorialRoot = UnityEngine.Object.Instantiate(tutorialUIObject);
		GameplayUI gameplayUI = UnityEngine.Object.FindObjectOfType<GameplayUI>();
		tutorialRoot.transform.SetParent(gameplayUI.transform, false);
		GameplayTutorialUI tutorialGameplayUI = tutorialRoot.GetComponent<GameplayTutorialUI>();
		tutorialGameplayUI.Initialise();
		GameManager gameManager = UnityEngine.Object.FindObjectOfType<GameManager>();
		ClientState gameState = gameManager.State;
		// A fresh pointer for the match, parented under GameplayUI, scaled by 100 and hidden until
		// ShowAndAnimatePointer shows it.
		pointerInstance = UnityEngine.Object.Instantiate(pointerPrefab);
		pointerInstance.transform.SetParent(gameplayUI.transform, false);
		pointerInstance.gameObject.SetActive(false);
		pointerInstance.ScaleTo(100f);
		// Both button guards go up first. The hero power guard lifts once the pointer targets that
		// button, and the card guard only after HeroPowerPlayed.
		gameManager.SendTutorialMessage(Zeus.GameManager.TutorialMessage.FullyChargeHeroPower);
		tutorialGameplayUI.EnableCardButtonGuard();
		tutorialGameplayUI.EnableHeroPowerButtonGuard();
		yield return new WaitForSeconds(3f);
		tutorialGameplayUI.ShowCharacterText(LocalisationManager.Instance.LookupString(step1Text), false);
		UnitSelectionButton[] cards = UnityEngine.Object.FindObjectsOfType<UnitSelectionButton>();
		// Takes index 3 of the buttons found; fewer than four buttons throws
		// IndexOutOfRangeException.
		UnitSelectionButton isolatedCard = cards[3];
		// The highlight is moved under that card's cost section at zero local offset.
		GameObject highlightObject = tutorialGameplayUI.ShowCardCostHighlight();
		highlightObject.transform.SetParent(isolatedCard.costSection.transform);
		highlightObject.transform.localPosition = Vector3.zero;
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GameTwoPresentElixirCostTip));
		// Each tip waits half a second before WaitForTap accepts a tap.
		yield return new WaitForSeconds(0.5f);
		yield return WaitForTap();
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GameTwoPlayerClearsElixerCostTip1));
		tutorialGameplayUI.HideCardCostHighlight();
		tutorialGameplayUI.ShowCharacterText(LocalisationManager.Instance.LookupString(step2Text), false);
		GameObject poolhighlightObject = tutorialGameplayUI.ShowElixirPoolHighlight();
		poolhighlightObject.transform.SetParent(gameplayUI.FlashHolder.transform);
		poolhighlightObject.transform.localPosition = Vector3.zero;
		yield return new WaitForSeconds(0.5f);
		yield return WaitForTap();
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GameTwoPlayerClearsElixerPoolTip2));
		tutorialGameplayUI.HideElixirPoolHighlight();
		tutorialGameplayUI.TriggerCharacterAndTextOutro();
		yield return new WaitForSeconds(1f);
		// After the bot is told to use its hero power, a 7 s pause precedes the three hero power
		// texts, each dismissed by a tap.
		gameManager.SendTutorialMessage(Zeus.GameManager.TutorialMessage.BotUsesHeroPower);
		yield return new WaitForSeconds(7f);
		tutorialGameplayUI.ShowCharacterText(LocalisationManager.Instance.LookupString(heroPower1Text), true);
		yield return new WaitForSeconds(0.5f);
		yield return WaitForTap();
		tutorialGameplayUI.ShowCharacterText(LocalisationManager.Instance.LookupString(heroPower2Text), false);
		yield return new WaitForSeconds(0.5f);
		yield return WaitForTap();
		tutorialGameplayUI.ShowCharacterText(LocalisationManager.Instance.LookupString(heroPower3Text), false);
		yield return new WaitForSeconds(0.5f);
		yield return WaitForTap();
		tutorialGameplayUI.TriggerCharacterAndTextOutro();
		yield return new WaitForSeconds(1f);
		// The pointer targets the button GameplayUI returns when showing the hero power, and is
		// removed only once HeroPowerPlayed arrives.
		UnitSelectionButton heroPowerButton = gameplayUI.ShowHeroPower();
		Transform heroPowerTransform = heroPowerButton.gameObject.transform;
		ShowAndAnimatePointer(pointerInstance, gameState, heroPowerTransform);
		tutorialGameplayUI.DisableHeroPowerButtonGuard();
		waitForMessage = "HeroPowerPlayed";
		while (null != waitForMessage)
		{
			yield return null;
		}
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GameTwoPlayerUsesHeroAbility));
		UnityEngine.Object.Destroy(pointerInstance.gameObject);
		tutorialGameplayUI.DisableCardButtonGuard();
		yield return new WaitForSeconds(5f);
		gameplayUI.ShowTimer();
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GameTwoTimerAppearsAndStarts));
		tutorialGameplayUI.ShowFadingMessage(LocalisationManager.Instance.LookupString(continuePlayText));
		gameManager.SendTutorialMessage(Zeus.GameManager.TutorialMessage.StartTimer);
		// Checks every frame until the game ends; a loss makes the step Incomplete and skips the
		// post-game events.
		while (gameOverState == GameOverState.None)
		{
			yield return null;
		}
		yield return ShowBotNameOnGameOver();
		if (gameOverState == GameOverState.PlayerFailedToWin)
		{
			Result = Tutorial.TutorialController.StepResult.Incomplete;
			yield break;
		}
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GameTwoVictoryScreenPresented));
		// The chest and continue messages are awaited in this order, each followed by its funnel
		// event.
		waitForMessage = "ChestPresented";
		while (null != waitForMessage)
		{
			yield return null;
		}
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GameTwoChestPresented));
		waitForMessage = "ContinuePressed";
		while (null != waitForMessage)
		{
			yield return null;
		}
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GameTwoPlayerPressContinue));
	}

	/// <summary>
	/// Shows the pointer at the hero power button with a hidden dragged-card marker as its child,
	/// then lerps it over 1.5 s toward the first enemy plot of type TowerPlotFrontBottom. If no
	/// such plot exists, the target stays at Vector3.zero.
	/// </summary>
	private void ShowAndAnimatePointer(TutorialPointer pointer, ClientState gameState, Transform heroPowerCardButtonTransform)
	{
		GameObject dragCard = UnityEngine.Object.Instantiate(cardDraggedMarkerPrefab);
		dragCard.transform.SetParent(pointer.transform);
		dragCard.transform.localPosition = Vector3.zero;
		dragCard.transform.localScale = Vector3.one;
		dragCard.SetActive(false);
		pointer.gameObject.SetActive(true);
		pointer.SetToTransform(heroPowerCardButtonTransform, TutorialPointer.States.UpLeft);
		Vector3 from = heroPowerCardButtonTransform.transform.position;
		Vector3 to = Vector3.zero;
		List<SimPlotLite> enemyPlots = gameState.EnemyPlots;
		foreach (SimPlotLite item in enemyPlots)
		{
			ObstacleData.Type obstacleType = item.Data.ObstacleType;
			if (obstacleType == ObstacleData.Type.TowerPlotFrontBottom)
			{
				to = item.GetWorldPosition();
				break;
			}
		}
		pointer.DraggedCard = dragCard;
		pointer.StartLerpAnimation(from, to, 1.5f, true);
	}

	/// <summary>
	/// Polls every half second, and finishes without yielding when the screen already matches.
	/// </summary>
	protected virtual IEnumerator WaitForScreen(string screenName)
	{
		while (uiManager.currentScreen != screenName)
		{
			yield return new WaitForSeconds(0.5f);
		}
	}
}
