/*
 * Runs a tutorial match on a local TutorialServerConnection against a bot and checks the messages
 * the connection sends back. The constructor logs into a server, registers a one-step tutorial
 * holding the bot's description, and loads the shipped design data with the starting hero charge
 * and card currency raised. Join connects and assigns the player's deck, and UpdateUntil pumps the
 * connection until a condition holds. One test records the handler calls through a Heard proxy;
 * the other routes them through Mirror into a ClientState.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using Tutorial;
using UnityEngine;
using Xunit;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using Zeus.Tests.GameServer;
using Zeus.Tests.Services;
using Zeus.Tests.Simulation;
using Faction = Zeus.Messaging.Faction;
using GridVector = Zeus.Simulation.GridVector;
using Server = MetaServer.Server;
using static Zeus.Core.Network.ServerMessageHandler;

namespace Zeus.Tests.Messaging
{
    /// <summary>
    /// Keeps a ClientState in step with the messages, making the same state calls as GameManager.
    /// </summary>
    public class Mirror : DispatchProxy
    {
        public ClientState State;
        public IDesignDataLite Design;

        /// <summary>
        /// Dispatches on the method name alone and reads arguments by position, so a changed
        /// ISimulationEventHandler signature must be matched here; names not listed fall through
        /// and return null. State and Design must be set before the first call.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] a)
        {
            switch (targetMethod.Name)
            {
                case "OnSpawnedTroop": State.AddTroop((int)a[1], Design.GetDatabaseEntry<UnitData>((int)a[4]), (int)a[3], (GridVector)a[2], (Faction)a[0]); break;
                case "OnTroopDeath": State.RemoveTroop((int)a[0]); break;
                case "OnSpawnedTower": State.AddTower((int)a[2], Design.GetDatabaseEntry<TowerData>((int)a[4]), (int)a[5], (GridVector)a[1], (int)a[3], (Faction)a[0]); break;
                case "OnTowerDeath": State.RemoveTower((int)a[0], (int)a[1]); break;
                case "OnSpawnedPlot":
                    // A plot goes to Plots when its design data's faction is the player's and to
                    // EnemyPlots otherwise, so PlayersFaction must already be set.
                    var plot = Design.GetDatabaseEntry<ObstacleData>((int)a[3]);
                    (plot.Faction == State.PlayersFaction ? State.Plots : State.EnemyPlots).Add(new SimPlotLite((int)a[0], (bool)a[2], (GridVector)a[1], State, plot.Faction, plot));
                    break;
                case "OnSpawnedBaseItem":
                    var item = Design.GetDatabaseEntry<ObstacleData>((int)a[1]);
                    State.AddObstacle((int)a[0], item.Faction, item, (GridVector)a[3]);
                    break;
                case "OnPlayerHandUpdated": State.UpdateHand((CardReference[])a[0], (CardReference)a[1], Design); break;
                // Currency and hero-charge updates for the other faction are dropped, so only the
                // player's values reach the state.
                case "OnCardCurrencyChanged": if ((Faction)a[0] == State.PlayersFaction) State.UpdateCardCurrencyFromServer((float)a[1]); break;
                case "OnInteractiveCardChargeUpdate": if ((Faction)a[2] == State.PlayersFaction) State.UpdateHeroChargeFromServer((int)a[0], (int)a[1]); break;
            }
            return null;
        }
    }

    [Collection("Engine")]
    public class TutorialMatchTests : IDisposable
    {
        readonly Server server = Server.Start(0);
        readonly DesignDataLite design;

        /// <summary>
        /// The tutorial runs a gameplay step with a bot that holds its cards. Both heroes start
        /// charged, and the player can afford any card.
        /// </summary>
        public TutorialMatchTests()
        {
            Harness.LogIn(server);
            var bot = new TutorialBotDescription();
            bot.deck = new[] { 1, 2, 3, 4, 5 };
            bot.cardLevels = new int[5];
            bot.heroCardId = 101;
            bot.frontTowerId = 10;
            bot.backTowerId = 11;
            bot.initialCardWaitTime = 1000;
            var step = new GameplayTutorialStep();
            step.botDescripion = bot;
            // The holder is inactive while the controller is added, so Unity runs the controller's
            // Awake and OnEnable only after its Steps are set and the object is activated.
            var holder = new GameObject("Tutorial");
            holder.SetActive(false);
            holder.AddComponent<TutorialController>().Steps = new TutorialStep[] { step };
            holder.SetActive(true);

            // Raising heroPowerStartingPercent to 100 and startingCardCurrency to 10 in the first
            // game entry, before the JSON is loaded, is what lets the tests use the hero ability
            // and play a card straight away.
            var json = ShippedData.Json();
            var game = json.ToArray<WyrmTale.JSON>("games")[0];
            game["heroPowerStartingPercent"] = 100;
            game["startingCardCurrency"] = 10;
            design = ShippedData.Load(json);
        }

        public void Dispose()
        {
            // xUnit builds a new instance for each test and disposes it afterwards, so every test
            // gets a reset engine loop and its own server.
            EngineLoop.Reset();
            server.Stop();
        }

        static TutorialServerConnection Join(TutorialServerConnection connection)
        {
            connection.TryConnect(null, 0);
            // The player's deck is cards 1, 50, 2, 3, 4 and 5; towers 10 and 11 match the bot's,
            // and 100 is the id later passed to RequestHeroAbility.
            var deck = new[] { 1, 50, 2, 3, 4, 5 }.Select(id => new CardReference { Id = id }).ToArray();
            connection.RequestAssignPlayer(deck, 100, 0, 10, 0, 11, 0, null);
            // One Update processes the assignment, so the faction and preload events have fired by
            // the time Join returns.
            connection.Update();
            return connection;
        }

        static void UpdateUntil(TutorialServerConnection connection, Func<bool> done)
        {
            // Pumps at most 1000 updates 5 ms apart, about five seconds plus update time, then
            // asserts the condition so that a timeout fails the test.
            for (int i = 0; i < 1000 && !done(); i++)
            {
                connection.Update();
                Thread.Sleep(5);
            }
            Assert.True(done());
        }

        [Fact]
        public void LocalMatchAnswersEachRequest()
        {
            var connection = new TutorialServerConnection(design);
            Faction faction = Faction.Unassigned;
            PreloadAssetsArguments preload = null;
            int synchronised = 0;
            connection.OnFactionAssigned += f => faction = f;
            connection.OnPreloadAssetsStart += args => preload = args;
            connection.OnSynchronised += () => synchronised++;
            Join(connection);
            Assert.Equal(Faction.Player1, faction);
            // Each player's cards come with the back and the front tower first.
            Assert.Equal(new[] { 11, 10, 1, 50, 2, 3, 4, 5 }, preload.Player1Deck.Select(c => c.Id));
            Assert.Equal(new[] { 11, 10, 1, 2, 3, 4, 5 }, preload.Player2Deck.Select(c => c.Id));
            Assert.Equal(1, preload.Player2HeroId);

            // As GameManager does, the handler is set once the preload has begun.
            connection.SimulationEventHandler = DispatchProxy.Create<ISimulationEventHandler, Heard>();
            var heard = (Heard)(object)connection.SimulationEventHandler;
            // Completing the preload synchronises once and spawns the map: eight towers, eight
            // plots and four base items.
            connection.InformPreloadComplete();
            Assert.Equal(1, synchronised);
            Assert.Equal(8, heard.Of("OnSpawnedTower").Count);
            Assert.Equal(8, heard.Of("OnSpawnedPlot").Count);
            Assert.Equal(4, heard.Of("OnSpawnedBaseItem").Count);
            var hand = heard.Of("OnPlayerHandUpdated").Single();
            // The opening hand is the first four non-tower deck cards (1, 50, 2 and 3), and card 4
            // waits as the next card.
            Assert.Equal(new[] { 1, 50, 2, 3 }, ((CardReference[])hand[0]).Select(c => c.Id));
            Assert.Equal(4, ((CardReference)hand[1]).Id);

            // Playing card 1 must lead to a Player1 troop spawned from unit 1, and the hero
            // ability must lead to a targeted spell whose second argument is 54.
            connection.RequestPlayCard(1, new GridVector(250, 100), 0);
            UpdateUntil(connection, () => heard.Of("OnSpawnedTroop").Any(t => (int)t[4] == 1 && (Faction)t[0] == Faction.Player1));

            connection.RequestHeroAbility(100, new GridVector(700, 240));
            UpdateUntil(connection, () => heard.Of("OnTargetedSpellCast").Any(s => (int)s[1] == 54));
        }

        [Fact]
        public void ClientStateFillsFromTheMatchMessages()
        {
            var connection = new TutorialServerConnection(design);
            // The state is built before joining so that the faction event can set PlayersFaction,
            // which Mirror needs to sort plots and filter updates.
            var state = new ClientState(connection, design.GetDatabaseEntry<GameData>(0));
            connection.OnFactionAssigned += f => state.PlayersFaction = f;
            Join(connection);
            // As in the other test, the handler is installed after Join has started the preload
            // and before InformPreloadComplete.
            connection.SimulationEventHandler = DispatchProxy.Create<ISimulationEventHandler, Mirror>();
            ((Mirror)(object)connection.SimulationEventHandler).State = state;
            ((Mirror)(object)connection.SimulationEventHandler).Design = design;
            connection.InformPreloadComplete();
            state.Start();

            Assert.Equal(8, state.Towers.Count);
            // The eight spawned plots split four and four between the player and the enemy.
            Assert.Equal(4, state.Plots.Count);
            Assert.Equal(4, state.EnemyPlots.Count);
            Assert.Equal(2, state.Castles.Count);
            Assert.Equal(2, state.Objectives.Count);
            Assert.Same(state.Towers[0], state.GetCombatant(state.Towers[0].Id));
            Assert.Equal(new[] { 1, 50, 2, 3 }, state.MyHand.Select(c => c.Id));
            Assert.Equal(4, state.MyNextCard.Id);
            // The hero starts fully charged and the player's currency reaches 10, both from the
            // JSON edits in the constructor.
            Assert.True(state.CanUseHeroAbility());
            UpdateUntil(connection, () => state.GetCurrentCardCurrency() == 10);

            connection.RequestPlayCard(1, new GridVector(250, 100), 0);
            UpdateUntil(connection, () => state.Troops.Count == 1);
            UpdateUntil(connection, () => state.GetCurrentCardCurrency() < 8);
            Assert.InRange(state.GetCurrentCardCurrency(), 7, 7.5f);

            connection.RequestHeroAbility(100, new GridVector(700, 240));
            // Using the ability ends CanUseHeroAbility and leaves the charge under half its
            // maximum.
            UpdateUntil(connection, () => !state.CanUseHeroAbility());
            Assert.True(state.GetCurrentHeroCharge() < state.GetMaxHeroCharge() / 2);
        }
    }
}
