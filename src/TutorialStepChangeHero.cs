/*
 * Runs a frontend tutorial step that gets the player onto the deck screen and has them swap the
 * hero in their deck for another unlocked hero. Chest buttons that hold a chest are locked for the
 * whole step and unlocked again at the end. A loop sends the player back to the deck screen
 * whenever they are elsewhere, shows an intro popup once, and then collects the hero cards. It
 * animates a pointer from a spare hero to the deck hero until a card's OnSwap callback sets the
 * shared changed flag. Funnel analytics events mark each prompt and the final swap.
 */
using Facebook.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using Tutorial;
using UI;
using UI.Screens;
using UnityEngine;
using Zeus.Core;
using Zeus.UI;

public class TutorialStepChangeHero : Tutorial.FrontendTutorialStep
{
    [SerializeField]
    private TutorialPointer pointerPrefab;
    /// <summary>
    /// Funnel events are sent at these points: PromptGoToDeck when the pointer shows the navbar,
    /// GoToDeck on reaching the deck screen, PromptDragHero each time the swap animation starts,
    /// and DragHero once after the swap.
    /// </summary>
    [SerializeField]
    private FunnelEvents PromptGoToDeck;
    [SerializeField]
    private FunnelEvents GoToDeck;
    [SerializeField]
    private FunnelEvents PromptDragHero;
    [SerializeField]
    private FunnelEvents DragHero;
    [SerializeField]
    private float LerpTimeForTutorialPointer = 1f;

    /// <summary>
    /// Added to both ends of the pointer path. For example, a card at (1, 0, 0) puts the pointer at
    /// (0.58, -0.12, 0).
    /// </summary>
    private readonly Vector3 cardOffset = new Vector3(-0.42f, -0.12f);

    public override string StepName
    {
        get
        {
            return string.Format("Change Hero");
        }
    }

    public override IEnumerator Execute(Action earlyComplete)
    {
        // Set before anything else so that the step reports Completed. Nothing later in this
        // method changes it.
        Result = TutorialController.StepResult.Completed;

        yield return base.Execute(earlyComplete);

        // Only controllers whose Chest is set have their buttons disabled. The list keeps exactly
        // those buttons so the cleanup at the end re-enables them and no others.
        var disabledChestButtons = new List<UnityEngine.UI.Button>();
        foreach (RegularChestController chestController in FindObjectsOfType<RegularChestController>())
        {
            if (chestController.Chest == null) continue;
            var chestButton = chestController.GetComponent <UnityEngine.UI.Button>();
            chestButton.interactable = false;
            disabledChestButtons.Add(chestButton);
        }

        bool changed = false;
        bool tipPresented = false;

        // Reuses a pointer that is already in the scene, and instantiates the prefab only when
        // none is found.
        var pointerInstance = FindObjectOfType<TutorialPointer>() ?? Instantiate(pointerPrefab);

        // Once found, this is never reset, so later trips back to the deck screen skip the
        // initialisation wait below.
        DeckSelectionUI deckScreen = null;

        // Each pass re-checks the current screen, because the player can leave the deck screen
        // between passes. The loop ends only when an OnSwap callback sets changed.
        while (!changed)
        {
            yield return new WaitForEndOfFrame();

            //if the player is not in the deck screen, tell them to go to the deck screen
            if (uiManager.currentScreen != "New Deck Selection UI 1")
            {
                //deck screen accessible again
                StateFlags = StateFlags & ~TutorialController.StateFlags.DisableNavBar;
                // Clears DisableNavBar so the Deck button in the navbar can be tapped.
                TutorialController.Instance.SetFlags(StateFlags);

                Transform navbarButton = FindObjectOfType<Zenrilin.UI.NavbarController>().transform.FindChild("Deck");
                PointAt(pointerInstance, navbarButton, TutorialPointer.States.UpRight, NavBarOffset);
                MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PromptGoToDeck), null);

                yield return WaitForScreen("New Deck Selection UI 1");

                MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(GoToDeck), null);
                
                //deck screen no longer accessible
                StateFlags = StateFlags | TutorialController.StateFlags.DisableNavBar;
                // Sets the flag again once the player is on the deck screen, so the navbar stays
                // unusable while the swap is taught.
                TutorialController.Instance.SetFlags(StateFlags);

                pointerInstance.State = TutorialPointer.States.None;

                // Loop until the deck screen has been initialized properly
                while (deckScreen == null)
                {
                    deckScreen = FindObjectOfType<DeckSelectionUI>();
                    yield return new WaitForEndOfFrame();
                }
            }

            // tipPresented keeps the popup to one showing across every pass of the outer loop.
            if (!tipPresented)
            {
                tipPresented = true;

                pointerInstance.State = TutorialPointer.States.None;

                TutorialTextPopupController controller = TutorialTextPopupController.Create(new string[] { "tutorial.hero.1" }, TutorialStep_PresentFrontendText.CharacterChoice.Mason);
                PopupManager.LaunchPopup(controller);

                // Polls until the popup object is destroyed, which Unity's overloaded null
                // comparison reports as null.
                while (controller != null)
                {
                    yield return waitTimer;
                }
            }

            //search for and gather heroes
            var deckHero = (DeckCardController)null;
            var otherHeroes = new List<DeckCardController>();
            // Only unlocked cards are considered. Hero cards get DontTap, and every non-hero card
            // is made non-interactive. If several heroes are in the deck, the last one found
            // becomes deckHero.
            foreach(var deckCardController in FindObjectsOfType<DeckCardController> ())
            {
                if(deckCardController.cardReference == null || !deckCardController.cardReference.isUnlocked)
                {
                    continue;
                }

                if(deckCardController.cardType == DeckCardController.Type.Hero)
                {
                    deckCardController.DontTap = true;
                    if (deckCardController.isInDeck)
                    {
                        deckHero = deckCardController;
                    }
                    else
                    {
                        otherHeroes.Add(deckCardController);
                    }
                }
                else
                {
                    deckCardController.Interactive = false;
                }
            }

            // With no hero in the deck or no spare hero, the pass restarts. The next pass yields a
            // frame and scans again, which covers cards that have not spawned yet.
            if (deckHero == null || otherHeroes.Count <= 0)
            {
                continue;
            }

            //stop library scrolling for this part
            GameObject.Find("Library").GetComponent<UnityEngine.UI.ScrollRect>().horizontal = false; 
            // These flags and changed are written by the lambdas below. Any subscribed hero,
            // whether the deck hero or a spare, can raise them.
            bool dragBegin = false;
            bool dragEnd = false;
            deckHero.OnDragBegin += (DeckCardController card) => { dragBegin = true; };
            deckHero.OnDragEnd += (DeckCardController card) => { dragEnd = true; };
            deckHero.OnSwap += (DeckCardController card1, DeckCardController card2) => { changed = true; };
            foreach (var otherHero in otherHeroes)
            {
                otherHero.OnDragBegin += (DeckCardController card) => { dragBegin = true; };
                otherHero.OnDragEnd += (DeckCardController card) => { dragEnd = true; };
                otherHero.OnSwap += (DeckCardController card1, DeckCardController card2) => { changed = true; };
            }

            // Each attempt restarts the pointer from the first spare hero to the deck hero. It
            // hides the pointer once a drag begins and waits for the drag to end. If the drop did
            // not swap, it pauses half a second before showing the pointer again.
            while (!changed)
            {
                // start swap pointer
                    pointerInstance.State = TutorialPointer.States.UpLeft;
                    pointerInstance.StartLerpAnimation(otherHeroes[0].transform.position + cardOffset, deckHero.transform.position + cardOffset, LerpTimeForTutorialPointer);
                    MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PromptDragHero), null);
                
                // Reset before waiting, so drag events from an earlier attempt do not skip these
                // waits.
                dragBegin = false;
                dragEnd = false;
                while (!dragBegin && !changed)
                {
                    yield return new WaitForEndOfFrame();
                }
               
                pointerInstance.State = TutorialPointer.States.None;

                while(!dragEnd && !changed)
                {
                    yield return new WaitForEndOfFrame();
                }

                if(!changed)
                {
                    yield return new WaitForSeconds(0.5f);
                }
            }

            // Runs after the swap. It makes unlocked cards interactive again, leaves locked ones
            // non-interactive and clears DontTap on every card that has a cardReference.
            foreach (var card in FindObjectsOfType<DeckCardController> ())
            {
                if(card == null || card.cardReference == null)
                {
                    continue;
                }

                card.Interactive = card.cardReference.isUnlocked;
                card.DontTap = false;
            }
        }

        // Restores the horizontal library scrolling that was turned off before the swap.
        GameObject.Find("Library").GetComponent<UnityEngine.UI.ScrollRect>().horizontal = true;
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(DragHero), null);

        //clean up
        pointerInstance.State = TutorialPointer.States.None;
        // Halts any coroutines still running on the pointer so that nothing keeps animating it
        // after the step ends.
        pointerInstance.StopAllCoroutines();
        foreach (var chestButton in disabledChestButtons)
        {
            // The null check skips buttons destroyed during the step.
            if (chestButton != null) chestButton.interactable = true;
        }
    }
}
