using System.Linq;
using UnityEngine;
using Xunit;

namespace Zeus.Tests.Menus
{
	[Collection("Engine")]
	public class PopupTests : MenuHarness
	{
		[Fact]
		public void ANameOutsideThreeToFourteenCharactersIsRefusedBeforeAnyRequestAndAGoodOneRenames()
		{
			ProfileManager profileManager = LogIn();
			string name = profileManager.GetName();
			var popup = Build<NameEntryPopup>();
			PopupManager.LaunchPopup(popup);
			EngineLoop.RunFrame();

			foreach (string refused in new[] { "ab", "abcdefghijklmno" })
			{
				popup.OnNameFieldChanged(refused);
				popup.OnAcceptButtonClick();
				Assert.Equal(0, MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue());
				Assert.True(popup.errorBox.activeSelf);
				popup.errorBox.SetActive(false);
			}
			Assert.Equal("abcdefghijklmn", popup.input.text);
			Assert.Equal(name, Account().Profile.Name);

			popup.OnNameFieldChanged("Abe");
			popup.OnAcceptButtonClick();
			AwaitRequests();

			Assert.Equal("Abe", Account().Profile.Name);
			Assert.Equal("Abe", profileManager.GetName());
			Assert.Null(PopupManager.Instance.CurrentPopup);
		}

		[Fact]
		public void NewsShowsTheChosenItemsImageAndHelpNotesTheVisitToSupport()
		{
			ProfileManager profileManager = LogIn();
			profileManager.RequestGlobalPost(error => { });
			profileManager.RequestPostBox(error => { });
			AwaitRequests();
			var news = Build<NewsPopup>();
			PopupManager.LaunchPopup(news);
			EngineLoop.RunFrame();
			news.OpenNewsItem(0);
			Assert.True(EngineLoop.RunUntil(() => news.MainImage.texture != null, 2000));

			var help = Build<HelpUIPopupController>();
			PlayerPrefs.SetString("ZenDeskLastUpdate", "");
			help.ZendeskButtonPressed();
			Assert.NotEqual("", PlayerPrefs.GetString("ZenDeskLastUpdate", ""));
		}

		[Fact]
		public void TheProfileShowsThePlayersDeckAndStatsAndTakesThePickedAvatar()
		{
			ProfileManager profileManager = LogIn();
			GameObject template = Build<global::UI.DeckCardController>().gameObject;
			var profile = Build<PlayerProfileUIController>("DeckLinks");
			profile.DeckLinks = Enumerable.Range(0, 8).Select(i => Build<EPS.PrefabLink>()).ToArray();
			foreach (EPS.PrefabLink link in profile.DeckLinks.Concat(new[] { profile.HeroCardLink, profile.FrontTowerLink, profile.RearTowerLink }))
			{
				Set(link, "prefab", template);
				link.transform.SetParent(profile.transform, false);
			}
			typeof(PlayerProfileUIController).GetMethod("LoadProfile", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
				.Invoke(profile, new object[] { true, null });
			PopupManager.LaunchPopup(profile);

			Assert.Equal(profileManager.GetName(), profile.PlayerName.text);
			global::UI.DeckCardController[] shown = profile.transform.GetComponentsInChildren<global::UI.DeckCardController>();
			Assert.Equal(new[] { profileManager.GetActiveHeroCard(), profileManager.GetActiveFrontTower(), profileManager.GetActiveRearTower() }
				.Concat(profileManager.GetActiveRegularCards()).Select(c => c.FID).OrderBy(f => f), shown.Select(c => c.cardReference.FID).OrderBy(f => f));
			Assert.Equal(profileManager.GetProfile().Stats.PlayerWinCount.ToString("G"), profile.Wins.text);

			profile.PickAvatar();
			var picker = Assert.IsType<AvatarSelectPopup>(PopupManager.Instance.CurrentPopup);
			Set(picker, "avatarPaths", new[] { "Avatars/Avatar1", "Avatars/Avatar7" });
			picker.OnAvatarSelected(1);
			picker.OnAcceptButtonClick();
			Assert.Equal("Avatars/Avatar7", profileManager.GetAvatarName());
			Assert.Same(profile, PopupManager.Instance.CurrentPopup);
		}
	}
}
