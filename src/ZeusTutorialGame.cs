/*
 * Runs the match simulation locally for the tutorial and exchanges frames with a
 * TutorialServerConnection. Each frame holds a two-byte payload length, a two-byte message id and
 * the payload. TrySend frames outgoing messages, including simulation data forwarded through
 * OnSerializedData. ConsumeBuffer reassembles incoming frames that may arrive split across calls,
 * keeping partial state in headerStream, payloadStream and currentMessageID, and
 * HandleFramedMessage then dispatches each frame by id. Handlers act for Player1 and report
 * progress through MessageStep strings such as CardPlayed and GameOver.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using log4net;
using Zeus.Core;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Data;


public class ZeusTutorialGame : AZeusGame
{
    public event Action OnGameOver;

    private readonly TutorialServerConnection connection;

    /// <summary>
    /// Null between frames. While a frame's payload is being filled, it is non-null with a capacity
    /// equal to the declared length.
    /// </summary>
    private MemoryStream payloadStream;

    /// <summary>
    /// Holds up to four header bytes; a partial header survives between ConsumeBuffer calls.
    /// </summary>
    private readonly MemoryStream headerStream;

    private ushort currentMessageID;

    public ZeusTutorialGame(
        TutorialServerConnection connection,
        ZeusGameFlow gameFlow,
        ZeusServer.GameServer.Sockets.ZeusMatchProperties properties,
        IDesignDataLite designData,
        int gameDataID)
        : base(designData, gameDataID, gameFlow, properties)
    {
        this.connection = connection;
        headerStream = new MemoryStream(sizeof(ushort) + sizeof(ushort));
        // With NoTimeLimit the match starts untimed, and a later TutorialStartTimer message
        // enables the limit.
        if (Tutorial.TutorialController.Instance.CheckFlags(Tutorial.TutorialController.StateFlags.NoTimeLimit))
        {
            this.SetNoTimeLimit();
        }
    }

    protected override void RegisterCallbacks()
    {
        base.RegisterCallbacks();

        // Each serialised data event from the simulation is sent with its event code as the
        // message id.
        SimulationHandler.onSerialisedData += OnSerializedData;
    }

    protected override void NotifyGameOver(ZeusSimulation.GameOverState result, int player1Towers, int player2Towers)
    {
        base.NotifyGameOver(result, player1Towers, player2Towers);
        // The result name is reported first, then the generic GameOver step, and only then is
        // OnGameOver raised.
        Tutorial.TutorialController.Instance.MessageStep(result.ToString());
        Tutorial.TutorialController.Instance.MessageStep("GameOver");
        if (OnGameOver != null)
            OnGameOver();
    }

    private void OnSerializedData(byte eventCode, byte[] data)
    {
        TrySend(eventCode, data);
    }

    public void ConsumeBuffer(MemoryStream bufferStream)
    {
        // Reads from the start and treats the whole Capacity as received data, so the stream's
        // capacity must equal its data length.
        bufferStream.Position = 0;
        // Alternates header and payload reads until the input runs out. For example, 03 00 01 00
        // AA BB CC yields length 3, id 1 and a three-byte payload in one call, while a buffer
        // holding only 03 00 leaves half a header for the next call.
        while (bufferStream.Position < bufferStream.Capacity)
        {
            if (payloadStream == null)
            {
                TryReadHeader(bufferStream);
            }

            if (payloadStream != null)
            {
                TryReadPayload(bufferStream);
            }
        }
    }

    private void TryReadHeader(MemoryStream bufferStream)
    {
        // Copies only the bytes the header still lacks, so any bytes after it stay in bufferStream
        // for the payload.
        while (bufferStream.Position < bufferStream.Capacity
               && headerStream.Position < headerStream.Capacity)
        {
            var b = (byte)bufferStream.ReadByte();
            headerStream.WriteByte(b);
        }

        // The header is incomplete and the input is exhausted, so ConsumeBuffer's loop ends and
        // the next buffer continues the header.
        if (headerStream.Position < sizeof(ushort) + sizeof(ushort))
        {
            return;
        }

        headerStream.Position = 0;

        var binaryHeaderReader = new BinaryReader(headerStream);

        // BinaryReader reads little-endian, matching the writer in TrySend, so the bytes 05 00
        // give a length of 5.
        var payloadLength = binaryHeaderReader.ReadUInt16();

        payloadStream = new MemoryStream(payloadLength);

        currentMessageID = binaryHeaderReader.ReadUInt16();

        // Rewound so the next frame's header overwrites these four bytes.
        headerStream.Position = 0;
    }

    private void TryReadPayload(MemoryStream bufferStream)
    {
        // Takes the smaller of the input left and the payload still needed, so a frame's bytes
        // never spill into the next header.
        var bytesToWrite = (int)Math.Min(bufferStream.Capacity - bufferStream.Position, payloadStream.Capacity - payloadStream.Position);
        {
            payloadStream.Write(bufferStream.ToArray(), (int)bufferStream.Position, bytesToWrite);
            bufferStream.Position += bytesToWrite;
        }

        // A zero-length payload is complete at once: capacity 0 equals length 0, so the message is
        // dispatched with an empty buffer.
        if (payloadStream.Length == payloadStream.Capacity)
        {
            payloadStream.Position = 0;
            // GetBuffer returns the stream's own array, whose size equals the declared length
            // because exactly that many bytes filled a stream of that capacity.
            var buffer = payloadStream.GetBuffer();
            var bb = new FlatBuffers.ByteBuffer(buffer);
            HandleFramedMessage(currentMessageID, bb);
            // Clearing this makes the next loop pass read a new header.
            payloadStream = null;
        }
    }

    private void HandleFramedMessage(int messageID, FlatBuffers.ByteBuffer buffer)
    {
        // Handler exceptions are logged here rather than thrown, so ConsumeBuffer goes on to the
        // frames that follow.
        try
        {
            Logger.Debug("<<<< [" + RuntimeHelpers.GetHashCode(this) + "] " + messageID + " (" + buffer.Data.Length +
                         "b)" + BitConverter.ToString(buffer.Data));

            switch (messageID)
            {
                case EventCode.AssignPlayer:
                    HandleAssignPlayer(buffer);
                    break;
                case EventCode.PlayCard:
                    HandlePlayCard(buffer);
                    break;
                case EventCode.PreLoadComplete:
                    HandlePreloadComplete();
                    break;
                case EventCode.RequestHeroPower:
                    HandleRequestHeroPower(buffer);
                    break;
                case EventCode.TutorialFullyChargeHeroPower:
                    HandleTutorialFullyChargeHeroPower();
                    break;
                case EventCode.TutorialStartTimer:
                    HandleTutorialStartTimer();
                    break;
                case EventCode.TutorialBotUsesHeroPower:
                    HandleTutorialBotUsesHeroPower();
                    break;
                default:
                    Logger.Warn("Omitting unknown message: " + messageID);
                    break;
            }
        }
        catch (Exception e)
        {
            Logger.Error("Exception while handling message of type: " + EventCode.GetName(messageID), e);
        }
    }

    private void HandleTutorialStartTimer()
    {
        // Lifts the untimed mode set in the constructor and echoes TutorialStartTimer with an
        // empty payload.
        this.EnableTimeLimit();
        TrySend(EventCode.TutorialStartTimer, new byte[] { });
    }

    private void HandleTutorialBotUsesHeroPower()
    {
        // Player2 uses its hero power at the position of Player1's front-bottom tower plot.
        var bottomPlot = GetGameState().GetFaction(Zeus.Messaging.Faction.Player1).Plots.Find(
            plot => plot.ObstacleDefinition.ObstacleType == Zeus.Simulation.ObstacleData.Type.TowerPlotFrontBottom);

        RequestHeroPower(Zeus.Messaging.Faction.Player2, bottomPlot.position);
    }

    private void HandleTutorialFullyChargeHeroPower()
    {
        var blueTutorialPlayerData = GetGameState().GetFaction(Zeus.Messaging.Faction.Player1);
        // Both factions' spell charge is set to its maximum.
        blueTutorialPlayerData.SpellChargeAccumulated = blueTutorialPlayerData.MaxSpellCharge;

        var redBotData = GetGameState().GetFaction(Zeus.Messaging.Faction.Player2);
        redBotData.SpellChargeAccumulated = redBotData.MaxSpellCharge;
    }


    private void HandlePreloadComplete()
    {
        NotifyPreLoadComplete(Zeus.Messaging.Faction.Player1, null);
    }

    public override void SyncAndStart()
    {
        base.SyncAndStart();

        TrySend(EventCode.SyncAndStart, new byte[] { });
        Tutorial.TutorialController.Instance.MessageStep("GameStarted");
    }

    private void HandleAssignPlayer(FlatBuffers.ByteBuffer buffer)
    {
        // A buffer without the AssignPlayerRequest identifier is ignored and gets no reply.
        if (AssignPlayerRequest.AssignPlayerRequestBufferHasIdentifier(buffer))
        {
            var assignRequest = AssignPlayerRequest.GetRootAsAssignPlayerRequest(buffer);

            var tutorialFaction = Zeus.Messaging.Faction.Player1;

            var deckSize = assignRequest.DeckLength;
            var cards = new int[deckSize];
            var cardslevels = new int[assignRequest.DeckLength];
            for (int i = 0; i < cards.Length; i++)
            {
                var card = assignRequest.GetDeck(i);
                cards[i] = card.Id;
                cardslevels[i] = card.Level;
            }
            int heroID = assignRequest.HeroID;
            int heroLevel = assignRequest.HeroLevel;
            int frontID = assignRequest.FrontTowerID;
            int frontlevel = assignRequest.FrontTowerLevel;
            int backID = assignRequest.BackTowerID;
            int backlevel = assignRequest.BackTowerLevel;


            // The reply names Player1 before the requested deck, hero and towers are set on that
            // faction. The preload payload is built and sent only after that.
            SendAssignPlayerResponse((sbyte)tutorialFaction);
            SetPlayerDeck(tutorialFaction, cards, cardslevels, heroID, heroLevel, frontID, frontlevel, backID,
                backlevel);
            var payload = CreatePreloadMessagePayload(false);
            this.TrySend(EventCode.PreloadData, payload);
        }
    }

    private void HandlePlayCard(FlatBuffers.ByteBuffer buffer)
    {
        if (Zeus.Messaging.PlayCard.PlayCardBufferHasIdentifier(buffer))
        {
            var msg = Zeus.Messaging.PlayCard.GetRootAsPlayCard(buffer);
            PlayCard(Zeus.Messaging.Faction.Player1, msg.CardId, MessageConversion.Convert(msg.Position), msg.AssociatedId);
        }

        // Reported even when the buffer lacks the PlayCard identifier and no card was played.
        Tutorial.TutorialController.Instance.MessageStep("CardPlayed");
    }

    private void HandleRequestHeroPower(FlatBuffers.ByteBuffer buffer)
    {
        if (HeroPowerRequest.HeroPowerRequestBufferHasIdentifier(buffer))
        {
            var msg = HeroPowerRequest.GetRootAsHeroPowerRequest(buffer);
            var t = msg.GetTargetPosition(new Zeus.Messaging.GridVector());
            var success = RequestHeroPower(Zeus.Messaging.Faction.Player1, new Zeus.Simulation.GridVector(t.X, t.Y));

            if (success)
            {
                Tutorial.TutorialController.Instance.MessageStep("HeroPowerPlayed");
            }
            else
            {
                // A rejected request gets an empty reply instead of a tutorial step.
                TrySend(EventCode.InvalidHeroPowerRequest, new byte[] { });
            }
        }
    }

    private void SendAssignPlayerResponse(int zeusID)
    {
        var fbb = new FlatBuffers.FlatBufferBuilder(1);
        AssignPlayerResponse.StartAssignPlayerResponse(fbb);
        // Ticks count 100-nanosecond units in UTC from the start of year 1.
        AssignPlayerResponse.AddServerTimeTicks(fbb, DateTime.UtcNow.Ticks);
        AssignPlayerResponse.AddPlayerID(fbb, zeusID);
        var offset = AssignPlayerResponse.EndAssignPlayerResponse(fbb);
        AssignPlayerResponse.FinishAssignPlayerResponseBuffer(fbb, offset);
        // SizedByteArray returns only the finished bytes, not the builder's whole buffer.
        var payload = fbb.SizedByteArray();
        TrySend(EventCode.AssignPlayer, payload);
    }

    public override void UpdatePlayerDeck(Zeus.Messaging.Faction faction)
    {
        // Only Player1's hand is sent; any other faction produces no message.
        if (faction == Zeus.Messaging.Faction.Player1)
        {
            var fbb = new FlatBuffers.FlatBufferBuilder(1);
            FactionData fd = GetFaction(faction);
            var hand = fd.Hand;
            Zeus.Messaging.UpdatePlayerDeck.StartHandVector(fbb, hand.Count);
            // FlatBuffers builds vectors back to front, so the hand is written in reverse: a hand
            // of A, B, C is written C, B, A and reads back as A, B, C.
            for (var i = 0; i < hand.Count; i++)
            {
                var cardReference = hand[hand.Count - (i + 1)];
                var id = cardReference.Id;
                var level = cardReference.Level;
                Zeus.Messaging.CardData.CreateCardData(fbb, id, level);
            }
            // The vector is ended before the table starts, because FlatBuffers cannot build a
            // vector while a table is open.
            var handVector = fbb.EndVector();
            Zeus.Messaging.UpdatePlayerDeck.StartUpdatePlayerDeck(fbb);
            Zeus.Messaging.UpdatePlayerDeck.AddHand(fbb, handVector);

            var nextCard = fd.NextCard;
            // CardData is written inline inside the open table, directly before AddNext records
            // it.
            var nextOffset = Zeus.Messaging.CardData.CreateCardData(fbb, nextCard.Id, nextCard.Level);
            Zeus.Messaging.UpdatePlayerDeck.AddNext(fbb, nextOffset);

            var offset = Zeus.Messaging.UpdatePlayerDeck.EndUpdatePlayerDeck(fbb);
            Zeus.Messaging.UpdatePlayerDeck.FinishUpdatePlayerDeckBuffer(fbb, offset);
            var payload = fbb.SizedByteArray();
            this.TrySend(EventCode.UpdatePlayerDeck, payload);

        }
    }

    private void TrySend(int messageID, byte[] payload)
    {
        Logger.Debug(">>>> [" + RuntimeHelpers.GetHashCode(this) + "] " + messageID + " (" + payload.Length + "b)" + BitConverter.ToString(payload));
        var unframedPayload = payload;

        // Frames the payload as length, id and payload, little-endian. For example, a three-byte
        // payload with id 1 becomes 03 00 01 00 followed by the payload. The ushort casts keep
        // only the low 16 bits of the length and the id.
        var framedPayload = new byte[unframedPayload.Length + sizeof(ushort) + sizeof(ushort)];
        var framedPayloadStream = new MemoryStream(framedPayload);

        var writer = new BinaryWriter(framedPayloadStream);
        writer.Write((ushort)unframedPayload.Length);
        writer.Write((ushort)messageID);
        writer.Write(unframedPayload);

        // The stream is handed over positioned after the last written byte.
        connection.Consume(framedPayloadStream);
    }


    private static readonly ILog Logger = LogManager.GetLogger(typeof(ZeusTutorialGame));
}
