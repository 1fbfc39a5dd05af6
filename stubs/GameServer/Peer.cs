// Stands in for the realtime game server's player connection: one TCP socket, read without blocking
// and written in frames of [u16 length][u16 message id][payload], little-endian as ServerConnection writes them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using log4net;
using Zeus.Messaging;
using Zeus.Simulation;
using ZeusServer.ZeusSimulation.Game;

namespace GameServer
{
	public class Peer : IRejoinCallback
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(Peer));

		private readonly Socket socket;
		private readonly byte[] buffer = new byte[4080];
		private readonly List<byte> received = new List<byte>();

		public OnlineGame Game;
		public Faction Faction;

		public bool Connected { get; private set; }

		public Peer(Socket socket)
		{
			this.socket = socket;
			Connected = true;
		}

		/// <summary>
		/// Takes what has arrived and returns the whole frames in it; a part frame waits for the rest.
		/// </summary>
		public List<KeyValuePair<int, byte[]>> ReadFrames()
		{
			try
			{
				while (Connected && socket.Poll(0, SelectMode.SelectRead))
				{
					int read = socket.Receive(buffer);
					if (read <= 0)
					{
						Close();
						break;
					}
					received.AddRange(new ArraySegment<byte>(buffer, 0, read));
				}
			}
			catch (SocketException e)
			{
				logger.Warn("Socket exception while reading", e);
				Close();
			}

			var frames = new List<KeyValuePair<int, byte[]>>();
			while (received.Count >= 4)
			{
				int length = received[0] | received[1] << 8;
				if (received.Count < 4 + length)
				{
					break;
				}
				frames.Add(new KeyValuePair<int, byte[]>(received[2] | received[3] << 8, received.GetRange(4, length).ToArray()));
				received.RemoveRange(0, 4 + length);
			}
			return frames;
		}

		public void Send(int messageID, byte[] payload)
		{
			if (!Connected)
			{
				return;
			}
			var frame = new MemoryStream(payload.Length + 4);
			var writer = new BinaryWriter(frame);
			writer.Write((ushort)payload.Length);
			writer.Write((ushort)messageID);
			writer.Write(payload);
			try
			{
				socket.Send(frame.ToArray());
			}
			catch (SocketException e)
			{
				logger.Warn("Failed to send message " + messageID + " to " + Faction, e);
				Close();
			}
		}

		public void Close()
		{
			Connected = false;
			socket.Close();
		}

		public void NotifyRejoin()
		{
			Game.SendCurrentState(this);
		}

		public void NotifyPreloadComplete()
		{
			// A player back in a running match is synchronised at once; at the start the game does it.
			if (Game.IsStarted)
			{
				Send(EventCode.SyncAndStart, new byte[0]);
			}
		}
	}
}
