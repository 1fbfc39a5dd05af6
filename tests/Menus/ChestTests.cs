/*
 * End-to-end tests of the home screen's chest slots, run through MenuHarness. Each test logs in,
 * seeds the fake account with chest cards, fetches the profile and only then builds the Frontend
 * start screen, so the slots read the profile as it already is. Opening a chest goes through the
 * profile manager's requests, which AwaitRequests completes. The chest viewer's private fields are
 * then read by reflection, and taps advance the reveal until its state changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Text.RegularExpressions;
using UI.Screens;
using UnityEngine;
using Xunit;
using Zeus.UI;

namespace Zeus.Tests.Menus
{
	[Collection("Engine")]
	public class ChestTests : MenuHarness
	{
		/// <summary>
		/// The Frontend scene's start screen with its four chest slots, and its UI with the global menu.
		/// </summary>
		static StartupUI Home()
		{
			// The Frontend scene must exist before StartupUI is built, since the screen and its
			// global menu hang off it.
			Frontend.Build();
			StartupUI startup = Build<StartupUI>();
			// Four fresh regular-chest controllers are created. A profile holding three chests
			// leaves the fourth slot empty.
			startup.RegularChests = Enumerable.Range(0, 4).Select(i => Build<RegularChestController>()).ToArray();
			// SetupScreen must run before UpdateBackendControlledData, which fills the slots from
			// the profile fetched beforehand.
			startup.SetupScreen(new UIState());
			startup.UpdateBackendControlledData();
			return startup;
		}

		/// <summary>
		/// Taps the screen, a frame at a time, until done.
		/// </summary>
		static void TapUntil(Func<bool> done)
		{
			Assert.True(EngineLoop.RunUntil(() =>
			{
				// The check runs before each tap, so no tap is made once the goal is reached. A
				// stray tap would push the viewer past the state being waited for.
				if (done())
				{
					return true;
				}
				EngineLoop.Tap();
				// Ten milliseconds of real time pass between taps, so they are spaced in
				// wall-clock time as well as in frames.
				Thread.Sleep(10);
				return false;
			}, 500));
		}

		[Fact]
		public void TheSlotsFollowTheProfileAndAReadyChestOpensWithItsRewardsListed()
		{
			ProfileManager profileManager = LogIn();
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			var account = Account();
			// Three chests are set up: one with no unlock time (locked), one that finishes 1800 s
			// (30 minutes) from now, and one whose time passed a second ago (ready to open).
			account.Cards.Add(new MetaServer.Card { IID = "locked", FID = "chestSilver_0" });
			account.Cards.Add(new MetaServer.Card { IID = "unlocking", FID = "chestSilver_0", LevelUpTime = now + 1800 });
			account.Cards.Add(new MetaServer.Card { IID = "ready", FID = "chestSilver_0", LevelUpTime = now - 1 });
			profileManager.RequestProfile(error => { });
			AwaitRequests();

			StartupUI startup = Home();

			// The free and castle chests are not taken from these cards. They show fixed states,
			// and the castle chest is at 0 of 10.
			Assert.Equal(ChestController.ChestState.Unlocked, startup.FreeChest.State);
			Assert.Equal(ChestController.ChestState.Unlocking, startup.CastleChest.State);
			Assert.Equal(new[] { 0, 10 }, new[] { startup.CastleChest.QtyObtained, startup.CastleChest.QtyRequired });
			ChestController.ChestState[] states = startup.RegularChests.Select(c => c.State).ToArray();
			// The slots keep the order in which the cards were added, and the fourth slot is
			// Empty.
			Assert.Equal(new[] { ChestController.ChestState.Locked, ChestController.ChestState.Unlocking, ChestController.ChestState.Unlocked, ChestController.ChestState.Empty }, states);
			// 1800 s ahead means 30 minutes. The range of 29 to 31 allows for the time that passes
			// while the test runs.
			Assert.InRange((startup.RegularChests[1].UnlockTime - DateTime.UtcNow).TotalMinutes, 29, 31);

			// With the English table the home screen shows its texts, no raw key.
			string[] texts = new Component[] { startup }.Concat(startup.RegularChests)
				.SelectMany(c => c.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).Concat(c.GetComponentsInChildren<UnityEngine.UI.Text>().Select(t => t.text))).ToArray();
			Assert.Contains("Arena 1", texts);
			// The pattern matches a whole text made of dotted identifiers, such as "menu.title",
			// which is what an untranslated key looks like. "Arena 1" does not match, because it
			// has a space and no dot.
			Assert.DoesNotContain(texts, t => Regex.IsMatch(t, @"^[A-Za-z]\w*(\.\w+)+$"));

			startup.OpenRegularGacha(new MetaID("ready"), false);
			AwaitRequests();
			// Opening the chest spends it, so the profile no longer holds a chest card with that
			// ID.
			Assert.Null(profileManager.Card("chest", new MetaID("ready")));
			var shown = (List<ChestViewerUI.CardCollection>)Get(Get(startup, "chestViewerUI"), "listOfCardsInChest");
			string[] rewards = profileManager.VeryRawRewards.FriendlyIDs;
			Assert.Equal(rewards.Select(r => r.Split(':')[0]), shown.Select(c => c.Card.FID));
			// Each reward is "FID" or "FID:quantity". For example "abc:3" becomes card abc with
			// quantity 3, and a plain "abc" counts as 1. The viewer must list them in the same
			// order as the rewards.
			Assert.Equal(rewards.Select(r => r.Contains(':') ? int.Parse(r.Split(':')[1]) : 1), shown.Select(c => c.Quantity));
		}

		[Fact]
		public void ATappedChestUnlocksThroughItsPopupOpensEarlyAndItsRevealShowsEachCardOnTapsAndSoDoesTheNextChests()
		{
			ProfileManager profileManager = LogIn();
			Account().Cards.Add(new MetaServer.Card { IID = "first", FID = "chestSilver_0" });
			Account().Cards.Add(new MetaServer.Card { IID = "second", FID = "chestSilver_0" });
			profileManager.RequestProfile(error => { });
			AwaitRequests();
			StartupUI startup = Home();
			var viewer = (ChestViewerUI)Get(startup, "chestViewerUI");

			// The opened chest leaves its slot, and the next one moves into the first.
			RegularChestController chest = startup.RegularChests[0];
			// The chest variable always points at slot 0. The second pass only works because
			// "second" moves into the first slot after "first" is opened.
			foreach (string iid in new[] { "first", "second" })
			{
				Assert.Equal(iid, chest.Chest.IID.ToString());
				chest.OnPressed();
				Assert.IsType<ChestPopupController>(PopupManager.Instance.CurrentPopup).OnBeginUnlockPressed();
				AwaitRequests();
				// Begin-unlock is a server request, and the slot shows Unlocking only after
				// AwaitRequests completes it.
				Assert.Equal(ChestController.ChestState.Unlocking, chest.State);
				chest.OnPressed();
				// Unlocking early closes the popup and opens the viewer straight away, with no
				// wait for the timer.
				Assert.IsType<ChestPopupController>(PopupManager.Instance.CurrentPopup).OnUnlockEarlyPressed();
				AwaitRequests();
				Assert.Null(PopupManager.Instance.CurrentPopup);
				Assert.True(viewer.gameObject.activeSelf);

				var cards = (List<ChestViewerUI.CardCollection>)Get(viewer, "listOfCardsInChest");
				Assert.NotEmpty(cards);
				for (int i = 0; i < cards.Count; i++)
				{
					// currentCardIndex counts the cards shown so far, so it reads i + 1 once card
					// i is on screen.
					TapUntil(() => (int)Get(viewer, "currentCardIndex") == i + 1);
					string name = LocalisationManager.Instance.LookupString(cards[i].Card.FriendlyName);
					// The name label may be updated a few frames after the index changes, so the
					// check polls for up to 100.
					Assert.True(EngineLoop.RunUntil(() => ((TMPro.TextMeshProUGUI)Get(viewer, "cardNameLabel")).text == name, 100));
					Assert.NotNull(cards[i].AssociatedSprite);
				}
				TapUntil(() => (bool)Get(viewer, "isSummaryVisible"));
				TapUntil(() => !viewer.gameObject.activeSelf);
				// After the summary, further taps close the viewer, and the start screen must
				// clear its reward-screen flag before the next chest can open.
				Assert.False((bool)Get(startup, "isGachaRewardScreenOpen"));
			}
			Assert.Empty(profileManager.GetCards("chest"));
		}

		[Fact]
		public void ATapWhileTheChestIsBroughtInDrawsNoCardAheadOfTheFirst()
		{
			ProfileManager profileManager = LogIn();
			Account().Cards.Add(new MetaServer.Card { IID = "ready", FID = "chestSilver_0", LevelUpTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 1 });
			profileManager.RequestProfile(error => { });
			AwaitRequests();
			StartupUI startup = Home();
			var viewer = (ChestViewerUI)Get(startup, "chestViewerUI");

			startup.OpenRegularGacha(new MetaID("ready"), false);
			AwaitRequests();
			// This tap lands while the chest is still being brought in, before any card can be
			// drawn.
			EngineLoop.Tap();
			EngineLoop.RunFrames(45);
			// The index stays at 1 rather than 2, so the early tap did not draw a card ahead of
			// the first.
			Assert.Equal(1, (int)Get(viewer, "currentCardIndex"));
		}
	}
}
