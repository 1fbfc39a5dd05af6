/*
 * Guides the player through upgrading one card by moving a shared TutorialPointer. It points first
 * at the navbar Deck button until the deck screen opens, then at a card with enough copies, then
 * at the upgrade button in the Deck_CardStatsPopup, and finally at that popup's CloseButton,
 * sending a funnel event at each prompt and action. The outer loop repeats its checks until the
 * popup's UpgradeAction sets the captured upgraded flag, or breaks when no card qualifies. Either
 * way, earlyComplete runs, the deck cards are made non-interactive and the step waits for every
 * popup to close.
 */
using System.Collections;
using UI;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;
using Zeus.UI;
using Zenrilin.UI;

public class TutorialStepUpgradeCard : Tutorial.FrontendTutorialStep
{
    [SerializeField]
    private TutorialPointer pointerPrefab;

    [SerializeField]
    private FunnelEvents PromptGotoDeckEvent;

    [SerializeField]
    private FunnelEvents GotoDeckEvent;

    [SerializeField]
    private FunnelEvents PromptClickUpgradableCardEvent;

    [SerializeField]
    private FunnelEvents ClickUpgradableCardEvent;

    [SerializeField]
    private FunnelEvents PromptClickUpgradeButton;

    [SerializeField]
    private FunnelEvents ClickUpgradeButton;

    [SerializeField]
    private FunnelEvents UpgradeUIPresentedEvent;

    [SerializeField]
    private FunnelEvents UpgradeUIClosedEvent;

    [SerializeField]
    private FunnelEvents InfoPopupClosedEvent;

    readonly Vector3 cardOffset = new Vector3(-0.42f, -0.12f);

    readonly Vector3 upgradeButtonOffset = new Vector3(0.92f, -0.30f);

    public override string StepName
    {
        get { return "Upgrade a Card"; }
    }

    public override IEnumerator Execute(System.Action earlyComplete)
    {
        Result = Tutorial.TutorialController.StepResult.Completed;
        yield return base.Execute(earlyComplete);

        bool upgraded = false;

        // Reuses a pointer already in the scene and instantiates the prefab only when none exists.
        var pointerInstance = FindObjectOfType<TutorialPointer>();
        if (pointerInstance == null)
        {
            pointerInstance = Instantiate(pointerPrefab);
        }

        DeckSelectionUI deckScreen = null;

        // Each pass checks the screen, then any open stats popup, then highlights a card and waits
        // for a popup to open.
        while (!upgraded)
        {
            yield return new WaitForEndOfFrame();
            // Off the deck screen, the character is hidden and the pointer aims at the navbar's
            // Deck child until that screen shows. After that the navbar is disabled. deckScreen is
            // assigned only on this path.
            if (uiManager.currentScreen != "New Deck Selection UI 1")
            {
                StateFlags = StateFlags & ~Tutorial.TutorialController.StateFlags.CharacterVisible;
                Tutorial.TutorialController.Instance.SetFlags(StateFlags);
                var navbarButton = FindObjectOfType<NavbarController>().transform.FindChild("Deck");
                PointAt(pointerInstance, navbarButton, TutorialPointer.States.UpRight, NavBarOffset);

                Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PromptGotoDeckEvent), null);

                yield return WaitForScreen("New Deck Selection UI 1");

                Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(GotoDeckEvent), null);

                StateFlags = StateFlags | Tutorial.TutorialController.StateFlags.DisableNavBar;
                Tutorial.TutorialController.Instance.SetFlags(StateFlags);
                pointerInstance.State = TutorialPointer.States.None;
                deckScreen = FindObjectOfType<DeckSelectionUI>();
            }
            AbstractPopupController currentPopup = PopupManager.Instance.CurrentPopup;
            // The cast yields null unless the popup on top is the card stats popup.
            Deck_CardStatsPopup upgradePopup = currentPopup as Deck_CardStatsPopup;
            if (upgradePopup != null)
            {
                Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(ClickUpgradableCardEvent), null);

                // The handler sets the captured local, which ends both the inner wait and the
                // outer loop.
                upgradePopup.UpgradeAction += () =>
                {
                    upgraded = true;
                    Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(ClickUpgradeButton), null);
                    Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(UpgradeUIPresentedEvent), null);
                };
                var button = upgradePopup.FindInChildren<Image>("DescriptionPanel").GetComponentInChildren<Button>();

                Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PromptClickUpgradeButton), null);

                PointAt(pointerInstance, button, TutorialPointer.States.UpLeft, upgradeButtonOffset);
                while (!upgraded && upgradePopup != null)
                {
                    yield return waitTimer;
                }
                // continue re-tests the outer condition, which is now false, so the loop ends at
                // once.
                if (upgraded)
                {
                    continue;
                }
                else
                {
                    // The popup closed without an upgrade, so the pointer is hidden and card
                    // highlighting runs again.
                    pointerInstance.State = TutorialPointer.States.None;
                }
            }
            DeckCardController activeCard = null;
            foreach (var deckCard in FindObjectsOfType<DeckCardController>())
            {
                if (deckCard.cardReference == null)
                {
                    continue;
                }
                // A card qualifies when Qty reaches NextLevelCardsNeeded, for example 10 of 10. It
                // stays clickable but cannot be dragged, while every other card loses interaction.
                // When several cards qualify, the last one found is pointed at.
                if (deckCard.cardReference.Qty >= deckCard.cardReference.NextLevelCardsNeeded)
                {
                    activeCard = deckCard;
                    deckCard.DontDrag = true;
                }
                else
                {
                    deckCard.Interactive = false;
                }
            }
            if (activeCard == null)
            {
                logger.Error(new System.Exception("Failed to highlight card to upgrade. Bailing out of tutorial step"));
                // Leaves the loop for the cleanup below, which still calls earlyComplete.
                break;
            }
            yield return new WaitForSeconds(1.0f);
            PointAt(pointerInstance, activeCard, TutorialPointer.States.UpRight, cardOffset);

            Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PromptClickUpgradableCardEvent), null);

            // Polls until a popup opens; a destroyed or never-found deck screen compares equal to
            // null and ends the wait.
            while (deckScreen != null && PopupManager.Instance.CurrentPopup == null)
            {
                yield return waitTimer;
            }
        }
        earlyComplete();
        pointerInstance.State = TutorialPointer.States.None;
        // Covers every deck card with a card reference, including the upgraded one.
        foreach (var deckCard in FindObjectsOfType<DeckCardController>())
        {
            if (deckCard.cardReference == null)
            {
                continue;
            }
            deckCard.Interactive = false;
        }
        // Loops while any popup is open. When the stats popup is on top, UpgradeUIClosedEvent is
        // sent and the pointer aims at its CloseButton until no popup remains.
        while (PopupManager.Instance.CurrentPopup != null)
        {
            yield return waitTimer;
            var currentPopup = PopupManager.Instance.CurrentPopup as Deck_CardStatsPopup;
            if (currentPopup != null)
            {

                Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(UpgradeUIClosedEvent), null);

                var btn = currentPopup.FindInChildren<Button>("CloseButton");
                PointAt(pointerInstance, btn, TutorialPointer.States.UpLeft, default(Vector3));
                while (PopupManager.Instance.CurrentPopup != null)
                {
                    yield return waitTimer;
                }
            }
        }

        // Sent only after the popup stack is empty.
        Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(InfoPopupClosedEvent), null);

        pointerInstance.State = TutorialPointer.States.None;
    }

    private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(TutorialStepUpgradeCard));
}
