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
			state.AddHandler(UIState.EventKeys.UpdateBackendData, new Action(() => refreshes++));
			StoreUI store = Build<StoreUI>();
			store.SetupScreen(state);
			store.StartScreen();
			EngineLoop.RunFrame();

			CategoryRenderer[] categories = ((Transform)Get(store, "StoreRoot")).GetComponentsInChildren<CategoryRenderer>();
			Assert.Equal(StoreContentManager.Instance.GetActiveCategories().Select(c => c.CategoryName), categories.Select(c => c.Title.text));
			Func<string, ItemRenderer> item = category => categories.First(c => c.Title.text == category).items[0].GetComponent<ItemRenderer>();

			item("Gold").ItemPurchased();
			AwaitRequests();
			Assert.Equal(600, profileManager.Gold());
			Assert.Equal(40, profileManager.Gems());
			Assert.Equal(1, refreshes);

			item("Gem Packs").ItemPurchased();
			var comingSoon = Assert.IsType<GenericPopup>(PopupManager.Instance.CurrentPopup);
			Assert.Equal("Coming Soon", ((TMPro.TextMeshProUGUI)Get(comingSoon, "titleText")).text);
			Assert.Equal(0, MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue());
			Assert.Equal(40, profileManager.Gems());
		}
	}
}
