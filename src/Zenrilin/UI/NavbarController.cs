/*
 * Runs the navigation bar. Setup gathers the child buttons by object name, finds the default
 * selection, applies tutorial locks and listens for backend data updates to refresh the Deck
 * badges. SetNavItem swaps sprites to mark the active screen and can hide the whole bar. Setup
 * must run before SetNavItem, which needs the button table and canvas group it fills in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tutorial;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zeus.UI;
using Enumerable = System.Linq.Enumerable;


namespace Zenrilin.UI {
  public class NavbarController : MonoBehaviour
  {
    public UIManager uiManager;
    Button currentButton;
    CanvasGroup canvasGroup;
    Dictionary<string, Button> buttons = new Dictionary<string, Button>();
    public GameObject DeckNewIcon;
    public GameObject DeckUpgradeIcon;

    public void Setup() {
      for (int i = 0; i < transform.childCount; i++) {
        Button b = transform.GetChild(i).GetComponent<Button>();
        if (b != null) {
          // Dictionary.Add throws if two child buttons share a name.
          buttons.Add(b.name, b);
          // If several buttons carry the tag, the last one found becomes the current button.
          if (b.CompareTag("DefaultButton")) {
            currentButton = b;
          }
        }
      }

      //subscribe to flags changes
      if (TutorialController.Instance != null) {
        TutorialController.Instance.OnFlagsChangeSignal += OnTutorialFlagsChange;
        // Applies the flags already in effect, not only later changes.
        OnTutorialFlagsChange(TutorialController.Instance.GetFlags());
      }

      canvasGroup = GetComponent<CanvasGroup>();
      UpdateBackendControlledData();
      // Reruns the badge check whenever the UI state raises the backend-update event.
      uiManager.state.AddHandler(UIState.EventKeys.UpdateBackendData, UpdateBackendControlledData);
    }

    private void OnDestroy() {
      if (TutorialController.Instance != null) {
        TutorialController.Instance.OnFlagsChangeSignal -= OnTutorialFlagsChange;
      }
    }

    private void OnTutorialFlagsChange(TutorialController.StateFlags flags) {
      var anySearch = false; //the person is searching for a game
      var anyMenu = false; //the person is going to the deck or play menu

      // DisableNavBar takes precedence and locks every button.
      if ((flags & TutorialController.StateFlags.DisableNavBar) > 0) {
        anySearch = true; 
        anyMenu = true;
      }
      else if ((flags & TutorialController.StateFlags.DisableNavBarExceptDeckAndHome) > 0) {
        //READY - make the search disabled while leave play and deck buttons should be enabled
        anyMenu = true; 
      }

      // Each child must have a Button. With only the deck-and-home flag, children 1 and 2 stay
      // interactable and all others are locked.
      for (int i = 0; i < transform.childCount; i++) {
        if (i == 1 || i == 2) { //the play and deck building
          transform.GetChild(i).GetComponent<Button>().interactable = !anySearch;
        }
        else {
          transform.GetChild(i).GetComponent<Button>().interactable = !anyMenu;
        }
      }
    }

    // Does the data checks for what is supposed to be shown on a nav button from user profile data
    public void UpdateBackendControlledData()
    {
      var profile = MonoSingletonAuto<ProfileManager>.Instance;

      Func<MetaCard, bool> EvaluateMetacardForNewBadge = metacard =>
      {
        return metacard.Type() == "creep" ||
               metacard.Type() == "tower" ||
               metacard.Type() == "hero";
      };
      // The Deck gets the new badge if any new card is a creep, tower or hero.
      var newItems = Enumerable.Any(profile.NewCards, EvaluateMetacardForNewBadge);
      
      DeckNewIcon.SetActive(newItems);
      // The upgrade badge is reset hidden with "0" first; the true argument finds its text while
      // the badge is inactive.
      DeckUpgradeIcon.SetActive(false);
      DeckUpgradeIcon.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = 0.ToString();
      // The new badge takes priority, so the upgrade count is skipped while there are new cards.
      if (newItems)
      {
        return;
      }
      
      SetUpgradeBadge();
    }

    void SetUpgradeBadge()
    {
      var profile = MonoSingletonAuto<ProfileManager>.Instance;
      var creeps = profile.Cards("creep");
      var towers = profile.Cards("tower");
      var heroes = profile.Cards("hero");
      
      // Counts upgradeable cards across all three card types into one total.
      var upgradeableCreeps = Enumerable.Count(creeps,EvaluateMetacardForUpgrade);
      upgradeableCreeps += Enumerable.Count(towers,EvaluateMetacardForUpgrade);
      upgradeableCreeps += Enumerable.Count(heroes,EvaluateMetacardForUpgrade);

      if (upgradeableCreeps > 0)
      {
        DeckUpgradeIcon.SetActive(true);
        // Totals above 99 show as "99+", e.g. 120 gives "99+".
        DeckUpgradeIcon.GetComponentInChildren<TMPro.TextMeshProUGUI>().text = upgradeableCreeps <= 99 ? upgradeableCreeps.ToString() : "99+";
      }
    }

    bool EvaluateMetacardForUpgrade(MetaCard metacard)
    {
      var definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(metacard.FID);
      var nextLevelCost = 0;
      // The card's VS value, rounded down, is compared with the cost.
      var currentLevelGold = Mathf.FloorToInt(metacard.VS);
      if (definition.levelUpCost == null)
      {
        return false;
      }

      foreach (var cost in definition.levelUpCost)
      {
        // Cost entries are "id:amount"; only entries whose id equals the card's own id count, and
        // the last such entry wins.
        var fidCost = cost.Split(':');
        if (fidCost.Length == 2)
        {
          if (fidCost[0] == definition.friendlyID)
          {
            // If no entry matches or the amount fails to parse, the cost stays 0, so the card
            // counts as upgradeable whenever its rounded VS is at least 0.
            int.TryParse(fidCost[1], out nextLevelCost);
          }
        }
      }

      // With cost "abc:200" for card abc and VS 250.7, 250 is at least 200, so it counts.
      return nextLevelCost <= currentLevelGold;
    }

      public void Navigate(string screen)
    {
      uiManager.ShowNewScreen(screen, null);
    }

    public void SetNavItem(string name)
    {
      // The Hidden parameter indicates that the nav bar shouldn't be shown on the current screen
      if (name == "Hidden")
      {
        // Hiding makes the bar invisible and non-interactable without changing the current button.
        canvasGroup.alpha = 0;
        canvasGroup.interactable = false;
        return;
      }
      canvasGroup.alpha = 1;
      canvasGroup.interactable = true;

      if (currentButton != null)
      {
        // The previous button goes back to its pressed sprite and the new one takes its
        // highlighted sprite.
        currentButton.image.sprite = currentButton.spriteState.pressedSprite;
      }
      // A name not collected by Setup throws KeyNotFoundException.
      currentButton = buttons[name];
      currentButton.image.sprite = currentButton.spriteState.highlightedSprite;

      if (name == "Deck")
      {
        // Opening Deck hides the new badge until the next backend update shows it again.
        DeckNewIcon.SetActive(false);
      }
    }
  }
}
