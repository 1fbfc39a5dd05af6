/*
 * Exercises the Frontend menus against a logged-in server: screens opened by name, going back
 * along the screen history, the Escape key closing popups, going back or asking to quit, and the
 * start screen's inbox check timer. Each test logs in, then calls Frontend.Build with the screens
 * it needs. It then drives the UI through UIManager and its state handlers, running engine frames
 * so that queued changes take effect before it asserts.
 */
using System;
using System.Globalization;
using System.Linq;
using UI.Screens;
using UnityEngine;
using Xunit;
using Zeus.UI;

namespace Zeus.Tests.Menus
{
	/// <summary>
	/// xUnit runs classes in one collection one at a time, so tests sharing the engine never
	/// overlap.
	/// </summary>
	[Collection("Engine")]
	public class NavigationTests : MenuHarness
	{
		class QuitProbe : MonoBehaviour
		{
			public bool quit;

			/// <summary>
			/// Unity calls this when the application quits, letting a test see that going back from
			/// an empty history quits.
			/// </summary>
			void OnApplicationQuit()
			{
				quit = true;
			}
		}

		static Transform Child(Transform parent, string name)
		{
			// Looks only at direct children and gives null when none matches, which is how the
			// tests check that a screen was destroyed.
			return Enumerable.Range(0, parent.childCount).Select(parent.GetChild).FirstOrDefault(t => t.name == name);
		}

		[Fact]
		public void ScreensShowByNameBackReturnsAlongTheStackAndAnEmptyStackQuits()
		{
			LogIn();
			// Leaving a screen destroys it and going back rebuilds it from its prefab, which this build
			// has not got; GameplayUI is the one screen kept, so the way back runs through it.
			UIManager uiManager = Frontend.Build("NewStartupUI", "GameplayUI", "Store UI");
			Transform screens = uiManager.ScreenBase;
			Assert.Equal("NewStartupUI", uiManager.currentScreen);

			// The home screen's deck button opens the deck screen.
			StartupUI home = Build<StartupUI>();
			home.SetupScreen(uiManager.state);
			home.DeckButtonPressed();
			EngineLoop.RunFrame();
			Assert.Equal("Deck Selection UI", uiManager.currentScreen);

			uiManager.ShowNewScreen("GameplayUI");
			EngineLoop.RunFrame();
			((Action<string, UIManager.OnScreenLoaded>)uiManager.state.FetchHandler(UIState.EventKeys.NavigateToScreen))("Store UI", null);
			EngineLoop.RunFrame();
			Assert.Equal("Store UI", uiManager.currentScreen);
			Assert.Null(Child(screens, "NewStartupUI"));
			Assert.False(Child(screens, "GameplayUI").gameObject.activeSelf);
			// The path was NewStartupUI, then Deck Selection UI, then GameplayUI; the current
			// Store UI is not in the history, and null entries are filtered out.
			Assert.Equal(new[] { "NewStartupUI", "Deck Selection UI", "GameplayUI" }, uiManager.ScreenHistory.Where(s => s != null));

			bool loaded = false;
			((Action<UIManager.OnScreenLoaded>)uiManager.state.FetchHandler(UIState.EventKeys.NavigateBack))(screen => loaded = true);
			EngineLoop.RunFrame();
			Assert.True(loaded);
			Assert.Equal("GameplayUI", uiManager.currentScreen);
			Assert.True(Child(screens, "GameplayUI").gameObject.activeSelf);
			Assert.Null(Child(screens, "Store UI"));

			EngineLoop.Reset();
			LogIn();
			var probe = new GameObject("probe").AddComponent<QuitProbe>();
			uiManager = Frontend.Build("NewStartupUI");
			// A fresh Frontend has no history, so going back quits the application.
			uiManager.ShowPreviousScreen();
			EngineLoop.RunFrame();
			Assert.True(probe.quit);
		}

		[Fact]
		public void EscapeClosesTheOpenPopupElseGoesBackOneScreenAndOnTheStartScreenAsksToQuit()
		{
			LogIn();
			UIManager uiManager = Frontend.Build("NewStartupUI", "GameplayUI");
			uiManager.ShowNewScreen("GameplayUI");
			EngineLoop.RunFrame();
			GlobalMenuController.Instance.OpenOptions();
			Assert.NotNull(PopupManager.Instance.CurrentPopup);

			// The first Escape closes only the popup; the screen underneath stays as it was.
			EngineLoop.PressKey(KeyCode.Escape);
			EngineLoop.RunFrame();
			Assert.Null(PopupManager.Instance.CurrentPopup);
			Assert.Equal("GameplayUI", uiManager.currentScreen);

			// The start screen left was destroyed; going back rebuilds it from its prefab, a blank one here.
			EngineLoop.PressKey(KeyCode.Escape);
			EngineLoop.RunFrames(2);
			Assert.Equal("NewStartupUI", uiManager.currentScreen);
			// Unity names an instantiated prefab copy with the "(Clone)" suffix.
			Assert.True(Child(uiManager.ScreenBase, "NewStartupUI(Clone)").gameObject.activeSelf);
			Assert.False(Child(uiManager.ScreenBase, "GameplayUI").gameObject.activeSelf);

			EngineLoop.PressKey(KeyCode.Escape);
			EngineLoop.RunFrame();
			// With no history left, Escape raises a confirmation popup rather than quitting at
			// once.
			Assert.IsType<GenericPopup>(PopupManager.Instance.CurrentPopup);
		}

		[Fact]
		public void TheStartScreenChecksTheInboxOnceTheStoredMinuteHasPassedInAnyCulture()
		{
			LogIn();
			UIManager uiManager = Frontend.Build("NewStartupUI");
			var homeButton = Child(uiManager.Navbar.transform, "Home").GetComponent<UnityEngine.UI.Button>();
			// Frontend.Build adds Buttons with no Image, so the Home button is given one here.
			homeButton.image = homeButton.gameObject.AddComponent<UnityEngine.UI.Image>();
			CultureInfo culture = CultureInfo.CurrentCulture;
			// German formats dates differently from the invariant culture, so a culture-dependent
			// parse or write would fail here.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				// A check time stored as the screen stores it, long past.
				PlayerPrefsHelper.WriteString("last_mail_check_time", new DateTime(2020, 1, 25, 10, 0, 0).ToString(CultureInfo.InvariantCulture));
				// The first pass reads the long-past time and sends a check. It then stores a time
				// about a minute ahead, so the second pass sends none.
				foreach (bool checks in new[] { true, false })
				{
					StartupUI home = Build<StartupUI>();
					// Build wires no arrays, so the four dioramas are set by hand.
					Set(home, "Dioramas", Enumerable.Range(0, 4).Select(i => new GameObject("Diorama")).ToArray());
					home.SetupScreen(uiManager.state);
					home.StartScreen();
					Assert.Equal(checks, MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue() > 0);
					DateTime next = DateTime.Parse(PlayerPrefsHelper.ReadString("last_mail_check_time", ""), CultureInfo.InvariantCulture);
					Assert.InRange((next - DateTime.Now).TotalSeconds, 50, 61);
					// Draining the queue makes the next pass's count show only its own request.
					AwaitRequests();
				}
			}
			finally
			{
				// Restored so later tests run in the original culture.
				CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
