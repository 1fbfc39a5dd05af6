/*
 * Keeps a TCP client link to the game server in which every message is framed as a 4-byte header
 * (payload length, then message ID, each a 16-bit unsigned value written by BinaryWriter) followed
 * by the payload. Outgoing messages from the base handler are queued by SendMessage and written
 * during Update, after any pending input has been read without blocking. Incoming bytes are put
 * back into frames across reads using headerStream, payloadStream and currentMessageID, and each
 * complete frame goes to handleFramedMessage. TryConnect raises OnJoinedGame on success,
 * TrySoftReconnect reconnects to the saved host and port and raises OnRejoinedGame, and connect or
 * read failures raise OnDisconnected. Update must be called regularly, because it also drives the
 * ConnectionQuality monitor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using log4net;
using Zeus;
using Zeus.Core.Network;
using Zeus.Messaging;
using Assets.Scripts.Simulator.Network;
using FlatBuffers;

public class ServerConnection : ServerMessageHandler
{
    private static readonly ILog logger = LogManager.GetLogger(typeof(ServerConnection));
    /// <summary>
    /// Zero-length payload for messages that consist of the header alone.
    /// </summary>
    private static readonly byte[] EMPTY = new byte[0];

    public event Action<string> OnDisconnected;
    public event Action OnJoinedGame;
    public event Action OnRejoinedGame;

    public ServerConnectionQuality ConnectionQuality { get; private set; }

    private Socket clientSocket;

    /// <summary>
    /// Each Receive fills at most these 4080 bytes; a frame larger than the remaining space is
    /// completed over later reads.
    /// </summary>
    private readonly byte[] buffer = new byte[4080];
    /// <summary>
    /// Collects the 4 header bytes, which may be split across reads; its Position is returned to 0
    /// once a header has been decoded.
    /// </summary>
    private readonly MemoryStream headerStream = new MemoryStream(4);
    /// <summary>
    /// Filled by SendMessage, written out and emptied by TrySend; Disconnect and ResetReadState
    /// drop anything still queued.
    /// </summary>
    protected readonly List<PendingMessage> pendingMessages = new List<PendingMessage>();
    /// <summary>
    /// Null while a header is expected; otherwise holds the payload being collected, sized to the
    /// length from the header.
    /// </summary>
    protected MemoryStream payloadStream;
    protected ushort currentMessageID;
    /// <summary>
    /// hostName and port are stored only after a successful TryConnect and are reused by
    /// TrySoftReconnect.
    /// </summary>
    private string hostName;
    private int port;

    public ServerConnection()
    {
        this.ConnectionQuality = new ServerConnectionQuality(this);
        // OnConnectionQualityUpdate is raised by the base handler; routing it here feeds each
        // reply into the quality ring.
        this.OnConnectionQualityUpdate += ConnectionQuality.NotifyUpdateFromNetwork;
    }

    /// <summary>
    /// Only queues the message; it goes out on the next Update in which the socket is connected and
    /// the read finds no disconnect.
    /// </summary>
    protected override void SendMessage(PendingMessage message)
    {
        pendingMessages.Add(message);
    }

    public virtual void Update()
    {
        try
        {
            // With no socket, or a socket that is not connected, nothing is read or sent and
            // queued messages stay in the list.
            if (this.clientSocket != null)
            {
                if (this.clientSocket.Connected)
                {
                    // Input is read first; sending, and with it the quality update, runs only when
                    // the read did not detect a disconnect.
                    bool disconnect = TryRead();
                    if (disconnect)
                    {
                        if (this.OnDisconnected != null)
                        {
                            this.OnDisconnected("Disconnected because reasons unknown. Possibly a local wifi loss.");
                        }
                    }
                    else
                    {
                        TrySend();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged rather than rethrown, so the caller's loop keeps calling
            // Update.
            logger.Error("Failed to update network Connection", ex);
        }
    }

    public void Disconnect()
    {
        if (this.clientSocket != null && this.clientSocket.Connected)
        {
            // Passing false means this socket cannot be reused; a later connect creates a new one.
            this.clientSocket.Disconnect(false);
        }

        this.clientSocket = null;

        lock (this.pendingMessages)
        {
            this.pendingMessages.Clear();
        }

        // Dropping a partial frame stops its leftover bytes from being parsed as the start of the
        // next stream.
        this.payloadStream = null;
        this.headerStream.Position = 0;
    }

    public void TrySoftReconnect()
    {
        logger.Info("Try Soft Reconnect");
        if (clientSocket != null)
        {
            try
            {
                // A failed shutdown is only logged, so the old socket is still closed and the
                // reconnect goes ahead.
                clientSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception ex)
            {
                logger.Warn("Socket shutdown failed", ex);
            }

            clientSocket.Close();
        }

        // Clears queued sends and any half-read frame from the old socket before the new stream
        // starts.
        ResetReadState();

        this.clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        try
        {
            logger.Info("Trying to connect to: " + hostName + ":" + port);
            // Uses the host and port stored by the last successful TryConnect; if Connect throws,
            // OnDisconnected receives the exception message.
            this.clientSocket.Connect(hostName, port);
        }
        catch (Exception ex)
        {
            logger.Error("failed to connect", ex);
            if (this.OnDisconnected != null)
            {
                this.OnDisconnected(ex.Message);
            }

            return;
        }

        logger.Info("Attemped rejoin...");
        // A successful soft reconnect raises OnRejoinedGame, never OnJoinedGame.
        if (this.OnRejoinedGame != null)
        {
            logger.Info("Will Rejoin");
            this.OnRejoinedGame();
        }
        else
        {
            logger.Info("... but no subscribers to OnRejoinedGame");
        }
    }

    /// <summary>
    /// Tries to connect.
    /// </summary>
    /// <param name="hostname">hostname in the form host:port</param>
    /// <param name="port">port to connect to</param>
    public virtual void TryConnect(string hostname, int port)
    {
        // Keeps only the text before the first colon, so "host:1234" becomes "host"; the port
        // argument is the one used.
        hostname = hostname.Split(':')[0];
        logger.Debug("Try connect");
        if (clientSocket != null)
        {
            clientSocket.Close();
        }

        ResetReadState();

        // An IPv4 TCP socket; Connect blocks until it succeeds or throws.
        this.clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        try
        {
            logger.Debug("Trying to connect to: " + hostname + ":" + port);
            this.clientSocket.Connect(hostname, port);
        }
        catch (Exception ex)
        {
            logger.Error("failed to connect", ex);
            if (this.OnDisconnected != null)
            {
                this.OnDisconnected(ex.Message);
            }

            return;
        }
        // Saved only after Connect succeeds, so a failed attempt keeps the previous target for
        // TrySoftReconnect.
        this.hostName = hostname;
        this.port = port;
        JoinGameSuccess();
    }

    protected void TrySend()
    {
        // Each queued message is framed and written in queue order; a failed write is logged
        // inside TrySend and the message is still removed by the Clear below.
        foreach (var message in this.pendingMessages)
        {
            this.TrySend(message.messageID, message.buffer);
        }

        this.pendingMessages.Clear();
        // The quality monitor is updated only from this send pass, so it runs only while
        // connected.
        ConnectionQuality.Update();
    }

    protected bool TryRead()
    {
        // Keeps reading while Poll reports data, emptying everything readable this frame; Poll
        // with a timeout of 0 does not block.
        while (this.clientSocket != null)
        {
            bool hasData = this.clientSocket.Poll(0, SelectMode.SelectRead);
            if (!hasData)
            {
                return false;
            }

            int bytesRead;
            try
            {
                bytesRead = this.clientSocket.Receive(this.buffer);
                // A readable socket that returns 0 bytes means the peer closed the link; returning
                // true makes Update raise OnDisconnected.
                if (bytesRead <= 0)
                {
                    this.clientSocket.Shutdown(SocketShutdown.Both);
                    this.clientSocket.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Warn("Socket Exception while reading", ex);
                this.clientSocket.Close();
                return true;
            }

            // Wraps only the bytes just received, so Capacity equals bytesRead and Position counts
            // from the start of buffer.
            var bufferStream = new MemoryStream(this.buffer, 0, bytesRead);
            // One chunk can hold several frames or only part of one, so header and payload parsing
            // alternate until the chunk is used up.
            while (bufferStream.Position < bufferStream.Capacity)
            {
                if (this.payloadStream == null)
                {
                    this.TryReadHeader(bufferStream);
                }

                if (this.payloadStream != null)
                {
                    this.TryReadPayload(bufferStream);
                }
            }
        }

        return false;
    }

    protected void TryReadHeader(MemoryStream bufferStream)
    {
        // Copies bytes until the header has 4 or the chunk ends; a header split across reads
        // resumes at headerStream.Position.
        while (bufferStream.Position < bufferStream.Capacity && this.headerStream.Position < this.headerStream.Capacity)
        {
            var currentByte = (byte)bufferStream.ReadByte();
            this.headerStream.WriteByte(currentByte);
        }

        // Incomplete header: payloadStream stays null and parsing resumes when more data arrives.
        if (this.headerStream.Position < 4)
        {
            return;
        }

        this.headerStream.Position = 0;
        var reader = new BinaryReader(this.headerStream);
        // Example: header bytes 0A 00 05 00 decode as length 10 and message ID 5, matching the
        // little-endian order TrySend writes.
        var length = reader.ReadUInt16();

        // The capacity is set to the payload length, and TryReadPayload treats reaching it as the
        // frame being complete.
        this.payloadStream = new MemoryStream(length);
        this.currentMessageID = reader.ReadUInt16();
        this.headerStream.Position = 0;
    }

    protected virtual void TryReadPayload(MemoryStream bufferStream)
    {
        var bufferBytesAvailable = bufferStream.Capacity - bufferStream.Position;
        var payloadBufferRemaining = this.payloadStream.Capacity - this.payloadStream.Position;
        // Copies whichever is smaller: the bytes left in the chunk or the bytes the payload still
        // needs; example: payload 10 with 6 collected and 20 bytes left in the chunk copies 4.
        var bytesRead = (int)Math.Min(bufferBytesAvailable, payloadBufferRemaining);
        // Reading straight from buffer at bufferStream.Position works because bufferStream starts
        // at offset 0 of that array.
        this.payloadStream.Write(this.buffer, (int)bufferStream.Position, bytesRead);
        bufferStream.Position += bytesRead;
        if (this.payloadStream.Length == this.payloadStream.Capacity)
        {
            // update the position in the message now we have all the payload
            this.payloadStream.Position = 0;
            // The stream was created with capacity equal to the payload length and is never
            // written past it, so the buffer returned here holds exactly the payload.
            var payloadBuffer = this.payloadStream.GetBuffer();
            logger.DebugFormat(">>>> {0} ({1}bytes): {2}", currentMessageID, payloadBuffer.Length, BitConverter.ToString(payloadBuffer));
            this.handleFramedMessage(this.currentMessageID, new ByteBuffer(payloadBuffer));
            // Back to null so the next byte is parsed as a new header.
            this.payloadStream = null;
        }
    }

    protected virtual void TrySend(int messageID, byte[] flatBufferMessage)
    {
        try
        {
            byte[] payload = flatBufferMessage;
            byte[] outputBuffer = new byte[payload.Length + 4];
            MemoryStream byteStream = new MemoryStream(outputBuffer);
            BinaryWriter writer = new BinaryWriter(byteStream);

            // Length and ID are written as 16-bit values ahead of the payload, in the order
            // TryReadHeader reads them back.
            writer.Write((ushort)payload.Length);
            writer.Write((ushort)messageID);
            writer.Write(payload);

            logger.DebugFormat("<<<<" + messageID + "(" + flatBufferMessage.Length + "b)" + BitConverter.ToString(payload));
            // A blocking send of the whole frame; any exception is logged below and the message is
            // not retried.
            this.clientSocket.Send(outputBuffer);
        }
        catch (Exception ex)
        {
            logger.ErrorFormat("Failed to send message with id {0} to peer", messageID, ex);
        }
    }

    public override void InformPreloadComplete()
    {
        // Sent at once with an empty payload instead of going through the pending queue.
        TrySend(Zeus.Simulation.EventCode.PreLoadComplete, ServerConnection.EMPTY);
    }

    /// <summary>
    /// Discards queued outgoing messages and any partial incoming frame so a new socket starts from
    /// a frame boundary.
    /// </summary>
    private void ResetReadState()
    {
        lock (this.pendingMessages)
        {
            this.pendingMessages.Clear();
        }

        this.payloadStream = null;
        this.headerStream.Position = 0;
    }

    protected void JoinGameSuccess()
    {
        if (this.OnJoinedGame != null)
        {
            this.OnJoinedGame();
        }
    }

    public void TutorialFullyChargeHeroPower()
    {
        // The tutorial commands below, like InformPreloadComplete, send immediately with an empty
        // payload.
        TrySend(Zeus.Simulation.EventCode.TutorialFullyChargeHeroPower, ServerConnection.EMPTY);
    }

    public void TutorialStartTimer()
    {
        TrySend(Zeus.Simulation.EventCode.TutorialStartTimer, ServerConnection.EMPTY);
    }

    public void TutorialBotUsesHeroPower()
    {
        TrySend(Zeus.Simulation.EventCode.TutorialBotUsesHeroPower, ServerConnection.EMPTY);
    }
}
