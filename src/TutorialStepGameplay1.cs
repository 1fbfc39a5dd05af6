/*
 * Scripts the first tutorial battle. The constructor's flags hide most of the game UI, remove the
 * time limit and select the first bot battle. Execute runs a fixed timeline of waits, popups and
 * highlights. It pauses at milestones until RecieveMessage delivers GameStarted, CardPlayed and
 * TowerDestroyed, and, after a win, ChestPresented and ContinuePressed. Along the way it shows
 * intro text, highlights the enemy front tower plots, reveals the hand and animates a pointer
 * dragging a card. Each milestone sends a funnel analytics event, and the tower-destroyed handler
 * is attached for the length of the step.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using Tutorial;
using UnityEngine;
using Zeus.Gameplay;
using Zeus.Simulation;
using Zeus.UI;

public class TutorialStepGameplay1 : GameplayTutorialStep
{
    public GameObject tutorialUIObject;

    [TextArea(3, 10)]
    public string step1Text;

    public TutorialPointer pointerPrefab;
    public GameObject cardDraggedMarkerPrefab;

    [TextArea(3, 10)]
    public string destroyTowersMessage;

    [TextArea(3, 10)]
    public string finishItMessage;

    /// <summary>
    /// Holds the message that Execute is blocked on. RecieveMessage sets it to null when that exact
    /// message arrives and ignores any other message.
    /// </summary>
    private string waitForMessage;

    public TutorialStepGameplay1()
    {
        this.StateFlags = TutorialController.StateFlags.PreventFrontendLoad |
                          TutorialController.StateFlags.HideGameUI |
                          TutorialController.StateFlags.HideTimer |
                          TutorialController.StateFlags.HideHand |
                          TutorialController.StateFlags.HideHeroAbility |
                          TutorialController.StateFlags.NoTimeLimit |
                          TutorialController.StateFlags.BotBattle1;
    }

    public override string StepName
    {
        get
        {
            return "Gameplay Tutorial Step 1";
        }
    }

    public override void RecieveMessage(string message, params object[] parameters)
    {
        // Every message is logged as a warning before the base class handles it.
        Debug.LogWarning(message);
        base.RecieveMessage(message, parameters);

        if (waitForMessage == message)
        {
            waitForMessage = null;
        }
    }

    public override IEnumerator Execute(Action earlyComplete)
    {
        // Stays Completed unless the game ends with PlayerFailedToWin.
        this.Result = TutorialController.StepResult.Completed;

        waitForMessage = "GameStarted";
        while (waitForMessage != null)
            yield return null;

        GameObject tutorialRoot = Instantiate(tutorialUIObject);

        GameplayUI gameplayUI = FindObjectOfType<GameplayUI>();
        // Passing false keeps the prefab's local layout under the gameplay UI.
        tutorialRoot.transform.SetParent(gameplayUI.transform, false);

        GameplayTutorialUI tutorialGameplayUI = tutorialRoot.GetComponent<GameplayTutorialUI>();
        tutorialGameplayUI.Initialise();

        var gameManager = FindObjectOfType<Zeus.GameManager>();
        // DisableMarker runs for every destroyed tower until it is unsubscribed near the end of
        // Execute.
        gameManager.onTowerDestroyed += tutorialGameplayUI.DisableMarker;

        Zeus.ClientState gameState = gameManager.State;

        TutorialPointer pointer = GameObject.Instantiate(pointerPrefab);
        pointer.transform.SetParent(gameplayUI.transform, false);
        // Kept inactive until ShowAndAnimatePointer turns it on.
        pointer.gameObject.SetActive(false);
        pointer.ScaleTo(100f);

        // The timeline is 5 s, intro text, 0.5 s, a tap, outro, 1 s, the towers message, 2.5 s,
        // objective highlights, 2.5 s, hand reveal, 0.6 s, then the pointer. That is 12.1 s of
        // fixed waits plus the tap.
        yield return new WaitForSeconds(5);

        tutorialGameplayUI.ShowCharacterText(LocalisationManager.Instance.LookupString(step1Text), false);
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.PresentIntroduction), null);

        yield return new WaitForSeconds(0.5f);

        yield return WaitForTap();

        tutorialGameplayUI.TriggerCharacterAndTextOutro();
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.PlayerClearsIntroduction), null);

        yield return new WaitForSeconds(1);
        tutorialGameplayUI.ShowFadingMessage(LocalisationManager.Instance.LookupString(destroyTowersMessage));

        yield return new WaitForSeconds(2.5f);

        HighlightObjectives(gameState, tutorialGameplayUI);
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.HighlightEnemyArea), null);

        yield return new WaitForSeconds(2.5f);

        gameplayUI.RevealHand();
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.PresentDeckUI), null);

        yield return new WaitForSeconds(0.6f);
        ShowAndAnimatePointer(pointer);
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.AnimateCardPlacement), null);

        waitForMessage = "CardPlayed";
        while (waitForMessage != null)
        {
            yield return null;
        }

        tutorialGameplayUI.HideGameObjectives();
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GameOnePlayerPlaysUnit), null);

        // Destroying the pointer also removes the drag marker parented to it.
        Destroy(pointer.gameObject);
        

        waitForMessage = "TowerDestroyed";
        while (waitForMessage != null)
        {
            yield return null;
        }

        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GameOnePlayerDestroysTower), null);
        tutorialGameplayUI.ShowFadingMessage(LocalisationManager.Instance.LookupString(finishItMessage));

        // Polls until gameOverState is no longer zero.
        while (gameOverState == 0)
            yield return null;

        yield return ShowBotNameOnGameOver();

        // Only PlayerFailedToWin marks the step Incomplete. Any other non-zero outcome takes the
        // win path below.
        if (gameOverState == GameOverState.PlayerFailedToWin)
        {
            this.Result = TutorialController.StepResult.Incomplete;
           
            yield return ShowBotNameOnGameOver();
        }
        else
        {
            MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GameOnePlayerWinsGames), null);
            MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GameOnePresentVictoryScreen), null);

            yield return ShowBotNameOnGameOver();

            waitForMessage = "ChestPresented";
            while (waitForMessage != null)
            {
                yield return null;
            }

            MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GameOnePresentChest), null);

            waitForMessage = "ContinuePressed";
            while (waitForMessage != null)
            {
                yield return null;
            }

            MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GameOnePlayerPressContinue), null);
        }

        // Detaches the handler so that DisableMarker is not called after the step ends.
        gameManager.onTowerDestroyed -= tutorialGameplayUI.DisableMarker;

        yield return null;
    }

    /// <summary>
    /// Builds an inactive drag marker as a child of the pointer at local origin and unit scale,
    /// then hands it to the pointer as DraggedCard. The path starts at the third
    /// TutorialPointerMarker returned by FindObjectsOfType, so at least three markers must exist.
    /// It ends at grid position (400, 100) converted to world space, over 1.5 s.
    /// </summary>
    private void ShowAndAnimatePointer(TutorialPointer pointer)
    {
        GameObject cardDraggedMarker = Instantiate(cardDraggedMarkerPrefab);
        cardDraggedMarker.transform.SetParent(pointer.transform);
        cardDraggedMarker.transform.localPosition = Vector3.zero;
        cardDraggedMarker.transform.localScale = Vector3.one;
        cardDraggedMarker.SetActive(false);

        pointer.gameObject.SetActive(true);

        TutorialPointerMarker[] markers = GameObject.FindObjectsOfType<TutorialPointerMarker>() as TutorialPointerMarker[];

        pointer.SetToMarker(markers[2]);

        Vector3 startPosition = markers[2].transform.position;

        var endGridPos = new GridVector(400, 100);
        Vector3 endPosition = MapHelper.GridToWorldPosition(endGridPos, false);

        pointer.DraggedCard = cardDraggedMarker;
        pointer.StartLerpAnimation(startPosition, endPosition, 1.5f);
        pointer.State = TutorialPointer.States.UpLeft;
    }

    /// <summary>
    /// Maps plot id to world position for enemy plots of the three front tower types. A repeated id
    /// overwrites the earlier entry. For example, a TowerPlotFront plot with id 3 and a plot of
    /// another type with id 5 give the map {3: position of plot 3}.
    /// </summary>
    private void HighlightObjectives(Zeus.ClientState gameState, GameplayTutorialUI tutorialGameplayUI)
    {
        List<SimPlotLite> plots = gameState.EnemyPlots;
        Dictionary<int, Vector3> plotIdToPositionMap = new Dictionary<int, Vector3>();

        foreach (SimPlotLite plot in plots)
        {
            Zeus.Simulation.ObstacleData.Type plotType = plot.Data.ObstacleType;

            // Only the front tower plots are highlighted; other enemy plots are left out.
            if (plotType == Zeus.Simulation.ObstacleData.Type.TowerPlotFront ||
                plotType == Zeus.Simulation.ObstacleData.Type.TowerPlotFrontTop ||
                plotType == Zeus.Simulation.ObstacleData.Type.TowerPlotFrontBottom)
            {
                plotIdToPositionMap[plot.Id] = plot.GetWorldPosition();
            }
        }

        tutorialGameplayUI.ShowGameObjectives(plotIdToPositionMap);
    }

    private static readonly ILog Logger = LogManager.GetLogger(typeof(TutorialStepGameplay1));
}
