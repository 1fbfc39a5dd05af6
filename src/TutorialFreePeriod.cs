/*
 * Runs a tutorial step that waits for the frontend's startup screen, refreshes its
 * backend-controlled data, and ends once the GameLauncher scene has loaded. It sends one funnel
 * event when the frontend is found and another when the step ends. The base Execute must finish
 * first, because WaitForScreen reads the UIManager that it finds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UI.Screens;
using Zeus.UI;

public class TutorialFreePeriod : Tutorial.FrontendTutorialStep
{
    [SerializeField]
    private FunnelEvents FrontendFound;

    [SerializeField]
    private FunnelEvents PeriodFinishedEvent;

    public override IEnumerator Execute(System.Action earlyComplete)
    {
        yield return base.Execute(earlyComplete);

        yield return WaitForScreen("NewStartupUI");

        Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FrontendFound), null);

        StartupUI startupScreen = null;

        while (startupScreen == null)
        {
            startupScreen = FindObjectOfType<Canvas>().GetComponentInChildren<StartupUI>();
            yield return waitTimer;
        }

        startupScreen.UpdateBackendControlledData();

        // Polls at each end of frame, so the step stays running until this scene reports that it
        // has loaded.
        while (!SceneManager.GetSceneByName("GameLauncher").isLoaded)
        {
            yield return waitTimer;
        }

        Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PeriodFinishedEvent), null);
    }

    public override string StepName
    {
        get
        {
            return "Free Period";
        }
    }
}
