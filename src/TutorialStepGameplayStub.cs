/*
 * Follows a gameplay tutorial step that gives no guidance of its own. It waits for the
 * GameLauncher scene, then tracks the match through messages passed to RecieveMessage and sends a
 * funnel event at each milestone. It blocks by setting waitForMessage and looping until
 * RecieveMessage clears it, and ends Incomplete when the player fails to win.
 */
using log4net;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zeus;
using Zeus.Core;
using Zeus.Gameplay;
using Zeus.Simulation;

public class TutorialStepGameplayStub : GameplayTutorialStep
{
	private static readonly ILog Logger = LogManager.GetLogger(typeof(TutorialStepGameplayStub));

	[SerializeField]
	private FunnelEvents FrontendFound;

	[SerializeField]
	private FunnelEvents PeriodFinishedEvent;

	[SerializeField]
	private FunnelEvents ArenaSelected;

	[SerializeField]
	private FunnelEvents GoldFillingAnimation;

	[SerializeField]
	private FunnelEvents TrophyFillingAnimation;

	[SerializeField]
	private FunnelEvents GameStarts;

	[SerializeField]
	private FunnelEvents GameEnds;

	[SerializeField]
	private FunnelEvents PresentVictoryScreen;

	[SerializeField]
	private FunnelEvents PresentVictoryGoldFilling;

	[SerializeField]
	private FunnelEvents PresentChest;

	/// <summary>
	/// Pending message name; null once RecieveMessage receives a matching message.
	/// </summary>
	private string waitForMessage;

	public override string StepName
	{
		get
		{
			return "Gameplay Tutorial Step Stub";
		}
	}

	public override void RecieveMessage(string message, params object[] parameters)
	{
		base.RecieveMessage(message, parameters);
		if (waitForMessage == message)
		{
			waitForMessage = null;
		}
	}

	public override IEnumerator Execute(Action earlyComplete)
	{
		Result = Tutorial.TutorialController.StepResult.Completed;
		// Polls every half second until the scene is loaded.
		while (!SceneManager.GetSceneByName("GameLauncher").isLoaded)
		{
			yield return new WaitForSeconds(0.5f);
		}
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PeriodFinishedEvent));
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(ArenaSelected));
		yield return ShowBotNameOnGameStart();
		// The gold animation message is only awaited when HideGold is not set, both before and
		// after the game; otherwise those waits and their event are skipped.
		if (!Tutorial.TutorialController.Instance.CheckFlags(Tutorial.TutorialController.StateFlags.HideGold))
		{
			waitForMessage = "StartGoldAnimation";
			while (null != waitForMessage)
			{
				yield return null;
			}
			MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(GoldFillingAnimation));
		}
		// Reset before waiting for GameStarted, so only this match's result ends the next loop.
		gameOverState = GameOverState.None;
		waitForMessage = "GameStarted";
		while (null != waitForMessage)
		{
			yield return null;
		}
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(GameStarts));
		while (gameOverState == GameOverState.None)
		{
			yield return null;
		}
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(GameEnds));
		yield return ShowBotNameOnGameOver();
		// A loss makes the step Incomplete and skips the gold, victory and chest events.
		if (gameOverState == GameOverState.PlayerFailedToWin)
		{
			Result = Tutorial.TutorialController.StepResult.Incomplete;
			yield break;
		}
		if (!Tutorial.TutorialController.Instance.CheckFlags(Tutorial.TutorialController.StateFlags.HideGold))
		{
			waitForMessage = "StartGoldAnimation";
			while (null != waitForMessage)
			{
				yield return null;
			}
			MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(GoldFillingAnimation));
		}
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PresentVictoryScreen));
		waitForMessage = "ChestPresented";
		while (null != waitForMessage)
		{
			yield return null;
		}
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(PresentChest));
	}
}
