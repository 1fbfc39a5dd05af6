using UnityEngine;
using UnityEngine.UI;
using Data;
using Zenrilin.UI;
using Zeus.UI;

namespace Zeus.Tests.Menus
{
	static class Frontend
	{
		/// <summary>
		/// The Frontend scene's UIManager with its navbar and the named screens under its screen root: a
		/// screen the test has built under that name as it is, else a blank object.
		/// </summary>
		internal static UIManager Build(params string[] screens)
		{
			UIManager uiManager = MenuHarness.Build<UIManager>("Navbar", "DebugMenu");
			var navbarObject = new GameObject("Navbar");
			navbarObject.SetActive(false);
			navbarObject.AddComponent<RectTransform>();
			navbarObject.AddComponent<CanvasGroup>();
			foreach (string item in new[] { "Home", "Deck", "Shop" })
			{
				new GameObject(item).AddComponent<Button>().transform.SetParent(navbarObject.transform, false);
			}
			NavbarController navbar = navbarObject.AddComponent<NavbarController>();
			navbar.uiManager = uiManager;
			navbar.DeckNewIcon = new GameObject("DeckNewIcon");
			navbar.DeckUpgradeIcon = new GameObject("DeckUpgradeIcon");
			new GameObject("Count").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(navbar.DeckUpgradeIcon.transform, false);
			navbarObject.SetActive(true);
			uiManager.Navbar = navbar;
			MenuHarness.Build<GlobalMenuController>("uiManager").uiManager = uiManager;
			foreach (string screen in screens)
			{
				(GameObject.Find(screen) ?? new GameObject(screen)).transform.SetParent(uiManager.ScreenBase, false);
			}
			var gameData = DataStore.Instance.GameData;
			uiManager.Setup(gameData.AllCards, gameData.AllMaps, 0, gameData.AllGameConfigs, 0);
			EngineLoop.RunFrame();
			return uiManager;
		}
	}
}
