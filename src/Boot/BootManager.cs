/*
 * Runs the game's startup sequence and then hands over to the first playable scene. Start applies
 * the saved mute settings and launches BootProcess. BootProcess runs an ordered list of
 * LoadingStep callbacks. Each step can end the boot as fatal, which quits, or ask for a retry,
 * which restarts the whole list after unloading leftover scenes. While the steps run, LoadUI runs
 * as a parallel coroutine: it shows a splash scene and then a loading screen. It reads the shared
 * loadingProgress, loadingMessage and loadingComplete fields, and at the end opens the tutorial, a
 * rejoined game or the frontend. Server errors raised during login are routed to
 * ServerErrorHandler, which shows popups. The static bootComplete flag gates Reboot.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Data;
using EPS;
using JetBrains.Annotations;
using log4net;
using UI.Screens;
using Tutorial;
using UnityEngine;
using UnityEngine.Audio;
using ZendeskSDK;
using Zeus.UI;
using UnityEngine.SceneManagement;
using Facebook.Unity;
using Fabric.Crashlytics;
using Boot;
using UnityEngine.Purchasing;

/// <summary>
/// Bootlooper - handles the sequential loading of all game systems and internal persistant settings
/// </summary>
namespace Boot
{
    /// <summary>
    /// A MonoBehaviour so it can run coroutines; its instance fields are shared between
    /// BootProcess, the loading steps that write progress and the LoadUI coroutine that displays
    /// it.
    /// </summary>
    public class BootManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in the inspector; Start lowers its exposed musicVol and sfxVol parameters when
        /// the matching preference is off.
        /// </summary>
        [UnityEngine.SerializeField]
        AudioMixer audioMixer;

        /// <summary>
        /// Seconds the splash scene stays up; LoadUI waits with WaitForSecondsRealtime, so
        /// Time.timeScale does not stretch it.
        /// </summary>
        private const float CompanySplashScreenDisplayTime = 3;

        //Scene name for the Spashscreen
        //NOTE: This scene must be added as a build setting.
        private const string SplashscreenSceneName = "SplashScreen";

        //Scene name for the DLC Loading screen
        //NOTE: This scene must be added as a build setting.
        private const string DLCLoadingScreenSceneName = "DLCLoadingScreen";

        //Scene name for the first scene to load
        //NOTE: This scene must be added as a build setting.
        public const string InitialSceneName = "Frontend";

        //Init logger
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BootManager));

        /// <summary>
        /// Static so the static Reboot can read it. BootProcess clears it at entry and sets it only
        /// after every step has succeeded; a timed-out or fatal boot leaves it false.
        /// </summary>
        private static bool bootComplete = false;
        /// <summary>
        /// One cached instance reused by every per-frame wait, so polling loops do not allocate a
        /// new object each frame.
        /// </summary>
        private static WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

        /// <summary>
        /// Instantiated by InitialiseTutorial; when unassigned that step only logs a warning and
        /// the boot continues.
        /// </summary>
        public TutorialController TutorialPrefab;

        private bool loadedCompanySplash = false;
        private bool loadedGameSplash = false;

        /// <summary>
        /// Set false at the start of each attempt and true only after all steps succeed; LoadUI
        /// polls it to know when to stop feeding the loading screen.
        /// </summary>
        private bool loadingComplete = false;
        private string loadingMessage;
        /// <summary>
        /// Progress bar value from 0 to 1, written by the steps: 0.1 once login reports Complete,
        /// 0.2 after login, 0.2 to 0.9 during the DLC download, 0.9 for news and 1 when done.
        /// </summary>
        private float loadingProgress;

        /// <summary>
        /// Sets up audio and the screen before any boot work, then starts the boot coroutine.
        /// </summary>
        private void Start()
        {
            // The default of 1 means a missing preference counts as enabled; only a stored 0
            // mutes.
            if (PlayerPrefs.GetInt("MusicPref",1) == 0) {
                // -80 dB is the lowest volume a Unity AudioMixer accepts, so this silences the
                // music group.
                audioMixer.SetFloat("musicVol", -80);
            }
            if (PlayerPrefs.GetInt("AudioPref", 1) == 0) {
                audioMixer.SetFloat("sfxVol", -80);
            }
            // This is required to stop applications from shutting off automatically while playing.
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            // Boot count 0 is only used in log lines; a Reboot reloads the scene, which calls
            // Start again with 0.
            StartCoroutine(BootProcess(0));
        }

        /// <summary>
        /// InitialiseZendeskInternal passes this component's gameObject to ZDKConfig.Initialize.
        /// This public method hands each response string it receives back to ZDKConfig, logging it
        /// first.
        /// </summary>
        [PublicAPI]
        public void OnZendeskCallback(string results)
        {
            Logger.DebugFormat("Zendesk Response: {0}", results);
            ZDKConfig.CallbackResponse(results);
        }

        /// <summary>
        /// Runs the loading steps in order until one full pass succeeds, a step is fatal, or the
        /// 20-second window has passed at the start of an attempt.
        /// </summary>
        private IEnumerator BootProcess(int bootCount)
        {
            // Cleared so that Reboot is ignored while this boot is still running.
            bootComplete = false;

            // Holds the LoadUI coroutine of the current attempt so a retry can abort it before its
            // scenes are unloaded.
            ExtCoroutine splashUILoader = null;

            //Load the home scene via a LoadingScreen
            InitialiseLogging();
            // Base time for the 20-second timeout; a retrying step that sets ResetTimer moves it
            // forward to the time of its failure.
            float bootStartTime = Time.time;

            // FetchBackendDataAndLogin undoes this with ResetBootFileGroups, so the "Boot1" group
            // applies only to the steps before login.
            MonoSingletonAuto<ProfileManager>.Instance.SetBootFileGroups(new List<string> {
                "Boot1"
            });

            Logger.InfoFormat("Commencing Boot - BootCount: {0}", bootCount);
            Crashlytics.Log("Beginning Boot Process");

            // Order matters. The crash log comes first so later steps can leave breadcrumbs, and
            // analytics is initialised before the Awake event is sent. Login must finish before
            // the steps that read the profile: card reset, user ID seeding, and Zendesk, which
            // calls ConfigureZendesk(true). The DLC step must run before news so the bar goes 0.2
            // to 0.9 and then stays at 0.9. Sync entries are void methods; Async entries are
            // coroutines awaited through Execute.
            List<LoadingStep> loadingSteps = new List<LoadingStep> {
                    LoadingStep.Sync(InitialiseCrashLog),
                    LoadingStep.Sync(InitialiseUserAcquisition),
                    LoadingStep.Sync(InitialiseAnalytics),
                    LoadingStep.Sync(AnalyticsSend_Awake),
                    LoadingStep.Async(FetchBackendDataAndLogin),
                    LoadingStep.Sync(ResetNewCardCounter),
                    LoadingStep.Sync(SeedAnalyticsUserID),
                    LoadingStep.Sync(InitialiseZendesk),
                    LoadingStep.Sync(InitialiseFabricAudio),
                    LoadingStep.Async(GetDLC),
                    LoadingStep.Sync(InitialiseFacebook),
                    LoadingStep.Sync(LoadShopItems),
                    LoadingStep.Async(LoadNewsItems),
                    LoadingStep.Sync(InitialiseTutorial),
                    LoadingStep.Sync(AnalyticsSend_PostBoot),
                    LoadingStep.Sync(InitializeLocalNotifications)
            };
            // Attempt counter; 0 on the first pass, which skips the scene cleanup below.
            int bootLoop = 0;

            // Left only by the success break; timeout and fatal errors end the coroutine with
            // yield break instead.
            while (true)
            {
                // Reset every attempt; a retrying step sets it false so the attempt is not treated
                // as complete.
                bool success = true;

                // Checked only at the top of each attempt, so a step that is still waiting is
                // never interrupted. For example, a retry that happens 25 seconds after
                // bootStartTime makes the next pass stop here.
                if (Time.time - bootStartTime > 20)
                {
                    Logger.Fatal("Boot process timed out due to failure, presenting Zendesk");
                    // Initialised with loggedIn false because login may never have succeeded, so
                    // no profile data is read.
                    InitialiseZendeskInternal(false);
                    ZDKRequests.ShowRequestCreationWithConfig(new ZDKRequestCreationConfig()
                    {
                        RequestSubject = string.Format("Game persistently failed to load"),
                        AdditionalRequestInfo = "Device: " + SystemInfo.deviceModel,
                        Tags = new string[] { "automated", "crash" }
                    });
                    // Ends the boot with bootComplete still false, so Reboot stays disabled.
                    yield break;
                }

                // On a retry, scenes loaded by the previous LoadUI, such as the splash or loading
                // screen, are still present and must go before a new LoadUI loads them again.
                if (bootLoop > 0 && SceneManager.sceneCount > 1)
                {
                    //Prevent LoadingUI from getting fed updated even though it doesn't exist
                    if (splashUILoader != null) splashUILoader.Abort();

                    Logger.Info("Some screens may already be loaded, cleaning up old UI");
                    for (int i = 0; i < SceneManager.sceneCount; i++)
                    {
                        // The scene named "Boot" is kept; every other loaded scene is unloaded,
                        // each unload awaited before continuing.
                        if (SceneManager.GetSceneAt(i).name != "Boot")
                        {
                            if (SceneManager.GetSceneAt(i).isLoaded)
                            {
                                yield return SceneManager.UnloadSceneAsync(SceneManager.GetSceneAt(i).name);
                            }
                        }
                    }
                }

                Logger.InfoFormat("Starting Boot Loop: BootCount: {0} BootLoop: {1}", bootCount, bootLoop);

                Logger.InfoFormat("Presenting Splash Screen");
                // Resets the shared progress state before the new LoadUI starts reading it.
                loadingComplete = false;
                loadingProgress = 0;
                loadingMessage = "Logging In";
                // Started rather than awaited, so the UI runs alongside the steps and only
                // communicates with them through the shared fields.
                splashUILoader = new ExtCoroutine(LoadUI());
                splashUILoader.Start();

                // Steps run strictly one after another; each is awaited through Execute before its
                // result flags are read.
                foreach(LoadingStep loadingStep in loadingSteps)
                {
                    yield return loadingStep.Execute();
                    // Fatal: log the details, report them to the crash log with the current stack
                    // trace and quit. Unity ignores Application.Quit in the editor, so yield break
                    // is what stops the boot there.
                    if (loadingStep.wasFatalError)
                    {
                        Logger.Fatal(loadingStep.ErrorDetails);
                        MonoSingletonAuto<CrashLog>.Instance.LogHandledErrorWithTrace(loadingStep.ErrorDetails.ToString(), Environment.StackTrace);
                        Application.Quit();
                        yield break;
                    }
                    // Retry: abandon the remaining steps of this pass and start again from the
                    // first step after one frame.
                    if (loadingStep.wasRetryError)
                    {
                        // Lets a step start a fresh 20-second window, so time the user spent
                        // answering a popup does not count toward the timeout.
                        if (loadingStep.ResetTimer)
                        {
                            bootStartTime = Time.time;
                        }
                        Logger.Error(loadingStep.ErrorDetails);
                        success = false;
                        yield return waitForEndOfFrame;
                        break;
                    }
                }

                // Only a pass where no step asked for a retry ends the loop.
                if (success)
                {
                    Logger.InfoFormat("Boot Loop Completed Successfully on Loop {0}", bootLoop);
                    break;
                }

                bootLoop++;
            }

            // Final state that LoadUI sees when it leaves its polling loop; loadingComplete must
            // be set, or LoadUI waits forever.
            loadingProgress = 1;
            loadingMessage = "Loading Complete";
            loadingComplete = true;

            // From here on Reboot is allowed to reload the boot scene.
            bootComplete = true;

            //Wait for singletons to settle
            int framesWaited = 0;
            // Two end-of-frame waits pass before the final breadcrumb and log line.
            while (framesWaited < 2)
            {
                yield return waitForEndOfFrame;
                framesWaited++;
            }

            MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Ending Boot Process");
            Logger.InfoFormat("Exiting Boot Procedure on BootCount: {0}", bootCount);
        }

        /// <summary>
        /// First step, so the breadcrumbs and handled-error reports used by the later steps and by
        /// BootProcess have an initialised crash log.
        /// </summary>
        void InitialiseCrashLog(LoadingStep results)
        {
            Logger.InfoFormat("Initialising Crash Log");
            MonoSingletonAuto<CrashLog>.Instance.Init();

            MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Crash Log Initialised");
            Logger.InfoFormat("Crash Log Initialised");
        }

        /// <summary>
        /// Initialises the UserAcquisition singleton, leaving a breadcrumb before it so a crash
        /// during init is traceable.
        /// </summary>
        void InitialiseUserAcquisition(LoadingStep results)
        {
            Logger.InfoFormat("Initialising User Acquisition");
            MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Initialising User Acquisition");

            MonoSingletonAuto<UserAcquisition>.Instance.Init();

            Logger.InfoFormat("User Acquisition Initialised");
        }

        /// <summary>
        /// Must run before AnalyticsSend_Awake and SeedAnalyticsUserID, which both use the
        /// Analytics singleton.
        /// </summary>
        void InitialiseAnalytics(LoadingStep results)
        {
            Logger.InfoFormat("Initialising Analytics");
            MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Initalising Analytics");
            MonoSingletonAuto<Analytics>.Instance.Init();
            Logger.InfoFormat("Analytics Initialised");
        }

        /// <summary>
        /// Sends the Awake event with one parameter, had_oom, taken from DeathMarker.WasOOM.
        /// </summary>
        void AnalyticsSend_Awake(LoadingStep results)
        {
            Logger.InfoFormat("Sending Analytics Event: {0}", AnalyticsEvents.Technical._Awake.Name);

            var oom = DeathMarker.WasOOM;
            Dictionary<string, object> parameters = new Dictionary<string, object>()
                {
                    { "had_oom", oom },
                };

            MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Technical.Awake(), parameters);

            MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Sent Analytics Awake Event");
            Logger.InfoFormat("Sent Analytics Event: {0}", AnalyticsEvents.Technical._Awake.Name);
        }

        /// <summary>
        /// Sent as the second-to-last step, with no parameters, once every earlier step has passed.
        /// </summary>
        void AnalyticsSend_PostBoot(LoadingStep results)
        {
            Logger.InfoFormat("Sending Analytics Event: {0}", AnalyticsEvents.Technical._PostBoot.Name);
            MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Technical.PostBoot(), null);
            Logger.InfoFormat("Sent Analytics Event: {0}", AnalyticsEvents.Technical._PostBoot.Name);
        }

        /// <summary>
        /// Runs after login so ConfigureZendesk(true) can read the profile name and AdminID.
        /// </summary>
        void InitialiseZendesk(LoadingStep results)
        {
            MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Initialising Zendesk");
            Logger.InfoFormat("Initialising Zendesk");

            InitialiseZendeskInternal(true);

            Logger.InfoFormat("Zendesk Initialised");
        }

        /// <summary>
        /// The helper is looked up as a component on the EPSNotificationManager object. When it is
        /// missing the step only logs an error and returns without calling Fatal or Retry, so the
        /// boot continues.
        /// </summary>
        void InitializeLocalNotifications(LoadingStep results)
        {
            MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Initializing local notifications");

            var scheduleNotificationHelper = MonoSingleton<EPSNotificationManager>.Instance.GetComponent<ScheduleNotificationHelper>();
            if (scheduleNotificationHelper == null)
            {
                Logger.ErrorFormat("Failed to enable Notification Helper as it was null");
                return;
            }
            scheduleNotificationHelper.Init();
            Logger.InfoFormat("Inititalize Local Notifications");
        }

        /// <summary>
        /// All four connection error types routed here open the same ConnectionErrorPopup.
        /// </summary>
        private static void ShowConnectionError(ServerDataManager.ServerErrorType errorType)
        {
            string name = EnumHelper.EnumName(typeof (ServerDataManager.ServerErrorType), (int)errorType);

            PopupManager.LaunchPopup(ConnectionErrorPopup.Launch());
        }

        /// <summary>
        /// Expects the server error string to hold an integer number of seconds after its first
        /// '='; for example, "...=5400" gives a TimeSpan of 1 h 30 min, which MakeTime formats. A
        /// string with no '=' or a non-integer value throws from the indexer or int.Parse. The
        /// primary button opens the forum page and quits; the secondary only quits.
        /// </summary>
        private static void ShowMaintenanceError()
        {
            int endTime = int.Parse(MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString().Split('=')[1]);
            TimeSpan timeleft = new TimeSpan(0, 0, endTime);

            PopupManager.LaunchPopup(
                GenericPopup.LaunchTwoButtonPopup(LocalisationManager.Instance.LookupString("error.maintenance.title"),
                    LocalisationManager.Instance.LookupString("error.maintenance.description",
                        LocalisationManager.Instance.MakeTime(timeleft)),
                    LocalisationManager.Instance.LookupString("error.maintenance.forumaction"),
                    LocalisationManager.Instance.LookupString("error.maintenance.exitaction")).SetSecondaryButtonAction(
                        Application.Quit).SetPrimaryButtonAction(() =>
                        {
                            Application.OpenURL("https://forum.example");
                            Application.Quit();
                        }));
        }

        /// <summary>
        /// Uses the same '=' seconds parsing as the maintenance popup. The primary button clears
        /// the stored server error and rolls back the nonce before Reboot, so the next boot starts
        /// without the old error; the secondary quits.
        /// </summary>
        private static void ShowMultipleLoginsError()
        {
            int endTime = int.Parse(MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString().Split('=')[1]);
            TimeSpan timeleft = new TimeSpan(0, 0, endTime);

            PopupManager.LaunchPopup(
                GenericPopup.LaunchTwoButtonPopup(LocalisationManager.Instance.LookupString("error.multiplelogins.title"),
                    LocalisationManager.Instance.LookupString("error.multiplelogins.description",
                        LocalisationManager.Instance.MakeTime(timeleft)),
                    LocalisationManager.Instance.LookupString("error.multiplelogins.reboot"),
                    LocalisationManager.Instance.LookupString("error.multiplelogins.quit"))
                    .SetSecondaryButtonAction(Application.Quit)
                    .SetPrimaryButtonAction(() =>
                    {
                        MonoSingletonAuto<ServerDataManager>.Instance.ClearServerError();
                        MonoSingletonAuto<ServerDataManager>.Instance.RollBackNonce();

                        BootManager.Reboot();
                    }));
        }

        /// <summary>
        /// Reports the raw error string to the crash log before showing the popup. Reboot clears
        /// the error and rolls back the nonce first. Contact support opens a Zendesk request
        /// carrying the same error string and leaves the popup's outcome to Zendesk rather than
        /// quitting.
        /// </summary>
        private static void ShowGenericError()
        {
            MonoSingletonAuto<CrashLog>.Instance.LogHandledError(MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString());

            PopupManager.LaunchPopup(
                GenericPopup.LaunchTwoButtonPopup(LocalisationManager.Instance.LookupString("error.generic.title"),
                    LocalisationManager.Instance.LookupString("error.generic.description"),
                    LocalisationManager.Instance.LookupString("error.generic.reboot"),
                    LocalisationManager.Instance.LookupString("error.generic.contactsupport"))
                    .SetPrimaryButtonAction(() =>
                    {
                        MonoSingletonAuto<ServerDataManager>.Instance.ClearServerError();
                        MonoSingletonAuto<ServerDataManager>.Instance.RollBackNonce();

                        BootManager.Reboot();
                    })
                    .SetSecondaryButtonAction(() =>
                    {
                        ZDKRequests.ShowRequestCreationWithConfig(new ZDKRequestCreationConfig()
                        {
                            RequestSubject = "Unhandled Error Occurred",
                            AdditionalRequestInfo = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString(),
                            Tags = new string[] { "automated", "error" }
                        });
                    }));
        }

        /// <summary>
        /// Reloads build index 0 in single mode, which replaces every loaded scene. Calls made
        /// while a boot is running, or after one timed out or failed, return without doing
        /// anything.
        /// </summary>
        public static void Reboot()
        {
            if (!bootComplete)
                return;
            SceneManager.LoadScene(0);
        }

        /// <summary>
        /// Registered with ServerDataManager during login and picks a popup for each error type;
        /// types not listed fall through to default and show nothing.
        /// </summary>
        private static void ServerErrorHandler(ServerDataManager.ServerErrorType errorType)
        {
            switch (errorType)
            {
                case ServerDataManager.ServerErrorType.NetworkError:
                case ServerDataManager.ServerErrorType.TimeOut:
                case ServerDataManager.ServerErrorType.NoConnection:
                case ServerDataManager.ServerErrorType.Portal:
                    ShowConnectionError(errorType);
                    break;
                case ServerDataManager.ServerErrorType.ServerMaintenance:
                    ShowMaintenanceError();
                    break;
                case ServerDataManager.ServerErrorType.MultipleActiveLogIns:
                    ShowMultipleLoginsError();
                    break;
                case ServerDataManager.ServerErrorType.DeviceUnsupported:
                    PopupManager.LaunchPopup(GenericPopup.LaunchTwoButtonPopup(LocalisationManager.Instance.LookupString("error.deviceunsupported.title"),
                        LocalisationManager.Instance.LookupString("error.deviceunsupported.description"),
                        LocalisationManager.Instance.LookupString("error.deviceunsupported.visitforum"),
                        LocalisationManager.Instance.LookupString("error.deviceunsupported.quit"))
                        .SetSecondaryButtonAction(Application.Quit)
                        .SetPrimaryButtonAction(() =>
                        {
                            Application.OpenURL("https://forum.example");
                        }));
                    break;
                case ServerDataManager.ServerErrorType.ProfileBlocked:
                    // Expects "account:seconds", where the second part is the ban expiry in Unix
                    // epoch seconds and the first part goes into the appeal subject.
                    string[] parts = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString().Split(':');
                    DateTime banExpires = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(int.Parse(parts[1]));
                    // Remaining ban time; for an expiry two hours after the current UTC time this
                    // is 2 h, and it is negative if the expiry has already passed.
                    TimeSpan timeleft = banExpires - DateTime.UtcNow;
                    PopupManager.LaunchPopup(GenericPopup.LaunchTwoButtonPopup(LocalisationManager.Instance.LookupString("error.profileblocked.title"),
                        LocalisationManager.Instance.LookupString("error.profileblocked.description", LocalisationManager.Instance.MakeTime(timeleft)),
                        LocalisationManager.Instance.LookupString("error.profileblocked.contactsupport"),
                        LocalisationManager.Instance.LookupString("error.profileblocked.quit"))
                        .SetSecondaryButtonAction(Application.Quit)
                        .SetPrimaryButtonAction(() =>
                        {
                            ZDKRequests.ShowRequestCreationWithConfig(
                            new ZDKRequestCreationConfig()
                            {
                                RequestSubject = "Ban Appeal - Account: " + parts[0],
                                AdditionalRequestInfo = MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString(),
                                Tags = new string[] { "automated", "ban-appeal" }
                            });
                        }));
                    break;
                // A refused request gets the generic popup, which logs the error and offers reboot
                // or support.
                case ServerDataManager.ServerErrorType.ServerRefused:
                    ShowGenericError();
                    break;
                // The primary button opens the store listing and then quits, so the player cannot
                // continue on the old client.
                case ServerDataManager.ServerErrorType.ForcedUpdate:
                    PopupManager.LaunchPopup(GenericPopup.LaunchTwoButtonPopup(LocalisationManager.Instance.LookupString("error.forcedupdate.title"),
                        LocalisationManager.Instance.LookupString("error.forcedupdate.description"),
                        LocalisationManager.Instance.LookupString("error.forcedupdate.updateaction"),
                        LocalisationManager.Instance.LookupString("error.forcedupdate.exitaction"))
                        .SetSecondaryButtonAction(Application.Quit)
                        .SetPrimaryButtonAction(() =>
                        {
                            Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.cardgame");
                            Application.Quit();
                        }));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Loads the audio prefab from Resources path "Audio/Audio" and instantiates it. A missing
        /// prefab is only logged at info level and the boot continues without it.
        /// </summary>
        void InitialiseFabricAudio(LoadingStep results)
        {
            MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Initialising Fabric Audio");
            Logger.InfoFormat("Initialising Fabric Audio");
            var fabricAudioPrefab = Resources.Load<GameObject>("Audio/Audio");
            if (fabricAudioPrefab != null)
            {
                GameObject.Instantiate(fabricAudioPrefab);
                Logger.InfoFormat("Fabric Audio Initialised");
            }
            else
            {
                Logger.InfoFormat("Fabric Audio Failed to Initialise");
            }
        }

        /// <summary>
        /// Runs after login so GetAnalID and GetName return the logged-in profile's values. The
        /// same ID goes to both analytics and the crash log, so their records can be matched.
        /// </summary>
        void SeedAnalyticsUserID(LoadingStep results)
        {
            Logger.InfoFormat("Adding UserID to Analytics Session");
            MonoSingletonAuto<Analytics>.Instance.SetUserId((string)MonoSingletonAuto<ProfileManager>.Instance.GetAnalID());
            Logger.InfoFormat("Adding UserID to Crashlog data");
            MonoSingletonAuto<CrashLog>.Instance.SetValue("AnalID", (string)MonoSingletonAuto<ProfileManager>.Instance.GetAnalID());
            MonoSingletonAuto<CrashLog>.Instance.SetUsername(MonoSingletonAuto<ProfileManager>.Instance.GetName());
            Logger.InfoFormat("UserID Added");
        }

        /// <summary>
        /// Logs in to the backend and turns the outcome into step results. UserCancel is fatal;
        /// forced update, a blocked profile and maintenance wait forever; any status other than
        /// Ended is a retry. A declined account merge also retries with a fresh timer.
        /// </summary>
        IEnumerator FetchBackendDataAndLogin(LoadingStep results)
        {
            Logger.Info("Beginning Server Login");
            MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Beginning Metagame Server Connection");
            // Clears the "Boot1" file group set at the start of BootProcess.
            MonoSingletonAuto<ProfileManager>.Instance.ResetBootFileGroups();

            //Register to hear errors
            MonoSingletonAuto<ServerDataManager>.Instance.RegisterNetworkErrorDel(ServerErrorHandler);

            // Started separately rather than awaited; this step instead polls logInStatus each
            // frame below.
            StartCoroutine(MonoSingletonAuto<ProfileManager>.Instance.WaitForInit());
            // Waits while the status is NotStarted, InProgress or Complete, and leaves on any
            // other status. Complete only moves the bar to 0.1.
            while (MonoSingletonAuto<ProfileManager>.Instance.logInStatus == ProfileManager.LogInStatus.InProgress ||
                   MonoSingletonAuto<ProfileManager>.Instance.logInStatus == ProfileManager.LogInStatus.NotStarted ||
                   MonoSingletonAuto<ProfileManager>.Instance.logInStatus == ProfileManager.LogInStatus.Complete)
            {
                if (MonoSingletonAuto<ProfileManager>.Instance.logInStatus == ProfileManager.LogInStatus.Complete)
                {
                    loadingProgress = 0.1f;
                }
                yield return waitForEndOfFrame;
            }

            // The final status name is sent to analytics before any of the checks below, so failed
            // logins are counted too.
            MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Technical.PostLogin(MonoSingletonAuto<ProfileManager>.Instance.logInStatus.ToString()), null);

            //These ones should never happen
            if (MonoSingletonAuto<ProfileManager>.Instance.logInStatus == ProfileManager.LogInStatus.UserCancel)
            {
                // Fatal makes BootProcess report the error and quit.
                results.Fatal("User Cancelled Guest Login - Game cannot proceed");
                yield break;
            }

            // A failed report with a forced update or blocked profile stops here.
            // ServerErrorHandler has popups for both types whose buttons quit or leave the app.
            if (MonoSingletonAuto<ProfileManager>.Instance.logInStatus == ProfileManager.LogInStatus.ReportFailed)
            {
                // Check for forced updates or profile issues
                if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.ForcedUpdate ||
                    MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.ProfileBlocked)
                {
                    // While waiting for the client to acknowledge they need to redirect to the app. store, loop here so the loader is also just sat around.
                    while (true) { yield return new WaitForEndOfFrame(); }
                }
            }

            // Maintenance gets the same popup as ShowMaintenanceError, launched here directly,
            // with the same '=' seconds parsing.
            if (MonoSingletonAuto<ProfileManager>.Instance.logInStatus == ProfileManager.LogInStatus.ReportFailed &&
                MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.ServerMaintenance)
            {
                int endTime = int.Parse(MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString().Split('=')[1]);
                TimeSpan timeleft = new TimeSpan(0, 0, endTime);

                PopupManager.LaunchPopup(
                    GenericPopup.LaunchTwoButtonPopup(LocalisationManager.Instance.LookupString("error.maintenance.title"),
                        LocalisationManager.Instance.LookupString("error.maintenance.description",
                            LocalisationManager.Instance.MakeTime(timeleft)),
                        LocalisationManager.Instance.LookupString("error.maintenance.forumaction"),
                        LocalisationManager.Instance.LookupString("error.maintenance.exitaction")).SetSecondaryButtonAction(
                            Application.Quit).SetPrimaryButtonAction(() =>
                            {
                                Application.OpenURL("https://forum.example");
                                Application.Quit();
                            }));
                //We do not want to proceed
                while (true) { yield return new WaitForEndOfFrame(); }
            }

            //It is an unexpected event and we do not want to proceed
            if (MonoSingletonAuto<ProfileManager>.Instance.logInStatus != ProfileManager.LogInStatus.Ended)
            {
                // Any status other than Ended reaching this point is reported as a handled
                // exception and the whole step list is retried.
                MonoSingletonAuto<CrashLog>.Instance.LogHandledException(new Exception(string.Format("Unexpected response from Log In attempt, looping boot")));
                results.Retry(string.Format("Unexpected response from Log In attempt ({0}), looping boot", MonoSingletonAuto<ProfileManager>.Instance.logInStatus.ToString()));
                yield break;
            }

            // On the first social login to a profile that has already started the tutorial, the
            // player is asked whether to keep it.
            if (MonoSingletonAuto<ProfileManager>.Instance.WasFirstSocialLogin)
            {
                if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().TutorialStage > 0)
                {
                    // Set by either button; the loop below polls it each frame until the player
                    // answers.
                    bool gotResponse = false;
                    PopupManager.LaunchPopup(
                        GenericPopup.LaunchTwoButtonPopup(LocalisationManager.Instance.LookupString((Application.platform == RuntimePlatform.IPhonePlayer) ? "tutorial.merge.popup.title.ios" : "tutorial.merge.popup.title.gplay"),
                    LocalisationManager.Instance.LookupString("tutorial.merge.popup.text", MonoSingletonAuto<ProfileManager>.Instance.GetName()),
                    LocalisationManager.Instance.LookupString("common.yes"),
                    LocalisationManager.Instance.LookupString("common.no"))
                    .SetPrimaryButtonAction(() =>
                    {
                        gotResponse = true;
                    })
                    .SetSecondaryButtonAction(() =>
                    {
                        //Sign out
                        MonoSingleton<EPSUnitySocialHelper>.Instance.SignOut(false);
                        //Remove the UID
                        MonoSingletonAuto<ServerDataManager>.Instance.DeleteUIDFile();
                        //Move on & reboot
                        gotResponse = true;
                        // Declining signs out and deletes the UID file, then asks for a retry with
                        // a fresh timer so the next attempt logs in from scratch.
                        results.ResetTimer = true;
                        results.Retry("Login aborted");
                    }));

                    while (!gotResponse)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    // Only the decline button sets a retry, so accepting falls through to the
                    // success path.
                    if (results.wasRetryError)
                    {
                        yield break;
                    }
                }
            }

            Logger.InfoFormat("Login was successful, AdminID: {0}", MonoSingletonAuto<ProfileManager>.Instance.GetProfile().AdminID);
            // Login done; the DLC step continues the bar from this value.
            loadingProgress = 0.2f;

            // A login count of 0 or 1 counts as a first launch; later logins send SessionAccount,
            // filled with the current UTC time for both times and with empty strings and zeros.
            if (MonoSingletonAuto<ProfileManager>.Instance.LoginCount() <= 1)
            {
                MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Standard.FirstLaunch(), null);
            }
            else
            {
                MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Standard.SessionAccount(DateTime.UtcNow, DateTime.UtcNow, 0, string.Empty,
                    string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, 0, string.Empty, 0, string.Empty,
                    string.Empty, string.Empty), null);
            }

            // When the social link changed, a copy of the crash log's breadcrumb trail is
            // attached. The event is a sign-up on the first login and a device link on later ones.
            if (MonoSingletonAuto<ProfileManager>.Instance.GetSocialLinkChanged())
            {
                var crumbTrail = MonoSingletonAuto<CrashLog>.Instance.CrumbTrail.ToArray();
                if (MonoSingletonAuto<ProfileManager>.Instance.LoginCount() <= 1)
                {
                    MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Standard.PlatformSignUp(crumbTrail), null);
                }
                else
                {
                    MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Standard.DeviceLinked(crumbTrail), null);
                }
            }
        }

        /// <summary>
        /// Leaves a breadcrumb and initialises EPSFacebookManager; no failure is reported to the
        /// step.
        /// </summary>
        void InitialiseFacebook(LoadingStep results)
        {
            MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Initialising Facebook");
            EPSFacebookManager.Init();
        }

        /// <summary>
        /// Runs after login, so it clears the NewCards and ModifiedCards of the logged-in profile
        /// on every successful or retried pass.
        /// </summary>
        private void ResetNewCardCounter(LoadingStep results)
        {
            MonoSingletonAuto<ProfileManager>.Instance.NewCards.Clear();
            MonoSingletonAuto<ProfileManager>.Instance.ModifiedCards.Clear();
        }

        /// <summary>
        /// Download progress fills the bar from 0.2 to 0.9. If the manager is still BadPlatform
        /// after the wait, no asset bundles exist for this platform and the boot is fatal. If the
        /// download failed, the boot retries.
        /// </summary>
        IEnumerator GetDLC(LoadingStep results)
        {
            // Starts the asset download and reports progress until the manager leaves the
            // InProgress state.
            Logger.Info("Beginning DLC Download");
            MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Beginning DLC Download");

            //Fetch DLC
            ZeusAssetManifestManager.Instance.StartDownloadingAssets();

            // Polled once per frame; each pass refreshes both the bar and the message.
            while (ZeusAssetManifestManager.Instance.CurrentState == ZeusAssetManifestManager.DownloadState.InProgress)
            {
                // Maps download progress 0 to 1 onto 0.2 to 0.9; for example, 0.5 gives 0.2 + 0.35
                // = 0.55.
                loadingProgress = 0.2f + (ZeusAssetManifestManager.Instance.CurrentProgress * 0.7f);
                // The current item is itself a localisation key; its text is inserted into the
                // "assetbundle.downloading" message.
                var message = ZeusAssetManifestManager.Instance.CurrentItem;
                message = LocalisationManager.Instance.LookupString(message);
                loadingMessage = LocalisationManager.Instance.LookupString("assetbundle.downloading", message);
                yield return waitForEndOfFrame;
            }

            // BadPlatform is checked before Failed: no bundles for this platform cannot be fixed
            // by retrying, so it is fatal.
            if (ZeusAssetManifestManager.Instance.CurrentState == ZeusAssetManifestManager.DownloadState.BadPlatform)
            {
                MonoSingletonAuto<CrashLog>.Instance.LogHandledException(new Exception("Game cannot run this platform as no AssetBundles are available"));
                results.Fatal("Game cannot run this platform as no AssetBundles are available");
                yield break;
            }

            // A failed download asks BootProcess to rerun every step, login included.
            if (ZeusAssetManifestManager.Instance.CurrentState == ZeusAssetManifestManager.DownloadState.Failed)
            {
                MonoSingletonAuto<CrashLog>.Instance.LogHandledException(new Exception("Error during DLC download process, restarting boot"));
                results.Retry("Error during DLC download process, restarting boot");
                yield break;
            }

            // Reached only when the state is neither InProgress, BadPlatform nor Failed.
            loadingMessage = LocalisationManager.Instance.LookupString("assetbundle.finished");
        }

        void LogDeviceStats(LoadingStep results)
        {
            Logger.InfoFormat("SystemInfo.deviceModel: {0}", SystemInfo.deviceModel);
        }

        /// <summary>
        /// Sets up in-app purchases only once: when InitialProductAddCompleted is already true, for
        /// example on a retry pass, the step does nothing. It starts the initialisation and returns
        /// without waiting for it to finish.
        /// </summary>
        void LoadShopItems(LoadingStep results)
        {
            MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Loading Shop Items");

            if (!MonoSingletonAuto<IAPManager>.Instance.InitialProductAddCompleted)
            {
                // Product IDs come from OfferManager, and purchase events go to PurchaseManager's
                // handler.
                string[] ids = MonoSingletonAuto<OfferManager>.Instance.GetIAPIDs();

                IAPManager.PurchaseEventDel onPurchASEvent = MonoSingletonAuto<PurchaseManager>.Instance.PurchaseEventHandler;

                // PostIapInit is passed in two of the callback slots.
                MonoSingletonAuto<IAPManager>.Instance.Init(onPurchASEvent, ids, null, null, PostIapInit, null, PostIapInit, null);
            }
        }

        /// <summary>
        /// Sets the bar to 0.9 and waits for the news image cache to be set up; no failure is
        /// reported to the step.
        /// </summary>
        IEnumerator LoadNewsItems(LoadingStep results)
        {
            loadingProgress = 0.9f;
            loadingMessage = LocalisationManager.Instance.LookupString("news.downloading");
            MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Loading News Items");

            yield return StartCoroutine(MonoSingletonAuto<NewsManager>.Instance.SetupImageCache());
        }

        /// <summary>
        /// Removes every existing TutorialController, including any kept alive from an earlier boot
        /// by DontDestroyOnLoad, so exactly one persists when the prefab is set.
        /// </summary>
        void InitialiseTutorial(LoadingStep results)
        {
            MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Initialising Tutorial");
            // Destroy any previous tutorial walkers.
            var walkers = FindObjectsOfType<TutorialController>();
            foreach (var tutorialWalker in walkers)
            {
                Destroy(tutorialWalker.gameObject);
            }

            if (TutorialPrefab != null)
            {
                // Load the walker
                var walker = Instantiate(TutorialPrefab);
                // Called on the component, so Unity keeps its whole GameObject across scene loads.
                DontDestroyOnLoad(walker);
            }
            else
            {
                Debug.LogWarning("Tutorial prefab not assigned.");
            }
        }

        /// <summary>
        /// Static callback given to IAPManager.Init; starts purchase cleanup with the
        /// purchaseCleanupAfter value from the meta constants.
        /// </summary>
        static void PostIapInit()
        {
            MonoSingletonAuto<IAPManager>.Instance.StartPurchaseCleanUp(MetaConstsManager.metaConsts.purchaseCleanupAfter);
        }

        /// <summary>
        /// Parallel UI coroutine. It shows the splash for 3 real-time seconds, then shows either
        /// the loading screen until loadingComplete or nothing if the boot already finished. It
        /// then opens the next scene. It only reaches the destination choice after loadingComplete
        /// is true.
        /// </summary>
        IEnumerator LoadUI()
        {
            // Marks the splash as loaded before its additive load starts.
            loadedCompanySplash = true;

            // Loaded additively so the scene that runs the boot stays loaded beneath it.
            yield return SceneManager.LoadSceneAsync(SplashscreenSceneName, LoadSceneMode.Additive);

            // for EPS Branding
            Logger.Info("Company Splash Screen Presented");
            yield return new WaitForSecondsRealtime(CompanySplashScreenDisplayTime);

            // We have logged in but data isn't ready, display the DLC loading screen
            if (!loadingComplete)
            {
                // The boot is still running, so the loading screen is shown.
                Logger.Info("Removing Company Splash Screen, Replacing with DLC Load Screen");
                loadedGameSplash = true;
                // The loading screen is loaded before the splash is unloaded, so there is no frame
                // without UI.
                yield return SceneManager.LoadSceneAsync(DLCLoadingScreenSceneName, LoadSceneMode.Additive);
                loadedCompanySplash = false;
                yield return SceneManager.UnloadSceneAsync(SplashscreenSceneName);
                // The LoadingUI comes from the loading-screen scene just loaded.
                var loadingScreenController = FindObjectOfType<LoadingUI>();
                // Copies the shared progress and message into the loading screen every frame until
                // BootProcess sets loadingComplete.
                while (!loadingComplete)
                {
                    loadingScreenController.UpdateProgress(loadingProgress, loadingMessage);
                    yield return waitForEndOfFrame;
                }
                loadingScreenController.UpdateProgress(1, "Load Complete");

                // Uses scaled time, unlike the splash wait, so the short pause on the finished bar
                // follows Time.timeScale.
                yield return new WaitForSeconds(0.1f);

                loadedGameSplash = false;
            }
            // We have everything loaded all in a single frame, no need to display any loading
            else
            {
                // The steps finished during the splash, so only the splash is removed.
                Logger.Info("Removing Company Splash Screen, loading already finished");
                loadedCompanySplash = false;
                yield return SceneManager.UnloadSceneAsync(SplashscreenSceneName);
            }

            // The tutorial takes priority when its PreventFrontendLoad flag is set; otherwise a
            // profile marked as in a game rejoins; otherwise the frontend opens.
            if (TutorialController.Instance != null && TutorialController.Instance.CheckFlags(TutorialController.StateFlags.PreventFrontendLoad))
            {
                yield return OpenTutorialGame();
            }
            else if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().IsInGame)
            {
                yield return OpenRejoinGame();
            }
            else
            {
                yield return OpenGame();
            }
        }

        /// <summary>
        /// Makes sure the first "player" and "deck" cards have assigned IIDs before a game
        /// launches. If either card is missing it only logs and returns, and the caller continues
        /// launching.
        /// </summary>
        private IEnumerator FillProfile()
        {
            // If something went wrong, we're going to need to start again
            var selectedPlayer = MonoSingletonAuto<ProfileManager>.Instance.GetCards("player").FirstOrDefault();
            if (selectedPlayer == null)
            {
                Logger.Error("Player has no player");
                yield break;
            }

            var active = MonoSingletonAuto<ProfileManager>.Instance.GetCards("deck").FirstOrDefault();
            if (active == null)
            {
                Logger.Error("Player has no decks");
                yield break;
            }

            // Both cards already have at least one assigned IID, so there is nothing to fetch.
            if ((selectedPlayer.AssignedIIDs != null && selectedPlayer.AssignedIIDs.Length > 0) &&
                (active.AssignedIIDs != null && active.AssignedIIDs.Length > 0))
            {
                yield break;
            }

            // Otherwise decks are fetched and the method waits, frame by frame, until the
            // ServerDataManager request queue is empty.
            MonoSingletonAuto<ProfileManager>.Instance.FetchDecks(false);

            //This needs to be done before we push any game settings because it MUST have a valid starter deck and player selected.
            while (MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue() > 0)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Launches the tutorial game. It reuses the loading screen if LoadUI left it loaded, or
        /// loads it when the boot finished during the splash.
        /// </summary>
        private IEnumerator OpenTutorialGame()
        {
            yield return FillProfile();
            var loadingScreenController = FindObjectOfType<LoadingUI>();
            if (loadingScreenController == null)
            {
                yield return SceneManager.LoadSceneAsync(DLCLoadingScreenSceneName, LoadSceneMode.Additive);
                loadingScreenController = FindObjectOfType<LoadingUI>();
            }

            // The shared progress fields are reused here only as local values; after
            // loadingComplete nothing else reads them.
            loadingProgress = 0.1f;
            loadingMessage = "Loading First Game";
            loadingScreenController.UpdateProgress(loadingProgress, loadingMessage);

            // GameLauncher is loaded additively so the loading screen stays on top while the game
            // is prepared.
            yield return SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);

            // The controller must be fetched after the launcher scene has loaded.
            var controller = FindObjectOfType<GameLaunchFlowController>();

            loadingProgress = 0.5f;
            loadingScreenController.UpdateProgress(loadingProgress, loadingMessage);

            // Go to the game screen
            yield return SceneManager.UnloadSceneAsync(0);

            controller.JoinTutorialGame();

            // Polls each frame until the launcher reports the game ready, and only then removes
            // the loading screen.
            while (!controller.IsGameReadyToStart)
            {
                yield return null;
            }

            Logger.Info("Removing DLC Load Screen");
            loadingProgress = 1;
            loadingScreenController.UpdateProgress(loadingProgress, loadingMessage);
            yield return SceneManager.UnloadSceneAsync(DLCLoadingScreenSceneName);
        }

        /// <summary>
        /// Same sequence as OpenTutorialGame, except for the message and calling RejoinGame to
        /// return to the game the profile is marked as being in.
        /// </summary>
        private IEnumerator OpenRejoinGame()
        {
            yield return FillProfile();

            var loadingScreenController = FindObjectOfType<LoadingUI>();
            if (loadingScreenController == null)
            {
                yield return SceneManager.LoadSceneAsync(DLCLoadingScreenSceneName, LoadSceneMode.Additive);
                loadingScreenController = FindObjectOfType<LoadingUI>();
            }

            loadingProgress = 0.1f;
            loadingMessage = "Loading Game";
            loadingScreenController.UpdateProgress(loadingProgress, loadingMessage);

            yield return SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);

            var controller = FindObjectOfType<GameLaunchFlowController>();
            loadingProgress = 0.5f;
            loadingScreenController.UpdateProgress(loadingProgress, loadingMessage);

            // Go to the game screen
            yield return SceneManager.UnloadSceneAsync(0);

            controller.RejoinGame();
            while (!controller.IsGameReadyToStart)
            {
                yield return null;
            }

            Logger.Info("Removing DLC Load Screen");
            loadingProgress = 1;
            loadingScreenController.UpdateProgress(loadingProgress, loadingMessage);
            yield return SceneManager.UnloadSceneAsync(DLCLoadingScreenSceneName);
        }

        /// <summary>
        /// Opens the frontend. It removes the loading screen only if it is loaded, since it is
        /// absent when the boot finished during the splash.
        /// </summary>
        private IEnumerator OpenGame()
        {
            Logger.Info("Removing DLC Load Screen");

            if (SceneManager.GetSceneByName(DLCLoadingScreenSceneName).isLoaded)
                yield return SceneManager.UnloadSceneAsync(DLCLoadingScreenSceneName);
            // Frontend is loaded additively, then set up with all cards, maps and game configs
            // from DataStore before build index 0 is unloaded.
            yield return SceneManager.LoadSceneAsync(InitialSceneName, LoadSceneMode.Additive);

            var uiManager = FindObjectOfType<UIManager>();
            uiManager.Setup(DataStore.Instance.GameData.AllCards, DataStore.Instance.GameData.AllMaps, 0, DataStore.Instance.GameData.AllGameConfigs, 0);

            yield return SceneManager.UnloadSceneAsync(0);
        }

        /// <summary>
        /// Builds the Zendesk identity and custom fields. Logged in: authenticates with the profile
        /// name and AdminID, then adds an AdminID field and a client version that includes the
        /// profile's client version. Not logged in: sets only device fields, with a bundle-only
        /// version, before anonymous authentication.
        /// </summary>
        public static void ConfigureZendesk(bool loggedIn)
        {
            Hashtable customFields = new Hashtable();

            if (loggedIn)
            {
                ZDKConfig.AuthenticateAnonymousIdentity(MonoSingletonAuto<ProfileManager>.Instance.GetName(), string.Empty, MonoSingletonAuto<ProfileManager>.Instance.GetProfile().AdminID);

                customFields.Add(114098914212, MonoSingletonAuto<ProfileManager>.Instance.GetProfile().AdminID);
                // On Android, with bundle version 1.2, version code 34 and client version v5, this
                // yields "1.2 (34) - v5"; on other platforms it is "1.2 - v5".
                customFields.Add(22690412 /* Client Version */, (Application.platform == RuntimePlatform.Android ? string.Format("{0} ({1}) - {2}", EPS.EPSBuildSettings.AndroidBundleVersion, EPS.EPSBuildSettings.AndroidBundleVersionCode, MonoSingletonAuto<ProfileManager>.Instance.GetClientVersion()) :
                        string.Format("{0} - {1}", EPS.EPSBuildSettings.iOSBundleVersion, MonoSingletonAuto<ProfileManager>.Instance.GetClientVersion())));
                customFields.Add(22693011 /* Device Type */, SystemInfo.deviceModel);
                customFields.Add(23170823 /* Operating System */, SystemInfo.operatingSystem);
                customFields.Add(29412007 /* Platform / Portal */, "CCD");
                // iPhone reports Apple; any other platform reports Amazon when the Amazon build
                // flag is set, and otherwise Google Play.
                customFields.Add(29437787 /* Store */, Application.platform == RuntimePlatform.IPhonePlayer ? "Apple" : EPSBuildSettings.AmazonBuild ? "Amazon" : "Google Play");

                ZDKConfig.SetCustomFields(customFields);
            }
            else
            {
                customFields.Add(22690412 /* Client Version */, (Application.platform == RuntimePlatform.Android ? string.Format("{0} ({1})", EPS.EPSBuildSettings.AndroidBundleVersion, EPS.EPSBuildSettings.AndroidBundleVersionCode) :
                    string.Format("{0}", EPS.EPSBuildSettings.iOSBundleVersion)));
                customFields.Add(22693011 /* Device Type */, SystemInfo.deviceModel);
                customFields.Add(23170823 /* Operating System */, SystemInfo.operatingSystem);
                customFields.Add(29412007 /* Platform / Portal */, "CCD");
                customFields.Add(29437787 /* Store */, Application.platform == RuntimePlatform.IPhonePlayer ? "Apple" : EPSBuildSettings.AmazonBuild ? "Amazon" : "Google Play");

                ZDKConfig.SetCustomFields(customFields);
                ZDKConfig.AuthenticateAnonymousIdentity();
            }
        }

        /// <summary>
        /// Used both by the Zendesk boot step with true and by the timeout path with false, so
        /// Zendesk is set up even when login never succeeded.
        /// </summary>
        private void InitialiseZendeskInternal(bool loggedIn)
        {
            //Zendesk Setup
            ZDKConfig.Initialize(gameObject, "https://support.example", "YOUR_ZENDESK_APP_ID", "YOUR_ZENDESK_CLIENT_ID");
            ConfigureZendesk(loggedIn);
        }

        /// <summary>
        /// Initialises all the logger appenders and enables them
        /// </summary>
        private void InitialiseLogging()
        {
            try
            {
                // Unity doesn't load both formats of the config and our file loading is platform specific,
                // so we can't write our own file loader via Resources or anything. So we need to specifically
                // load the log4net file, rather than taking it through Resources.
                var res = Resources.Load<TextAsset>("log4net");
                // Without the log4net asset, log4net stays unconfigured and the later Logger calls
                // have no configured appenders; only Debug output remains.
                if (res == null)
                {
                    // This will fail hard in release builds as we don't have any config setup
                    Debug.Log("Could not init logging");
                    return;
                }

                var document = new System.Xml.XmlDocument();
                // With no resolver, the XML load does not fetch external DTDs or entities
                // referenced by the config.
                document.XmlResolver = null;
                var stream = new System.IO.MemoryStream(res.bytes);
                document.Load(stream);

                // Configures log4net from the document's root element; any parse or configure
                // exception goes to the catch below, and the boot continues.
                log4net.Config.XmlConfigurator.Configure(document.DocumentElement);
                Logger.Info("Logging started");
            }
            catch (Exception e)
            {
                // Try to throw it through Debug - at this point, we don't have a fallback
                Debug.LogError(e);
            }
        }
    }
}
