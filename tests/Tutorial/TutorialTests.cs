/*
 * Drives the tutorial controller against a live test server and the engine loop. Each test logs
 * in, builds a controller with a list of steps, and feeds it messages or a local bot match. It
 * then checks the current step, the stage stored at the server, the flags signalled and the funnel
 * analytics events. Helpers build the controller as the boot makes it, a battle step with a
 * scripted bot, and a short, winnable match. A finished tutorial shows as stage and current step
 * 9999.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zeus.Simulation;
using Zeus.Tests.Services;
using Zeus.Tests.Simulation;
using Zeus.UI;
using Object = UnityEngine.Object;
using Server = MetaServer.Server;

namespace Zeus.Tests.Tutorial
{
	/// <summary>
	/// The bot battle step as a tutorial holds it, noting what the tutorial tells it.
	/// </summary>
	public class HeardGameplayStep : TutorialStepGameplayStub
	{
		/// <summary>
		/// Messages in arrival order with duplicates kept; tests compare the distinct sequence.
		/// </summary>
		public readonly List<string> Heard = new List<string>();

		/// <summary>
		/// Records first, then delegates, so the base step still reacts to every message.
		/// </summary>
		public override void RecieveMessage(string message, params object[] parameters)
		{
			Heard.Add(message);
			base.RecieveMessage(message, parameters);
		}
	}

	[Collection("Engine")]
	public class TutorialTests : IDisposable
	{
		readonly Server server = Server.Start(0);

		public void Dispose()
		{
			EngineLoop.Reset();
			server.Stop();
		}

		/// <summary>
		/// Reads the stage the server stores, not the client's copy, so tests see what was actually
		/// saved.
		/// </summary>
		int ServerStage(ProfileManager profileManager)
		{
			return server.FindAccount((string)profileManager.GetUID()).Profile.TutorialStage;
		}

		/// <summary>
		/// The controller as the boot makes it: its steps are set before it wakes and it outlives the
		/// scene changes. Every change of its flags is noted.
		/// </summary>
		static TutorialController StartTutorial(List<TutorialController.StateFlags> flagsSeen, params TutorialStep[] steps)
		{
			// The holder starts inactive so Steps is set before the component wakes; activating it
			// afterwards starts the controller with those steps.
			var holder = new GameObject("Tutorial");
			holder.SetActive(false);
			TutorialController tutorial = holder.AddComponent<TutorialController>();
			tutorial.Steps = steps;
			tutorial.OnFlagsChangeSignal += flagsSeen.Add;
			Object.DontDestroyOnLoad(holder);
			holder.SetActive(true);
			return tutorial;
		}

		/// <summary>
		/// Sets a field as the step's asset holds it.
		/// </summary>
		static T With<T>(T target, string field, object value)
		{
			// Walks up the base types because GetField on the derived type does not return private
			// fields declared on a base class. If no type in the chain has the field, type becomes
			// null and the loop throws.
			Type type = target.GetType();
			while (type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance) == null)
			{
				type = type.BaseType;
			}
			type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
			return target;
		}

		static string[] FunnelSteps()
		{
			// Collects step_name from each tutorial_progress event in stored order; tests skip the
			// count taken beforehand so they see only their own events.
			return Amplitude.Instance.Events.Where(e => e.Key == "tutorial_progress").Select(e => (string)e.Value["step_name"]).ToArray();
		}

		/// <summary>
		/// A local match against a bot that waits for its first tower to fall; the player's fireball
		/// reaches the whole field and kills what it hits, and the match lasts 2 s and 2 s of overtime.
		/// </summary>
		static TutorialServerConnection Connect()
		{
			var json = ShippedData.Json();
			var game = json.ToArray<WyrmTale.JSON>("games")[0];
			// Two seconds plus two of overtime keep an unwon match short enough to end as a draw
			// within the frame budget.
			game["gameDurationSeconds"] = 2;
			game["overtimeDurationSeconds"] = 2;
			var fireball = json.ToArray<WyrmTale.JSON>("spells")[0].ToArray<WyrmTale.JSON>("levels")[0].ToJSON("cometSpellData");
			fireball["rangeEllipse"] = "2000,2000";
			fireball["damage"] = 100000;
			fireball["projectileSpeed"] = 1000;

			var connection = new TutorialServerConnection(ShippedData.Load(json));
			connection.TryConnect(null, 0);
			// Card 50 is the card the win test plays.
			var deck = new[] { 50, 1, 2, 3, 4, 5 }.Select(id => new CardReference { Id = id }).ToArray();
			connection.RequestAssignPlayer(deck, 100, 0, 10, 0, 11, 0, string.Empty);
			// An Update after each request lets the connection act on it before the next one.
			connection.Update();
			connection.InformPreloadComplete();
			connection.Update();
			return connection;
		}

		static void PlayUntil(TutorialServerConnection connection, Func<bool> done)
		{
			// At most 2000 rounds of a connection update, one engine frame and a 5 ms sleep; the
			// assert fails the test if done never turned true.
			for (int i = 0; i < 2000 && !done(); i++)
			{
				connection.Update();
				EngineLoop.RunFrame();
				Thread.Sleep(5);
			}
			Assert.True(done());
		}

		static HeardGameplayStep BattleStep()
		{
			var bot = new TutorialBotDescription();
			bot.deck = new[] { 1, 2, 3, 4, 5 };
			bot.cardLevels = new int[5];
			bot.heroCardId = 101;
			bot.frontTowerId = 10;
			bot.backTowerId = 11;
			// The bot holds back until its first tower falls and never kills the player, and with
			// 100 s between plays it plays nothing in a 2-second match.
			bot.waitUntilFirstTowerDestoyed = true;
			bot.doNotKillPlayer = true;
			bot.secondsBetweenCardPlays = 100;
			var step = new HeardGameplayStep();
			step.StateFlags = TutorialController.StateFlags.HideGold;
			step.botDescripion = bot;
			return step;
		}

		/// <summary>
		/// The launcher scene is up and the battle step waits for its game when the local match is
		/// made and joined.
		/// </summary>
		TutorialServerConnection StartBattle(out ProfileManager profileManager, out HeardGameplayStep step, out TutorialController tutorial)
		{
			profileManager = Harness.LogIn(server);
			step = BattleStep();
			// One frame lets the additive load begin before the controller exists; the five frames
			// after it let the battle step start waiting.
			SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);
			EngineLoop.RunFrame();
			tutorial = StartTutorial(new List<TutorialController.StateFlags>(), step);
			EngineLoop.RunFrames(5);
			return Connect();
		}

		[Fact]
		public void BattleStepPlaysTheLocalMatchAndCompletesOnAWin()
		{
			TutorialServerConnection connection = StartBattle(out ProfileManager profileManager, out HeardGameplayStep step, out TutorialController tutorial);
			Assert.Contains("GameStarted", step.Heard);
			// With the enlarged range and damage, this card destroys a tower, which leads to the
			// win.
			connection.RequestPlayCard(50, new GridVector(800, 500), 0);
			PlayUntil(connection, () => step.Heard.Contains("GameOver"));

			Assert.Equal(new[] { "GameStarted", "CardPlayed", "TowerDestroyed", "Faction1Wins", "GameOver" }, step.Heard.Distinct());
			// The results screen presents the chest; the step then ends and the tutorial with it.
			EngineLoop.RunFrames(5);
			// After a win the step waits for this message; only then does it complete and the
			// stage reach 9999.
			tutorial.MessageStep("ChestPresented");
			Assert.True(EngineLoop.RunUntil(() => ServerStage(profileManager) >= 9999, 2000));
			Assert.Equal(TutorialController.StepResult.Completed, step.Result);
			Assert.Equal(9999, tutorial.CurrentStep);
		}

		[Fact]
		public void ADrawCountsAsALossAndTheBattleIsFoughtAgain()
		{
			TutorialServerConnection connection = StartBattle(out ProfileManager profileManager, out HeardGameplayStep step, out TutorialController tutorial);
			// No card is played, so the waiting bot and the player both fail to win inside the
			// short match, and it ends in a draw.
			PlayUntil(connection, () => step.Heard.Contains("GameOver"));
			Assert.Contains("Draw", step.Heard);

			// The step ends Incomplete and starts again, waiting for the next game; nothing is stored.
			EngineLoop.RunFrames(5);
			Assert.Equal(0, tutorial.CurrentStep);
			Assert.Equal(0, ServerStage(profileManager));
			tutorial.MessageStep("GameStarted");
			tutorial.MessageStep("Faction1Wins");
			EngineLoop.RunFrames(5);
			tutorial.MessageStep("ChestPresented");
			Assert.True(EngineLoop.RunUntil(() => ServerStage(profileManager) >= 9999, 2000));
		}

		[Fact]
		public void TheTutorialWalksOnFromTheProfilesStageAndStoresEachStepAtTheServer()
		{
			ProfileManager profileManager = Harness.LogIn(server);
			// A returning player who has passed the first step.
			bool? refreshed = null;
			// Stores stage 1 at the server, then refetches the profile so the client starts from
			// that stage.
			profileManager.RequestUpdateTutorialStage(1, error => { });
			profileManager.RequestProfile(error => refreshed = !error);
			Assert.True(EngineLoop.RunUntil(() => refreshed.HasValue, 2000));
			Assert.Equal(1, profileManager.GetProfile().TutorialStage);
			SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);
			EngineLoop.RunFrame();

			var passed = new HeardGameplayStep();
			// The funnel event sent when the battle starts; it is logged once as 00007 even though
			// GameStarted arrives twice.
			var battle = With(new HeardGameplayStep(), "GameStarts", FunnelEvents.GameOnePlayerPlaysUnit);
			battle.StateFlags = TutorialController.StateFlags.HideGold | TutorialController.StateFlags.BotBattle2;
			var last = new TutorialStepIntroduction();
			var flagsSeen = new List<TutorialController.StateFlags>();
			int funnelBefore = FunnelSteps().Length;
			TutorialController tutorial = StartTutorial(flagsSeen, passed, battle, last);
			EngineLoop.RunFrames(5);
			// Starts at index 1 because stage 1 is stored, so the passed step never hears a
			// message.
			Assert.Equal(1, tutorial.CurrentStep);
			Assert.True(tutorial.CheckFlags(TutorialController.StateFlags.HideGold | TutorialController.StateFlags.BotBattle2));

			// Lost: the battle is fought again and nothing is stored.
			foreach (string message in new[] { "GameStarted", "Faction2Wins", "GameStarted", "Faction1Wins", "ChestPresented" })
			{
				tutorial.MessageStep(message);
				EngineLoop.RunFrames(5);
				if (message == "Faction2Wins")
				{
					Assert.Equal(1, tutorial.CurrentStep);
					Assert.Equal(1, ServerStage(profileManager));
				}
			}
			Assert.True(EngineLoop.RunUntil(() => ServerStage(profileManager) >= 9999, 2000));

			Assert.Empty(passed.Heard);
			Assert.Equal(9999, tutorial.CurrentStep);
			// The battle's flags are signalled for the first attempt and again for the retry, then
			// the last step's flags, then zero once the tutorial ends.
			Assert.Equal(new[] { battle.StateFlags, battle.StateFlags, last.StateFlags, (TutorialController.StateFlags)0 }, flagsSeen);
			Assert.Equal(new[] { "00001_GameLoaded", "00007_GameOnePlayerPlaysUnit" }, FunnelSteps().Skip(funnelBefore));
		}

		[Fact]
		public void SkipTutorialStoresEveryStepLeftAndGoesBackToTheStart()
		{
			ProfileManager profileManager = Harness.LogIn(server);
			TutorialController tutorial = StartTutorial(new List<TutorialController.StateFlags>(), BattleStep(), new TutorialStepIntroduction(), new TutorialStepIntroduction());
			EngineLoop.RunFrames(5);
			Assert.Equal(0, tutorial.CurrentStep);

			bool restarted = false;
			SceneManager.sceneLoaded += (scene, mode) => restarted = scene.name == "Boot" && mode == LoadSceneMode.Single;
			tutorial.SkipTutorial();
			Assert.True(EngineLoop.RunUntil(() => restarted, 2000));
			// The skip stores all three steps as passed.
			Assert.Equal(3, ServerStage(profileManager));
			Assert.Equal(0, tutorial.CurrentStep);
		}

		[Fact]
		public void APopupStepWaitsForTheFrontendThenForThePopupToClose()
		{
			ProfileManager profileManager = Harness.LogIn(server);
			// Kept across the Frontend's Single load, which unloads the boot scene's objects.
			Object.DontDestroyOnLoad(Object.FindObjectOfType<EPSUnitySocialHelper>().gameObject);
			// The popup prefab: the progress popup closes itself once it has shown the step.
			var prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			Object.DontDestroyOnLoad(prefabs);
			var progress = new GameObject("TutorialProgressPopup");
			progress.transform.SetParent(prefabs.transform);
			var popup = progress.AddComponent<TutorialProgressPopup>();
			popup.StepIndicator = progress.AddComponent<TMPro.TextMeshProUGUI>();
			popup.StepIndicator.text = "{0}/{1}";
			// waitTilFrontend holds the popup back, so after 30 frames without the frontend there
			// is still none.
			var step = new TutorialStepPopup { PopupPrefab = popup, waitTilFrontend = true };
			With(step, "PresentEvent", FunnelEvents.PresentIntroduction);
			With(step, "CloseEvent", FunnelEvents.PlayerClearsIntroduction);
			int funnelBefore = FunnelSteps().Length;
			TutorialController tutorial = StartTutorial(new List<TutorialController.StateFlags>(), step);
			EngineLoop.RunFrames(30);
			Assert.Null(PopupManager.Instance.CurrentPopup);

			// The frontend replaces the boot scene and brings its UI.
			SceneManager.LoadSceneAsync("Frontend", LoadSceneMode.Single);
			EngineLoop.RunFrame();
			new GameObject("UI").AddComponent<UIManager>();
			// The popup shows within 10 frames; it then closes itself, and the step stores the
			// finished stage.
			Assert.True(EngineLoop.RunUntil(() => PopupManager.Instance.CurrentPopup != null, 10));
			Assert.True(EngineLoop.RunUntil(() => ServerStage(profileManager) >= 9999, 1000));
			Assert.Null(PopupManager.Instance.CurrentPopup);
			Assert.Equal(1, tutorial.InformedStep);
			// GameLoaded comes at the start, then the present and close events set on the step, in
			// that order.
			Assert.Equal(new[] { "00001_GameLoaded", "00002_PresentIntroduction", "00003_PlayerClearsIntroduction" }, FunnelSteps().Skip(funnelBefore));
		}
	}
}
