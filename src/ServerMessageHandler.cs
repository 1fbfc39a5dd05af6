/*
 * Requests are built as FlatBuffers payloads and passed at once to the subclass's SendMessage,
 * with no queue in between. Incoming payloads go the other way through handleFramedMessage, which
 * picks a decoder by message id. Match setup messages (faction, preload, sync, connection quality)
 * raise events, while in-game messages are forwarded to SimulationEventHandler when one is set.
 * Two pieces of state carry across calls: the last assign-player bytes, kept for a rejoin, and
 * ServerClientDelta, set from the assign-player reply. RequestAssignPlayer must run before
 * RequestAssignPlayerForRejoin, since until then the stored request is null.
 */
using System;
using log4net;
using FlatBuffers;
using Zeus.Messaging;
using Zeus.Simulation;
using GridVector = Zeus.Simulation.GridVector;

namespace Zeus.Core.Network
{
    /// <summary>
    /// Turns the framed messages from the game server into simulation events, and builds the
    /// requests the client sends. Sending is left to the subclass.
    /// </summary>
    public abstract class ServerMessageHandler
    {
        /// <summary>
        /// One logger shared by all instances; it records unknown message ids and exceptions thrown
        /// while decoding or handling a payload.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(ServerMessageHandler));

        /// <summary>
        /// Pairs an EventCode id with a finished, exactly sized FlatBuffers byte array; framing and
        /// transport of it are up to the subclass's SendMessage.
        /// </summary>
        public class PendingMessage
        {
            public int messageID;
            public byte[] buffer;
        }

        /// <summary>
        /// Filled from a PreloadData message. The decks are copied into new CardReference arrays,
        /// so listeners get plain values rather than FlatBuffers accessors.
        /// </summary>
        public class PreloadAssetsArguments
        {
            public CardReference[] Player1Deck;
            public CardReference[] Player2Deck;
            public int Player1HeroId;
            public int Player2HeroId;
            public int Player1HeroLevel;
            public int Player2HeroLevel;
            public bool IsRejoining;
        }

        /// <summary>
        /// Raised on SyncAndStart; that message's payload is never read.
        /// </summary>
        public event Action OnSynchronised;
        /// <summary>
        /// Passes on the response's RequestTime and ServerTime exactly as received; nothing here
        /// subtracts or converts them.
        /// </summary>
        public event Action<long, long> OnConnectionQualityUpdate;
        /// <summary>
        /// Raised even while SimulationEventHandler is null, because it goes to subscribers rather
        /// than to the handler.
        /// </summary>
        public event Action<PreloadAssetsArguments> OnPreloadAssetsStart;
        /// <summary>
        /// Raised from the assign-player response, after ServerClientDelta has been updated.
        /// </summary>
        public event Action<Faction> OnFactionAssigned;

        /// <summary>
        /// Set once the match view exists, which is after the faction and preload messages; game
        /// events that arrive while it is null are dropped.
        /// </summary>
        public ISimulationEventHandler SimulationEventHandler { get; set; }

        /// <summary>
        /// Server time minus local UTC, taken from the assign-player response.
        /// </summary>
        public TimeSpan ServerClientDelta { get; private set; }

        /// <summary>
        /// The last assign-player request, sent again on a rejoin.
        /// </summary>
        private PendingMessage assignPlayerRequest;

        /// <summary>
        /// Called synchronously by every Request method right after its buffer is finished; the
        /// base class keeps no copy except the assign-player request.
        /// </summary>
        protected abstract void SendMessage(PendingMessage message);

        /// <summary>
        /// No base behaviour; each subclass decides how a finished preload is reported.
        /// </summary>
        public abstract void InformPreloadComplete();

        /// <summary>
        /// The authKey string is created before the deck vector is started, because FlatBuffers
        /// does not allow a new string or table while a vector is open. A null deck throws at
        /// deck.Length before anything is stored or sent.
        /// </summary>
        public void RequestAssignPlayer(CardReference[] deck, int heroId, int heroLevel, int frontTowerId, int frontTowerLevel, int rearTowerId, int rearTowerLevel, string authKey)
        {
            var builder = new FlatBufferBuilder(1);
            var authKeyOffset = builder.CreateString(authKey);
            // Vectors are built back to front, so the deck is walked in reverse to keep its order.
            AssignPlayerRequest.StartDeckVector(builder, deck.Length);
            // With three cards, i runs 2, 1, 0, so card 0 is pushed last and ends up first in the
            // finished vector.
            for (int i = deck.Length - 1; i >= 0; --i)
            {
                // CardData is written inline as a struct between StartDeckVector and EndVector; no
                // offsets are collected for it.
                Zeus.Messaging.CardData.CreateCardData(builder, deck[i].Id, deck[i].Level);
            }
            // The vector must be closed before CreateAssignPlayerRequest opens the table. An empty
            // deck yields an empty vector, which is still sent.
            var deckOffset = builder.EndVector();
            // The generated method takes its arguments in schema order, which differs from this
            // method's parameter order, so heroId comes before the deck and authKey before
            // heroLevel.
            var offset = AssignPlayerRequest.CreateAssignPlayerRequest(builder, heroId, deckOffset, authKeyOffset, heroLevel, frontTowerId, frontTowerLevel, rearTowerId, rearTowerLevel);
            AssignPlayerRequest.FinishAssignPlayerRequestBuffer(builder, offset);
            // The finished bytes are stored as well as sent, so a rejoin resends the same deck,
            // hero, towers and authKey without rebuilding them.
            assignPlayerRequest = new PendingMessage { messageID = EventCode.AssignPlayer, buffer = builder.SizedByteArray() };
            SendMessage(assignPlayerRequest);
        }

        public void RequestAssignPlayerForRejoin()
        {
            // Sends the stored buffer unchanged; no new timestamp or key is added, and it is null
            // if RequestAssignPlayer has not run yet.
            SendMessage(assignPlayerRequest);
        }

        public void RequestPlayCard(int cardId, GridVector position, int associatedId)
        {
            // The table is built step by step, not with a single Create call, because the position
            // struct has to be written while the table is open.
            var builder = new FlatBufferBuilder(1);
            PlayCard.StartPlayCard(builder);
            PlayCard.AddCardId(builder, cardId);
            // Convert writes the grid position into the builder, so it has to run between
            // StartPlayCard and EndPlayCard; calling it earlier would leave the struct outside the
            // table.
            PlayCard.AddPosition(builder, MessageConversion.Convert(builder, position));
            PlayCard.AddAssociatedId(builder, associatedId);
            // EndPlayCard closes the table and its offset marks the buffer root; SizedByteArray
            // then copies only the bytes in use.
            PlayCard.FinishPlayCardBuffer(builder, PlayCard.EndPlayCard(builder));
            SendMessage(new PendingMessage { messageID = EventCode.PlayCard, buffer = builder.SizedByteArray() });
        }

        public void RequestHeroAbility(int cardId, GridVector target)
        {
            // Same pattern as RequestPlayCard: the target is written as an inline struct while the
            // table is open.
            var builder = new FlatBufferBuilder(1);
            HeroPowerRequest.StartHeroPowerRequest(builder);
            HeroPowerRequest.AddCardId(builder, cardId);
            HeroPowerRequest.AddTargetPosition(builder, MessageConversion.Convert(builder, target));
            HeroPowerRequest.FinishHeroPowerRequestBuffer(builder, HeroPowerRequest.EndHeroPowerRequest(builder));
            // Sent with the RequestHeroPower id; an InvalidHeroPowerRequest reply is passed to the
            // handler with no data.
            SendMessage(new PendingMessage { messageID = EventCode.RequestHeroPower, buffer = builder.SizedByteArray() });
        }

        public void RequestConnectionQuality()
        {
            var builder = new FlatBufferBuilder(1);
            // Stamps the current UTC time in DateTime ticks (100 ns units), so the request carries
            // the moment it was built.
            var offset = ConnectionQualityRequest.CreateConnectionQualityRequest(builder, DateTime.UtcNow.Ticks);
            ConnectionQualityRequest.FinishConnectionQualityRequestBuffer(builder, offset);
            SendMessage(new PendingMessage { messageID = EventCode.ConnectionQualityRequest, buffer = builder.SizedByteArray() });
        }

        /// <summary>
        /// Dispatches one whole payload by its message id. Errors are logged and swallowed so that
        /// one bad message does not stop the ones after it. Nothing here may send, because the
        /// local tutorial delivers replies while the pending messages are being sent.
        /// </summary>
        protected virtual void handleFramedMessage(int messageID, ByteBuffer payload)
        {
            // The handler is read once, so every call made for this message goes to the same
            // instance even if the property is set while one of them is running.
            var handler = SimulationEventHandler;
            try
            {
                switch (messageID)
                {
                    case EventCode.AssignPlayer:
                    {
                        var msg = AssignPlayerResponse.GetRootAsAssignPlayerResponse(payload);
                        // Local UTC is read when the reply is handled, so the delta also includes
                        // transit and queue time. If the server's ticks are 1,000,000 ahead, the
                        // delta is 0.1 s.
                        ServerClientDelta = new TimeSpan(msg.ServerTimeTicks - DateTime.UtcNow.Ticks);
                        // PlayerID is cast straight to Faction with no range check; the value is
                        // passed on as it came.
                        OnFactionAssigned?.Invoke((Faction)msg.PlayerID);
                        break;
                    }
                    case EventCode.PreloadData:
                    {
                        var msg = PreloadData.GetRootAsPreloadData(payload);
                        // Both decks are copied out here while the payload is still being read,
                        // and the result goes to event subscribers rather than to the handler.
                        OnPreloadAssetsStart?.Invoke(new PreloadAssetsArguments
                        {
                            Player1Deck = ToCardReferences(msg.Player1CardsLength, msg.GetPlayer1Cards),
                            Player2Deck = ToCardReferences(msg.Player2CardsLength, msg.GetPlayer2Cards),
                            Player1HeroId = msg.Player1HeroId,
                            Player2HeroId = msg.Player2HeroId,
                            Player1HeroLevel = msg.Player1HeroLevel,
                            Player2HeroLevel = msg.Player2HeroLevel,
                            IsRejoining = msg.IsRejoining
                        });
                        break;
                    }
                    case EventCode.SyncAndStart:
                        OnSynchronised?.Invoke();
                        break;
                    case EventCode.ConnectionQualityResponse:
                    {
                        var msg = ConnectionQualityResponse.GetRootAsConnectionQualityResponse(payload);
                        OnConnectionQualityUpdate?.Invoke(msg.RequestTime, msg.ServerTime);
                        break;
                    }
                    case EventCode.SpawnTroop:
                    {
                        var msg = TroopSpawned.GetRootAsTroopSpawned(payload);
                        // The message is decoded even when no handler is set; only the call is
                        // skipped.
                        handler?.OnSpawnedTroop(msg.Faction, msg.Id, MessageConversion.Convert(msg.Position), msg.Level, msg.DataId, msg.Health, msg.SourceId);
                        break;
                    }
                    case EventCode.SpawnTower:
                    {
                        var msg = TowerSpawned.GetRootAsTowerSpawned(payload);
                        handler?.OnSpawnedTower(msg.Faction, MessageConversion.Convert(msg.Position), msg.Id, msg.PlotId, msg.DataId, msg.Level, msg.Skin, msg.Health);
                        break;
                    }
                    case EventCode.CombatantsMoved:
                    {
                        var msg = CombatantsMoved.GetRootAsCombatantsMoved(payload);
                        // Checking handler in the loop condition skips walking the combatant list
                        // when there is no handler, instead of decoding each entry for nothing.
                        for (int i = 0; handler != null && i < msg.CombatantsLength; i++)
                        {
                            var moved = msg.GetCombatants(i);
                            // Both the current and target positions go through Convert, so the
                            // handler gets simulation grid vectors, not wire structs.
                            handler.OnCombatantMoved(moved.Id, MessageConversion.Convert(moved.Position), MessageConversion.Convert(moved.TargetPosition));
                        }
                        break;
                    }
                    case EventCode.HealthChanged:
                    {
                        var msg = HealthChanged.GetRootAsHealthChanged(payload);
                        handler?.OnHealthChanged(msg.Id, msg.CurrentHealth, msg.EffectFlags);
                        break;
                    }
                    case EventCode.TroopDeath:
                        handler?.OnTroopDeath(CombatantDeath.GetRootAsCombatantDeath(payload).Id);
                        break;
                    case EventCode.UpdatePlayerHealth:
                    {
                        var msg = UpdatePlayerHealth.GetRootAsUpdatePlayerHealth(payload);
                        handler?.OnPlayerHealthChanged(msg.Health, msg.Faction, msg.Damage);
                        break;
                    }
                    case EventCode.MissileLaunched:
                    {
                        var msg = MissileLaunched.GetRootAsMissileLaunched(payload);
                        handler?.OnMissileLaunched(msg.ViewPrefab, msg.CombatantId, msg.TargetId, msg.LaunchMillis, msg.ImpactMillis);
                        break;
                    }
                    case EventCode.ShowGroundEffect:
                    {
                        var msg = ShowGroundEffect.GetRootAsShowGroundEffect(payload);
                        handler?.OnShowGroundEffect(msg.Id, msg.CardId, msg.Faction, MessageConversion.Convert(msg.Position), MessageConversion.Convert(msg.Radius), msg.EffectName, msg.EffectDuration);
                        break;
                    }
                    case EventCode.UpdateTicksPassed:
                        handler?.OnSyncTicks(UpdateTicksPassed.GetRootAsUpdateTicksPassed(payload).Ticks);
                        break;
                    case EventCode.TargetedSpellApplied:
                        handler?.OnTargetedSpellApplied(TargetedSpellApplied.GetRootAsTargetedSpellApplied(payload).SpellId);
                        break;
                    case EventCode.TroopAttackStarted:
                    {
                        var msg = TroopAttackStarted.GetRootAsTroopAttackStarted(payload);
                        handler?.OnTroopAttackStarted(msg.TroopId, msg.VictimId);
                        break;
                    }
                    case EventCode.CardCurrencyChanged:
                    {
                        var msg = CardCurrencyChanged.GetRootAsCardCurrencyChanged(payload);
                        handler?.OnCardCurrencyChanged(msg.Faction, msg.CurrentCurrency);
                        break;
                    }
                    case EventCode.DrawCard:
                    {
                        var msg = DrawCard.GetRootAsDrawCard(payload);
                        handler?.OnDrawCard(msg.CardId, msg.Faction, msg.Level);
                        break;
                    }
                    case EventCode.GameOver:
                    {
                        var msg = GameOver.GetRootAsGameOver(payload);
                        // The wire result goes through Convert into the simulation's own result
                        // type before it reaches the handler.
                        handler?.OnGameOver(MessageConversion.Convert(msg.Result), msg.WasTimeOut);
                        break;
                    }
                    case EventCode.TowerDeath:
                    {
                        var msg = TowerDeath.GetRootAsTowerDeath(payload);
                        handler?.OnTowerDeath(msg.TowerId, msg.PlotId);
                        break;
                    }
                    case EventCode.TargetedSpellCast:
                    {
                        var msg = TargetedSpellCast.GetRootAsTargetedSpellCast(payload);
                        handler?.OnTargetedSpellCast(msg.Id, msg.CardId, MessageConversion.Convert(msg.OriginPosition), MessageConversion.Convert(msg.TargetPosition), msg.Faction,
                            MessageConversion.Convert(msg.EffectRadius), msg.ProjectileType, msg.TimeToImpact, msg.ChargeDuration);
                        break;
                    }
                    case EventCode.SpawnPlot:
                    {
                        // The wire form carries no objective flag: plots are never enemy objectives.
                        var msg = PlotSpawned.GetRootAsPlotSpawned(payload);
                        handler?.OnSpawnedPlot(msg.PlotId, MessageConversion.Convert(msg.Position), false, msg.ObstacleDataId);
                        break;
                    }
                    case EventCode.SpawnBaseItem:
                    {
                        var msg = BaseItemSpawned.GetRootAsBaseItemSpawned(payload);
                        handler?.OnSpawnedBaseItem(msg.Id, msg.DataId, msg.Level, MessageConversion.Convert(msg.Position), msg.Health);
                        break;
                    }
                    case EventCode.ObstacleDestroyed:
                        handler?.OnObstacleDestroyed(ObstacleDestroyed.GetRootAsObstacleDestroyed(payload).Id);
                        break;
                    case EventCode.UpdateHeroPowerCharge:
                    {
                        var msg = HeroPowerChargeUpdate.GetRootAsHeroPowerChargeUpdate(payload);
                        handler?.OnInteractiveCardChargeUpdate(msg.SpellChargeAccumulated, msg.MaxSpellCharge, msg.Faction);
                        break;
                    }
                    case EventCode.SpawnHeroPower:
                    {
                        var msg = HeroPowerSpawned.GetRootAsHeroPowerSpawned(payload);
                        handler?.OnInteractiveCardSpawned(msg.Faction, msg.TargetedSpellCardDataId, msg.Level);
                        break;
                    }
                    case EventCode.TroopAttackEnded:
                        handler?.OnTroopAttackEnded(TroopAttackEnded.GetRootAsTroopAttackEnded(payload).TroopId);
                        break;
                    case EventCode.FreezeSpellMessage:
                    {
                        var msg = FreezeSpellMessage.GetRootAsFreezeSpellMessage(payload);
                        // The victim ids are copied into a new array first. A zero length gives an
                        // empty array, and the handler is still called with it.
                        var victimIds = new int[msg.VictimIdsLength];
                        for (int i = 0; i < victimIds.Length; i++)
                        {
                            victimIds[i] = msg.GetVictimIds(i);
                        }
                        handler?.ShowFreezeSpell(victimIds, MessageConversion.Convert(msg.Origin), MessageConversion.Convert(msg.Destination), msg.TicksFrozen, msg.Radius);
                        break;
                    }
                    case EventCode.BeginChargeBeam:
                    {
                        var msg = BeginChargeBeam.GetRootAsBeginChargeBeam(payload);
                        handler?.ShowChargeBeamEffect(msg.Id, msg.VictimID);
                        break;
                    }
                    case EventCode.EndChargeBeam:
                        handler?.StopChargeBeamEffect(EndChargeBeam.GetRootAsEndChargeBeam(payload).Id);
                        break;
                    case EventCode.MissilePrelaunch:
                    {
                        var msg = MissilePrelaunch.GetRootAsMissilePrelaunch(payload);
                        handler?.OnMissilePrelaunch(msg.CombatantId, MessageConversion.Convert(msg.InitialPosition), MessageConversion.Convert(msg.TargetPosition), msg.TargetId);
                        break;
                    }
                    case EventCode.UpdateTargetCombatant:
                    {
                        var msg = UpdateTargetCombatant.GetRootAsUpdateTargetCombatant(payload);
                        handler?.OnUpdateTargetCombatant(msg.Id, MessageConversion.Convert(msg.Position), msg.TargetId);
                        break;
                    }
                    case EventCode.UpdatePlayerDeck:
                    {
                        var msg = UpdatePlayerDeck.GetRootAsUpdatePlayerDeck(payload);
                        var next = msg.Next;
                        // The hand is copied through ToCardReferences, and the next card is copied
                        // field by field into its own CardReference.
                        handler?.OnPlayerHandUpdated(ToCardReferences(msg.HandLength, msg.GetHand), new CardReference { Id = next.Id, Level = next.Level });
                        break;
                    }
                    case EventCode.UpdateCombatantAttack:
                    {
                        var msg = CombatantAttack.GetRootAsCombatantAttack(payload);
                        handler?.OnCombatantAttackChanged(msg.Id, msg.IsAttacking);
                        break;
                    }
                    case EventCode.FreezeSpellCast:
                    {
                        var msg = FreezeSpellCast.GetRootAsFreezeSpellCast(payload);
                        handler?.ShowFreezeSpellCast(msg.Caster, msg.Ticks);
                        break;
                    }
                    case EventCode.ShowCountdownClock:
                    {
                        var msg = ShowCountdownClock.GetRootAsShowCountdownClock(payload);
                        handler?.OnShowCountdownClock(msg.Faction, MessageConversion.Convert(msg.Position), msg.Ticks, msg.ElixerCost);
                        break;
                    }
                    case EventCode.BeginDrainBeam:
                    {
                        var msg = BeginDrainBeam.GetRootAsBeginDrainBeam(payload);
                        handler?.ShowDrainBeamEffect(msg.Id, msg.VictimID);
                        break;
                    }
                    case EventCode.EndDrainBeam:
                        handler?.StopDrainBeamEffect(EndDrainBeam.GetRootAsEndDrainBeam(payload).Id);
                        break;
                    case EventCode.BonusUpdate:
                    {
                        var msg = BonusUpdate.GetRootAsBonusUpdate(payload);
                        handler?.OnBonusUpdated(msg.Id, msg.BonusType, msg.Value);
                        break;
                    }
                    case EventCode.UpdatePlayerScores:
                    {
                        var msg = UpdatePlayerScores.GetRootAsUpdatePlayerScores(payload);
                        handler?.OnUpdatePlayerScores(msg.Player1Score, msg.Player2Score);
                        break;
                    }
                    case EventCode.UpdateDestroyedTowers:
                    {
                        var msg = UpdateDestroyedTowers.GetRootAsUpdateDestroyedTowers(payload);
                        // As with CombatantsMoved, each destroyed tower is reported in a separate
                        // handler call, one per vector entry, and the loop stops at once if no
                        // handler is set.
                        for (int i = 0; handler != null && i < msg.TowersLength; i++)
                        {
                            var tower = msg.GetTowers(i);
                            handler.OnUpdateDestroyedTowers(tower.Id, tower.DataId, tower.Faction, MessageConversion.Convert(tower.Position), tower.PlotId, tower.Level, tower.Skin);
                        }
                        break;
                    }
                    case EventCode.TowerSpawnedTroops:
                        handler?.OnTowerSpawnedTroops(TowerSpawnedTroops.GetRootAsTowerSpawnedTroops(payload).Id);
                        break;
                    case EventCode.RejoiningGame:
                        handler?.OnRejoinGame();
                        break;
                    case EventCode.ShowHeroAnimation:
                    {
                        var msg = PlayHeroAnimation.GetRootAsPlayHeroAnimation(payload);
                        handler?.OnPlayHeroAnimation(msg.Faction, msg.Name);
                        break;
                    }
                    case EventCode.SummonSpellCast:
                    {
                        var msg = SummonSpellCast.GetRootAsSummonSpellCast(payload);
                        handler?.OnSummonSpellCast(msg.Id, msg.Faction, msg.Ticks, MessageConversion.Convert(msg.Position));
                        break;
                    }
                    case EventCode.TutorialStartTimer:
                        handler?.NotifyTutorialTimerEnabled();
                        break;
                    case EventCode.InvalidHeroPowerRequest:
                        handler?.NotifyInvalidHeroPowerRequest();
                        break;
                    case EventCode.HealSpellMessage:
                    case EventCode.OvertimeStarted:
                        // The view has no reaction to these.
                        break;
                    default:
                        // Unknown ids are only logged, with the raw number; the payload is not
                        // read and nothing is raised.
                        logger.Warn("Omitting unknown message: " + messageID);
                        break;
                }
            }
            catch (Exception e)
            {
                // GetName turns the numeric id into a readable name for the log. The exception is
                // not rethrown, so the caller goes on to its next message.
                logger.Error("Exception while handling message of type: " + EventCode.GetName(messageID), e);
            }
        }

        /// <summary>
        /// Takes the vector length and an accessor bound to one message, such as msg.GetHand, so
        /// one copier serves the preload decks and the hand. A length of zero returns an empty
        /// array.
        /// </summary>
        private static CardReference[] ToCardReferences(int length, Func<int, Zeus.Messaging.CardData> getCard)
        {
            var cards = new CardReference[length];
            for (int i = 0; i < length; i++)
            {
                var card = getCard(i);
                // Only Id and Level are copied, so each resulting CardReference stands apart from
                // the accessor returned for that index.
                cards[i] = new CardReference { Id = card.Id, Level = card.Level };
            }
            return cards;
        }
    }
}
