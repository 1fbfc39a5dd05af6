/*
 * Takes the player from the frontend into a live match and back again, as coroutines on one
 * MonoBehaviour. A join method sets the join type and starts LaunchProcess, which runs a
 * matchmaking list of steps and then a loading list of steps. The matchmaking list finds a match
 * through the profile service, connects to the realtime server, sends the player's hero, towers
 * and deck, and waits for the server's preload signal. The loading list loads the Main scene,
 * preloads assets through GameManager, frees memory and waits for sync. LoadUI runs alongside the
 * loading list and drives the loading screen, coordinating through flags that server events and
 * asset callbacks set. LeaveGame stops everything and rebuilds the Frontend scene.
 */
using Data;
using DG.Tweening;
using log4net;
using LitJson;
using JsonData = LitJson.JsonData;
using Fabric;
using Fabric.Crashlytics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI;
using UI.Screens;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zeus;
using Zeus.Core;
using Zeus.Core.Network;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using Zeus.UI;

public class GameLaunchFlowController : MonoBehaviour
{
	public ArenaDefinition ActiveArena { get; private set; }
    /// <summary>
    /// True once the server connection has raised OnSynchronised, the same flag that releases
    /// WaitForSynchronisation and LoadUI.
    /// </summary>
    public bool IsGameReadyToStart { get { return clientOnSynchronisedCalled; } }

    private static readonly ILog Logger = LogManager.GetLogger(typeof(GameLaunchFlowController));
    /// <summary>
    /// One shared instance is reused for every end-of-frame yield in this class instead of
    /// allocating a new one each frame.
    /// </summary>
    private static WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

    private NewMatchmakingController matchmakingController;

    [SerializeField]
    private string MatchmakingUIName = "MatchmakingUI";

    /// <summary>
    /// Incremented by each JoinMatchmaking call and reset only by LeaveGame; PreloadContent passes
    /// it, with the time since matchMakingStartTime, to GameManager.SetMatchMakingData.
    /// </summary>
    private int matchMakingAttempts = 0;

    private float matchMakingStartTime = 0;

    /// <summary>
    /// Holds the averageWait value from the most recent retry response in FindGame.
    /// </summary>
    public int WaitSeconds { get; set; }

    /// <summary>
    /// Set by LoadUI once its opening part is done; PreloadContent will not report preload
    /// completion to the server until this is true.
    /// </summary>
    private bool initialLoadingAnimationComplete;
    private UIManager uiManager;
    private ArenaSelectUI UIScreenOrigin;
    private JoinGameType joinType;
    private string hostName;
    private long port;
    private string authKey;
    private OpponentDetails otherPlayer;

    /// <summary>
    /// Test-server join: FindGame is skipped and the admin ID is used as the auth key that
    /// PreparePlayer later sends with RequestAssignPlayer.
    /// </summary>
    public void JoinGame(int arenaIndex)
    {
        joinType = JoinGameType.TestServer;
        StartCoroutine(LaunchProcess(arenaIndex));
        authKey = MonoSingletonAuto<ProfileManager>.Instance.AdminID();
    }

    /// <summary>
    /// Records the start time and the attempt count before launching, so the elapsed matchmaking
    /// time reported later covers the whole search.
    /// </summary>
    public void JoinMatchmaking(int arenaIndex)
    {
        matchMakingStartTime = Time.realtimeSinceStartup;
        matchMakingAttempts++;
        joinType = JoinGameType.Matchmaking;
        StartCoroutine(LaunchProcess(arenaIndex));
    }

    public void JoinTutorialGame()
    {
        joinType = JoinGameType.Tutorial;
        StartCoroutine(LaunchProcess(0));
    }

    public void RejoinGame()
    {
        joinType = JoinGameType.Rejoin;
        StartCoroutine(LaunchProcess(0));
    }

    /// <summary>
    /// Escape can be pressed at any moment, so a cancel request may also be sent while no search is
    /// running.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            CancelMatchmaking();
        }
    }
    
    private bool cancelMatchmaking = false;

    private bool isCancelling = false;
    /// <summary>
    /// While the request is pending, isCancelling makes FindGame skip its polling. Only a
    /// successful cancel sets cancelMatchmaking, which FindGame turns into a fatal "Matchmaking
    /// Cancelled" step.
    /// </summary>
    public void CancelMatchmaking()
     {
        isCancelling = true;
        MonoSingletonAuto<ProfileManager>.Instance.RequestCancelMatch(delegate(bool errorOccurred)
        {
            isCancelling = false;
            // Any server error other than the "matched" refusal is only logged, and matchmaking
            // carries on as before.
            if (errorOccurred && MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString() != "ServerRefused:matched")
			{
				UnityEngine.Debug.LogError((MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString()));
				return;
			}
            if (!errorOccurred)
            {
                cancelMatchmaking = true;
            }
            else
            {
                // The "matched" refusal means the match was already made, so the cancel is
                // abandoned: the nonce is rolled back and the error cleared, and the search
                // continues.
                MonoSingletonAuto<ServerDataManager>.Instance.RollBackNonce();
                MonoSingletonAuto<ServerDataManager>.Instance.ClearServerError();
            }
        });  
    }

	private int trophiesAtStart;

	/// <summary>
	/// Stopping all coroutines ends any launch, loading or LoadUI coroutine still running before
	/// the return flow starts.
	/// </summary>
	public void LeaveGame(bool isDisconnect)
	{
        Logger.Info("Leaving Game");
        StopAllCoroutines();
        matchMakingAttempts = 0;
		StartCoroutine(GameReturnFlow(isDisconnect));
	}

    /// <summary>
    /// Matchmaking reply parsed from the "DataObject" string of the JSON response. If failure is
    /// set the search stops; if retry is positive the client asks again after that many seconds;
    /// otherwise hostname, port, authkey and the opponent fields describe the match.
    /// </summary>
    [Serializable]
    public class MMResponse
    {
		public bool failure;
		public string failureType;
		public int retry;
		public string hostname;
		public int port;
		public int averageWait;
		public string authkey;
		public string opponentAvatar;
		public string opponentAnalID;
		public string opponentName;
		public int opponentRank;
		public long opponentTrophies;
		public long opponentGold;
        public bool inProgress;
    }

	private int wagerLevel;

	/// <summary>
	/// TestServer and Tutorial skip FindGame and connect to the debug server address on port 9999;
	/// Matchmaking and Rejoin run the full step list.
	/// </summary>
	private enum JoinGameType
	{
		Matchmaking,
		TestServer,
	    Tutorial,
		Rejoin
	}

	/// <summary>
	/// Built up by the server connection handlers: OnFactionAssigned sets the faction and
	/// OnPreloadAssetsStart sets decks, heroes and the rejoin flag. It is then handed to
	/// GameManager.Initialise.
	/// </summary>
	public struct GameManagerInfo
	{
		public Faction playerFaction;
		public CardReference[] player1Deck;
		public CardReference[] player2Deck;
		public int player1HeroId;
		public int player2HeroId;
		public bool isRejoining;
		public int player1HeroLevel;
		public int player2HeroLevel;
	}

	/// <summary>
	/// Filled from the matchmaking reply (or only the avatar, for tutorials) and passed to the
	/// loading-screen controller and to GameManager.SetOpponentDetails.
	/// </summary>
	public struct OpponentDetails
	{
		public string Name;
		public string Avatar;
		public string AnalyticsID;
		public int Rank;
		public long Trophies;
		public long Gold;
	}

	private bool loadingComplete = false;
	private bool preloadComplete = false;

	private string loadingMessage;
	private float loadingProgress = 0.0f;

	private GameManagerInfo info;

	private ServerConnection serverConnection;

	private bool clientOnPreloadAssetsCalled = false;
	private bool clientOnSynchronisedCalled = false;

	private bool clientDisconnected = false;
	private string clientDisconnectionReason;
	private const string DLCLoadingScreenSceneName = "GameLoadingScreen";

	public const string GameFlowSceneName = "GameLauncher";
    private const string GameplaySceneName = "Main";
	/// <summary>
	/// These record which scene changes have happened, so a fatal loading error can undo them:
	/// reload Frontend if it was unloaded and unload Main if it was loaded. loadedGameSplash also
	/// keeps the loading screen from being loaded twice.
	/// </summary>
	private bool loadedGameSplash = false;
	private bool loadedMain = false;
	private bool unloadedFrontend = false;

    /// <summary>
    /// Runs the matchmaking steps until one full pass succeeds, then starts LoadUI and runs the
    /// loading steps the same way. A retry error restarts the current list from its first step, and
    /// a fatal error unwinds the UI and scenes and ends the coroutine.
    /// </summary>
    private IEnumerator LaunchProcess(int arenaIndex)
    {
        ExtCoroutine loadingUILoader = null;

        // The arena index doubles as the wager level sent to RequestFindMatch and as the arena id
        // looked up for the loading screen.
        wagerLevel = arenaIndex;
        cancelMatchmaking = false;

        trophiesAtStart = MonoSingletonAuto<ProfileManager>.Instance.Trophies();

        float loadStartTime = Time.time;

        Logger.Info(LocalisationManager.Instance.LookupString("gameflow.status.commencing"));

        UIScreenOrigin = FindObjectOfType<ArenaSelectUI>();

		// Matchmaking and TestServer always show the waiting state and dismiss the global menu. A
		// Tutorial does so only when PreventFrontendLoad is not set, and a Rejoin never does.
		if(joinType == JoinGameType.Rejoin || joinType == JoinGameType.Tutorial)
		{
			if (joinType != JoinGameType.Rejoin && !Tutorial.TutorialController.Instance.CheckFlags(Tutorial.TutorialController.StateFlags.PreventFrontendLoad))
			{
				if (UIScreenOrigin != null)
				{
					UIScreenOrigin.SetWaitingForGameVisibility(true);
				}
				MonoSingleton<GlobalMenuController>.Instance.Dismiss(0.4f);
			}
		}
		else
		{
			if (UIScreenOrigin != null)
			{
				UIScreenOrigin.SetWaitingForGameVisibility(true);
			}
			MonoSingleton<GlobalMenuController>.Instance.Dismiss(0.4f);
		}

		uiManager = FindObjectOfType<UIManager>();

		if (uiManager != null)
		{
			uiManager.enableBackButton = false;
		}

		// Order matters: ConnectToGame needs the host and port from FindGame, PreparePlayer needs
		// the open connection, and WaitForOtherPlayer waits for the preload event that follows the
		// player assignment.
		List<LoadingStep> matchmakingSteps = new List<LoadingStep>
		{
			LoadingStep.Async(FindGame),
			LoadingStep.Async(ConnectToGame),
			LoadingStep.Sync(PreparePlayer),
			LoadingStep.Async(WaitForOtherPlayer)
		};

		// With FindGame removed, the first step is ConnectToGame, which uses this debug address.
		if (joinType == JoinGameType.TestServer || joinType == JoinGameType.Tutorial)
		{
			matchmakingSteps.RemoveAt(0);
            hostName = DataStore.Instance.DebugSettings.RealtimeServerAddress;
			port = 9999;
        }

		int matchmakeLoop = 0;

		while (true)
		{
            bool success = true;
			Logger.InfoFormat("Starting Matchmaking Loop: Loop: {0}", matchmakeLoop);

			// A fresh GameManagerInfo on every pass, so data from a failed attempt is not carried
			// into the next one.
			info = new GameManagerInfo();

			foreach (LoadingStep step in matchmakingSteps)
			{
				yield return step.Execute();

				if (step.wasFatalError)
				{

                    if (UIScreenOrigin != null)
                    {
                        UIScreenOrigin.SetWaitingForGameVisibility(false);
                    }

					// A cancel, including the 120-second timeout in FindGame, also ends in a fatal
					// step, but it is not logged as an error.
					if (!cancelMatchmaking)
					{
						Logger.Fatal(step.ErrorDetails);
					    MonoSingletonAuto<CrashLog>.Instance.LogHandledError("Unhandled error occurred during matchmaking: {0}", step.ErrorDetails);
                    }

					Action<UIManager.OnScreenLoaded> navigateBack = (Action<UIManager.OnScreenLoaded>)uiManager.state.FetchHandler(UIState.EventKeys.NavigateBack);
					if (navigateBack != null)
					{
						navigateBack(null);
					}

					if (uiManager != null)
					{
						uiManager.enableBackButton = true;
					}

					MonoSingleton<GlobalMenuController>.Instance.BringIn(0.4f);

					// Removes this launcher scene; the coroutine then ends without loading
					// gameplay.
					SceneManager.UnloadSceneAsync(GameFlowSceneName);

					yield break;
				}
				else if (step.wasRetryError)
				{
					Logger.Error(step.ErrorDetails);
                    success = false;
					yield return waitForEndOfFrame;
					break;
				}
			}

            if(success)
            {
				Logger.InfoFormat("Matchmaking Loop Completed Successfully on Loop {0}", matchmakeLoop);
                break;
            }
            matchmakeLoop++;
		}


		// LoadUI runs at the same time as the loading steps below. PreloadContent waits for its
		// initialLoadingAnimationComplete flag, and LoadUI waits for the sync and loadingComplete
		// flags these steps set.
		ExtCoroutine loadingUi = new ExtCoroutine(LoadUI());
        loadingUi.Start();

        List<LoadingStep> loadingSteps = new List<LoadingStep>
        {
            LoadingStep.Async(LoadGameplayUI),
            LoadingStep.Async(PreloadContent),
			LoadingStep.Async(UnloadUnusedResources),
            LoadingStep.Async(WaitForSynchronisation)
          };

		int loadingLoop = 0;

		while (true)
		{
            bool success = true;
			Logger.InfoFormat("Starting Game Load Loop: Loop: {0}", loadingLoop);

			loadingMessage = "gameflow.message.startload";

            loadingComplete = false;

            foreach (LoadingStep step in loadingSteps)
            {
                yield return step.Execute();

                if (step.wasFatalError)
                {
					Logger.Fatal(step.ErrorDetails);
					Crashlytics.RecordCustomException("bootstep failed", step.ErrorDetails.ToString(), new Exception(step.ErrorDetails.ToString()).StackTrace);


					// LoadUI unloads Frontend once the loading screen is up, so after that point a
					// failure has to rebuild Frontend and its UIManager before the error can be
					// shown.
					if (unloadedFrontend)
					{
						yield return SceneManager.LoadSceneAsync("Frontend", LoadSceneMode.Additive);

						SceneManager.SetActiveScene(SceneManager.GetSceneByName("Frontend"));

						PopupManager.LaunchPopup(
							GenericPopup.LaunchOneButtonPopup(
								LocalisationManager.Instance.LookupString("gameflow.message.mmerrortitle"),
								LocalisationManager.Instance.LookupString("gameflow.message.mmerrorbody", step.ErrorDetails.ToString()),
								LocalisationManager.Instance.LookupString("common.okay")));

						uiManager = FindObjectOfType<UIManager>();
						uiManager.Setup(DataStore.Instance.GameData.AllCards, DataStore.Instance.GameData.AllMaps, 0, DataStore.Instance.GameData.AllGameConfigs, 0);

						uiManager.state.CardLookupTable = DataStore.Instance.GameData.AllCards.ToDictionary(data => data.Id);
					}

					if (loadedMain)
					{
						yield return SceneManager.UnloadSceneAsync(GameplaySceneName);
					}

					uiManager.state.PushError((string)step.ErrorDetails);

					// A failing disconnect is only logged, so the launcher and loading-screen
					// scenes are still unloaded.
					try
					{
						serverConnection.Disconnect();
					}
					catch (Exception e)
					{
						Logger.Fatal("Error disconnecting", e);
					}

					yield return SceneManager.UnloadSceneAsync(DLCLoadingScreenSceneName);
					yield return SceneManager.UnloadSceneAsync(GameFlowSceneName);

                    yield break;
                }
                else if (step.wasRetryError)
                {
					Logger.Error(step.ErrorDetails);
                    success = false;
				    yield return waitForEndOfFrame;
				    break;
                }
            }

			// Detaches the four named handlers that ConnectToGame attached, after every pass of
			// the loading loop.
			serverConnection.OnDisconnected -= OnClientDisconnected;
			serverConnection.OnPreloadAssetsStart -= Client_onPreloadAssetsStart;
			serverConnection.OnFactionAssigned -= Client_onFactionAssigned;
			serverConnection.OnSynchronised -= Client_onSynchronised;

            if (success)
            {
				Logger.InfoFormat("Matchmaking Loop Completed Successfully on Loop {0}", loadingLoop);
                break;
            }
            loadingLoop++;
		}

        // Waits two more frames before the coroutine ends.
        for (int i = 0; i < 2; ++i)
        {
            yield return waitForEndOfFrame;
        }

        Logger.Info("Exiting Launch Procedure");
    }

	/// <summary>
	/// Ignores its argument, so GameReturnFlow can call it with null. It waits for Unity to release
	/// unreferenced assets and two frames, then forces a garbage collection.
	/// </summary>
	IEnumerator UnloadUnusedResources(LoadingStep response)
	{
		yield return Resources.UnloadUnusedAssets();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		GC.Collect();
	}

    private bool matchMade = false;

    /// <summary>
    /// Polls the profile service each frame until a reply carries server details. Only one request
    /// is outstanding at a time, and the step fails after 120 seconds, on a cancel, on a failure
    /// reply or on a request error.
    /// </summary>
    IEnumerator FindGame(LoadingStep results)
    {
        matchMade = false;

        float startTime = Time.time;

        float nextRequestTime = Time.time;

        bool error = false;

		while (!matchMade)
        {
            yield return new WaitForEndOfFrame();

            // The reply callback can mark the step fatal between frames; this stops the loop on
            // the next frame.
            if (results.wasFatalError)
            {
                yield break;
            }

	        // The timeout goes through the cancel flag, so it ends as "Matchmaking Cancelled" and
	        // LaunchProcess does not log it as an error.
	        if (Time.time - startTime > 120f)
	        {
		        cancelMatchmaking = true;
	        }

            if (cancelMatchmaking)
            {
                results.Fatal("Matchmaking Cancelled");
                yield break;
            }

            // While a cancel request is pending, no new request is sent and the error check below
            // is also skipped.
            if (isCancelling)
            {
                continue;
            }

            if (nextRequestTime <= Time.time)
            {
                // Pushes the next request time far into the future so no second request goes out
                // before this one is answered; the retry branch then sets the real time. For
                // example, retry = 5 sends the next request 5 seconds after the reply.
                nextRequestTime = Time.time + 999999;
                MonoSingletonAuto<ProfileManager>.Instance.RequestFindMatch(wagerLevel, delegate(bool errorOccurred)
                {
                    if (errorOccurred)
                    {
                        error = true;
                    }
                }, delegate(JsonData json)
                {
                    Logger.Debug("got matchmaking response");
                    // The reply's DataObject is a JSON string nested inside the response and is
                    // parsed a second time into MMResponse.
                    var response = EPSJson.ToObject<MMResponse>((string)json["DataObject"], EPSJson.JsonLib.UnityJson);
                    if (response.failure)
                    {
                        results.Fatal("Couldn't matchmake, reason: " + response.failureType);
                        return;
                    }

                    if (response.retry > 0)
                    {
                        nextRequestTime = Time.time + response.retry;
                        WaitSeconds = response.averageWait;
						Logger.InfoFormat("Got retry message, retrying in {0} seconds", response.retry);
                    }
                    else
                    {
                        hostName = response.hostname;
                        port = response.port;
                        authKey = response.authkey;
						otherPlayer.Name = response.opponentName;
						otherPlayer.Avatar = response.opponentAvatar;
						otherPlayer.AnalyticsID = response.opponentAnalID;
						otherPlayer.Rank = response.opponentRank;
						otherPlayer.Trophies = response.opponentTrophies;
						otherPlayer.Gold = response.opponentGold;
						matchMade = true;
                    }
                });
            }

            // error is set by the request's failure callback, and the server's error string
            // becomes the fatal message.
            if (error)
            {
                results.Fatal(MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString());
                yield break;
            }
        }
    }

    /// <summary>
    /// Creates the connection, attaches the event handlers that feed this class's flags and
    /// GameManagerInfo, and pumps the connection each frame until OnJoinedGame fires. There is no
    /// timeout; only a disconnect ends the wait early.
    /// </summary>
    IEnumerator ConnectToGame(LoadingStep results)
    {
        IDesignDataLite designData = DataStore.Instance.GameData;
        
		// Tutorial games use TutorialServerConnection, which is built from the design data; every
		// other join type uses a plain ServerConnection.
		serverConnection = joinType == JoinGameType.Tutorial ? new TutorialServerConnection(designData) : new ServerConnection();

		if (joinType == JoinGameType.Tutorial)
		{
			otherPlayer.Avatar = "Avatars/11";
		}

        bool matchFound = false;

		serverConnection.OnDisconnected += OnClientDisconnected;
		// The lambda captures the local matchFound, which ends the wait loop below.
		serverConnection.OnJoinedGame += () => matchFound = true;
        serverConnection.OnPreloadAssetsStart += Client_onPreloadAssetsStart;
		serverConnection.OnFactionAssigned += Client_onFactionAssigned;
		serverConnection.OnSynchronised += Client_onSynchronised;

		serverConnection.TryConnect(hostName, (int)port);

		while (!matchFound)
		{
			if (clientDisconnected)
			{
				results.Fatal(clientDisconnectionReason);

				yield break;
			}

			serverConnection.Update();
			yield return waitForEndOfFrame;
		}
    }

	/// <summary>
	/// Every later step checks this flag and fails with the recorded reason.
	/// </summary>
	private void OnClientDisconnected(string obj)
	{
		clientDisconnected = true;
		clientDisconnectionReason = obj;
	}

	private void Client_onFactionAssigned(Faction obj)
	{
		info.playerFaction = obj;
	}

	/// <summary>
	/// The flag set here ends WaitForOtherPlayer; the arguments fill the match setup handed to
	/// GameManager.
	/// </summary>
	private void Client_onPreloadAssetsStart(ServerMessageHandler.PreloadAssetsArguments args)
	{
		clientOnPreloadAssetsCalled = true;

		info.player1Deck = args.Player1Deck;
		info.player2Deck = args.Player2Deck;
		info.player1HeroId = args.Player1HeroId;
		info.player2HeroId = args.Player2HeroId;
		info.isRejoining = args.IsRejoining;
		info.player1HeroLevel = args.Player1HeroLevel;
		info.player2HeroLevel = args.Player2HeroLevel;
	}

	private void Client_onSynchronised()
	{
		clientOnSynchronisedCalled = true;
	}

	/// <summary>
	/// Synchronous step. It reads the player's active hero, front and rear towers and regular cards
	/// from the profile, turns each into a base card id and level, checks that a hero, at least one
	/// deck card and both towers are present, and then sends them to the server.
	/// </summary>
	private void PreparePlayer(LoadingStep results)
	{
		if (clientDisconnected)
		{
			results.Fatal(clientDisconnectionReason);
			return;
		}

		List<CardReference> deck = new List<CardReference>(8);

		int heroId = -1;
		int heroLevel = -1;

		int frontTowerId = -1;
		int frontTowerLevel = -1;

		int rearTowerId = -1;
		int rearTowerLevel = -1;

		bool isRejoining = false;

		// Each card definition is looked up by the profile card's FID; the id sent to the server
		// is that of its base card.
		HeroCardDefinition heroDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<HeroCardDefinition>(MonoSingletonAuto<ProfileManager>.Instance.GetActiveHeroCard().FID);
		heroLevel = heroDefinition.level;
		heroId = heroDefinition.GetBaseCard().id;

		TowerCardDefinition frontTowerDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<TowerCardDefinition>(MonoSingletonAuto<ProfileManager>.Instance.GetActiveFrontTower().FID);
		frontTowerLevel = frontTowerDefinition.level;
		frontTowerId = frontTowerDefinition.GetBaseCard().id;

		TowerCardDefinition rearTowerDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<TowerCardDefinition>(MonoSingletonAuto<ProfileManager>.Instance.GetActiveRearTower().FID) as TowerCardDefinition;
		rearTowerLevel = rearTowerDefinition.level;
		rearTowerId = rearTowerDefinition.GetBaseCard().id;
		
		// The deck list starts with capacity 8, but it holds as many entries as the profile
		// returns.
		var regularCards = MonoSingletonAuto<ProfileManager>.Instance.GetActiveRegularCards().Select(c => c.FID);

		foreach (var idRef in regularCards)
		{
			CreepCardDefinition creepDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CreepCardDefinition>(idRef);
			deck.Add(new CardReference() { Id = creepDefinition.GetBaseCard().id, Level = creepDefinition.level });
		}

		// The -1 starting values are checked only after the lookups, so these checks fail on the
		// ids the lookups produce, for example a negative tower id.
		if (heroId == -1)
		{
			results.Fatal("No Hero selected!");
			return;
		}

		if (deck.Count == 0)
		{
			results.Fatal("No deck cards selected!");
			return;
		}

		if (frontTowerId < 0 || rearTowerId < 0)
		{
			results.Fatal("No Towers selected!");
			return;
		}

		serverConnection.RequestAssignPlayer(deck.ToArray(), heroId, heroLevel, frontTowerId, frontTowerLevel, rearTowerId, rearTowerLevel, authKey);
    }

	/// <summary>
	/// Pumps the connection until OnPreloadAssetsStart arrives, failing after 30 seconds or on a
	/// disconnect.
	/// </summary>
	private IEnumerator WaitForOtherPlayer(LoadingStep results)
	{
		float waitStartTime = Time.time;
		while (!clientOnPreloadAssetsCalled)
		{
			if (Time.time - waitStartTime > 30f)
			{
				results.Fatal("Player did not join in time");
				yield break;
			}

			if (clientDisconnected)
			{
				results.Fatal(clientDisconnectionReason);
				yield break;
			}

			serverConnection.Update();
			yield return waitForEndOfFrame;
		}

		yield break;
	}

	/// <summary>
	/// Loads Main additively, then sends its main camera into a screen-sized render texture shown
	/// on the GameSurface RawImage, if one exists, so gameplay can be drawn inside the current UI.
	/// LoadUI later clears the camera target.
	/// </summary>
	private IEnumerator LoadGameplayUI(LoadingStep results)
    {
		if (clientDisconnected)
		{
			results.Fatal(clientDisconnectionReason);
			yield break;
		}

        loadingMessage = "Loading Gameplay";
        loadingProgress = 0f;

		// The canvas is looked up before Main loads, then switched to camera space using the
		// camera Main provides.
		Canvas canvas = FindObjectOfType<Canvas>();

		yield return waitForEndOfFrame;

		AsyncOperation aop = SceneManager.LoadSceneAsync(GameplaySceneName, LoadSceneMode.Additive);

		yield return aop;

		canvas.renderMode = RenderMode.ScreenSpaceCamera;
		canvas.worldCamera = Camera.main;
		canvas.planeDistance = 55;
		canvas.sortingLayerName = "SubGame";

	    loadedMain = true;

		// Matches the current screen size with a 16-bit depth buffer.
		RenderTexture rt = new RenderTexture(Screen.width, Screen.height, 16);

		Camera mainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
		mainCamera.targetTexture = rt;

		GameObject gameSurfaceObject = GameObject.Find("GameSurface");

		if (gameSurfaceObject != null)
		{
			RawImage gameSurface = gameSurfaceObject.GetComponent<RawImage>();

			gameSurface.texture = rt;
			gameSurface.color = Color.white;
		}

        // Makes Main the active scene, so objects created from now on go there.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(GameplaySceneName));

        loadingMessage = "Gameplay Loaded";
        loadingProgress = 0.30f;

        yield return waitForEndOfFrame;
    }

    private bool preloadingComplete = false;
    /// <summary>
    /// Starts GameManager preloading with the collected match data, waits for the asset success
    /// callback and then for LoadUI's opening, and only then tells the server that preloading is
    /// done.
    /// </summary>
    IEnumerator PreloadContent(LoadingStep results)
	{
		Logger.Info("Preloading Started");

		GameManager game = FindObjectOfType<GameManager>();

        AssetBundleLoadingStatus statusObject = CreateStatusObject(results);
        // GameManager reports through the status object from CreateStatusObject; its success
        // callback sets preloadingComplete.
        game.Initialise(info, statusObject, serverConnection);

		game.SetMatchMakingData(matchMakingAttempts, Time.realtimeSinceStartup - matchMakingStartTime);
        
		while (!preloadingComplete)
		{
            if (clientDisconnected)
            {
			    results.Fatal(clientDisconnectionReason);
                yield break;
            }
		    yield return new WaitForEndOfFrame();
		}

        // Waits until the loading screen has finished its setup, so the server is not told the
        // client is ready while that setup is still running.
        while(!initialLoadingAnimationComplete)
        {
            yield return waitForEndOfFrame;
        }

        Logger.Info("Preloading Finished - Informing Network");
        loadingMessage = LocalisationManager.Instance.LookupString("gameflow.preloading.complete");
		loadingProgress = 0.90f;
		serverConnection.InformPreloadComplete();

        preloadComplete = true;
        Logger.Info("Preloading Finished - Informed Network");
    }

    /// <summary>
    /// Wraps three callbacks: an asset failure makes the step fatal with the exception message,
    /// success sets preloadingComplete, and progress updates the loading message and value that
    /// LoadUI shows.
    /// </summary>
    private AssetBundleLoadingStatus CreateStatusObject(LoadingStep results)
    {
        return new AssetBundleLoadingStatus(
        (Exception ex) => // Fatal Error
        {
            results.Fatal(ex.Message);
        },
        (Dictionary<string, GameObject> assetList) => // Success Callback
        {
            preloadingComplete = true;
        },
            (String stepName, float progress) => // Update Loading Screen Progress
            {
				loadingMessage = LocalisationManager.Instance.LookupString("gameflow.preloading.art");
                loadingProgress = progress;
            });
    }

    /// <summary>
    /// Pumps the connection until OnSynchronised arrives, showing how long it has waited, and fails
    /// after 120 seconds or on a disconnect. On success it sets loadingComplete, which LoadUI waits
    /// for.
    /// </summary>
    IEnumerator WaitForSynchronisation(LoadingStep results)
	{
		Logger.Info("Waiting for Sync Signal");
		loadingMessage = "Waiting for other player for 0s";
		System.DateTime startTime = System.DateTime.Now;
		loadingProgress = 0.90f;
		
		float waitStartTime = Time.time;

		while (!clientOnSynchronisedCalled)
		{
			// The displayed wait uses wall-clock time, while the timeout below uses Time.time.
			TimeSpan duration = (System.DateTime.Now - startTime);
			loadingMessage = "Waiting for other player for " + LocalisationManager.Instance.MakeTime(duration);

			loadingProgress = 0.90f;

			if (clientDisconnected)
			{
				results.Fatal(clientDisconnectionReason);
				yield break;
			}

			if (Time.time - waitStartTime > 120f)
			{
				results.Fatal("Player did not join in time");
				yield break;
			}

			serverConnection.Update();

			yield return waitForEndOfFrame;
		}

        loadingComplete = true;

		loadingMessage = "Other player ready";
		loadingProgress = 1.00f;

		Logger.Info("Sync Signal Received");
    }

	/// <summary>
	/// Drives the loading screen in parallel with the loading steps. The full flow loads the
	/// loading-screen scene, unloads Frontend and plays the matchmaking controller's sequence. The
	/// tutorial flow (no tutorial controller, PreventFrontendLoad, or a rejoin) skips the loading
	/// screen and only hands over to the game once synchronised.
	/// </summary>
	private IEnumerator LoadUI()
	{
        Tutorial.TutorialController tutorial = Tutorial.TutorialController.Instance;

		GameManager game = null;
		bool useTutorialFlow = tutorial == null || tutorial.CheckFlags(Tutorial.TutorialController.StateFlags.PreventFrontendLoad) || joinType == JoinGameType.Rejoin;

		LoadingUI loadingBar = null;

		if (!useTutorialFlow)
		{
			// The loading screen is loaded at most once per flow, and this flag is cleared only
			// when the screen is unloaded at the end.
			if (!loadedGameSplash)
			{
				loadedGameSplash = true;
				yield return SceneManager.LoadSceneAsync(DLCLoadingScreenSceneName, LoadSceneMode.Additive);

				matchmakingController = FindObjectOfType<NewMatchmakingController>();

				// tutorial is not null here, because a null controller selects the tutorial flow.
				// With OverrideJoinGameButton the screen shows arena 0 instead of the chosen one.
				ArenaDefinition arena = tutorial.CheckFlags(Tutorial.TutorialController.StateFlags.OverrideJoinGameButton) ?
					ArenaController.Instance.GetArenaById(0) : ArenaController.Instance.GetArenaById(wagerLevel);

				matchmakingController.Setup(trophiesAtStart, otherPlayer, arena);

				yield return waitForEndOfFrame;

				unloadedFrontend = true;
                // From here on a fatal loading error must reload Frontend, which is what
                // unloadedFrontend tells LaunchProcess.
                yield return SceneManager.UnloadSceneAsync("Frontend");
			}

			loadingBar = FindObjectOfType<LoadingUI>();
			loadingBar.UpdateProgress(loadingProgress, loadingMessage);

			while (matchmakingController != null && !matchmakingController.IsReady)
			{
				loadingBar.UpdateProgress(loadingProgress, loadingMessage);
				yield return waitForEndOfFrame;
			}

			game = FindObjectOfType<GameManager>();
			game.SetOpponentDetails(otherPlayer, ArenaController.Instance.GetArenaById(wagerLevel));
		}

		// Releases PreloadContent; in the tutorial flow this happens at once, in the full flow
		// after the controller is ready.
		initialLoadingAnimationComplete = true;

		while (!clientOnSynchronisedCalled)
		{
			if (loadingBar)
			{
				loadingBar.UpdateProgress(loadingProgress, loadingMessage);
			}

			yield return waitForEndOfFrame;
		}

		// Both branches unload the launcher scene and then clear the main camera's render texture,
		// so gameplay again draws straight to the screen.
		if (useTutorialFlow)
		{
			game = FindObjectOfType<GameManager>();
			game.SetOpponentDetails(otherPlayer, ArenaController.Instance.GetArenaById(wagerLevel));

			game.BringInIntro();
			yield return SceneManager.UnloadSceneAsync(GameFlowSceneName);

			Camera mainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
			mainCamera.targetTexture = null;
            
		}
		else
		{
			matchmakingController.GameWorldLoaded();

			var view = FindObjectOfType<ViewManager>();

			float delay = view.bringInBridgesDelay;

			game.BringInIntro();
            
            // Waits for both the controller's sequence and WaitForSynchronisation before removing
            // the launcher and loading-screen scenes.
            while (!matchmakingController.IsFinished)
            {
                yield return new WaitForEndOfFrame();
            }

            while(!loadingComplete)
            {
	            yield return waitForEndOfFrame;
            }

            yield return SceneManager.UnloadSceneAsync(GameFlowSceneName);

            Camera mainCamera = GameObject.Find("Main Camera").GetComponent<Camera>();
			mainCamera.targetTexture = null;

			Logger.Info("Removing Load Screen");
			loadedGameSplash = false;
			yield return SceneManager.UnloadSceneAsync(DLCLoadingScreenSceneName);
		}
	}

	/// <summary>
	/// Returns from a match to the frontend. After a normal exit it waits for a profile refresh;
	/// then it replaces Main with Frontend, sets up the UIManager again and unloads the launcher
	/// scene and unused assets. After a disconnect it also shows a popup.
	/// </summary>
	private IEnumerator GameReturnFlow(bool isDisconnect)
	{
		Logger.Info("Game Return Flow");

		bool finished = false;
		if (!isDisconnect)
		{
			// The callback sets finished whether or not the request failed, so a failed refresh
			// does not block the return.
			MonoSingletonAuto<ProfileManager>.Instance.RequestProfile(delegate(bool error)
			{
				finished = true;
			});

			while (!finished)
			{
				yield return new WaitForEndOfFrame();
			}
		}

		yield return SceneManager.UnloadSceneAsync(GameplaySceneName);
		yield return SceneManager.LoadSceneAsync("Frontend", LoadSceneMode.Additive);
        
		SceneManager.SetActiveScene(SceneManager.GetSceneByName("Frontend"));

        if (isDisconnect)
		{
			PopupManager.Instance.Overlay.gameObject.SetActive(true);
		}

		if (Tutorial.TutorialController.Instance != null)
		{
			Tutorial.TutorialController.Instance.MessageStep("FrontEndLoaded");
		}

		UIManager uiManager = FindObjectOfType<UIManager>();
		uiManager.Setup(DataStore.Instance.GameData.AllCards, DataStore.Instance.GameData.AllMaps, 0, DataStore.Instance.GameData.AllGameConfigs, 0);
		uiManager.state.CardLookupTable = DataStore.Instance.GameData.AllCards.ToDictionary(data => data.Id);

		if (isDisconnect)
		{
			// The popup's button loads the scene at build index 0 in single mode, replacing every
			// loaded scene.
			PopupManager.LaunchPopup(GenericPopup.LaunchOneButtonPopup(LocalisationManager.Instance.LookupString("disconnect.popup.title"), LocalisationManager.Instance.LookupString("disconnect.popup.message"), "Ok").SetPrimaryButtonAction(() => SceneManager.LoadScene(0)));
		}
		
		yield return SceneManager.UnloadSceneAsync(GameFlowSceneName);
		// Runs the resource-unload coroutine inline; its LoadingStep argument is not used.
		yield return UnloadUnusedResources(null);
	}
}
