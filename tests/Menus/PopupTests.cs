/*
 * Tests for the name entry, news, help and player profile popups, each driven through its handlers
 * on a logged-in account.
 */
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
			NameEntryPopup popup = NameEntryPopup.Launch();
			PopupManager.LaunchPopup(popup);
			EngineLoop.RunFrame();

			// A 2-character and a 15-character name each fail the length check before any request
			// is queued. Hiding the error box after each attempt lets the next attempt prove that
			// the box was shown again.
			foreach (string refused in new[] { "ab", "abcdefghijklmno" })
			{
				popup.OnNameFieldChanged(refused);
				popup.OnAcceptButtonClick();
				Assert.Equal(0, MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue());
				Assert.True(popup.errorBox.activeSelf);
				popup.errorBox.SetActive(false);
			}
			// The field holds only the first 14 characters of the longer entry, and the account's
			// name is unchanged.
			Assert.Equal("abcdefghijklmn", popup.input.text);
			Assert.Equal(name, Account().Profile.Name);

			// Abe is 3 characters, the shortest name allowed; accepting it renames both the
			// account and the profile manager and closes the popup.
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
			// The post requests complete before the news popup exists; opening item 0 then has to
			// load its image within the RunUntil limit.
			profileManager.RequestGlobalPost(error => { });
			profileManager.RequestPostBox(error => { });
			AwaitRequests();
			var news = Build<NewsPopup>();
			PopupManager.LaunchPopup(news);
			EngineLoop.RunFrame();
			news.OpenNewsItem(0);
			Assert.True(EngineLoop.RunUntil(() => news.MainImage.texture != null, 2000));

			var help = Build<HelpUIPopupController>();
			// The preference is cleared first, so a non-empty value afterwards shows that the
			// support button wrote it.
			PlayerPrefs.SetString("ZenDeskLastUpdate", "");
			help.ZendeskButtonPressed();
			Assert.NotEqual("", PlayerPrefs.GetString("ZenDeskLastUpdate", ""));
		}

		[Fact]
		public void TheProfileOpensFromTheGlobalMenuWithThePlayersDeckAndStatsAndTakesThePickedAvatar()
		{
			ProfileManager profileManager = LogIn();
			Frontend.Build("NewStartupUI");
			// The prefab's eight deck slots: a placeholder can't know how many its array holds.
			var prefab = Resources.Load<PlayerProfileUIController>("UIScreensTemp/Popup/PlayerProfilePopup");
			prefab.DeckLinks = Enumerable.Range(0, 8).Select(i => new GameObject("Slot").AddComponent<EPS.PrefabLink>()).ToArray();
			foreach (EPS.PrefabLink link in prefab.DeckLinks)
			{
				link.transform.SetParent(prefab.transform, false);
			}
			GlobalMenuController.Instance.OpenProfile();
			var profile = Assert.IsType<PlayerProfileUIController>(PopupManager.Instance.CurrentPopup);

			Assert.Equal(profileManager.GetName(), profile.PlayerName.text);
			global::UI.DeckCardController[] shown = profile.transform.GetComponentsInChildren<global::UI.DeckCardController>();
			// The profile shows the hero, front tower, rear tower and regular cards; both sides
			// are sorted, so only which cards appear is checked.
			Assert.Equal(new[] { profileManager.GetActiveHeroCard(), profileManager.GetActiveFrontTower(), profileManager.GetActiveRearTower() }
				.Concat(profileManager.GetActiveRegularCards()).Select(c => c.FID).OrderBy(f => f), shown.Select(c => c.cardReference.FID).OrderBy(f => f));
			Assert.Equal(profileManager.GetProfile().Stats.PlayerWinCount.ToString("G"), profile.Wins.text);

			profile.PickAvatar();
			var picker = Assert.IsType<AvatarSelectPopup>(PopupManager.Instance.CurrentPopup);
			// With two avatar paths set, selecting index 1 picks Avatars/Avatar7, and accepting
			// returns to the profile popup.
			Set(picker, "avatarPaths", new[] { "Avatars/Avatar1", "Avatars/Avatar7" });
			picker.OnAvatarSelected(1);
			picker.OnAcceptButtonClick();
			Assert.Equal("Avatars/Avatar7", profileManager.GetAvatarName());
			Assert.Same(profile, PopupManager.Instance.CurrentPopup);
		}
	}
}
