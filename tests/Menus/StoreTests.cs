/*
 * Tests the store screen: its category list, a purchase paid in an in-game currency, the Coming
 * Soon answer for a real-money pack, and the black market offers of the day.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Zeus.UI;

namespace Zeus.Tests.Menus
{
	[Collection("Engine")]
	public class StoreTests : MenuHarness
	{
		[Fact]
		public void TheStoreShowsTheActiveCategoriesBuysForMetaCurrencyAndAnswersComingSoonForRealMoney()
		{
			ProfileManager profileManager = LogIn();
			var state = new UIState();
			int refreshes = 0;
			state.AddHandler(UIState.EventKeys.UpdateNavbar, new Action<string>(item => { }));
			// Counts UpdateBackendData events, so the test can check that one purchase raises
			// exactly one refresh.
			state.AddHandler(UIState.EventKeys.UpdateBackendData, new Action(() => refreshes++));
			StoreUI store = Build<StoreUI>();
			store.SetupScreen(state);
			store.StartScreen();
			EngineLoop.RunFrame();

			CategoryRenderer[] categories = ((Transform)Get(store, "StoreRoot")).GetComponentsInChildren<CategoryRenderer>();
			Assert.Equal(StoreContentManager.Instance.GetActiveCategories().Select(c => c.CategoryName), categories.Select(c => c.Title.text));
			// Returns the renderer of the first item in the category whose title matches.
			Func<string, ItemRenderer> item = category => categories.First(c => c.Title.text == category).items[0].GetComponent<ItemRenderer>();

			item("Gold").ItemPurchased();
			AwaitRequests();
			Assert.Equal(600, profileManager.Gold());
			Assert.Equal(40, profileManager.Gems());
			Assert.Equal(1, refreshes);

			// The real-money pack opens a Coming Soon popup and queues nothing, so the gem count
			// stays at 40.
			item("Gem Packs").ItemPurchased();
			var comingSoon = Assert.IsType<GenericPopup>(PopupManager.Instance.CurrentPopup);
			Assert.Equal("Coming Soon", ((TMPro.TextMeshProUGUI)Get(comingSoon, "titleText")).text);
			Assert.Equal(0, MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue());
			Assert.Equal(40, profileManager.Gems());

			// The black market shows the three offers of the day once the server has named them, one
			// after another; buying one adds its cards.
			AwaitRequests();
			// The pending requests and forty frames give the server's offers time to arrive and
			// fill the rows.
			EngineLoop.RunFrames(40);
			Transform[] offers = categories.First(c => c.Title.text == "Black Market").items.ToArray();
			Assert.Equal(new[] { "Common card 100 x10", "Rare card 300 x3", "Epic card 40 x1" }, offers.Select(o => o.GetComponent<ItemRenderer>())
				.Select(o => o.Title.text + " " + o.Cost.text + " " + o.Quantity.text.Replace("<size=26>x</size>", "x")));
			Assert.All(offers, o => Assert.True(o.GetComponent<ItemRenderer>().Title.gameObject.activeInHierarchy));
			// BlackMarketRare holds an FID and a count separated by a colon. Buying the rare offer
			// for 300 gold takes gold from 600 to 300 and adds that count to the VS total already
			// held for that FID.
			string[] ofTheDay = Data.DataStore.Instance.BlackMarketRare.Split(':');
			int held = profileManager.Cards("creep").Where(c => c.FID == ofTheDay[0]).Sum(c => (int)c.VS);
			offers[1].GetComponent<ItemRenderer>().ItemPurchased();
			AwaitRequests();
			Assert.Equal(300, profileManager.Gold());
			Assert.Equal(held + int.Parse(ofTheDay[1]), profileManager.Cards("creep").Where(c => c.FID == ofTheDay[0]).Sum(c => (int)c.VS));
		}
	}
}
