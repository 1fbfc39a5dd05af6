using System;
using System.Collections;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Tutorial
{
    public class TutorialController : MonoBehaviour
    {
        [Flags]
        public enum StateFlags
        {
            // Frontend
            HideFrontEndUI = (1 << 0),              // Used during the Tutorial 2v2 battle, but can happen during others. It hides virtually all of the major UI elements that exist on the frontend.
            DeactivateBattleButton = (1 << 1),      // Used when in 2v2 Tutorial Arena to temporarily prevent players from joining an actual game.
            OverrideJoinGameButton = (1 << 2),      // Used to start Bot Battle: The first bot battle of the tutorial.
            ShowTutorialArenas = (1 << 3),          // Used to show the 'Tutorial 2v2' arena button in the Battle screen.
            HideNonTutorialArenas = (1 << 4),       // Used to hide all arena buttons that are NOT the Tutorial 2v2 arena. Often is used in conjunction with ShowTutorialArenas.
            PreventFrontendLoad = (1 << 5),         // Prevents the frontend from loading - it is replaced with a blank screen.
            HideGameUI = (1 << 6),
            DisableNavBar = (1 << 7),               // Will disable the NavBar entirely, no matter what Tutorial Step is occurring.
            DisableNavBarExceptDeckAndHome = (1 << 8),
            HideGold = (1 << 9),
            HideTrophies = (1 << 10),
            TutorialArenaFree = (1 << 11),          // Greys out the green background behind "FREE!" in the Arena Banner - used on the Battle screen to highlight the Tutorial 2v2 Arena.
            CharacterVisible = (1 << 12),

            // In Game
            HideTimer = (1 << 16),                  // Used to remove the player's timer during a tutorial battle.
            HideHand = (1 << 17),                   // Used to remove the ability to pick up and play cards during a tutorial battle.
            HideHeroAbility = (1 << 18),            // Used to remove the ability to use your hero's power during a battle.
            NoTimeLimit = (1 << 19),                // Currently just used to disable the bot from playing cards in Bot Battle 1.

            // Game Battle Steps
            BotBattle1 = (1 << 20),                 // Used during Bot Battle intros.
            BotBattle2 = (1 << 21),
            BotBattle3 = (1 << 22),
            BotBattle4 = (1 << 23),
            BotBattle5 = (1 << 24),

            ShowBotNameOnIntro = (1 << 25),         // After the VS screen appears, this will be triggered to set bot name text on the matchmaking screen.
            ShowBotNameOnGameOver = (1 << 26),      // When the GameOver screen appears, this will be triggered to set bot name text on the GameOver screen.

            ShuffleDeck = (1 << 27),                // Shuffles the deck when the battle begins.
        }

        public enum StepResult
        {
            Completed,
            Incomplete,
            Skipped,
            Error
        }
        public int CurrentStep { get; private set; }
        public int StartingStep;
        public int InformedStep { get; set; }
        public TutorialStep[] Steps;
        public int NumSteps
        {
            get
            {
                return 3;
            }
        }

        [CanBeNull]
        public static TutorialController Instance
        {
            get
            {
                // The instance is looked up lazily and then cached. If no controller is in the
                // scene this stays null, and later calls search again.
                if (_Instance == null)
                {
                    _Instance = FindObjectOfType<TutorialController>();
                }
                return _Instance;
            }
        }
        private static TutorialController _Instance = null;

        private Coroutine tutorialCoroutine;

        private StateFlags _Flags;

        public static bool TutorialNotComplete(Profile profile)
        {
            var instance = Instance;
            if (instance == null)
            {
                return false;
            }
            // A player counts as unfinished while their saved stage is below the step count. After
            // the tutorial the stage is 9999, which ends it. Without a controller this returns
            // false.
            return instance.Steps.Length > profile.TutorialStage;
        }

        public string CurrentStepName
        {
            get
            {
                if (-1 < CurrentStep && CurrentStep < Steps.Length && Steps[CurrentStep] != null)
                {
                    return Steps[CurrentStep].StepName;
                }
                return string.Format("<No Step> index: {0}", CurrentStep);
            }
        }

        public delegate void OnFlagsChangeDel(StateFlags flags);
        public StateFlags GetFlags()
        {
            return _Flags;
        }

        public bool CheckFlags(StateFlags flags)
        {
            // This is true only if every bit in flags is set. Passing 0 always returns true.
            return (_Flags & flags) == flags;
        }

        public void SetFlags(StateFlags value)
        {
            // This replaces the whole set of flags rather than merging them, and listeners always
            // hear about the change.
            _Flags = value;

            if (OnFlagsChangeSignal != null)
            {
                OnFlagsChangeSignal(_Flags);
            }
        }

        public void ClearFlags()
        {
            // Clearing every set bit leaves _Flags at zero.
            _Flags &= ~_Flags;

            if (OnFlagsChangeSignal != null)
            {
                OnFlagsChangeSignal(_Flags);
            }
        }
        public event OnFlagsChangeDel OnFlagsChangeSignal;

        public void MessageStep(string message, params object[] parameters)
        {
            // Messages sent when no step is active, or the current step is null, are dropped.
            if (-1 < CurrentStep && CurrentStep < Steps.Length && Steps[CurrentStep] != null)
            {
                Steps[CurrentStep].RecieveMessage(message, parameters);
            }
        }
        private void Awake()
        {
            Profile currentProfile = ProfileManager.Instance.GetProfile();

            Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GameLoaded), null);

            CurrentStep = currentProfile.TutorialStage;
            // Counts the progress popups among the steps already passed. For example, a stage of 5
            // with popups at steps 1 and 3 gives 2.
            InformedStep = Steps.Take(CurrentStep).Count(s => s != null && s.StepName == "Popup:'TutorialProgressPopup (TutorialProgressPopup)'");

            try
            {
                // Only a synchronous throw from starting the coroutine is caught here. Errors
                // inside steps are handled within ExecuteSteps.
                tutorialCoroutine = StartCoroutine(ExecuteSteps());
            }
            catch (Exception e)
            {
                CrashLog.Instance.LogHandledException(e);
            }
        }


        private IEnumerator ExecuteSteps()
        {
            StepResult stepResult = StepResult.Error;

            while (CurrentStep < Steps.Length)
            {
                string stepName = string.Empty;

                // The result is reset for each step, so a step that fails to start is reported as
                // Error.
                stepResult = StepResult.Error;
                bool completed = false;

                if (Steps[CurrentStep] != null)
                {
                    stepName = Steps[CurrentStep].StepName;
                    // Each step replaces the flags with its own. No step inherits flags from the
                    // one before it.
                    SetFlags(Steps[CurrentStep].StateFlags);

                    bool failed = false;
                    Exception failException = null;
                    IEnumerator stepIterator = null;

                    try
                    {
                        // EarlyComplete saves progress at once and marks completed, so the save is
                        // not sent a second time after the step ends.
                        stepIterator = Steps[CurrentStep].Execute(() =>
                        {
                            StepComplete(CurrentStep);
                            completed = true;
                        });
                    }
                    catch (Exception e)
                    {
                        failed = true;
                        failException = e;
                    }

                    if (!failed)
                    {

                        bool finished = false;
                        do
                        {
                            // MoveNext sits inside try because a yield cannot appear in a try with
                            // a catch. Current is still yielded once after a failure, then the
                            // loop exits.
                            try
                            {
                                finished = !stepIterator.MoveNext();
                            }
                            catch (Exception e)
                            {
                                failed = true;
                                failException = e;
                            }
                            yield return stepIterator.Current;
                        } while (!finished && !failed);


                        if (failed)
                        {
                            stepResult = StepResult.Error;
                            Debug.LogFormat("Tutorial step {0} - {1} failed", CurrentStep, Steps[CurrentStep].StepName);
                            Debug.LogException(failException);
                        }
                        else
                        {
                            stepResult = Steps[CurrentStep].Result;
                        }
                    }
                    else
                    {
                        // Flags are cleared only when Execute itself throws. A step that fails
                        // while running keeps its flags.
                        ClearFlags();
                    }

                    if (stepResult == StepResult.Incomplete)
                    {
                        // Decrementing here cancels the ++ below, so an Incomplete step runs
                        // again. It is not saved as complete.
                        CurrentStep--;
                    }
                    else
                    {
                        if (!completed)
                        {
                            StepComplete(CurrentStep);
                        }
                        OnStepEnded(CurrentStep);
                    }
                }

                CurrentStep++;
            }

            if (CurrentStep < 9999)
            {
                // 9999 marks the whole tutorial as done on the server, including the rows after
                // the last step.
                StepComplete(9999);

                CurrentStep = 9999;
            }

            ClearFlags();
        }

        private void StepComplete(int index)
        {
            // The server stores index + 1, which is the next step to run. Completing step 2 saves
            // stage 3.
            ProfileManager.Instance.RequestUpdateTutorialStage(
                    index + 1,
                    (bool error) =>
                    {
                        if (error)
                        {
                            PopupManager.LaunchPopup(GenericPopup.LaunchOneButtonPopup(
                                "Error Occurred",
                                "An error has occurred updating the Tutorial Step: " + ServerDataManager.Instance.GetErrorString(),
                                "Ok"));
                        }
                    }
                );
        }

        private void OnStepEnded(int index)
        {
            // index is assumed to be in range. ExecuteSteps only calls this for a non-null current
            // step.
            TutorialStep ts = Steps[index];

            if (ts != null)
            {
                if (ts.Result == StepResult.Error)
                {
                    CrashLog.Instance.LogHandledError("Tutorial Step Ended - index:'{0}' name:'{1}' result:'{2}' message:'{3}'",
                                                    index,
                                                    ts.StepName,
                                                    ts.Result,
                                                    ts.ResultMessage);
                }
                else
                {
                    CrashLog.Instance.LeaveBreadcrumb("Tutorial Step Ended - index:'{0}' name:'{1}' result:'{2}' message:'{3}'",
                                                    index,
                                                    ts.StepName,
                                                    ts.Result,
                                                    ts.ResultMessage);
                }
            }
        }

        /// <summary>
        /// Skips the tutorial - returns the player back to the beginning of the game for them to choose
        /// </summary>
        Coroutine finishTutorialCoroutine = null;
        public void SkipTutorial()
        {
            // A second skip is ignored while one is already finishing.
            if (finishTutorialCoroutine != null)
            {
                return;
            }
            if (tutorialCoroutine != null)
            {
                StopCoroutine(tutorialCoroutine);
            }

            finishTutorialCoroutine = StartCoroutine(FinishTutorialCoroutine());
        }

        IEnumerator FinishTutorialCoroutine()
        {
            // Start at the current step and complete everything the player has 'fast-forwarded' through.
            for (int i = CurrentStep; i < Steps.Length; i++)
            {
                StepComplete(i);
                yield return new WaitForSeconds(0.5f);
            }
            finishTutorialCoroutine = null;

            // The level reload waits until every queued server request has been sent, so no
            // progress is lost.
            while (ServerDataManager.Instance.RequestsInQueue() > 0)
            {
                yield return new WaitForSeconds(1f);
            }

            // Kick the player back to the start of the game
            Application.LoadLevel(0);
        }
    }
}
