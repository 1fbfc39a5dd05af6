using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dravetor.Simulation;
using Faction = Zeus.Messaging.Faction;
using Zeus.Simulation;
using ZeusServer.GameServer.Sockets;

namespace Zeus.Tests.Simulation
{
    /// <summary>
    /// Records every call the simulation makes on its combat event listener.
    /// </summary>
    public class RecordingListener : DispatchProxy
    {
        public readonly List<KeyValuePair<string, object[]>> Calls = new List<KeyValuePair<string, object[]>>();

        public static RecordingListener Create(out ICombatEventListener listener)
        {
            listener = DispatchProxy.Create<ICombatEventListener, RecordingListener>();
            return (RecordingListener)(object)listener;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls.Add(new KeyValuePair<string, object[]>(targetMethod.Name, args));
            return null;
        }

        public IEnumerable<object[]> Of(string name)
        {
            return Calls.Where(c => c.Key == name).Select(c => c.Value);
        }
    }

    /// <summary>
    /// A match set up the way AZeusGame.SyncAndStart sets one up, from the shipped design data
    /// (optionally changed first), with each player's deck, hero (card 100 or 101) and towers.
    /// </summary>
    public class Match
    {
        public readonly ZeusSimulation Simulation;
        public readonly RecordingListener Events;
        public readonly ICombatEventListener Listener;

        public Match(WyrmTale.JSON json = null, int[] deck1 = null, int[] deck2 = null)
        {
            var design = ShippedData.Load(json);
            Events = RecordingListener.Create(out Listener);
            Simulation = new ZeusSimulation(design, 0);
            Simulation.SetCombatEventListener(Listener);
            Simulation.Reset();

            deck1 = deck1 ?? new[] { 1, 50, 2, 3, 4, 5 };
            deck2 = deck2 ?? new[] { 50, 1, 2, 3, 4, 5 };
            var properties = new ZeusMatchProperties();
            properties.InitFromClient(Faction.Player1, deck1, new int[deck1.Length], 100, 0, 10, 0, 11, 0);
            properties.InitFromClient(Faction.Player2, deck2, new int[deck2.Length], 101, 0, 10, 0, 11, 0);

            GameData game = design.GetDatabaseEntry<GameData>(0);
            Simulation.SetPlayerDecks(properties.GetPlayerCardReferences(Faction.Player1), properties.GetPlayerCardReferences(Faction.Player2), game.HandSize, false);
            Simulation.SetPlayerHeroes(0, 1, 0, 0);
            Simulation.CreateLevel(properties);
            Simulation.SpawnInitial(properties);
            int cooldown = game.SpellCooldownSeconds * 1000 / ZeusSimulation.TimeDeltaMillis;
            Simulation.GetFaction(Faction.Player1).NotifyGameStarted(Listener, cooldown, game.HeroPowerStartingPercent);
            Simulation.GetFaction(Faction.Player2).NotifyGameStarted(Listener, cooldown, game.HeroPowerStartingPercent);
            Simulation.Synchronise();
        }

        public ZeusGameState State { get { return Simulation.GetZeusState(); } }

        /// <summary>
        /// Plays a card from the hand as AZeusGame.PlayCard does: pays for it, keeps the position
        /// to the card's placement rule, queues the card's command and returns the card to the deck.
        /// </summary>
        public bool PlayCard(Faction faction, int cardId, GridVector position)
        {
            CardData card = Simulation.GetDatabaseEntry<CardData>(cardId);
            if (!Simulation.SpendCardCurrencyForType(faction, cardId))
            {
                return false;
            }
            position = Simulation.GetSpawnRules().GetValidPosition(position, card.PlacementRule, faction);
            var command = new ActionCommand { sourceId = (sbyte)faction };
            if (card.CardType == CardData.Type.Troop)
            {
                command.commandCode = (int)CommandCode.Troop;
                command.parameters = new Dictionary<byte, object> { { 3, card.Id }, { 4, card.SpawnAmount }, { 5, position.x }, { 6, position.y }, { 7, 1 }, { 8, card.CardId } };
            }
            else
            {
                command.commandCode = (int)CommandCode.TargetedSpell;
                command.parameters = new Dictionary<byte, object> { { 3, card.Id }, { 4, position.x }, { 5, position.y }, { 7, 1 }, { 8, 0 } };
            }
            Simulation.AddCommand(command);
            Simulation.AddCommand(new ActionCommand { sourceId = (sbyte)faction, commandCode = (int)CommandCode.ReturnCard, parameters = new Dictionary<byte, object> { { 3, card.Id } } });
            return true;
        }

        public void Run(int ticks)
        {
            for (int i = 0; i < ticks; i++)
            {
                Simulation.Simulate();
            }
        }
    }
}
