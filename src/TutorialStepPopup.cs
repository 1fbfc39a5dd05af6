/*
 * Completes once its popup, if there is one, has been shown and closed. With waitTilFrontend set,
 * it first polls until Frontend is loaded and neither GameLaunchFlowController nor Boot is. It
 * then instantiates and launches PopupPrefab, sending PresentEvent when the popup opens and
 * CloseEvent once it is destroyed. A null PopupPrefab skips the popup.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TutorialStepPopup : Tutorial.FrontendTutorialStep
{
    public AbstractPopupController PopupPrefab;

    public bool waitTilFrontend;

   [SerializeField]
    private FunnelEvents PresentEvent;

   [SerializeField]
    private FunnelEvents CloseEvent;


    public override string StepName {
        get { return "Popup:'" + PopupPrefab + "'"; }
    }

    public override IEnumerator Execute(System.Action earlyComplete)
    {
        Result = Tutorial.TutorialController.StepResult.Completed;
        yield return base.Execute(earlyComplete);
        if (waitTilFrontend)
        {
            while (!SceneManager.GetSceneByName("Frontend").isLoaded || SceneManager.GetSceneByName("GameLaunchFlowController").isLoaded || SceneManager.GetSceneByName("Boot").isLoaded)
            {
                yield return waitTimer;
            }
        }
        if (PopupPrefab != null)
        {

            AbstractPopupController popup = Object.Instantiate(PopupPrefab);
            if (popup != null)
            {
                PopupManager.LaunchPopup(popup);

                Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PresentEvent), null);

                // Unity's overloaded null check becomes true once the popup object is destroyed,
                // so this loop waits for it to close.
                while (popup != null)
                    yield return null;

                Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(CloseEvent), null);

            }
        }
    }
}
