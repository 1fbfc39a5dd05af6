/*
 * Drives the home screen: setup restores the saved server choice, resets the error and waiting UI,
 * and applies tutorial flags, while each start picks a faction diorama, may fetch mail, sells
 * arena reward cards and refreshes the chests. The chest slots are rebuilt from profile cards by
 * SetupChests, which UpdateBackendControlledData calls; most server callbacks end with that call.
 * Opening a chest goes through a server request or a popup, after which DisplayGatcha turns reward
 * strings into card collections. BringInGacha then hides the carousel, bottom options and diorama
 * while the chest viewer plays, and DismissGacha undoes that when the viewer reports completion.
 * isGachaRewardScreenOpen allows one reward screen at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Data;
using DG.Tweening;
using JetBrains.Annotations;
using log4net;
using Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zeus.UI;

namespace UI.Screens
{
    [RequireComponent(typeof(CanvasGroup))]
    public class StartupUI : ScreenBase
    {
        /// <summary>
        /// Static, so it outlives this component. It holds a hidden template instance of the
        /// current faction's diorama, and each StartScreen clones it under dioramaAttachPoint
        /// instead of loading the prefab again. activeDioramaIndex records which faction the
        /// template belongs to.
        /// </summary>
        private static GameObject activeDiorama;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(StartupUI));

		#region Chests
		[Header("Chests")]
		public FreeChestController FreeChest;
		public KeyedChestController CastleChest;
		public RegularChestController[] RegularChests;
#pragma warning disable 649
		/// <summary>
		/// Anchored Y that BringInGacha slides the bottom options to while the reward screen is
		/// open.
		/// </summary>
		[SerializeField] private float bottomOptionsOffscreenPosY = -350;
#pragma warning restore 649
		[SerializeField] private float transitionTime = 0.4f;
		/// <summary>
		/// Seconds added to a regular chest's server unlock time before it is shown, so with the
		/// default of 1 a chest due at 12:00:00 displays 12:00:01.
		/// </summary>
		[SerializeField] private float gatchaPopupCloseTimeSec = 1f;
        #endregion

        #region Arena

        [Space(10), Header("Arena")]
        public Transform ArenaOptionsParent;

        #endregion

        #region Popup Functionality

        [Space(10), Header("Popup Functionality")]
        public GameObject GameWaitingOverlay;
        [FormerlySerializedAs("errorText")]
        public Text ErrorText;

        #endregion

        #region Gacha Animation Setup

        [Space(10), Header("Gacha Animation Setup")]
        [SerializeField] private CanvasGroup carouselCanvasGroup;
        [SerializeField] private RectTransform bottomOptions;
        /// <summary>
        /// Anchored Y that DismissGacha slides the bottom options back to.
        /// </summary>
        [SerializeField] private float bottomOptionsOnscreenPosY;
        [SerializeField] private ChestViewerUI chestViewerUI;
        /// <summary>
        /// Set while a free chest pull is in flight so repeated taps on the free chest send only
        /// one request; the request callback clears it.
        /// </summary>
        private bool openingChest = false;
        #endregion

        #region Tutorial

        [Space(10), Header("Tutorial")]
		[SerializeField] Button BattleButton;
		/// <summary>
		/// Objects hidden while the tutorial's HideFrontEndUI flag is set; null entries are
		/// skipped.
		/// </summary>
		[SerializeField] GameObject[] HiddenInTutorial;
		/// <summary>
		/// Buttons made non-interactable under the same HideFrontEndUI flag; null entries are
		/// skipped.
		/// </summary>
		[SerializeField] Button[] DisabledInTutorial;

		#endregion

		#region A waste

		[Space(10), Header("")]
		[SerializeField] private GameObject dioramaAttachPoint;
		/// <summary>
		/// Diorama prefabs indexed by the faction index worked out in StartScreen (0 to 3), with
		/// index 0 used whenever the faction is not recognised.
		/// </summary>
		[SerializeField] private GameObject[] Dioramas;
		[SerializeField] private NewsButtonController newsButton;

        #endregion

        private bool isMatchmaking;
        private CanvasGroup interactionGroup;
        /// <summary>
        /// Set by DisplayGatcha and cleared only by DismissGacha, so a second reward screen cannot
        /// open over the first.
        /// </summary>
        private bool isGachaRewardScreenOpen;

        /// <summary>
        /// The base call must come first because ResetState reads state.CurrentState through
        /// SetInteractability. interactionGroup must be assigned before ResetState as well, since
        /// the Startup branch writes to it.
        /// </summary>
        public override void SetupScreen([NotNull] UIState uiState)
        {
            base.SetupScreen(uiState);

            interactionGroup = GetComponent<CanvasGroup>();

            //Load the correct address for this screen, truly just to get the Matchmaking one right tbh
            int index = PlayerPrefs.GetInt("SelectedIP", DebugMenuController.IndexForAddress("Matchmaking"));
            OnServerSelected(index);

            ResetState();

            // Only the first child stays active, and every other child starts hidden.
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetActive(i == 0);
            }

			// Subscribing and then applying the current flags at once makes the buttons match the
			// tutorial state before any change signal arrives.
			if (TutorialController.Instance != null)
			{
				TutorialController.Instance.OnFlagsChangeSignal += OnTutorialFlagsChange;
				OnTutorialFlagsChange(TutorialController.Instance.GetFlags());

			}
		}

		/// <summary>
		/// Each flag is tested bitwise. For example, flags containing HideFrontEndUI hide every
		/// HiddenInTutorial object and disable every DisabledInTutorial button, and flags without
		/// it reverse both. DeactivateBattleButton affects only BattleButton.
		/// </summary>
		void OnTutorialFlagsChange(TutorialController.StateFlags flags)
		{
			if (BattleButton != null )
			{
				bool should_disable = (flags & TutorialController.StateFlags.DeactivateBattleButton) == TutorialController.StateFlags.DeactivateBattleButton;
				BattleButton.interactable = !should_disable;
			}

			bool deactivate_clutter = (flags & TutorialController.StateFlags.HideFrontEndUI) == TutorialController.StateFlags.HideFrontEndUI;

			foreach(GameObject go in HiddenInTutorial)
			{
				if ( go != null)
					go.SetActive(!deactivate_clutter);
			}


			foreach (Button b in DisabledInTutorial)
			{
				if (b != null)
					b.interactable = !deactivate_clutter;
			}

		}

		public override void RequestProfileUpdate(Profile p)
        {
            UpdateBackendControlledData();
        }

        /// <summary>
        /// Returns without doing anything until SetupScreen has supplied state. Otherwise it runs
        /// the UpdateBackendData handler if one is registered and then rebuilds all chest slots
        /// from the current profile.
        /// </summary>
        public void UpdateBackendControlledData()
        {
            if (state == null) return;

            // The as-cast yields null when no handler is registered or it is not a plain Action,
            // and in that case the call is skipped.
            Action updateBackendData = state.FetchHandler(UIState.EventKeys.UpdateBackendData) as Action;

            //maybe some popup or notification?
            if (updateBackendData != null)
            {
                updateBackendData();
            }

            SetupChests();
        }

        public void SetWaitingForGameVisibility(bool isVisible)
        {
            GameWaitingOverlay.SetActive(isVisible);
        }

        #region Chests

        /// <summary>
        /// Fit information we have into the chests
        /// </summary>
        private void SetupChests()
        {
			// Free and keyed chests are refreshed only when the tutorial is complete or the
			// HideFrontEndUI flag is off; regular chests below are refreshed in every case.
			// Short-circuiting means TutorialController.Instance is only dereferenced while the
			// tutorial is incomplete.
			if (!TutorialController.TutorialNotComplete(ProfileManager.Instance.GetProfile()) || !TutorialController.Instance.CheckFlags(TutorialController.StateFlags.HideFrontEndUI))
			{
				var serverNow = ProfileManager.Instance.GetServerTime();

				// Every misc card with this FID counts as one free chest, and having none hides
				// the free chest and marks it Empty.
				List<MetaCard> freeChests = ProfileManager.Instance.Cards("misc")
															.Where(c => c.FID == "miscFreeGacha_0")
															.ToList();
				bool hasFreeChests = freeChests.Count != 0;
				FreeChest.State = hasFreeChests ? ChestController.ChestState.Unlocked : ChestController.ChestState.Empty;
				FreeChest.gameObject.SetActive(hasFreeChests);
				if (hasFreeChests)
				{
					// the UnlockTime is actually when the "locked" chest transitions to unlocked. -1
					// is a magic number to communicate "an already unlocked"
					if (freeChests.Any(c => c.LevelUpTime == null))
					{
						FreeChest.UnlockTime = DateTime.Now.AddYears(-1);
					}
					else
					{
						// All free chests have a time here, so the earliest one is used. With
						// times 10:00 and 12:00, UnlockTime becomes 10:00 and UnlockTime2 becomes
						// 12:00.
						FreeChest.UnlockTime = freeChests.Min(c => c.LevelUpTime.Time());
					}

					// the UnlockTime2 this define when another chest will unlock. -1 is again a magic
					// number, but meaning "there will not be another chest unlocking"
					if (freeChests.TrueForAll(c => c.LevelUpTime == null))
					{
						FreeChest.UnlockTime2 = DateTime.Now.AddYears(-1);
					}
					else
					{
						// Only chests that have a time are considered. With one chest lacking a
						// time and one due at 12:00, UnlockTime is a year back and UnlockTime2 is
						// 12:00.
						FreeChest.UnlockTime2 = freeChests
						.Where(c => c.LevelUpTime != null)
						.Max(c => c.LevelUpTime.Time());
					}

					FreeChest.UpdateView();
					// Removing before adding keeps exactly one subscription no matter how often
					// SetupChests runs.
					FreeChest.OnOpen -= OpenFreeGacha;
					FreeChest.OnOpen += OpenFreeGacha;
				}

				// Setting up the Castle/Keyed Chest. Logic is basically the same, but the card
				// definition loading to get the required time is dodgy
				MetaCard keyedChest = ProfileManager.Instance.CardByFriendlyID("misc", "miscKeyedGacha_0");


				// The key-count branch applies when the keyed card is missing, has no level-up
				// time, or its time is at or before server time; otherwise the chest is still
				// cooling down.
				if (keyedChest == null || keyedChest.LevelUpTime == null || keyedChest.LevelUpTime.Time() <= serverNow)
				{
					int currentKeys = ProfileManager.Instance.Commodity("commodityKey");
					// 10 is the fallback when the definition's levelUpCost is empty.
					int reqKeys = 10;
					var miscKeyedChestCardDef = CardDefinitionManager.Instance.CardDefinition("miscKeyedGacha_0");
					string[] levelUpTimeAndKeySplit = miscKeyedChestCardDef.levelUpCost;
					if (levelUpTimeAndKeySplit.Length >= 1)
					{
						// The number after the first colon of the first cost entry is used, so an
						// entry such as "x:15" requires 15 keys. A missing colon or a non-numeric
						// value throws.
						reqKeys = int.Parse(levelUpTimeAndKeySplit[0].Split(new[] { ':' })[1]);
					}

					// With 12 keys against 10 required the chest becomes Locked, and with 7 it
					// becomes Unlocking. Both cases record both counts for the view.
					if (currentKeys >= reqKeys)
					{
						CastleChest.State = ChestController.ChestState.Locked;
						CastleChest.QtyObtained = currentKeys;
						CastleChest.QtyRequired = reqKeys;
					}
					else
					{
						CastleChest.State = ChestController.ChestState.Unlocking;
						CastleChest.QtyObtained = currentKeys;
						CastleChest.QtyRequired = reqKeys;
					}
				}
				else
				{
					// While cooling down, the chest shows as Locked and counts toward the server's
					// level-up time.
					CastleChest.State = ChestController.ChestState.Locked;
					CastleChest.UnlockTime = keyedChest.LevelUpTime.Time();
				}
				CastleChest.OnOpen -= OpenKeyedGacha;
				CastleChest.OnOpen += OpenKeyedGacha;
				CastleChest.UpdateView();
			}
            // Setting up the requeste regular chests. This one is the simplest piece of code
            List<MetaCard> chests = ProfileManager.Instance.GetCards("chest");
            for (int j = 0; j < RegularChests.Length; j++)
            {
                if (chests.Count > j)
                {
                    MetaCard thisChest = chests[j];
                    RegularChests[j].Chest = thisChest;

					// A definition without a levelUpID needs no unlock step, so the chest is
					// immediately openable.
					if (string.IsNullOrEmpty(CardDefinitionManager.Instance.CardDefinition(thisChest.FID).levelUpID))
                    {
                        RegularChests[j].State = ChestController.ChestState.Unlocked;
                    }
                    else
                    {
                        // A level-up time means an unlock is already running on the server;
                        // without one the chest is still waiting to start.
                        if (thisChest.LevelUpTime != null)
                        {
                            RegularChests[j].State = ChestController.ChestState.Unlocking;
                            RegularChests[j].UnlockTime = thisChest.LevelUpTime.Time().AddSeconds(gatchaPopupCloseTimeSec);
                        }
                        else
                        {
                            RegularChests[j].State = ChestController.ChestState.Locked;
                            // The typed definition supplies levelUpTime in seconds, so a value of
                            // 3600 becomes an UnlockDuration of one hour.
                            ChestCardDefinition cardDef = CardDefinitionManager.Instance.CardDefinition<ChestCardDefinition>(thisChest.FID);
                            // The definition's duration is in whole seconds.
                            RegularChests[j].UnlockDuration = new TimeSpan(0,0,cardDef.levelUpTime);
                        }
                        RegularChests[j].UpdateView();
                        // True only when no chest card has a level-up time, so a new unlock is
                        // offered only while none is running.
                        RegularChests[j].CanUnlock = chests.All(c => c.LevelUpTime == null);
                    }
                }
                else
                {
                    RegularChests[j].State = ChestController.ChestState.Empty;
                    RegularChests[j].UpdateView();
                }

                RegularChests[j].OnChestOpen -= OpenRegularGacha;
                RegularChests[j].OnChestOpen += OpenRegularGacha;

                RegularChests[j].OnChestUnlock -= UnlockRegularGacha;
                RegularChests[j].OnChestUnlock += UnlockRegularGacha;
                // UpdateView runs for every slot after the handlers are attached, including slots
                // already updated above.
                RegularChests[j].UpdateView();
            }
		}

        #endregion

        /// <summary>
        /// Runs each time the screen is shown. It updates the navbar, shows the faction diorama,
        /// starts the throttled mail fetch and the reward sale, and then refreshes the chests
        /// straight away without waiting for either request.
        /// </summary>
        public override void StartScreen()
        {
            base.StartScreen();

            ResetState();

            // A direct cast, unlike the as-casts elsewhere, so a missing or mistyped UpdateNavbar
            // handler ends StartScreen with an exception.
            var navbar = (Action<string>)state.FetchHandler(UIState.EventKeys.UpdateNavbar);
            navbar("Home");

            // Calculate the currently desired diarama to show
            var playerCharCard = ProfileManager.Instance.CardByFriendlyID("player", "playerCharacter_1");
            // The faction comes from the text before the first underscore of the active hero's
            // FID, so "heroOrk_3" gives "heroOrk" and index 2. A missing player card, no assigned
            // IDs, or an unknown faction keeps index 0.
            var hero_racial_index = 0;
            if (playerCharCard != null && playerCharCard.AssignedIIDs != null)
            {
                var activeHeroFid = ProfileManager.Instance.GetActiveHeroCard().FID;
                var factionName = activeHeroFid.Split('_')[0];
                switch (factionName)
                {
                    case "heroCryptLord":
                        hero_racial_index = 0;
                        break;
                    case "heroFireElf":
                        hero_racial_index = 1;
                        break;
                    case "heroOrk":
                        hero_racial_index = 2;
                        break;
                    case "heroHighcrest":
                        hero_racial_index = 3;
                        break;
                }
            }

            // Boot new diorama instance only if we have to
            if ( hero_racial_index != activeDioramaIndex || activeDiorama == null)
            {
                activeDiorama = Instantiate(Dioramas[hero_racial_index]);
                activeDiorama.SetActive(false);

                Debug.Log("Creating Diorama from Disk");
                activeDioramaIndex = hero_racial_index;
            }

            // Then clone from that instance
            GameObject diorama = Instantiate(activeDiorama, this.dioramaAttachPoint.transform, false);
            diorama.SetActive(true);

            //We could check for "No new messages" compared to the last time we checked given that it requires us
            //to request the entire post box. Instead do one we check (on login) set an internal state that locally disables while true
            bool inboxCheckAllowed = true;
            // No stored time means the inbox is checked. A stored time at or before now also allows
            // the check and moves the stored time to one minute from now. A stored time later than
            // now skips the check.
            string lastCheckTimeString = PlayerPrefsHelper.ReadString("last_mail_check_time", string.Empty);
            if (!string.IsNullOrEmpty(lastCheckTimeString))
            {
                // Parsed with the invariant culture to match the format used when the time is
                // written below.
                DateTime lastCheckTime = DateTime.Parse(lastCheckTimeString, CultureInfo.InvariantCulture);
                if ( lastCheckTime <= DateTime.Now)
                {
                    //Add a minute just to be safe
                    PlayerPrefsHelper.WriteString("last_mail_check_time",
                        DateTime.Now.AddSeconds(60).ToString(CultureInfo.InvariantCulture));
                    PlayerPrefs.Save();
                }
                else
                {
                    inboxCheckAllowed = false;
                }
            }


            if (inboxCheckAllowed)
            {
                // The news count taken before the fetch is later passed with the post-fetch count
                // to SetupImageCache.
                int oldNewsCount = ProfileManager.Instance.GetMessages(MetaMessage.InBoxGroup.News).Count();

                // The global post request runs first, and the personal post box is requested only
                // if that succeeds; a failure at either step silently skips the rest.
                ProfileManager.Instance.RequestGlobalPost((err) =>
                {
                    if (!err)
                    {
                        ProfileManager.Instance.RequestPostBox((error) =>
                        {
                            if (!error)
                            {
                                //Auto-claim messages...
                                foreach (var message in ProfileManager.Instance.GetMessages(MetaMessage.InBoxGroup.Rewards).Union(ProfileManager.Instance.GetMessages(MetaMessage.InBoxGroup.Default)))
                                {

                                    // Rewards and Default messages are merged with Union, so a
                                    // message in both groups is handled once. Auto-action messages
                                    // are claimed with a server request, and the rest are only
                                    // logged.
                                    if (message.AutoAction)
                                    {

                                        Debug.Log("Accepting contents of message: " + (string)message.Strs.FirstOrDefault());
                                        ProfileManager.Instance.RequestProfile(null);


                                        ProfileManager.Instance.RequestActionPost(new[] { message.InternalID },
                                            (errorOccurred) =>
                                                {
                                                    // This reads Strs[2], so auto-action messages need
                                                    // at least three strings. Unity's overloaded null
                                                    // check is false once this component is destroyed,
                                                    // so a late reply then skips the refresh.
                                                    Debug.LogFormat("Fetching Rewards: {0} Success: {1}", message.Strs[2], !errorOccurred);
                                                    if (this != null)
                                                        UpdateBackendControlledData();
                                                });

                                    }
                                    else
                                    {
                                        Debug.Log(string.Join(", ", message.Strs.Select(m => m.text).ToArray()));
                                    }
                                }

                                List<MetaMessage> newsMessages = ProfileManager.Instance.GetMessages(MetaMessage.InBoxGroup.News);


                                // Counts the same news group as newsMessages after the fetch,
                                // giving the new total for the image cache.
                                var newMessageCount = ProfileManager.Instance.GetMessages(MetaMessage.InBoxGroup.News).Count();
                                foreach (var news in newsMessages)
                                {
                                    DateTime latestNewsTime = NewsManager.Instance.GetLatestNewsTime();
                                    // The first news message newer than NewsManager's latest time
                                    // starts the image cache coroutine once; the loop then stops,
                                    // so later messages do not start more.
                                    if (news.TimeStamp.Time() > latestNewsTime)
                                    {
                                        StartCoroutine(NewsManager.Instance.SetupImageCache(oldNewsCount, newMessageCount));
                                        break;
                                    }
                                }
                            }
                        });
                    }
                });
            }

            // Handle "rewards"
            var rewardCards = ProfileManager.Instance.GetCards("arenaReward");
            // All arena reward cards are sold in one request. On success the chests are refreshed,
            // and on failure only a log line is written. The count is taken from the list captured
            // when the request was sent.
            if ( rewardCards.Count > 0)
            {
                Debug.LogFormat("Handling {0} rewards", rewardCards.Count);

                ProfileManager.Instance.RequestSellCards(
                    rewardCards.Select(c=>c.IID).ToArray(),
                    (error) =>
                        {
                            if (!error)
                            {
                                Debug.LogFormat("Handling {0} rewards: Success", rewardCards.Count);
                                UpdateBackendControlledData();
                            }
                            else
                            {
                                Debug.LogFormat("Handling {0} rewards: Failure", rewardCards.Count);
                            }
                        });
            }

            UpdateBackendControlledData();
        }

        /// <summary>
        /// Profile and flow-state changes only recompute interactability. An ErrorList change
        /// drains every queued error into one newline-separated message.
        /// </summary>
        protected override void StateChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //based on what propertyname was changed,
            //call another function to handle that
            switch (e.PropertyName)
            {
                case "UserProfile":
                    SetInteractability();
                    break;
                case "CurrentState":
                    SetInteractability();
                    break;
                case "ErrorList":
                    string compiledErrors = string.Empty;
                    // The loop ends only because each FetchError call removes one entry from
                    // ErrorList.
                    while (state.ErrorList.Count > 0)
                    {
                        compiledErrors += state.FetchError() + Environment.NewLine;
                    }
                    // Trim drops the trailing newline, so two errors "a" and "b" are shown as "a",
                    // a newline, then "b".
                    ShowErrorMessage(compiledErrors.Trim());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clears any shown error text and then reapplies the interactability rules for the current
        /// flow state.
        /// </summary>
        private void ResetState()
        {
            //Reset elements to default state
            if (ErrorText)
                ErrorText.text = string.Empty;

            SetInteractability();
        }

        /// <summary>
        /// Outside the Startup flow state, it clears and shows the error text and shows the waiting
        /// overlay. In Startup it makes the canvas group interactable and hides both. Unassigned
        /// references are skipped through Unity's bool conversion.
        /// </summary>
        private void SetInteractability()
        {
            //wrap all the elements into an easy to refer group
            //turn off interactability when the game is waiting for a webrequest, for example
            if (state.CurrentState != Zeus.GameManager.FlowState.Startup)
            {
                if (ErrorText)
                {
                    ErrorText.text = string.Empty;
                    ErrorText.gameObject.SetActive(true);
                }
                if (GameWaitingOverlay)
                {
                    GameWaitingOverlay.SetActive(true);
                }
            }
            else
            {
                interactionGroup.interactable = true;
                if (ErrorText)
                {
                    ErrorText.gameObject.SetActive(false);
                }
                if (GameWaitingOverlay)
                {
                    GameWaitingOverlay.SetActive(false);
                }
            }
        }

        [PublicAPI]
		public void JoinGameButtonPressed()
		{
			// Normally this opens the arena selection screen. When the tutorial's
			// OverrideJoinGameButton flag is set, it instead loads the launcher scene and starts
			// the tutorial game.
			if (TutorialController.Instance == null || !TutorialController.Instance.CheckFlags(TutorialController.StateFlags.OverrideJoinGameButton))
            {
                Action<string, UIManager.OnScreenLoaded> navigateToScreen = state.FetchHandler(UIState.EventKeys.NavigateToScreen) as Action<string, UIManager.OnScreenLoaded>;
                if (navigateToScreen != null)
                {
                    navigateToScreen("ArenaSelectUI", null);
                }
            }
            else
            {
                StartCoroutine(CommenceTutorialGameLaunch());
            }
        }

        /// <summary>
        /// The controller is looked up only after the additive load completes, so the GameLauncher
        /// scene must contain a GameLaunchFlowController.
        /// </summary>
        private IEnumerator CommenceTutorialGameLaunch()
		{
            yield return SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);
            GameLaunchFlowController controller = FindObjectOfType<GameLaunchFlowController>();
            controller.JoinTutorialGame();
		}

        /// <summary>
        /// Uses the UseMatchmakingServer flag set by OnServerSelected to choose between joining
        /// matchmaking and joining the configured realtime address directly.
        /// </summary>
        private IEnumerator CommenceGameLaunch()
        {
            yield return SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);
            GameLaunchFlowController controller = FindObjectOfType<GameLaunchFlowController>();
            if (DataStore.Instance.DebugSettings.UseMatchmakingServer)
            {
                controller.JoinMatchmaking(0);
            }
            else
            {
				controller.JoinGame(0);
			}
        }

        [PublicAPI]
        public void CancelJoinGameButtonPressed()
        {
            // Does nothing when no launcher controller is loaded.
            GameLaunchFlowController flowController = FindObjectOfType<GameLaunchFlowController>();
            if (flowController != null)
            {
                flowController.CancelMatchmaking();
            }
        }
        [PublicAPI]
        public void DeckButtonPressed()
        {
            Action<string, UIManager.OnScreenLoaded> navigateToScreen = state.FetchHandler(UIState.EventKeys.NavigateToScreen) as Action<string, UIManager.OnScreenLoaded>;
            if (navigateToScreen != null)
            {
                navigateToScreen("Deck Selection UI", null);
            }
        }



        /// <summary>
        /// Shows the text object if needed and replaces its text; without an assigned ErrorText the
        /// message is dropped.
        /// </summary>
        private void ShowErrorMessage(string message)
        {
            if (ErrorText)
            {
                if (!ErrorText.gameObject.activeSelf)
                {
                    ErrorText.gameObject.SetActive(true);
                }
                ErrorText.text = message;
            }
        }

        [PublicAPI]
        public void OpenFreeGacha()
        {
            // Ignores taps while a free chest request is outstanding.
            if (openingChest) return;
            openingChest = true;
            ProfileManager.Instance.RequestPullFreeGacha("miscFreeGacha_0", (errorOccurred) =>
            {
                if (!errorOccurred)
                {
                    // The reward IDs are read from ProfileManager.VeryRawRewards after the
                    // request; when it is null, nothing is displayed.
                    String[] rewards = ProfileManager.Instance.VeryRawRewards != null ? ProfileManager.Instance.VeryRawRewards.FriendlyIDs : null;
                    if (rewards != null)
                    {
                        Debug.Log(string.Join(",", rewards));
                        DisplayGatcha("free_chest", "Wood", rewards);
                    }
                    else
                    {
                        Debug.Log("Null Rewards");
                    }

                    openingChest = false;
                }
                // Cleared whether or not the request failed, so a failure does not block later
                // attempts. The chest slots are then rebuilt from the updated profile.
                openingChest = false;
                UpdateBackendControlledData();
            });
        }

        [PublicAPI]
        public void OpenKeyedGacha()
        {
            // Uses the same pull request as the free chest, passing the keyed chest's FID, and
            // refreshes the chests whatever the outcome.
            ProfileManager.Instance.RequestPullFreeGacha("miscKeyedGacha_0", (errorOccurred) =>
            {
                if (!errorOccurred)
                {
                    String[] rewards = ProfileManager.Instance.VeryRawRewards != null ? ProfileManager.Instance.VeryRawRewards.FriendlyIDs : null;
                    if (rewards != null)
                    {
                        Debug.Log(string.Join(",", rewards));
                        var cardDef = CardDefinitionManager.Instance.CardDefinition(rewards[0]);
                        DisplayGatcha("keyed_chest", "Shield", rewards);
                    }
                    else
                    {
                        Debug.Log("Null Rewards");
                    }

                }

                UpdateBackendControlledData();
            });
        }
        [PublicAPI]
        public void UnlockRegularGacha(MetaID iid, bool forceGacha)
        {
			// Chests whose definition is not a ChestCardDefinition fall back to the "Wood" view. A
			// forced call shows the popup for opening another chest early, and its action
			// refreshes the chests and shows the rewards. Otherwise the popup for beginning the
			// unlock only refreshes the chests.
			MetaCard cardInst = ProfileManager.Instance.Card("chest", iid);
			ChestCardDefinition cardDef = CardDefinitionManager.Instance.CardDefinition(cardInst.FID) as ChestCardDefinition;
			string chestView = cardDef != null ? cardDef.view : "Wood";

			if (forceGacha)
			{
				PopupManager.LaunchPopup(ChestPopupController.LaunchForOpeningOtherEarly(cardInst).OnActionPerformed(() => {
					String[] rewards = ProfileManager.Instance.VeryRawRewards != null ? ProfileManager.Instance.VeryRawRewards.FriendlyIDs : null;
					
					UpdateBackendControlledData();
					DisplayGatcha(cardInst.FID, chestView, rewards);
				}));
			}
			else
			{
				PopupManager.LaunchPopup(ChestPopupController.LaunchForBeginningUnlock(cardInst).OnActionPerformed (
						UpdateBackendControlledData	
					));
			}
		}
		[PublicAPI]
		public void OpenRegularGacha(MetaID iid, bool forceOpen)
        {
			// A forced open goes through the early-open popup, whose action refreshes the chests
			// and shows the rewards. Otherwise the chest is pulled directly, and rewards are shown
			// only when that request succeeds.
			MetaCard cardInst = ProfileManager.Instance.Card("chest", iid);
			ChestCardDefinition cardDef = CardDefinitionManager.Instance.CardDefinition(cardInst.FID) as ChestCardDefinition;
			string chestView = cardDef != null ? cardDef.view : "Wood";

			if (forceOpen)
            {
				PopupManager.LaunchPopup(ChestPopupController.LaunchForOpeningEarly(cardInst).OnActionPerformed(()=> {
					String[] rewards = ProfileManager.Instance.VeryRawRewards != null ? ProfileManager.Instance.VeryRawRewards.FriendlyIDs : null;
					
					UpdateBackendControlledData();
					DisplayGatcha(cardInst.FID, chestView, rewards);
				}));
				return;
			}

            // forceOpen is always false on this path, because the forced case returned above.
            ProfileManager.Instance.RequestPullRegularGacha(iid, forceOpen, (error)=> {
				String[] rewards = ProfileManager.Instance.VeryRawRewards != null ? ProfileManager.Instance.VeryRawRewards.FriendlyIDs : null;

				if (!error){
					UpdateBackendControlledData();
					DisplayGatcha(cardInst.FID, chestView, rewards);
                }
            });
        }
        /// <summary>
        /// Each reward string is split on colons into a card ID and a quantity. "cardA:3" gives
        /// quantity 3, "cardA" gives 1, and "cardA:x" gives 0 because a failed TryParse writes 0.
        /// Cards whose reference has no image path are left out, and cards whose FID is among the
        /// profile's new cards are marked new. The analytics event carries the raw reward strings.
        /// </summary>
        private void DisplayGatcha(String type, String chestview, string[] rewardAndQuantityCards)
        {
            // Only one reward screen at a time, and none without rewards. DismissGacha clears this flag.
            if (isGachaRewardScreenOpen || rewardAndQuantityCards == null) return;
            isGachaRewardScreenOpen = true;
            List<ChestViewerUI.CardCollection> cards = new List<ChestViewerUI.CardCollection>();

            HashSet<string> newCards = new HashSet<string>(ProfileManager.Instance.NewCards.Select(c => c.FID));

            foreach (string cardsAndQuants in rewardAndQuantityCards) {
                string[] cardAndQuantity = cardsAndQuants.Split(new[] { ':' });
                if (cardAndQuantity.Length > 0) {
                    string cardString = cardAndQuantity[0];
                    int quantity = 1;
                    if (cardAndQuantity.Length == 2) {
                        int.TryParse(cardAndQuantity[1], out quantity);
                    }
                    ChestViewerUI.CardCollection coll = new ChestViewerUI.CardCollection() {
                        Quantity = quantity,
						Card = new FrontendCardReference(CardDefinitionManager.Instance.CardDefinition(cardString), true)
					};
                    coll.Card.isNewCard = newCards.Contains(coll.Card.FID);

					if (!string.IsNullOrEmpty(coll.Card.ImagePath))
					{
						cards.Add(coll);
					}
                }
            }

            Analytics.Instance.Send(AnalyticsEvents.Metagame.ChestOpened(
                    type: type,
                    reward: rewardAndQuantityCards,
                    hurried: false
                ), null);

            BringInGacha(cards, chestview);
		}

		/// <summary>
		/// Blocks raycasts at once and then, over transitionTime, fades the carousel to zero and
		/// slides the bottom options to the off-screen Y. It also hides the diorama and global menu
		/// and starts the chest viewer with DismissGacha as its completion callback.
		/// </summary>
		private void BringInGacha(List<ChestViewerUI.CardCollection> listOfCards, string chestView)
		{
            carouselCanvasGroup.blocksRaycasts = false;
            DOTween.To(() => carouselCanvasGroup.alpha, (float x) => carouselCanvasGroup.alpha = x, 0, transitionTime);
            DOTween.To(() => bottomOptions.anchoredPosition, (Vector2 x) => bottomOptions.anchoredPosition = x, new Vector2(0, bottomOptionsOffscreenPosY), transitionTime).SetEase(Ease.InSine);

            dioramaAttachPoint.SetActive(false);

            MonoSingleton<GlobalMenuController>.Instance.Dismiss(transitionTime);
            chestViewerUI.gameObject.SetActive(true);
            string[] chestViews = new string[] { "Wood", "Silver", "Gold", "Mega", "Duel" };
            Action action = () => {
                DismissGacha();
            };


            chestViewerUI.StartOpenChestCoroutine(chestView, listOfCards, action);
		}

        /// <summary>
        /// Clears the reward-screen flag first so the next chest can be displayed, then hides the
        /// viewer and shows the diorama. Raycasts come back only when the fade-in completes, so the
        /// carousel cannot be tapped while still fading.
        /// </summary>
        private void DismissGacha()
        {
            isGachaRewardScreenOpen = false;
            chestViewerUI.gameObject.SetActive(false);
            dioramaAttachPoint.SetActive(true);
            DOTween.To(() => carouselCanvasGroup.alpha, (float x) => carouselCanvasGroup.alpha = x, 1, transitionTime).OnComplete(() => {
                carouselCanvasGroup.blocksRaycasts = true;
            });

            DOTween.To(() => bottomOptions.anchoredPosition, (Vector2 x) => bottomOptions.anchoredPosition = x, new Vector2(0, bottomOptionsOnscreenPosY), transitionTime).SetEase(Ease.OutSine);


            MonoSingleton<GlobalMenuController>.Instance.BringIn(transitionTime);
        }

        /// <summary>
        /// Opens the news popup and clears both the button badge and NewsManager's waiting flag.
        /// </summary>
        public void OpenNews()
        {
            PopupManager.LaunchPopup(NewsPopup.Launch());
            newsButton.SetBadgeState(false);
            NewsManager.Instance.SetNewsWaiting(false);
        }

        /// <summary>
        /// Starts at -1 so that no faction index matches before the first diorama is loaded.
        /// </summary>
        private static int activeDioramaIndex = -1;

        [PublicAPI, System.ComponentModel.Localizable(false)]
        public void OnServerSelected(int index)
        {
			//Harmless
			DataStore.Instance.DebugSettings.UseMatchmakingServer = false;

            KeyValuePair<string, string> pair = DebugMenuController.AddressForIndex(index);
            if (pair.Key == string.Empty)
            {
                Logger.Error("Invalid server selected");
                return;
            }
            else if (pair.Value == "Header")//in case headers are added behind this and script changes aren't made, don't try to access them as server ids
            {
                Logger.Error("Invalid server selected");
                return;
            }

            if (pair.Key == "Matchmaking")
            {
                DataStore.Instance.DebugSettings.UseMatchmakingServer = true;
            }
            else if (pair.Key == "Localhost")
            {
                OnEndIPAddressEdit("localhost" + ":" + 4530);
            }
            else if (pair.Value.Contains("."))//Specific IP address
            {
                OnEndIPAddressEdit(pair.Value + ":" + 4530);
            }
            else//Standard or our mental math server
            {
                OnEndIPAddressEdit(pair.Value + ".Dravetor.local" + ":" + 4530);
            }

            PlayerPrefs.SetInt("SelectedIP", index);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Sets JoinGame's destination
        /// </summary>
        /// <param name="text">Text.</param>
        private void OnEndIPAddressEdit(string text)
        {
            // The address is checked by prefixing a tcp scheme. A malformed address throws
            // ArgumentException, which propagates out of OnServerSelected before the index is
            // saved.
            if (Uri.IsWellFormedUriString("tcp://" + text, UriKind.Absolute))
            {
                DataStore.Instance.DebugSettings.RealtimeServerAddress= text;
            }
            else
            {
                throw new ArgumentException("Server URL provided is not a valid URI");
            }
        }
    }
}
