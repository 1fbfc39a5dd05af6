/*
 * Handles navigation between UI screens, which are GameObjects keyed by name. Screens are found
 * among ScreenBase's children at setup or else loaded from Resources. ShowNewScreen pushes the
 * current screen onto a back stack and ShowPreviousScreen pops it. Both go through LoadScreen into
 * the SwapScreen coroutine, which stops the old screen, waits for it to exit, destroys it unless
 * it is GameplayUI, and starts the new one. While a swap is in progress, a loadingScreen flag
 * drops further navigation requests. Setup must run first, because it registers the navigation
 * handlers on the shared UIState that screens call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;

using UnityEngine;
using Zeus.Simulation;
using Zenrilin.UI;

namespace Zeus.UI
{
    public class UIManager : MonoBehaviour
    {
        /// <summary>
        /// Screens by name. Any screen other than GameplayUI is removed from here when it is
        /// swapped out, so it is reloaded from Resources the next time it is shown.
        /// </summary>
        private readonly Dictionary<string, GameObject> screenLookup = new Dictionary<string, GameObject>();
        /// <summary>
        /// Names to return to on back navigation, most recent on top.
        /// </summary>
        private readonly Stack<string> screenStack = new Stack<string>();
        public const int MaxScreenHistory = 10;
        /// <summary>
        /// Rolling record of the last MaxScreenHistory screens that were left, oldest dropped
        /// first. The first entry is null, because no screen is current before the startup screen.
        /// </summary>
        public readonly Queue<string> ScreenHistory = new Queue<string>(MaxScreenHistory);

        public DebugUI debugUI;

        /// <summary>
        /// Handed to each ScreenBase through SetupScreen the first time that screen starts without
        /// a state.
        /// </summary>
        public UIState state = new UIState();
        public string currentScreen { get; private set; }

        public Transform UIRoot;
        public Transform ScreenBase;
        public NavbarController Navbar;

        public DebugMenuController DebugMenu;

        public bool enableBackButton = true;

        private bool debugEnabled;

        public void Setup(IEnumerable<CardData> allCards,
            List<MapData> allMaps, int activeMap,
            List<GameData> configDataList, int activeConfig)
        {
            ProfileManager.Instance.ProfileUpdated += OnProfileUpdated;

            Navbar.Setup();

            state.AddHandler(UIState.EventKeys.NavigateToScreen, new Action<string, OnScreenLoaded> (ShowNewScreen));
            state.AddHandler(UIState.EventKeys.NavigateBack, new Action<OnScreenLoaded>(ShowPreviousScreen));
            state.AddHandler(UIState.EventKeys.UpdateNavbar, new Action<string>(UpdateNavbar));

            // ToDictionary throws if two cards share an Id.
            state.CardLookupTable = allCards.ToDictionary(c => c.Id);
            state.AvailableMaps = allMaps;
            state.ActiveMap = activeMap;
            state.AvailableConfigs = configDataList;
            state.ActiveConfig = activeConfig;


            if (DebugMenu != null)
                DebugMenu.gameObject.SetActive(false);

            // Screens already placed in the scene are registered under their GameObject names and
            // hidden; a repeated name makes Add throw.
            for (int i = 0; i < ScreenBase.childCount; ++i)
            {
                var screen = ScreenBase.GetChild(i).gameObject;
                screenLookup.Add(screen.name, screen);
                screen.SetActive(false);
            }

            // currentScreen is still null here, so nothing is pushed and the startup screen has no
            // back entry.
            ShowNewScreen("NewStartupUI");

            //init audio music
            Fabric.EventManager.Instance.PostEvent("mus_menu");
            Fabric.EventManager.Instance.PostEvent("amb_village", Fabric.EventAction.PlaySound);

            // Stops any post-game music still playing on return to the menu.
            Fabric.EventManager.Instance.PostEvent("mus_postgame_victory", Fabric.EventAction.StopSound); 
            Fabric.EventManager.Instance.PostEvent("mus_postgame_lose", Fabric.EventAction.StopSound);
            Fabric.EventManager.Instance.PostEvent("mus_postgame_draw", Fabric.EventAction.StopSound);

            if (!EPS.EPSBuildSettings.FinalBuild)
                ShowDebugUI();
        }

        void Update()
        {
            // Escape first dismisses an open popup. On the startup screen it asks whether to quit;
            // anywhere else it goes back one screen.
            if (enableBackButton && Input.GetKeyUp(KeyCode.Escape))
            {
                if (PopupManager.Instance.CurrentPopup != null)
                {
                    PopupManager.Instance.OverlayTapped();
                }
                else if (currentScreen == "NewStartupUI")
                {
                    var quitPopup =
                        GenericPopup.LaunchTwoButtonPopup(
                            LocalisationManager.Instance.LookupString("home.popup.quitTitle"),
                            LocalisationManager.Instance.LookupString("home.popup.quitBody"),
                            LocalisationManager.Instance.LookupString("common.okay"),
                            LocalisationManager.Instance.LookupString("matchmaking.cancel"))
                            .SetPrimaryButtonAction(Application.Quit);

                    quitPopup.CanExitWithNoResponse = true;

                    PopupManager.LaunchPopup(quitPopup);
                }
                else
                {
                    ShowPreviousScreen();
                }
            }
        }

        private void OnProfileUpdated(Profile obj)
        {
            foreach (var screen in screenLookup)
            {
                if (screen.Value != null)
                {
                    ScreenBase b = screen.Value.GetComponent<ScreenBase>();

                    if (b != null)
                    {
                        b.RequestProfileUpdate(obj);
                    }
                }
            }
        }

        void UpdateNavbar(string screen)
        {
            Navbar.SetNavItem(screen);
        }

        public void ShowDebugUI()
        {
			debugEnabled = !EPS.EPSBuildSettings.AnalyticsProduction;
            debugUI.gameObject.SetActive(debugEnabled);
        }

        private bool loadingScreen;

        public delegate void OnScreenLoaded(ScreenBase screenBase);

        public void ShowNewScreen(string screenName, OnScreenLoaded onScrLoaded = null)
        {
            // Requests for the current screen, or made while a swap runs, are ignored, and their
            // callback is never invoked.
            if (screenName == currentScreen)
                return;
            if (loadingScreen)
                return;

            loadingScreen = true;

            // Trims the queue before Enqueue so it holds at most 10 entries afterwards.
            while (ScreenHistory.Count >= MaxScreenHistory)
            {
                ScreenHistory.Dequeue();
            }

            ScreenHistory.Enqueue(currentScreen);
            // Null is never pushed, so going back from the first screen finds an empty stack.
            if (currentScreen != null)
                screenStack.Push(currentScreen);

            LoadScreen(screenName, screen =>
            {
                loadingScreen = false;
                if (onScrLoaded != null)
                    onScrLoaded(screen);
            });
        }

        [PublicAPI]
        public void ShowPreviousScreen(OnScreenLoaded del = null)
        {
            if (loadingScreen)
                return;

            loadingScreen = true;

            // With no screen to return to, back navigation quits the application.
            if (screenStack.Count == 0)
            {
                Application.Quit();
                return;
            }

            // The popped name is not pushed again, so repeated back presses walk down the stack.
            string lastScreen = screenStack.Pop();

            LoadScreen(lastScreen, screen =>
            {
                loadingScreen = false;
                if (del != null)
                    del(screen);
            });
        }

        private void LoadScreen(string screenName, OnScreenLoaded del)
        {
            // Already known screens pass a null prefab, because SwapScreen looks them up itself.
            if (screenLookup.ContainsKey(screenName))
                StartCoroutine(SwapScreen(null, screenName, del));
            else
                StartCoroutine(SwapScreen(Resources.Load<GameObject>("UIScreensTemp/" + screenName), screenName, del));
        }

        public void OpenDebugMenu()
        {
            DebugMenu.OpenDebugMenu();
        }

        private IEnumerator SwapScreen(GameObject screenBase, string screenName, OnScreenLoaded del)
        {
            GameObject screen = null;
            if (screenLookup.ContainsKey(screenName))
            {
                screen = screenLookup[screenName];
            }

            // The old screen exits first: a ScreenBase is stopped and polled at each frame end
            // until ReadyToExit, while a plain object is just hidden.
            if (!string.IsNullOrEmpty(currentScreen) && screenLookup[currentScreen] != null)
            {
                var current = screenLookup[currentScreen];

                var currentBase = current.GetComponent<ScreenBase>();

                if (currentBase)
                {
                    currentBase.StopScreen();
                    while (!currentBase.ReadyToExit)
                        yield return new WaitForEndOfFrame();
                }
                else
                {
                    current.SetActive(false);
                }

                // GameplayUI stays instantiated and registered for reuse; other screens are
                // unregistered and destroyed.
                if (currentScreen != "GameplayUI")
                {
                    screenLookup.Remove(currentScreen);
                    Destroy(current);
                }
            }

            // A screen not in the lookup is instantiated from the loaded prefab, parented under
            // ScreenBase and registered by name.
            if (screen == null)
            {
                screen = Instantiate(screenBase);
                screen.transform.SetParent(ScreenBase, false);
                screenLookup.Add(screenName, screen);
            }

            var baseScreen = screen.GetComponent<ScreenBase>();
            if (baseScreen)
            {
                // SetupScreen runs only while the screen's state is null, so a reused GameplayUI
                // is started without being set up again.
                if (baseScreen.state == null)
                    baseScreen.SetupScreen(state);

                baseScreen.StartScreen();
            }
            else
            {
                screen.SetActive(true);
            }

            // Set only after the old screen has exited. The callback then clears loadingScreen,
            // which lets navigation resume.
            currentScreen = screenName;

            if (del != null)
                del(baseScreen);
        }
    }
}
