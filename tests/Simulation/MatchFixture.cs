using System.Collections.Generic;
using System.Reflection;
using Zeus.Simulation;
using ZeusServer.GameServer.Sockets;
using Faction = Zeus.Messaging.Faction;

namespace Zeus.Tests.Simulation
{
    /// <summary>
    /// A match hosted by the game's own AZeusGame from the shipped design data (optionally changed
    /// first): each player has a deck of level 0 cards, hero card 100 or 101 and the front and
    /// back towers 10 and 11. Ticks run at once instead of at the real-time pace.
    /// </summary>
    public class Match : AZeusGame
    {
        public readonly List<byte> Messages = new List<byte>();
        public readonly List<ZeusSimulation.GameOverState> Results = new List<ZeusSimulation.GameOverState>();
        public readonly ZeusSimulation Simulation;

        public Match(WyrmTale.JSON json = null, int[] deck1 = null, int[] deck2 = null)
            : base(ShippedData.Load(json), 0, new ZeusGameFlow(true), Properties(deck1 ?? new[] { 1, 50, 2, 3, 4, 5 }, deck2 ?? new[] { 50, 1, 2, 3, 4, 5 }))
        {
            Simulation = (ZeusSimulation)typeof(AZeusGame).GetField("simulation", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(this);
            SimulationHandler.onSerialisedData += (code, data) => Messages.Add(code);
            SimulationHandler.onGameOver += (result, towers1, towers2) => Results.Add(result);
            SyncAndStart();
        }

        static ZeusMatchProperties Properties(int[] deck1, int[] deck2)
        {
            var properties = new ZeusMatchProperties();
            properties.InitFromClient(Faction.Player1, deck1, new int[deck1.Length], 100, 0, 10, 0, 11, 0);
            properties.InitFromClient(Faction.Player2, deck2, new int[deck2.Length], 101, 0, 10, 0, 11, 0);
            return properties;
        }

        public ZeusGameState State { get { return GetGameState(); } }

        public void Run(int ticks)
        {
            for (int i = 0; i < ticks; i++)
            {
                Simulation.Simulate();
            }
        }
    }
}
