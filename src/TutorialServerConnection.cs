/*
 * Stands in for a network connection during the tutorial by running a local ZeusTutorialGame
 * in-process. TryConnect reports a successful join and inserts a scripted bot as Player2 instead
 * of opening a socket. Outgoing messages are framed in TrySend and handed straight to the local
 * game. Incoming framed bytes passed to Consume are split into header and payload and dispatched
 * through handleFramedMessage. Update drives the simulation once synchronisation has happened and
 * flushes the queued outgoing messages.
 */
using log4net;
using System;
using System.IO;
using System.Linq;
using Tutorial;
using Zeus;
using Zeus.Core;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using ZeusServer.GameServer.Sockets;

public class TutorialServerConnection : ServerConnection
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(TutorialServerConnection));

    private readonly ZeusTutorialGame game;
    private readonly ZeusMatchProperties properties;
    private bool isGameOver;
    private bool isGameStarted;

    public TutorialServerConnection(IDesignDataLite designData)
    {
        var flow = new ZeusGameFlow(true);
        properties = new ZeusMatchProperties();
        properties.shuffleDeck = TutorialController.Instance.CheckFlags(TutorialController.StateFlags.ShuffleDeck);
        game = new ZeusTutorialGame(this, flow, properties, designData, 0);
        // The flags set by these two events gate Update: the simulation runs only after
        // OnSynchronised, and Update does nothing at all after game over.
        game.OnGameOver += () => isGameOver = true;
        OnSynchronised += () => isGameStarted = true;
    }

    public override void TryConnect(string hostname, int port)
    {
        JoinGameSuccess();

        InjectBot();
    }

    protected override void handleFramedMessage(int messageID, FlatBuffers.ByteBuffer payload)
    {
        base.handleFramedMessage(messageID, payload);

        if (messageID == EventCode.TowerDeath)
        {
            // After normal handling, a tower death is also passed to the tutorial as a
            // "TowerDestroyed" step message.
            TutorialController.Instance.MessageStep("TowerDestroyed");
        }

    }


    private void InjectBot()
    {
        // The bot only comes from a GameplayTutorialStep that has a bot description; otherwise an
        // error is logged and no opponent is added.
        var currentTutorialStep = TutorialController.Instance.Steps[TutorialController.Instance.CurrentStep];
        var gameplayStep = currentTutorialStep as GameplayTutorialStep;
        if (gameplayStep == null)
        {
            Logger.Error("Attempting to create a tutorial bot but the current tutorial step isn't related to gameplay.");
            return;
        }
        if (gameplayStep.botDescripion == null)
        {
            Logger.ErrorFormat("Attempting to create a tutorial bot but the current tutorial step ({0}) doesn't have a bot description assigned.", TutorialController.Instance.CurrentStepName);
            return;
        }

        var bot = new GenericTutorialBot(game, gameplayStep.botDescripion);

        if (bot == null)
            throw new Exception(string.Format("Attempting to inject a tutorial bot, but none found in tutorial step {0}.", TutorialController.Instance.CurrentStepName));

        game.InsertBot(bot);

        // Once inserted, the bot's deck, hero and tower choices become Player2's loadout, and
        // Player2's preload is marked complete.
        game.SetPlayerDeck(Faction.Player2, bot.Deck, bot.Levels, bot.HeroCardId, bot.HeroLevel, bot.FrontTowerId, bot.FrontTowerLevel, bot.BackTowerId, bot.BackTowerLevel);

        game.NotifyPreLoadComplete(Faction.Player2, null);
    }

    protected override void TrySend(int messageID, byte[] flatBufferMessage)
    {
        try
        {
            var data = flatBufferMessage;
            var messageBytes = new byte[data.Length + 4];
            var stream = new MemoryStream(messageBytes);
            var writer = new BinaryWriter(stream);
            // Frame layout is a 16-bit payload length and a 16-bit message id followed by the
            // payload, hence the extra 4 bytes; a 10-byte payload gives a 14-byte frame.
            writer.Write((ushort)data.Length);
            writer.Write((ushort)messageID);
            writer.Write(data);

            Logger.DebugFormat("<<<<{0}({1}b){2}", messageID, flatBufferMessage.Length, BitConverter.ToString(data));

            game.ConsumeBuffer(stream);
        }
        catch (Exception e)
        {
            Logger.ErrorFormat("Failed to send message with id {0} to peer", messageID, e);
        }
    }

    public override void Update()
    {
        if (this.isGameOver)
            return;

        if (isGameStarted)
        {
            game.RunSimulation(Zeus.Simulation.AZeusGame.RunBehaviour.Skip);
        }

        TryRead();


        // Send pending messages
        foreach (var pendingMessage in pendingMessages)
        {
            // Send the pending message
            TrySend(pendingMessage.messageID, pendingMessage.buffer);
        }

        pendingMessages.Clear();
    }


    public void Consume(MemoryStream bufferStream)
    { 
        // Reads from the start until Position reaches Capacity, reading a header whenever
        // payloadStream is null and otherwise copying payload bytes.
        bufferStream.Position = 0;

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

    protected override void TryReadPayload(MemoryStream bufferStream)
    {
        // Copies only as many bytes as both streams still have room for; with 6 bytes left in the
        // buffer and 10 still needed, 6 are copied and the partial payload is kept in
        // payloadStream for later bytes.
        var count = (int)Math.Min(bufferStream.Capacity - bufferStream.Position, payloadStream.Capacity - payloadStream.Position);
        // Copies from the current position in the full array.
        payloadStream.Write(bufferStream.ToArray(), (int)bufferStream.Position, count);
        bufferStream.Position += count;

        // Once the payload is full it is dispatched, and payloadStream is cleared so that the next
        // loop pass reads a new header.
        if (payloadStream.Length == payloadStream.Capacity)
        {
            payloadStream.Position = 0;
            var data = payloadStream.GetBuffer();
            Logger.DebugFormat(">>>> {0} ({1}bytes): {2}", currentMessageID, data.Length, BitConverter.ToString(data));
            handleFramedMessage(currentMessageID, new FlatBuffers.ByteBuffer(data));
            payloadStream = null;
        }
    }
}
