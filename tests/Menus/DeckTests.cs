/*
 * Tests that drive the deck screen, the card stats popup and the card upgrade screen against an
 * account the harness logs into. Each test logs in and may edit the account's cards, re-requesting
 * the profile so the client sees the change. It then builds the UI and calls the handlers a
 * player's input would reach, waiting on AwaitRequests before checking the account or the profile
 * manager. OpenDeckScreen is shared by the first and third tests, and FIDs turns a card container
 * read from a screen into the card FIDs it shows.
 */
using System;
using System.Linq;
using EPS;
using UI;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zeus.UI;

namespace Zeus.Tests.Menus
{
	/// <summary>
	/// Sharing the Engine collection keeps xUnit from running these tests in parallel with the
	/// other engine-bound tests, which use the same engine loop, popup manager and preferences.
	/// </summary>
	[Collection("Engine")]
	public class DeckTests : MenuHarness
	{
		/// <summary>
		/// Lists the FID of every DeckCardController under the object in hierarchy order, which the
		/// deck-order assertions rely on; the object must be a Component or the cast throws.
		/// </summary>
		static string[] FIDs(object content)
		{
			return ((Component)content).GetComponentsInChildren<DeckCardController>().Select(c => c.cardReference.FID).ToArray();
		}

		/// <summary>
		/// The Frontend scene's deck screen, shown; its cards come from its own card link.
		/// </summary>
		static DeckSelectionUI OpenDeckScreen()
		{
			DeckSelectionUI screen = Build<DeckSelectionUI>("currentDeckContent", "tabImages", "activeHeroCardLink");
			screen.gameObject.AddComponent<Animator>();
			// The card link gets its own new object, parented under the screen so it sits in the
			// screen's hierarchy.
			Set(screen, "activeHeroCardLink", new GameObject("CardLink").AddComponent<PrefabLink>());
			((Component)Get(screen, "activeHeroCardLink")).transform.SetParent(screen.transform, false);
			// The current-deck content starts as the same object as the regular-card container.
			Set(screen, "currentDeckContent", Get(screen, "deckRegularContent"));
			// Three placeholder tab images, each on its own new object.
			Set(screen, "tabImages", Enumerable.Range(0, 3).Select(i => new GameObject("tab").AddComponent<Image>()).ToArray());
			((Component)Get(screen, "scrollRect")).gameObject.AddComponent<CanvasGroup>();
			var state = new UIState();
			// An empty UpdateNavbar handler gives the state a listener for that event without any
			// navbar in the scene.
			state.AddHandler(UIState.EventKeys.UpdateNavbar, new Action<string>(item => { }));
			// SetupScreen takes the state before StartScreen runs, and the three frames after it
			// come before the caller reads any container.
			screen.SetupScreen(state);
			screen.StartScreen();
			EngineLoop.RunFrames(3);
			return screen;
		}

		[Fact]
		public void TheDeckScreenListsDeckCollectionAndTheRestSortsAndSavesASwap()
		{
			ProfileManager profileManager = LogIn();
			// Three extra cards go into the account, each with an IID of its FID plus "-1" and VS
			// 1; the profile request afterwards is what brings them into the profile manager.
			foreach (string fid in new[] { "creepBoomerang_0", "creepRage_0", "creepSummonImps_0" })
			{
				Account().Cards.Add(new MetaServer.Card { IID = fid + "-1", FID = fid, VS = 1 });
			}
			profileManager.RequestProfile(error => { });
			AwaitRequests();

			DeckSelectionUI screen = OpenDeckScreen();

			// The deck containers mirror the active deck: regular cards in the profile's order,
			// the rear tower before the front one, and the single hero.
			Assert.Equal(profileManager.GetActiveRegularCards().Select(c => c.FID), FIDs(Get(screen, "deckRegularContent")));
			Assert.Equal(new[] { profileManager.GetActiveRearTower().FID, profileManager.GetActiveFrontTower().FID }, FIDs(Get(screen, "deckTowerContent")));
			Assert.Equal(new[] { "heroOrk_0" }, FIDs(Get(screen, "deckHeroContent")));
			// Cards outside the deck are compared after sorting, so only which FIDs appear is
			// checked, not their order.
			Assert.Equal(new[] { "creepOgreDrop_0", "creepFireArrows_0", "creepPoison_0", "heroFireElf_0" }.OrderBy(f => f), FIDs(Get(screen, "allCardsContent")).OrderBy(f => f));

			// One cycle of the sorting strategy orders the three added cards in the library as
			// SummonImps, Rage, Boomerang.
			screen.CycleSortingStrategy();
			Assert.Equal(new[] { "creepSummonImps_0", "creepRage_0", "creepBoomerang_0" }, FIDs(Get(screen, "libraryRegularContent")));

			// With that order the last library card is creepBoomerang_0, and the first deck card
			// is the one the test calls knight. Dragging the first onto the second and accepting
			// queues the save of the swapped deck.
			DeckCardController mythic = ((Component)Get(screen, "libraryRegularContent")).GetComponentsInChildren<DeckCardController>().Last();
			DeckCardController knight = ((Component)Get(screen, "deckRegularContent")).GetComponentsInChildren<DeckCardController>().First();
			mythic.BeginDrag();
			knight.Drop();
			screen.OnDeckAccept();
			AwaitRequests();

			// The saved deck is the AssignedIIDs of the account's deck_0 card: slot 0 holds the
			// hero, slot 1 the front tower and slot 3 the dropped creepBoomerang_0-1, while the
			// knight's IID is in no slot.
			string[] saved = Account().Cards.First(c => c.FID == "deck_0").AssignedIIDs;
			Assert.Equal(profileManager.GetActiveHeroCard().IID.ToString(), saved[0]);
			Assert.Equal(profileManager.GetActiveFrontTower().IID.ToString(), saved[1]);
			Assert.Equal("creepBoomerang_0-1", saved[3]);
			Assert.DoesNotContain(profileManager.CardByFriendlyID("creep", "creepKnight_0").IID.ToString(), saved);
		}

		[Fact]
		public void TheCardPopupsUpgradeButtonRefusesWithoutTheGoldAndUpgradesWithIt()
		{
			ProfileManager profileManager = LogIn();
			CardUpgradeUI upgradeScreen = Build<CardUpgradeUI>();
			upgradeScreen.LevelIndicatorRarities = new Sprite[4];
			upgradeScreen.StatPanelItems = Enumerable.Range(0, 3).Select(i => Build<StatPanelItem>().gameObject.AddComponent<CanvasGroup>().GetComponent<StatPanelItem>()).ToArray();
			// Frontend.Build moves the object it finds by each name under the screen root, which
			// lets the upgrade screen built above serve as the manager's CardUpgradeUI screen.
			UIManager uiManager = Frontend.Build("NewStartupUI", "CardUpgradeUI");
			var gold = Account().Cards.First(c => c.FID == "commodityGold");
			// Gold is set one below the 50 that the upgrade costs, so the first press must fail.
			gold.Value = 49;
			profileManager.RequestProfile(error => { });
			AwaitRequests();
			MetaCard knight = profileManager.CardByFriendlyID("creep", "creepKnight_0");
			var popup = Deck_CardStatsPopup.Create(new FrontendCardReference(knight), false);
			PopupManager.LaunchPopup(popup);

			// At 49 gold the button opens a GenericPopup instead of upgrading, and dismissing it
			// must leave nothing queued for the server.
			popup.OnUpgradeButton();
			var refusal = Assert.IsType<GenericPopup>(PopupManager.Instance.CurrentPopup);
			refusal.OnPrimaryButtonPressed();
			Assert.Equal(0, MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue());

			// The profile is requested again so the client's gold matches the account's 50 before
			// the second press.
			gold.Value = 50;
			profileManager.RequestProfile(error => { });
			AwaitRequests();
			bool upgraded = false;
			popup.UpgradeAction += () => upgraded = true;
			popup.OnUpgradeButton();
			AwaitRequests();
			// The upgrade fires UpgradeAction, turns the card into creepKnight_1 under the same
			// IID and spends all the gold (50 - 50 = 0), and the popup is gone.
			Assert.True(upgraded);
			Assert.Equal("creepKnight_1", profileManager.Card("creep", knight.IID).FID);
			Assert.Equal(0, profileManager.Gold());
			Assert.Null(PopupManager.Instance.CurrentPopup);

			// The upgrade screen shows the card's stat rows at the level before, and ticks each up to the
			// level after as its animation calls for it.
			EngineLoop.RunFrame();
			// One frame later the manager has switched to the upgrade screen.
			Assert.Equal("CardUpgradeUI", uiManager.currentScreen);
			Func<string[]> rows = () => upgradeScreen.StatPanelItems.Select(p => p.Label.text + " " + p.Value.text).ToArray();
			Assert.Equal(new[] { "hitpoints 300", "damage 60", "speed 4" }, rows());
			// Ticking rows 0 to 2 and running 20 frames brings each row to its new value: 300 + 30
			// = 330 hitpoints, 60 + 6 = 66 damage and speed 4 with +0.
			for (int i = 0; i < 3; i++)
			{
				upgradeScreen.TickStat(i);
			}
			EngineLoop.RunFrames(20);
			Assert.Equal(new[] { "hitpoints 330 <color=green>+30</color>", "damage 66 <color=green>+6</color>", "speed 4 <color=green>+0</color>" }, rows());
		}

		[Fact]
		public void ATappedDeckCardOpensItsStatsPopupAndAnotherOpensOnceItIsClosed()
		{
			LogIn();
			Frontend.Build("NewStartupUI");
			DeckSelectionUI screen = OpenDeckScreen();
			DeckCardController[] deck = ((Component)Get(screen, "deckRegularContent")).GetComponentsInChildren<DeckCardController>();
			DeckCardController hero = ((Component)Get(screen, "deckHeroContent")).GetComponentInChildren<DeckCardController>();

			// Tapping a regular card, the hero and then another regular card checks that each tap
			// opens a fresh popup once the one before is closed.
			foreach (DeckCardController card in new[] { deck[0], hero, deck[1] })
			{
				card.OnTap();
				var popup = Assert.IsAssignableFrom<Deck_CardStatsPopup>(PopupManager.Instance.CurrentPopup);
				// Only the hero card opens the Deck_HeroStatsPopup subtype; the regular cards get
				// the base popup.
				Assert.Equal(card.cardType == DeckCardController.Type.Hero, popup is Deck_HeroStatsPopup);
				DeckCardController shown = popup.GetComponentInChildren<DeckCardController>();
				Assert.Equal(card.cardReference.FID, shown.cardReference.FID);
				// The copy of the card inside the popup has its interaction turned off.
				Assert.False(shown.Interactive);
				// Closing leaves no current popup, and the next tap in the loop starts from that.
				popup.CloseButtonPressed();
				Assert.Null(PopupManager.Instance.CurrentPopup);
			}
		}
	}
}
