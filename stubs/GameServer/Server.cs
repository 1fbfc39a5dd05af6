// Stands in for the realtime game server: takes players over TCP on 127.0.0.1 and seats each pair, in the
// order their assign-player requests come, in a match hosted by OnlineGame. One thread reads, handles and
// simulates, so the matches need no locks.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FlatBuffers;
using log4net;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using ZeusServer.GameServer.Sockets;

namespace GameServer
{
	public class Server
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(Server));

		private readonly TcpListener listener;
		private readonly IDesignDataLite designData;
		private readonly List<Peer> peers = new List<Peer>();
		private readonly List<OnlineGame> games = new List<OnlineGame>();
		private Thread thread;
		private volatile bool running = true;

		public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }
		/// <summary>The metagame server that match results are reported to; it runs on this machine.</summary>
		public string MetaServerUrl = "http://127.0.0.1:8090";

		private Server(int port, IDesignDataLite designData)
		{
			listener = new TcpListener(IPAddress.Loopback, port);
			this.designData = designData;
		}

		/// <summary>
		/// Starts listening on 127.0.0.1 at the port (0 picks a free one) and returns at once.
		/// </summary>
		public static Server Start(int port, IDesignDataLite designData)
		{
			var server = new Server(port, designData);
			server.listener.Start();
			server.thread = new Thread(server.Run) { IsBackground = true, Name = "GameServer" };
			server.thread.Start();
			return server;
		}

		/// <summary>
		/// Stops the loop and closes every connection, which the clients see as a disconnect.
		/// </summary>
		public void Stop()
		{
			running = false;
			thread.Join();
		}

		private void Run()
		{
			while (running)
			{
				while (listener.Pending())
				{
					peers.Add(new Peer(listener.AcceptSocket()));
				}
				foreach (Peer peer in peers)
				{
					foreach (var frame in peer.ReadFrames())
					{
						Handle(peer, frame.Key, new ByteBuffer(frame.Value));
					}
				}
				peers.RemoveAll(peer => !peer.Connected);
				foreach (OnlineGame game in games)
				{
					if (game.IsStarted)
					{
						game.RunSimulation(AZeusGame.RunBehaviour.Skip);
					}
				}
				games.RemoveAll(game => game.IsFinished);
				Thread.Sleep(1);
			}
			peers.ForEach(peer => peer.Close());
			listener.Stop();
		}

		private void Handle(Peer peer, int messageID, ByteBuffer buffer)
		{
			try
			{
				switch (messageID)
				{
					case EventCode.AssignPlayer:
						AssignPlayer(peer, buffer);
						break;
					case EventCode.ConnectionQualityRequest:
						var request = ConnectionQualityRequest.GetRootAsConnectionQualityRequest(buffer);
						var builder = new FlatBufferBuilder(1);
						var offset = ConnectionQualityResponse.CreateConnectionQualityResponse(builder, request.RequestTime, DateTime.UtcNow.Ticks);
						ConnectionQualityResponse.FinishConnectionQualityResponseBuffer(builder, offset);
						peer.Send(EventCode.ConnectionQualityResponse, builder.SizedByteArray());
						break;
					default:
						if (peer.Game != null)
						{
							peer.Game.Handle(peer, messageID, buffer);
						}
						break;
				}
			}
			catch (Exception e)
			{
				logger.Error("Exception while handling message of type: " + EventCode.GetName(messageID), e);
			}
		}

		/// <summary>
		/// A known auth key goes back to its seat; a new one takes the next free seat, or opens a match.
		/// </summary>
		private void AssignPlayer(Peer peer, ByteBuffer buffer)
		{
			if (!AssignPlayerRequest.AssignPlayerRequestBufferHasIdentifier(buffer))
			{
				return;
			}
			var request = AssignPlayerRequest.GetRootAsAssignPlayerRequest(buffer);
			foreach (OnlineGame game in games)
			{
				Faction faction = game.Properties.GetFactionByAuthLocal(request.Authkey);
				if (faction != Faction.Unassigned)
				{
					game.Assign(peer, faction, request);
					return;
				}
			}
			var newGame = new OnlineGame(designData, new ZeusMatchProperties(), MetaServerUrl);
			games.Add(newGame);
			newGame.Assign(peer, newGame.Properties.GetFactionByAuthLocal(request.Authkey), request);
		}
	}
}
