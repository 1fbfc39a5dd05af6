/*
 * End-to-end tests of the match client against the local metagame and game servers that the
 * harness starts, with a scripted second device as the opponent. Each test gets a new harness
 * through its class instance, and Dispose stops the servers. Tests drive the launcher through
 * matchmaking, tutorial and rejoin flows, drop cards on the input lane, then pump frames with
 * match.Run until a condition holds, reading private fields by reflection to see what the client
 * holds. Outcomes are checked both on the screen objects and in the accounts stored on the
 * metagame server.
 */
using System;
using System.Linq;
using Boot;
using Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using Tutorial;
using Xunit;
using Zeus.Gameplay;
using Zeus.Simulation;
using Zeus.Tests.Simulation;
using Zeus.UI;
using Faction = Zeus.Messaging.Faction;

namespace Zeus.Tests.MatchClient
{
	[Collection("Engine")]
	public class MatchClientTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance of the class for each test, so every test gets fresh servers,
		/// a freshly logged-in profile and new scene objects.
		/// </summary>
		readonly MatchHarness match = new MatchHarness();

		public void Dispose()
		{
			match.Dispose();
		}

		/// <summary>
		/// Counts the OnSpawnedTroop messages the opponent has heard whose first argument is the
		/// player's faction, which is how the tests see what the server accepted from the player.
		/// </summary>
		int OurSpawns()
		{
			Faction ours = match.Manager.State.PlayersFaction;
			return match.Opponent.Heard.Of("OnSpawnedTroop").Count(s => (Faction)s[0] == ours);
		}

		[Fact]
		public void MatchmakingFindsConnectsSendsTheProfileDeckWaitsForTheOpponentAndLeavingRefreshesTheProfile()
		{
			match.StartMatch();

			var deck = match.Profile.GetActiveRegularCards()
				.Select(c => MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CreepCardDefinition>(c.FID).GetBaseCard().id);
			// The server sends the player's deck under the seat the opponent does not hold; its
			// first two entries are skipped before it is compared with the profile's regular
			// cards.
			var sent = match.Opponent.Faction == Faction.Player1 ? match.Opponent.Preload.Player2Deck : match.Opponent.Preload.Player1Deck;
			Assert.Equal(deck, sent.Skip(2).Select(c => c.Id));
			Assert.NotEqual(match.Opponent.Faction, match.Manager.State.PlayersFaction);

			// The name is changed only on the metagame server, so seeing it on the client after
			// leaving shows that leaving reloads the profile.
			match.Meta.FindAccount((string)match.Profile.GetUID()).Profile.Name = "Renamed";
			match.Launcher.LeaveGame(false);
			Assert.True(match.Run(() => match.Profile.GetName() == "Renamed"));
		}

		/// <summary>
		/// A tutorial step's bot with the shipped deck, slow to play its cards.
		/// </summary>
		static TutorialBotDescription Bot()
		{
			var bot = new TutorialBotDescription();
			// Card levels are all zero, and 100 seconds between plays keeps the bot from playing
			// within the frames these tests run.
			bot.deck = new[] { 1, 2, 3, 4, 5 };
			bot.cardLevels = new int[5];
			bot.heroCardId = 101;
			bot.frontTowerId = 10;
			bot.backTowerId = 11;
			bot.secondsBetweenCardPlays = 100;
			return bot;
		}

		[Fact]
		public void TheTutorialLaunchConnectsLocallyAndPlaysTheProfileDeckAgainstTheStepsBot()
		{
			var step = new TutorialStepGameplayStub();
			step.StateFlags = TutorialController.StateFlags.PreventFrontendLoad;
			step.botDescripion = Bot();
			var holder = new GameObject("Tutorial");
			// The holder stays inactive until the steps are assigned, so whatever the controller
			// does on activation already sees them.
			holder.SetActive(false);
			holder.AddComponent<TutorialController>().Steps = new TutorialStep[] { step };
			holder.SetActive(true);

			match.Launcher.JoinTutorialGame();
			Assert.True(match.Run(() => match.Manager.CurrentFlowState == GameManager.FlowState.Synchronised));
			Assert.IsType<TutorialServerConnection>(MatchHarness.Read<ServerConnection>(match.Launcher, "serverConnection"));

			var deck = match.Profile.GetActiveRegularCards()
				.Select(c => MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CreepCardDefinition>(c.FID).GetBaseCard().id);
			Assert.Equal(Faction.Player1, match.Manager.State.PlayersFaction);
			// Four cards in hand, all from the profile's deck, show that the server dealt the
			// player's own deck rather than the bot's.
			Assert.Equal(4, match.Manager.State.MyHand.Count);
			Assert.Subset(deck.ToHashSet(), match.Manager.State.MyHand.Select(c => c.Id).ToHashSet());
		}

		[Fact]
		public void ACancelledSearchIsAFatalStepThatHandsTheMenuBackWithoutConnecting()
		{
			var menu = MatchHarness.Placeholders(new GameObject("UIManager").AddComponent<UIManager>());
			match.Launcher.JoinMatchmaking(0);
			// A positive wait time shows the search is under way before it is cancelled.
			Assert.True(match.Run(() => match.Launcher.WaitSeconds > 0));
			Assert.Same(menu, MatchHarness.Read<UIManager>(match.Launcher, "uiManager"));
			Assert.False(menu.enableBackButton);
			match.Launcher.CancelMatchmaking();
			// Cancelling turns the back button on again, and no server connection is left and the
			// flow never leaves Startup.
			Assert.True(match.Run(() => menu.enableBackButton));
			Assert.Null(MatchHarness.Read<ServerConnection>(match.Launcher, "serverConnection"));
			Assert.Equal(GameManager.FlowState.Startup, match.Manager.CurrentFlowState);
		}

		[Fact]
		public void CardsDroppedOnTheLaneArePlayedOnlyOnTheFieldAndWhenAffordableAndTheHeroPowerIsCast()
		{
			match.StartMatch();
			ClientState state = match.Manager.State;
			bool second = state.PlayersFaction == Faction.Player2;
			Lane lane = MatchHarness.Read<Lane>(match.Manager.GetComponent<ViewManager>(), "inputLane");
			// The harness's game server starts with 10 card currency, so waiting for at least 10
			// means the whole purse is available.
			Assert.True(match.Run(() => state.MyHand.Count == 4 && state.GetCurrentCardCurrency() >= 10));

			// Our side of the field is column 250 for the first player and 749 for the second, and
			// the map is mirrored for the second player.
			Func<int, Vector3> ownSide = y => MapHelper.GridToWorldPosition(new GridVector(second ? 749 : 250, y), second);
			int hero = second ? match.Opponent.Preload.Player2HeroId : match.Opponent.Preload.Player1HeroId;
			int heroSpell = DataStore.Instance.GameData.AllHeroes.Single(h => h.Id == hero).EnableSpell;
			lane.OnCardDragged(ownSide(200), heroSpell, UnitSelectionButton.AbilityType.HeroSpellAbility);
			Assert.True(match.Run(() => match.Opponent.Heard.Of("OnTargetedSpellCast").Any(s => (int)s[1] == heroSpell)));

			// Sorted by cost from highest, so hand[0] is the dearest card.
			CardReference[] hand = state.MyHand.OrderByDescending(c => c.data.Cost).ToArray();
			int spawns = OurSpawns();
			// A drop at (-400, -400) is off the field; thirty frames later the spawn count is
			// unchanged.
			lane.OnCardDragged(MapHelper.GridToWorldPosition(new GridVector(-400, -400), second), hand[0].Id, UnitSelectionButton.AbilityType.CardAbility);
			match.Run(() => false, 30);
			Assert.Equal(spawns, OurSpawns());
			lane.OnCardDragged(ownSide(100), hand[0].Id, UnitSelectionButton.AbilityType.CardAbility);
			lane.OnCardDragged(ownSide(300), hand[1].Id, UnitSelectionButton.AbilityType.CardAbility);
			// Both cards must be paid for: if hand[0] costs 4, the purse must fall below 6.
			Assert.True(match.Run(() => OurSpawns() > spawns && state.GetCurrentCardCurrency() < 10 - hand[0].data.Cost));
			match.Run(() => false, 30);
			spawns = OurSpawns();
			// Every spawn heard by the opponent appears as one of the player's troops in the
			// client state.
			Assert.Equal(spawns, state.Troops.Values.Count(t => t.faction == state.PlayersFaction));
			// Each troop's view holds the model the match preloaded from the unit bundle, in our colour.
			Assert.All(state.Troops.Values.Where(t => t.faction == state.PlayersFaction), t => Assert.StartsWith("Blue-" + t.unitData.ViewPrefab,
				MatchHarness.Read<GameObject>(match.Manager.GetComponent<ViewManager>().GetView<SimTroopView>(t.Id), "attachedView").name));

			// Among the cards dearer than the current purse, the last in descending order is the
			// cheapest of them; it is dropped and must not spawn.
			lane.OnCardDragged(ownSide(200), hand.Last(c => c.data.Cost > state.GetCurrentCardCurrency()).Id, UnitSelectionButton.AbilityType.CardAbility);
			match.Run(() => false, 30);
			Assert.Equal(spawns, OurSpawns());
		}

		[Fact]
		public void AtGameOverTheResultAndTrophiesReachTheResultsScreenAndTheMatchAccountIsSent()
		{
			match.StartMatch();
			// Counted first so that exactly one new match_account event can be checked at the end.
			int sent = Amplitude.Instance.Events.Count(e => e.Key == "match_account");
			bool second = match.Manager.State.PlayersFaction == Faction.Player2;
			// The opponent plays card 50 on the player's side; the harness gives castles 150
			// hitpoints, so the match ends without further input.
			match.Opponent.Connection.RequestPlayCard(50, new GridVector(second ? 875 : 125, 240), 0);
			Assert.True(match.Run(() => match.Manager.CurrentFlowState == GameManager.FlowState.GameOver));

			GameOverUIController results = match.GameplayUI.gameOverUi;
			Assert.True(results.gameObject.activeSelf);
			Assert.False(MatchHarness.Read<bool>(results, "isWinner"));
			Assert.False(MatchHarness.Read<bool>(results, "isDraw"));
			Assert.Equal(5, MatchHarness.Read<int>(results, "p2Shields"));
			// The towers the server spawned are in the client's state, and the opponent's, which all
			// stand with its castle, leave the player no shields.
			ClientState state = match.Manager.State;
			Assert.Equal(match.Opponent.Heard.Of("OnSpawnedTower").Select(s => (int)s[2]).OrderBy(id => id), state.Towers.Select(t => t.Id).OrderBy(id => id));
			int theirs = state.Towers.Count(t => t.faction != state.PlayersFaction);
			Assert.True(theirs > 0);
			// Each of the opponent's towers plus its castle takes one of five shields: with two
			// towers the player keeps 5 - 3 = 2.
			Assert.Equal(5 - (theirs + 1), MatchHarness.Read<int>(results, "p1Shields"));
			Assert.Equal(sent + 1, Amplitude.Instance.Events.Count(e => e.Key == "match_account"));
		}

		[Fact]
		public void AWonMatchPaysTheStakesOutAsTheResultsScreenShowsAndItsRewardCardIsSoldForTheChest()
		{
			// The opponent has trophies enough to lose the arena's stake; the player's fireball leads its hand.
			match.Meta.FindAccount(match.OpponentUid).Cards.Add(new MetaServer.Card { IID = "trophies", FID = "trophyArena1", Value = 50 });
			ProfileManager profile = match.Profile;
			profile.UpdateActiveDeck(profile.GetActiveHeroCard(), profile.GetActiveFrontTower(), profile.GetActiveRearTower(),
				profile.GetActiveRegularCards().OrderBy(c => c.FID != "creepFireball_0").ToArray());
			profile.SaveDecks();
			int gold = profile.Gold();
			ArenaDefinition arena = ArenaController.Instance.GetArenaById(1);
			match.StartMatch(1);
			// Starting the match takes the arena's wager from the player's gold before any play.
			Assert.Equal(gold - arena.wager, profile.Gold());
			Assert.True(profile.GetProfile().IsInGame);

			bool second = match.Manager.State.PlayersFaction == Faction.Player2;
			MatchHarness.Read<ServerConnection>(match.Launcher, "serverConnection").RequestPlayCard(50, new GridVector(second ? 125 : 875, 240), 0);
			Assert.True(match.Run(() => match.Manager.CurrentFlowState == GameManager.FlowState.GameOver));
			MetaServer.Account winner = match.Meta.FindAccount((string)profile.GetUID());
			MetaServer.Account loser = match.Meta.FindAccount(match.OpponentUid);
			GameOverUIController results = match.GameplayUI.gameOverUi;
			Assert.True(MatchHarness.Read<bool>(results, "isWinner"));
			results.PlayerNewTrophies.gameObject.AddComponent<Animation>();
			results.OpponentNewTrophies.gameObject.AddComponent<Animation>();
			// Seven calls to ChangeText step the results screen through its text; the Animation
			// components added above give those calls one to find on each trophy label.
			for (int step = 0; step <= 6; step++)
			{
				results.ChangeText();
			}
			Assert.Equal(results.PlayerEndTrophies.text, winner.Cards.Single(c => c.FID == "trophyArena1").Value.ToString());
			Assert.Equal(results.OpponentEndTrophies.text, loser.Cards.Single(c => c.FID == "trophyArena1").Value.ToString());
			// The winner ends with its gold less the wager plus the pot shown on screen.
			Assert.Equal(gold - arena.wager + int.Parse(results.GoldPotLabel.text), winner.Cards.Single(c => c.FID == "commodityGold").Value);
			Assert.Single(winner.Cards, c => c.FID == "arenaRewardWin_1");
			Assert.False(winner.Profile.IsInGame || loser.Profile.IsInGame);

			Assert.True(match.Run(() => MatchHarness.Read<ChestCardDefinition>(results, "chestDefinition") != null));
			Assert.Equal("chestSilver_0", MatchHarness.Read<ChestCardDefinition>(results, "chestDefinition").friendlyID);
			// Once the chest definition is set, the reward card has been sold for it and is gone
			// from the account.
			Assert.DoesNotContain(winner.Cards, c => c.FID == "arenaRewardWin_1");
			Assert.True(match.Run(() => MatchHarness.Read<Zeus.Views.ChestView>(results, "chestView") != null));
			Zeus.Views.ChestView chest = MatchHarness.Read<Zeus.Views.ChestView>(results, "chestView");
			Assert.Same(results.ChestAttachPoint.transform, chest.transform.parent);
			results.DropChest();
			// Dropping the chest turns on its master renderer once the frames have run.
			Assert.True(match.Run(() => MatchHarness.Read<Renderer>(chest, "masterChestRenderer").enabled));
		}

		/// <summary>
		/// The next run after the client dropped out of a running match: the boot finds the profile in game
		/// and the launcher rejoins the match, with the key it was handed, in its seat.
		/// </summary>
		[Fact]
		public void AClientThatDroppedMidMatchBootsAgainAndRejoinsItInTheSameSeat()
		{
			match.StartMatch();
			Faction seat = match.Manager.State.PlayersFaction;
			// Dropping the connection leaves the profile marked in game on the server, which the
			// next boot uses to rejoin.
			MatchHarness.Read<ServerConnection>(match.Launcher, "serverConnection").Disconnect();

			// Reset stands for a new run of the app: the objects are built again as the Boot scene
			// would hold them.
			EngineLoop.Reset();
			MonoSingletonAuto<ServerDataManager>.Instance.serverURL = match.Meta.Url;
			var eps = new GameObject("EPS");
			eps.AddComponent<EPSNotificationManager>();
			eps.AddComponent<ScheduleNotificationHelper>();
			eps.AddComponent<EPSUnitySocialHelper>();
			new GameObject("Boot").AddComponent<BootManager>();
			// The DLC loading scene's screen, which reports the launch progress.
			var loadingScreen = new GameObject("DLCLoadingScreen").AddComponent<global::UI.Screens.LoadingUI>();
			loadingScreen.ProgressBarImage = new GameObject("Bar").AddComponent<UnityEngine.UI.Image>();
			loadingScreen.MessageText = new GameObject("Message").AddComponent<UnityEngine.UI.Text>();
			loadingScreen.PercentText = new GameObject("Percent").AddComponent<UnityEngine.UI.Text>();
			UnityEngine.Object.DontDestroyOnLoad(loadingScreen.gameObject);
			// When the game flow scene loads, it becomes the active scene and the harness adds the
			// scene objects to it, so the launcher and managers exist for the rejoin.
			SceneManager.sceneLoaded += (scene, mode) =>
			{
				if (scene.name == GameLaunchFlowController.GameFlowSceneName)
				{
					SceneManager.SetActiveScene(scene);
					match.SceneObjects();
				}
			};
			Assert.True(match.Run(() => match.Launcher && match.Launcher.IsGameReadyToStart));
			// isRejoining is read from the launcher's info to confirm the boot took the rejoin
			// path rather than a new match.
			Assert.True(MatchHarness.Read<GameLaunchFlowController.GameManagerInfo>(match.Launcher, "info").isRejoining);
			Assert.Equal(seat, match.Manager.State.PlayersFaction);
		}

		[Fact]
		public void TheFirstTutorialBattleStepRunsToItsEndOnTheTapsItWaitsFor()
		{
			// The player's fireball leads its hand, and in this match's data it reaches the whole field
			// and destroys what it hits.
			ProfileManager profile = match.Profile;
			profile.UpdateActiveDeck(profile.GetActiveHeroCard(), profile.GetActiveFrontTower(), profile.GetActiveRearTower(),
				profile.GetActiveRegularCards().OrderBy(c => c.FID != "creepFireball_0").ToArray());
			// The comet data is enlarged so one fireball reaches the whole field and destroys what
			// it hits, and the edited data replaces GameData through its property setter.
			var json = ShippedData.Json();
			var comet = json.ToArray<WyrmTale.JSON>("spells")[0].ToArray<WyrmTale.JSON>("levels")[0].ToJSON("cometSpellData");
			comet["rangeEllipse"] = "2000,2000";
			comet["damage"] = 100000;
			comet["projectileSpeed"] = 1000;
			typeof(DataStore).GetProperty("GameData").SetValue(DataStore.Instance, ShippedData.Load(json));

			// The step's asset, its prefabs the blank placeholders that stand for them, its objective
			// markers the prefab's two; and the hand's three pointer markers.
			var step = new TutorialStepGameplay1();
			step.botDescripion = Bot();
			step.tutorialUIObject = Resources.Load<GameObject>("Tutorial/GameplayTutorialUI");
			step.pointerPrefab = Resources.Load<TutorialPointer>("Tutorial/TutorialPointer");
			step.cardDraggedMarkerPrefab = Resources.Load<GameObject>("Tutorial/CardDraggedMarker");
			GameObject marker = Resources.Load<GameObject>("Tutorial/ObjectiveMarker");
			// Two instances of the objective marker are parented under the tutorial UI object and
			// wired into its markers field.
			MatchHarness.Wire(step.tutorialUIObject.GetComponent<GameplayTutorialUI>(), "markers",
				new[] { marker, marker }.Select(m => UnityEngine.Object.Instantiate(m, step.tutorialUIObject.transform, false).transform).ToArray());
			for (int i = 0; i < 3; i++)
			{
				new GameObject("CardMarker").AddComponent<TutorialPointerMarker>().transform.SetParent(match.GameplayUI.transform, false);
			}
			var holder = new GameObject("Tutorial");
			holder.SetActive(false);
			var tutorial = holder.AddComponent<TutorialController>();
			tutorial.Steps = new TutorialStep[] { step };
			holder.SetActive(true);
			// Events before this point are skipped, so reached only sees tutorial_progress events
			// from this run whose step name ends in "_" plus the funnel event's name.
			int before = Amplitude.Instance.Events.Count;
			Func<FunnelEvents, bool> reached = e => Amplitude.Instance.Events.Skip(before)
				.Any(s => s.Key == "tutorial_progress" && ((string)s.Value["step_name"]).EndsWith("_" + e));

			match.Launcher.JoinTutorialGame();
			Assert.True(match.Run(() => reached(FunnelEvents.PresentIntroduction)));
			// Sixty frames without a tap must not clear the introduction; the next run taps every
			// frame, for up to ten frames.
			match.Run(() => false, 60);
			Assert.False(reached(FunnelEvents.PlayerClearsIntroduction));
			Assert.True(match.Run(() =>
			{
				EngineLoop.Tap();
				return reached(FunnelEvents.PlayerClearsIntroduction);
			}, 10));

			Assert.True(match.Run(() => reached(FunnelEvents.AnimateCardPlacement)));
			Lane lane = MatchHarness.Read<Lane>(match.Manager.GetComponent<ViewManager>(), "inputLane");
			// Card 50 dropped at column 800 on the first player's map reaches the enemy's side,
			// and the stronger fireball ends the battle.
			lane.OnCardDragged(MapHelper.GridToWorldPosition(new GridVector(800, 240), false), 50, UnitSelectionButton.AbilityType.CardAbility);
			Assert.True(match.Run(() => reached(FunnelEvents.GameOnePresentVictoryScreen)));
			Assert.True(reached(FunnelEvents.GameOnePlayerDestroysTower));

			// Once the step waits for it, the results screen drops the chest it has brought in (as its
			// animation would), and the player goes on.
			GameOverUIController results = match.GameplayUI.gameOverUi;
			// The chest is only dropped once the step is waiting for the "ChestPresented" message,
			// so the message is not sent before the step can receive it.
			Assert.True(match.Run(() => MatchHarness.Read<Zeus.Views.ChestView>(results, "chestView") != null
				&& MatchHarness.Read<string>(step, "waitForMessage") == "ChestPresented"));
			results.DropChest();
			Assert.True(match.Run(() => reached(FunnelEvents.GameOnePresentChest)));
			results.ContinueButtonPressed();
			Assert.True(match.Run(() => tutorial.CurrentStep == 9999));
			Assert.True(reached(FunnelEvents.GameOnePlayerPressContinue));
			Assert.Equal(TutorialController.StepResult.Completed, step.Result);
		}
	}
}
