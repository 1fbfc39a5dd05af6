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
	}
}
