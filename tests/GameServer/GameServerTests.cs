/*
 * Runs a real game server on a free port and drives game clients (ServerConnection) against it
 * over loopback, checking seating, preload, spawns, connection quality and rejoin. Each Player's
 * connection reports simulation events to a DispatchProxy that records every call by method name,
 * so tests read results as positional arguments. UpdateUntil polls a condition while pumping each
 * connection's Update. StartServer edits the shipped game data before starting. StartMatch seats
 * two players in a fixed order, waits for both preloads, reports both complete and waits for
 * synchronisation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Assets.Scripts.Simulator.Network;
using Xunit;
using Faction = Zeus.Messaging.Faction;
using Zeus.Simulation;
using Zeus.Tests.Simulation;
using static Zeus.Core.Network.ServerMessageHandler;

namespace Zeus.Tests.GameServer
{
    /// <summary>
    /// Records every call the client's message handler makes on its simulation event handler.
    /// </summary>
    public class Heard : DispatchProxy
    {
        /// <summary>
        /// Calls in the order the handler received them; a test clears it to look only at what
        /// follows a reconnect.
        /// </summary>
        public readonly List<KeyValuePair<string, object[]>> Calls = new List<KeyValuePair<string, object[]>>();

        /// <summary>
        /// Records the method name with its arguments; nothing is passed on to any other handler.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Add(new KeyValuePair<string, object[]>(targetMethod.Name, args));
            return null;
        }

        /// <summary>
        /// Argument arrays of each call to the named method, oldest first; an empty list when it
        /// was never called.
        /// </summary>
        public List<object[]> Of(string name)
        {
            return Calls.Where(c => c.Key == name).Select(c => c.Value).ToList();
        }
    }

    /// <summary>
    /// A client: the game's ServerConnection, connected and asking for a seat with its auth key.
    /// </summary>
    public class Player
    {
        /// <summary>
        /// The first test expects the preloaded deck to be the ids 11 and 10, passed separately to
        /// RequestAssignPlayer, followed by these six.
        /// </summary>
        public static readonly int[] Deck = { 1, 50, 2, 3, 4, 5 };

        public readonly ServerConnection Connection = new ServerConnection();
        /// <summary>
        /// DispatchProxy.Create returns the interface, so the handler is cast back to reach its
        /// recorded calls.
        /// </summary>
        public readonly Heard Heard;
        public Faction Faction;
        public PreloadAssetsArguments Preload;
        /// <summary>
        /// Counts OnSynchronised events; a rejoin on the same Player raises it to 2.
        /// </summary>
        public int Synchronised;
        /// <summary>
        /// Null until the connection reports a disconnect, then holds its reason.
        /// </summary>
        public string Disconnected;

        public Player(int port, string authKey, int heroCardId)
        {
            Connection.SimulationEventHandler = DispatchProxy.Create<ISimulationEventHandler, Heard>();
            Heard = (Heard)(object)Connection.SimulationEventHandler;
            Connection.OnFactionAssigned += faction => Faction = faction;
            Connection.OnPreloadAssetsStart += args => Preload = args;
            Connection.OnSynchronised += () => Synchronised++;
            Connection.OnDisconnected += reason => Disconnected = reason;
            Connection.TryConnect("127.0.0.1", port);
            // A null key only connects without asking for a seat, as the connection-quality test
            // needs.
            if (authKey != null)
            {
                Connection.RequestAssignPlayer(Deck.Select(id => new CardReference { Id = id }).ToArray(), heroCardId, 0, 10, 0, 11, 0, authKey);
            }
        }
    }

    public class GameServerTests
    {
        /// <summary>
        /// Up to 2000 polls with 5 ms sleeps, about ten seconds, pumping every given player; the
        /// test fails if done is still false afterwards.
        /// </summary>
        static void UpdateUntil(Func<bool> done, params Player[] players)
        {
            for (int i = 0; i < 2000 && !done(); i++)
            {
                Thread.Sleep(5);
                foreach (Player player in players)
                {
                    player.Connection.Update();
                }
            }
            Assert.True(done());
        }

        /// <summary>
        /// A server whose matches start with the heroes charged and the purse full.
        /// </summary>
        static global::GameServer.Server StartServer()
        {
            // Heroes start fully charged and the card purse at 10, so a card play and a hero
            // ability succeed right away; port 0 lets the server choose one, read back as Port.
            var json = ShippedData.Json();
            var game = json.ToArray<WyrmTale.JSON>("games")[0];
            game["heroPowerStartingPercent"] = 100;
            game["startingCardCurrency"] = 10;
            return global::GameServer.Server.Start(0, ShippedData.Load(json));
        }

        static Player[] StartMatch(global::GameServer.Server server)
        {
            // Seats go by arrival: the first player is seated before the second connects.
            var a = new Player(server.Port, "key-a", 100);
            // Waiting for a's faction before b connects makes a Player1 and b Player2.
            UpdateUntil(() => a.Faction != Faction.Unassigned, a);
            var b = new Player(server.Port, "key-b", 101);
            UpdateUntil(() => a.Preload != null && b.Preload != null, a, b);
            // Both preloads must have arrived before either player reports it complete.
            a.Connection.InformPreloadComplete();
            b.Connection.InformPreloadComplete();
            UpdateUntil(() => a.Synchronised == 1 && b.Synchronised == 1, a, b);
            return new[] { a, b };
        }

        [Fact]
        public void TwoPlayersPlayAMatchAndHearTheSameSpawns()
        {
            var server = StartServer();
            Player[] players = StartMatch(server);
            Player a = players[0], b = players[1];

            Assert.Equal(Faction.Player1, a.Faction);
            Assert.Equal(Faction.Player2, b.Faction);
            Assert.Equal(new[] { 11, 10, 1, 50, 2, 3, 4, 5 }, b.Preload.Player1Deck.Select(c => c.Id));
            Assert.Equal(1, a.Preload.Player2HeroId);
            Assert.False(a.Preload.IsRejoining);
            // The opening hand is the first four cards of the deck.
            Assert.Equal(new[] { 1, 50, 2, 3 }, ((CardReference[])a.Heard.Of("OnPlayerHandUpdated").Single()[0]).Select(c => c.Id));
            Assert.Equal(8, b.Heard.Of("OnSpawnedTower").Count);

            // The card play and the hero ability each spawn a troop, so both clients wait for two
            // spawns.
            a.Connection.RequestPlayCard(1, new GridVector(250, 100), 0);
            a.Connection.RequestHeroAbility(100, new GridVector(300, 300));
            UpdateUntil(() => a.Heard.Of("OnSpawnedTroop").Count == 2 && b.Heard.Of("OnSpawnedTroop").Count == 2, a, b);
            UpdateUntil(() => b.Heard.Of("OnTargetedSpellCast").Any(), a, b);
            server.Stop();

            // Arguments are joined into strings so the two clients' spawn lists compare by value.
            var spawns = a.Heard.Of("OnSpawnedTroop").Select(s => string.Join(",", s)).ToList();
            Assert.Equal(spawns, b.Heard.Of("OnSpawnedTroop").Select(s => string.Join(",", s)));
            // The first and fifth spawn arguments are the faction and, for the first troop, 1; the
            // second troop's fifth argument is 2.
            Assert.Equal(new object[] { Faction.Player1, 1 }, new[] { a.Heard.Of("OnSpawnedTroop")[0][0], a.Heard.Of("OnSpawnedTroop")[0][4] });
            Assert.Equal(2, a.Heard.Of("OnSpawnedTroop")[1][4]);
            Assert.Single(b.Heard.Of("OnTargetedSpellCast"), s => (int)s[1] == 54);
        }

        [Fact]
        public void ConnectionQualityMeasuresTheRoundTrip()
        {
            var server = StartServer();
            var player = new Player(server.Port, null, 0);
            var replies = new List<long[]>();
            player.Connection.OnConnectionQualityUpdate += (request, serverTime) => replies.Add(new[] { request, serverTime });
            ServerConnectionQuality quality = player.Connection.ConnectionQuality;
            quality.Start();
            UpdateUntil(() => replies.Count >= 2, player);
            server.Stop();

            // Each reply's server time must lie between its request time and now, all in UTC
            // ticks.
            Assert.All(replies, r => Assert.InRange(r[1], r[0], DateTime.UtcNow.Ticks));
            string lag = quality.GetLagInfo();
            Assert.StartsWith("RTTCur: ", lag);
            // The maximum round trip is parsed out of the lag text and must fall between 0 and
            // 1000.
            Assert.InRange(int.Parse(Regex.Match(lag, @"RTTMax (\d+)").Groups[1].Value), 0, 1000);
            Assert.Equal(ServerConnectionQuality.QualityType.Okay, quality.CurrentQualityType);
        }

        [Fact]
        public void APlayerRejoinsAndHearsTheMatchThenTheServerGoesAway()
        {
            var server = StartServer();
            Player[] players = StartMatch(server);
            Player a = players[0], b = players[1];
            a.Connection.RequestPlayCard(1, new GridVector(250, 100), 0);
            UpdateUntil(() => b.Heard.Of("OnSpawnedTroop").Any(), a, b);
            // The spawn's second argument, kept to find the same troop in the rejoin replay.
            int knight = (int)b.Heard.Of("OnSpawnedTroop")[0][1];

            a.Connection.Disconnect();
            // Cleared so only what follows the reconnect is checked, and Preload reset so the wait
            // sees the new preload.
            a.Heard.Calls.Clear();
            a.Preload = null;
            a.Connection.TryConnect("127.0.0.1", server.Port);
            a.Connection.RequestAssignPlayerForRejoin();
            UpdateUntil(() => a.Preload != null, a, b);
            Assert.True(a.Preload.IsRejoining);
            Assert.Equal(Faction.Player1, a.Faction);
            a.Connection.InformPreloadComplete();
            // The first synchronisation counted 1, so the rejoin's makes 2.
            UpdateUntil(() => a.Synchronised == 2, a, b);

            var heard = a.Heard.Calls.Select(c => c.Key).ToList();
            int rejoin = heard.IndexOf("OnRejoinGame");
            Assert.True(rejoin >= 0);
            Assert.Contains(a.Heard.Calls.Skip(rejoin), c => c.Key == "OnSpawnedTroop" && (int)c.Value[1] == knight);
            // The replay after OnRejoinGame repeats all 8 towers.
            Assert.Equal(8, heard.Skip(rejoin).Count(k => k == "OnSpawnedTower"));
            Assert.Contains("OnSyncTicks", heard.Skip(rejoin));
            Assert.Contains("OnPlayerHandUpdated", heard.Skip(rejoin));
            // The other player is not synchronised again by a's rejoin.
            Assert.Equal(1, b.Synchronised);

            server.Stop();
            // Stopping the server must disconnect both clients.
            UpdateUntil(() => a.Disconnected != null && b.Disconnected != null, a, b);
            Assert.NotEmpty(b.Disconnected);
        }
    }
}
