// Stands in for the realtime game server's match: the project's AZeusGame hosts it as ZeusTutorialGame hosts
// the local one, with both seats taken by players over the network and every simulation message sent to both.
// At the game over it reports each seat's result to the metagame server.
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using FlatBuffers;
using log4net;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using ZeusServer.GameServer.Sockets;

namespace GameServer
{
	public class OnlineGame : AZeusGame
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(OnlineGame));
		private static readonly HttpClient http = new HttpClient();

		private readonly ZeusGameFlow gameFlow;
		private readonly string metaServerUrl;
		private readonly Peer[] peers = new Peer[Enum.GetValues(typeof(Faction)).Length];

		public OnlineGame(IDesignDataLite designData, ZeusMatchProperties properties, string metaServerUrl)
			: this(designData, new ZeusGameFlow(true), properties, metaServerUrl)
		{
		}

		private OnlineGame(IDesignDataLite designData, ZeusGameFlow gameFlow, ZeusMatchProperties properties, string metaServerUrl)
			: base(designData, 0, gameFlow, properties)
		{
			this.gameFlow = gameFlow;
			this.metaServerUrl = metaServerUrl;
		}

		public ZeusMatchProperties Properties { get { return matchProperties; } }
		public bool IsStarted { get { return gameFlow.IsGameStarted; } }
		public bool IsFinished { get { return gameFlow.IsGameFinished; } }

		protected override void RegisterCallbacks()
		{
			base.RegisterCallbacks();
			SimulationHandler.onSerialisedData += (messageID, payload) => SendToAll(messageID, payload);
			SimulationHandler.onUpdatePlayerDeck += UpdatePlayerDeck;
		}

		/// <summary>
		/// Answers with the seat; once both players have sent their decks, both get the preload data. A
		/// player taking its seat again gets it alone, marked as rejoining when the match is running.
		/// </summary>
		public void Assign(Peer peer, Faction faction, AssignPlayerRequest request)
		{
			bool rejoining = peers[(int)faction] != null;
			if (rejoining)
			{
				peers[(int)faction].Close();
			}
			peers[(int)faction] = peer;
			peer.Game = this;
			peer.Faction = faction;

			var builder = new FlatBufferBuilder(1);
			AssignPlayerResponse.StartAssignPlayerResponse(builder);
			AssignPlayerResponse.AddServerTimeTicks(builder, DateTime.UtcNow.Ticks);
			AssignPlayerResponse.AddPlayerID(builder, (int)faction);
			AssignPlayerResponse.FinishAssignPlayerResponseBuffer(builder, AssignPlayerResponse.EndAssignPlayerResponse(builder));
			peer.Send(EventCode.AssignPlayer, builder.SizedByteArray());

			var deck = Enumerable.Range(0, request.DeckLength).Select(i => request.GetDeck(i)).ToArray();
			SetPlayerDeck(faction, deck.Select(card => card.Id).ToArray(), deck.Select(card => card.Level).ToArray(), request.HeroID, request.HeroLevel,
				request.FrontTowerID, request.FrontTowerLevel, request.BackTowerID, request.BackTowerLevel);
			if (!matchProperties.ReadyForPrealoading())
			{
				return;
			}
			byte[] preload = CreatePreloadMessagePayload(IsStarted);
			if (rejoining)
			{
				peer.Send(EventCode.PreloadData, preload);
			}
			else
			{
				SendToAll(EventCode.PreloadData, preload);
			}
		}

		public void Handle(Peer peer, int messageID, ByteBuffer buffer)
		{
			switch (messageID)
			{
				case EventCode.PreLoadComplete:
					NotifyPreLoadComplete(peer.Faction, peer);
					break;
				case EventCode.PlayCard:
					if (Zeus.Messaging.PlayCard.PlayCardBufferHasIdentifier(buffer))
					{
						var msg = Zeus.Messaging.PlayCard.GetRootAsPlayCard(buffer);
						PlayCard(peer.Faction, msg.CardId, MessageConversion.Convert(msg.Position), msg.AssociatedId);
					}
					break;
				case EventCode.RequestHeroPower:
					if (HeroPowerRequest.HeroPowerRequestBufferHasIdentifier(buffer))
					{
						var target = HeroPowerRequest.GetRootAsHeroPowerRequest(buffer).TargetPosition;
						if (!RequestHeroPower(peer.Faction, MessageConversion.Convert(target)))
						{
							peer.Send(EventCode.InvalidHeroPowerRequest, new byte[0]);
						}
					}
					break;
				default:
					logger.Warn("Omitting unknown message: " + messageID);
					break;
			}
		}

		public override void SyncAndStart()
		{
			base.SyncAndStart();
			SendToAll(EventCode.SyncAndStart, new byte[0]);
		}

		/// <summary>
		/// Tells a player back in the match to drop its view of it, then sends the match as it stands:
		/// the field, the heroes, the towers standing and fallen, the troops, the scores, the time and its hand.
		/// </summary>
		public void SendCurrentState(Peer peer)
		{
			ZeusGameState state = GetGameState();
			peer.Send(EventCode.RejoiningGame, new byte[0]);
			foreach (SimPlot plot in state.AllPlots.Values)
			{
				peer.Send(EventCode.SpawnPlot, ZeusMessageSerializer.GetSpawnPlotMessage(plot));
			}
			foreach (SimObstacle baseItem in state.AllCastles.Values.Concat(state.NavObjectives.Values))
			{
				peer.Send(EventCode.SpawnBaseItem, ZeusMessageSerializer.GetSpawnBaseItemMessage(baseItem));
			}
			foreach (Faction faction in new[] { Faction.Player1, Faction.Player2 })
			{
				FactionData factionData = GetFaction(faction);
				peer.Send(EventCode.SpawnHeroPower, ZeusMessageSerializer.GetSpawnHeroPowerMessage(faction, factionData.HeroSpellId, factionData.HeroLevel));
			}
			foreach (SimTower tower in state.AllTowers.Values)
			{
				peer.Send(EventCode.SpawnTower, ZeusMessageSerializer.GetSpawnTowerMessage(tower));
			}
			foreach (SimTroop troop in state.AllTroops.Values)
			{
				peer.Send(EventCode.SpawnTroop, ZeusMessageSerializer.GetSpawnTroopMessage(troop, 0));
			}
			peer.Send(EventCode.UpdateDestroyedTowers, ZeusMessageSerializer.GetUpdateDestroyedTowerMessage(state.AllDestroyedTowers));
			peer.Send(EventCode.UpdatePlayerScores, ZeusMessageSerializer.GetUpdatePlayerScoresMessage(GetFaction(Faction.Player1).Score, GetFaction(Faction.Player2).Score));
			peer.Send(EventCode.UpdateTicksPassed, ZeusMessageSerializer.GetUpdateTicksPassedMessage(state.TicksElapsed));
			UpdatePlayerDeck(peer.Faction);
		}

		/// <summary>
		/// Before the players hear of the game over, tells the metagame server each seat's result by its auth
		/// key, counted as the results screen counts its shields: the side left with more standing (its castle,
		/// and its towers while the castle stands) wins, and as many on each side is a draw.
		/// </summary>
		protected override void NotifyGameOver(ZeusSimulation.GameOverState result, int player1Towers, int player2Towers)
		{
			if (!IsFinished)
			{
				ZeusGameState state = GetGameState();
				int standing1 = Standing(state, Faction.Player1);
				int standing2 = Standing(state, Faction.Player2);
				Report(matchProperties.playerAAuth, standing1 > standing2 ? "Win" : standing1 == standing2 ? "Draw" : "Loss");
				Report(matchProperties.playerBAuth, standing2 > standing1 ? "Win" : standing1 == standing2 ? "Draw" : "Loss");
			}
			base.NotifyGameOver(result, player1Towers, player2Towers);
		}

		private static int Standing(ZeusGameState state, Faction faction)
		{
			return state.AllCastles.Values.Any(castle => castle.faction == faction) ? state.AllTowers.Values.Count(tower => tower.faction == faction) + 1 : 0;
		}

		private void Report(string authKey, string result)
		{
			string body = JsonSerializer.Serialize(new { AuthKey = authKey, Result = result });
			try
			{
				HttpResponseMessage reply = http.PostAsync(metaServerUrl + "/MatchResult", new StringContent(body, Encoding.UTF8, "application/json")).Result;
				logger.Info("Reported " + body + ": " + reply.Content.ReadAsStringAsync().Result);
			}
			catch (AggregateException e)
			{
				logger.Warn("Failed to report " + body + " to " + metaServerUrl, e);
			}
		}

		/// <summary>
		/// Sends a player its hand and the next card.
		/// </summary>
		public override void UpdatePlayerDeck(Faction faction)
		{
			FactionData factionData = GetFaction(faction);
			var builder = new FlatBufferBuilder(1);
			Zeus.Messaging.UpdatePlayerDeck.StartHandVector(builder, factionData.Hand.Count);
			// Vectors are built back to front, so the hand is walked in reverse to keep its order.
			for (int i = factionData.Hand.Count - 1; i >= 0; --i)
			{
				Zeus.Messaging.CardData.CreateCardData(builder, factionData.Hand[i].Id, factionData.Hand[i].Level);
			}
			var hand = builder.EndVector();
			Zeus.Messaging.UpdatePlayerDeck.StartUpdatePlayerDeck(builder);
			Zeus.Messaging.UpdatePlayerDeck.AddHand(builder, hand);
			Zeus.Messaging.UpdatePlayerDeck.AddNext(builder, Zeus.Messaging.CardData.CreateCardData(builder, factionData.NextCard.Id, factionData.NextCard.Level));
			Zeus.Messaging.UpdatePlayerDeck.FinishUpdatePlayerDeckBuffer(builder, Zeus.Messaging.UpdatePlayerDeck.EndUpdatePlayerDeck(builder));
			if (peers[(int)faction] != null)
			{
				peers[(int)faction].Send(EventCode.UpdatePlayerDeck, builder.SizedByteArray());
			}
		}

		private void SendToAll(int messageID, byte[] payload)
		{
			foreach (Peer peer in peers)
			{
				if (peer != null)
				{
					peer.Send(messageID, payload);
				}
			}
		}
	}
}
