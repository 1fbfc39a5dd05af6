/*
 * Wraps one ZeusSimulation match so that network and bot code can drive it without touching the
 * simulation directly. The constructor builds the simulation, wires the event handler and
 * callbacks, and resets it. Each player's preload acknowledgement goes to the game flow, and once
 * it reports the game started, SyncAndStart loads decks, heroes, level and cooldowns. Player
 * actions such as PlayCard and RequestHeroPower are checked and then queued as ActionCommands.
 * RunSimulation advances the simulation one fixed step per call. simulationLock serialises preload
 * handling against stepping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using FlatBuffers;
using ZeusServer.ZeusSimulation.Game;
using Zeus.Simulation.Data;
using ZeusServer.GameServer.Sockets;
using Zeus.Messaging;
using Dravetor.Simulation;

namespace Zeus.Simulation{
	public abstract class AZeusGame{

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(AZeusGame));

		/// <summary>
		/// Held around Simulate and preload handling, so a start or rejoin cannot interleave with a
		/// simulation step.
		/// </summary>
		private readonly object simulationLock = new object();
		private readonly ZeusSimulation simulation;
		private readonly ZeusGameFlow gameFlow;
		private readonly IDesignDataLite designData;
		private readonly int gameDataID;

		/// <summary>
		/// Time in Environment.TickCount milliseconds when the next due step was scheduled; it is
		/// set in SyncAndStart and moved forward one step per simulated tick.
		/// </summary>
		private int lastTick;

		protected readonly ZeusSimulationEventHandler SimulationHandler = new ZeusSimulationEventHandler();
		protected readonly ZeusMatchProperties matchProperties;

		protected AZeusGame(IDesignDataLite designData, int gameDataID, ZeusGameFlow gameFlow, ZeusMatchProperties properties){
			this.designData = designData;
			this.gameDataID = gameDataID;
			this.gameFlow = gameFlow;
			matchProperties = properties;

			// The listener is set and callbacks are registered before Reset. RegisterCallbacks is
			// virtual, so a subclass override runs here, before the subclass constructor body has
			// run.
			simulation = new ZeusSimulation(designData, gameDataID);
			simulation.SetCombatEventListener(SimulationHandler);

			RegisterCallbacks();

			simulation.Reset();
		}

		public ZeusGameState GetGameState(){
			return simulation.GetZeusState();
		}

		public void InsertBot(ABot bot){
			// The bot is ticked after every simulation step and gets a fresh state snapshot and
			// the shared handler.
			simulation.onSimulationTick += (s) => bot.Tick(simulation.GetZeusState(), SimulationHandler);
			SimulationHandler.onGameOver += bot.NotifyGameOver;
			SimulationHandler.onUpdatePlayerDeck += bot.UpdateDeck;
		}

		public void NotifyPreLoadComplete(Faction faction, IRejoinCallback peer){
			lock(simulationLock){
				// Before the game starts, this acknowledgement counts toward the start. The game
				// flow decides when every faction is ready, and only then does it trigger
				// SyncAndStart.
				if(!gameFlow.IsGameStarted)
				{
					if(peer != null){
						peer.NotifyPreloadComplete();
					}
					bool gameStarted = gameFlow.NotifyPreloadComplete(faction);
					if(gameStarted)
					{
						SyncAndStart();
					}
				} else{
					// A preload that arrives after the start is treated as a rejoin, so the peer
					// is told about the rejoin before the preload completes.
					if(peer != null){
						peer.NotifyRejoin();
						peer.NotifyPreloadComplete();
					}
				}
			}
		}

		/// <summary>
		/// Builds the FlatBuffers preload message with both players' cards, towers and hero data.
		/// Both vectors must be finished before StartPreloadData, because FlatBuffers does not
		/// allow nested objects to be built while a table is open.
		/// </summary>
		public byte[] CreatePreloadMessagePayload(bool isRejoining){
			log.Debug("Starting to send Preload Message");
			var builder = new FlatBufferBuilder(1);
			log.Debug("Created buffer builder: " + builder);

			int[] player1Deck = GetPlayerDeck(Faction.Player1);
			int[] player1DeckLevels = GetPlayerDeckLevels(Faction.Player1);
			log.Debug("Player1 deck: " + player1Deck);
			
			int totalCards = player1Deck.Length + 2;
			log.Debug("Player1 Total cards: " + totalCards);
			
			// The vector size counts the deck plus the front and back towers.
			PreloadData.StartPlayer1CardsVector(builder, totalCards);

			log.Debug ("Creating card data player1");
			// FlatBuffers prepends vector elements, so writing the deck in reverse order makes it
			// come out forward. The towers are written last, so they end up first: the final order
			// is back tower, front tower, then deck[0] through deck[n-1].
			for (int i = player1Deck.Length-1; i >= 0; --i){
				var cardId = (byte)player1Deck[i];
				var cardLevel = (byte)player1DeckLevels[i];

				Zeus.Messaging.CardData.CreateCardData(builder, cardId, cardLevel);
			}

			log.Debug ("Finished Creating card Data player1");

			int frontTowerId = matchProperties.getFrontTowerID(Faction.Player1);
			int frontTowerLevel = matchProperties.getFrontTowerLevel(Faction.Player1);
			Zeus.Messaging.CardData.CreateCardData(builder, frontTowerId, frontTowerLevel);

			int backTowerId = matchProperties.getBackTowerID(Faction.Player1);
			int backTowerLevel = matchProperties.getBackTowerLevel(Faction.Player1);
			Zeus.Messaging.CardData.CreateCardData(builder, backTowerId, backTowerLevel);
			
			var player1CardOffset = builder.EndVector();
			
			log.Debug ("Finished creating Tower Data player1");

			// The same locals are reused to build Player2's vector, which follows the same layout.
			player1Deck = GetPlayerDeck(Faction.Player2);
			player1DeckLevels = GetPlayerDeckLevels(Faction.Player2);

			log.Debug("Player2 deck: " + player1Deck);
			
			totalCards = player1Deck.Length + 2;
			log.Debug("Player2 Total cards: " + totalCards);
			
			PreloadData.StartPlayer2CardsVector(builder, totalCards);
			
			log.Debug ("Creating card data player2");
			for (int i = player1Deck.Length-1; i >= 0; --i){
				var cardId = (byte)player1Deck[i];
				var cardLevel = (byte)player1DeckLevels[i];

				Zeus.Messaging.CardData.CreateCardData(builder, cardId, cardLevel);
			}

			log.Debug ("Finished Creating card Data player2");

			frontTowerId = matchProperties.getFrontTowerID(Faction.Player2);
			frontTowerLevel = matchProperties.getFrontTowerLevel(Faction.Player2);
			Zeus.Messaging.CardData.CreateCardData(builder, frontTowerId, frontTowerLevel);
			
			backTowerId = matchProperties.getBackTowerID(Faction.Player2);
			backTowerLevel = matchProperties.getBackTowerLevel(Faction.Player2);
			Zeus.Messaging.CardData.CreateCardData(builder, backTowerId, backTowerLevel);
			
			var player2CardOffset = builder.EndVector();
			
			log.Debug ("Finished creating Tower Data player2");

			PreloadData.StartPreloadData(builder);
			PreloadData.AddPlayer1HeroId(builder, GetHeroId(Faction.Player1));
			PreloadData.AddPlayer2HeroId(builder, GetHeroId(Faction.Player2));
			log.Debug ("Added Hero Data");
			PreloadData.AddPlayer1Cards(builder, player1CardOffset);
			PreloadData.AddPlayer2Cards(builder, player2CardOffset);
			log.Debug ("Added Card Data vectors");
			PreloadData.AddIsRejoining(builder, isRejoining);
			PreloadData.AddPlayer1HeroLevel(builder, GetHeroLevel(Faction.Player1));
			PreloadData.AddPlayer2HeroLevel(builder, GetHeroLevel(Faction.Player2));
			log.Debug ("Added Player HEro level");
			var offset = PreloadData.EndPreloadData(builder);
			PreloadData.FinishPreloadDataBuffer(builder, offset);
			log.Debug ("Finished Message");

			return builder.SizedByteArray();
		}

		/// <summary>
		/// The hero card id resolves to a HeroData entry, and its EnableSpell names the spell card
		/// to cast.
		/// </summary>
		public bool RequestHeroPower(Faction faction, GridVector position){
			int heroRefId = matchProperties.GetHeroCardID(faction);
			CardData heroRefCD = simulation.GetDatabaseEntry<CardData>(heroRefId);
			HeroData heroData = simulation.GetDatabaseEntry<HeroData>(heroRefCD.CardId);
			int spellId = heroData.EnableSpell;

			CardData spellCardData = simulation.GetDatabaseEntry<CardData>(spellId);
			
			if(spellCardData == null)
			{
				log.ErrorFormat("Player {0} is playing card {1} but there is no data for it.", faction.ToString(), spellId);
				return false;
			}
			
			FactionData factionData = simulation.GetFaction(faction);
			if(factionData == null)
			{
				log.ErrorFormat("Player {0} is playing card {1} but there is no data for the faction.", faction.ToString(), spellId);
				return false;
			}
			
			// The simulation decides whether the ability is available. If it is not, nothing is
			// queued.
			bool hasHeroAbility = simulation.TryCastHeroAbility(faction);

			if(!hasHeroAbility){
				log.ErrorFormat("Player {0} tried to cast his hero ability, but its not available yet", faction);
				return false;
			}

			// Passing false means casting the hero spell draws no card, and the spell level comes
			// from the hero level rather than from a hand card.
			PlayTargetedSpellCard(faction, spellCardData, position, false, GetHeroLevel(faction));

			return true;
		}

		protected void SetNoTimeLimit()
		{
			simulation.SetNoTimeLimit();
		}

		protected void EnableTimeLimit()
		{
			simulation.EnableTimeLimit();
		}

		/// <summary>
		/// The order matters: decks and heroes are set before the level is created and the initial
		/// units are spawned. The factions get their cooldowns before Synchronise, and clients are
		/// sent their decks only after that.
		/// </summary>
		public virtual void SyncAndStart(){
			CardReference[] player1Deck = matchProperties.GetPlayerCardReferences(Faction.Player1);
			CardReference[] player2Deck = matchProperties.GetPlayerCardReferences(Faction.Player2);
			GameData data = designData.GetDatabaseEntry<GameData>(gameDataID);

			simulation.SetPlayerDecks(player1Deck, player2Deck, data.HandSize, matchProperties.shuffleDeck);
			simulation.SetPlayerHeroes(GetHeroId(Faction.Player1), GetHeroId(Faction.Player2), matchProperties.GetHeroLevel(Faction.Player1), matchProperties.GetHeroLevel(Faction.Player2));

			simulation.CreateLevel(matchProperties);
			
			simulation.SpawnInitial(matchProperties);
			
			// Converts the cooldown from seconds into simulation ticks. For example, 10 seconds
			// with a 50 ms step gives 10000 / 50 = 200 ticks.
			int startingCooldown = (data.SpellCooldownSeconds * 1000) / Dravetor.Simulation.Simulation.TimeDeltaMillis;
			simulation.GetFaction(Faction.Player1).NotifyGameStarted(SimulationHandler, startingCooldown, data.HeroPowerStartingPercent);
			simulation.GetFaction(Faction.Player2).NotifyGameStarted(SimulationHandler, startingCooldown, data.HeroPowerStartingPercent);

			simulation.Synchronise();

			UpdatePlayerDeck(Zeus.Messaging.Faction.Player1);
			UpdatePlayerDeck(Zeus.Messaging.Faction.Player2);

			// Resetting the clock here makes the first RunSimulation call measure from the start
			// of the game.
			lastTick = Environment.TickCount;
			gameFlow.NotifyGameStarted();
		}

		protected int[] GetPlayerDeck(Faction faction){
			return matchProperties.GetDeck(faction);
		}

		protected int[] GetPlayerDeckLevels(Faction faction){
			return matchProperties.GetDeckLevels(faction);
		}

		protected int GetHeroId(Faction faction){

			int heroRefId = matchProperties.GetHeroCardID(faction);

			// Hero card ids point to a CardData entry, and that entry's CardId is the actual hero
			// id.
			CardData heroRefCD = simulation.GetDatabaseEntry<CardData>(heroRefId);

			return heroRefCD.CardId;

		}

		protected int GetHeroLevel(Faction faction){
			return matchProperties.GetHeroLevel(faction);
		}

		/// <summary>
		/// The checks run in order: the card data exists, the faction exists, the card is in the
		/// hand, and the card is affordable. Every rejection resends the deck through
		/// UpdatePlayerDeck so the client can resync its hand.
		/// </summary>
		public void PlayCard(Faction faction, int cardId, GridVector position, int associatedId){
			CardData cardData = simulation.GetDatabaseEntry<CardData>(cardId);

			if(cardData == null)
			{
				log.ErrorFormat("Player {0} is playing card {1} but there is no data for it.", faction.ToString(), cardId.ToString());
				UpdatePlayerDeck(faction);
				return;
			}
			
			FactionData factionData = simulation.GetFaction(faction);
			if(factionData == null)
			{
				log.ErrorFormat("Player {0} is playing card {1} but there is no data for the faction.", faction.ToString(), cardId.ToString());
				UpdatePlayerDeck(faction);
				return;
			}
			
			if(!factionData.HandContainsCard(cardId))
			{
				log.ErrorFormat("Player {0} is playing card {1} but it isn't in their hand.", faction.ToString(), cardId.ToString());
				UpdatePlayerDeck(faction);
				return;
			}
			
			// Currency is spent as part of this check, so any step after it runs with the cost
			// already paid.
			if(!simulation.SpendCardCurrencyForType(faction, cardId))
			{
				log.ErrorFormat("Player {0} is playing card {1} but cant afford it", faction.ToString(), cardId.ToString());
				UpdatePlayerDeck(faction);
				return;
			}
			
			// The requested position is replaced with one allowed by the card's placement rule for
			// this faction.
			position = simulation.GetSpawnRules().GetValidPosition(position, cardData.PlacementRule, faction);

			// The card level comes from the hand entry. HandContainsCard has already confirmed
			// that the entry exists.
			int level = GetFaction(faction).Hand.Find(cardRef => cardRef.Id == cardId).Level;

			// Card types other than these three queue no play command, but the card is still
			// returned to the deck below.
			switch(cardData.CardType)
			{
				case CardData.Type.Troop:
					PlayTroopCard(faction, cardData, position);
				break;
				case CardData.Type.TargetedSpell:
					PlayTargetedSpellCard(faction, cardData, position, true, level);
				break;
				case CardData.Type.Tower:
					PlayTowerCard(faction, cardData, position, associatedId);
				break;
			}
			
			ReturnCardToDeck(cardId, faction);
		}

		public void SetPlayerDeck(Faction faction, int[] cardIds, int[] deckLevels, int heroCardId, int heroLevel, int frontTowerID, int frontTowerLevel, int backTowerID, int backTowerLevel)
		{
			log.InfoFormat("Trying to set deck by client for {0} to [{1}]", faction, string.Join(",", cardIds.Select(x => x.ToString()).ToArray()));
			matchProperties.InitFromClient(faction, cardIds, deckLevels, heroCardId, heroLevel, frontTowerID, frontTowerLevel, backTowerID, backTowerLevel);
		}

		/// <summary>
		/// A hook that subclasses override to push a faction's deck to its client. The base class
		/// does nothing here.
		/// </summary>
		public virtual void UpdatePlayerDeck(Faction faction)
		{

		}

		/// <summary>
		/// Sleep blocks until the next step is due and then simulates. Skip simulates only if the
		/// step is already due and otherwise returns at once.
		/// </summary>
		public enum RunBehaviour{
			Sleep,
			Skip
		}

		public void RunSimulation(RunBehaviour behaviour){
			int tick = Environment.TickCount;
			
			if(behaviour == RunBehaviour.Sleep){
				// The time left until the next step. For example, with a 50 ms step and 20 ms
				// elapsed, the wait is 30 ms. The thread sleeps only when more than 15 ms remain.
				int sleepTime = Dravetor.Simulation.Simulation.TimeDeltaMillis - (tick - lastTick);
				if(sleepTime > 15){
					Thread.Sleep(sleepTime);
				}

				lock(simulationLock){
					simulation.Simulate();
				}
				// lastTick advances by a fixed step rather than being set to now, so a run that
				// falls behind catches up with shorter or no sleeps.
				lastTick += Dravetor.Simulation.Simulation.TimeDeltaMillis;
			}
			else if(behaviour == RunBehaviour.Skip){
				int delta = Dravetor.Simulation.Simulation.TimeDeltaMillis - (tick - lastTick);
				// A result of zero or less means the step is due. A caller that falls behind gets
				// one step per call until it catches up.
				if(delta <= 0){
					lock(simulationLock){
						simulation.Simulate();
					}
					lastTick += Dravetor.Simulation.Simulation.TimeDeltaMillis;
				}
			}
		}

		protected virtual void RegisterCallbacks(){
			simulation.onSimulationTick += OnSimulationTick;
			SimulationHandler.onGameOver += NotifyGameOver;
		}

		private void OnSimulationTick(GameState state)
		{
			// Forwards each simulation tick to the event handler along with the current Zeus
			// state.
			SimulationHandler.Tick(simulation.GetZeusState());
		}

		private void PlayTargetedSpellCard(Faction faction, CardData cardData, GridVector position, bool drawCard, int level){

			ActionCommand newCommand = new ActionCommand();
			
			newCommand.sourceId = (sbyte) faction;
			newCommand.commandCode = (int) CommandCode.TargetedSpell; 
			// The parameters are keyed by the byte value of each enum member. DrawCard is stored
			// as the int 1 or 0 rather than as a bool.
			newCommand.parameters = new System.Collections.Generic.Dictionary<byte, object>() { {(byte)ZeusSimulation.CastTargetedSpellParameter.CardId, cardData.Id}, {(byte)ZeusSimulation.CastTargetedSpellParameter.PositionX, position.x}, {(byte)ZeusSimulation.CastTargetedSpellParameter.PositionY, position.y}, {(byte)ZeusSimulation.CastTargetedSpellParameter.DrawCard, (drawCard ? 1 : 0)}, {(byte)ZeusSimulation.CastTargetedSpellParameter.SpellLevel, level}};
			
			AddActionCommand(newCommand);
		}

		private void PlayTroopCard(Faction faction, CardData cardData, GridVector position){
			
			ActionCommand newCommand = new ActionCommand();
			
			newCommand.sourceId = (sbyte) faction;
			newCommand.commandCode = (int) CommandCode.Troop; 
			// DrawCardOnSpawn is always 1, so every troop card draws a replacement.
			newCommand.parameters = new System.Collections.Generic.Dictionary<byte, object>() { {(byte)ZeusSimulation.SpawnTroopParameter.CardId, cardData.Id}, {(byte)ZeusSimulation.SpawnTroopParameter.Quantity, cardData.SpawnAmount}, {(byte)ZeusSimulation.SpawnTroopParameter.PositionX, position.x}, {(byte)ZeusSimulation.SpawnTroopParameter.PositionY, position.y}, {(byte)ZeusSimulation.SpawnTroopParameter.DrawCardOnSpawn, 1}, {(byte)ZeusSimulation.SpawnTroopParameter.TroopId, cardData.CardId}};
			
			AddActionCommand(newCommand);
		}
		
		private void PlayTowerCard(Faction faction, CardData cardData, GridVector position, int plotId){
			
			ActionCommand newCommand = new ActionCommand();
			
			newCommand.sourceId = (sbyte) faction;
			newCommand.commandCode = (int) CommandCode.Tower; 
			// PlotId carries the associatedId that the client supplied in PlayCard.
			newCommand.parameters = new System.Collections.Generic.Dictionary<byte, object>() { {(byte)ZeusSimulation.SpawnTowerParameter.towerId, cardData.CardId}, {(byte)ZeusSimulation.SpawnTowerParameter.PositionX, position.x}, {(byte)ZeusSimulation.SpawnTowerParameter.PositionY, position.y}, {(byte)ZeusSimulation.SpawnTowerParameter.PlotId, plotId} };
			
			AddActionCommand(newCommand);
		}
		
		/// <summary>
		/// Queues the played card's return to the deck after its play command.
		/// </summary>
		private void ReturnCardToDeck(int cardId, Faction faction){
			ActionCommand newCommand = new ActionCommand();
			
			newCommand.sourceId = (sbyte) faction;
			newCommand.commandCode = (int) CommandCode.ReturnCard; 
			newCommand.parameters = new System.Collections.Generic.Dictionary<byte, object>() { {(byte)ZeusSimulation.ReturnCardToDeckParameter.CardId, cardId} };
			
			AddActionCommand(newCommand);
		}
		
		private void AddActionCommand(ActionCommand command)
		{
			simulation.AddCommand(command);
		}

		protected FactionData GetFaction(Faction faction){
			return simulation.GetFaction(faction);
		}

		protected virtual void NotifyGameOver(ZeusSimulation.GameOverState result, int player1Towers, int player2Towers){
			// Reports the result to the game flow only once. Later game-over events are just
			// logged.
			if(!gameFlow.IsGameFinished){
				gameFlow.NotifyGameOver(player1Towers, player2Towers);
			} else {
				log.Info("Already ended the game. Not reporting your stuff");
			}
		}
	}
}
