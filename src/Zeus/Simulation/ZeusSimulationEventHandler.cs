/*
 * Turns combat simulation callbacks into FlatBuffers-encoded byte arrays and passes each one,
 * tagged with an event code byte, to subscribers of onSerialisedData. Most listener callbacks
 * build and raise their message at once. Movement and card currency are instead recorded in maps
 * and flushed together on every fifth Tick. Health changes are polled from each combatant's
 * hitpoints component on every Tick. Tick must therefore be driven once per simulation step for
 * the polled and batched messages to go out, while game over and deck updates also raise their own
 * dedicated events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FlatBuffers;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    /// <summary>
    /// Implements ICombatEventListener by serialising each event. The only state kept between calls
    /// is the tick counter and the pending move and currency maps.
    /// </summary>
    public class ZeusSimulationEventHandler : ICombatEventListener
    {
        /// <summary>
        /// The first argument is an EventCode byte telling receivers which message type the second
        /// argument holds. Every raise is guarded by a null check, so with no subscriber the
        /// message is simply dropped.
        /// </summary>
        public event Action<byte, byte[]> onSerialisedData;
        /// <summary>
        /// Raised by OnGameOver before the GameOver message is serialised, with the same three
        /// arguments the simulation passed in.
        /// </summary>
        public event Action<ZeusSimulation.GameOverState, int, int> onGameOver; 
        /// <summary>
        /// UpdatePlayerDeck invokes this without a null check, so a subscriber must be attached
        /// before that method is called.
        /// </summary>
        public event Action<Faction> onUpdatePlayerDeck;
        
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ZeusSimulationEventHandler));

        /// <summary>
        /// Counts Tick calls since the last low-frequency flush and is kept in the range 0 to 4
        /// between calls.
        /// </summary>
        private int ticks;
        /// <summary>
        /// A batched move and currency flush happens once per this many ticks.
        /// </summary>
        private const int ticksBetweenUpdates = 5;

        /// <summary>
        /// Holds the latest combatant per id reported moving since the last flush. A second move of
        /// the same id overwrites the first, so each batch has at most one entry per combatant.
        /// </summary>
        private Dictionary<int,  SimCombatant> combatantMovedMap = new Dictionary<int, SimCombatant>();
        /// <summary>
        /// Keyed by the same ids as combatantMovedMap and always written alongside it. This lets
        /// SerialiseCombatantsMoved index it for every moved combatant without a missing key.
        /// </summary>
        private Dictionary<int, GridVector> combatantTargetMap = new Dictionary<int, GridVector>(); 

        /// <summary>
        /// Holds the latest currency value per faction. It is never cleared, so once a faction has
        /// a value it is re-sent at every flush even if the value has not changed.
        /// </summary>
        private Dictionary<Faction, float> cardCurrencyMap = new Dictionary<Faction, float>();

        public void Tick(ZeusGameState state)
        {
            ticks++;

            // Health is polled on every tick, unlike moves and currency, which wait for the flush.
            CompileComponentMessages(state);
            // With the counter starting at 0, calls 1 to 4 only poll health. Call 5 also flushes
            // and brings the counter back to 0, so the flush repeats on calls 10, 15 and so on.
            if (ticks >= ticksBetweenUpdates)
            {
                TickLowFrequencyUpdates();
                ticks -= ticksBetweenUpdates;
            }
        }
	        
        /// <summary>
        /// Walks every troop, tower and castle in the game state and sends one HealthChanged
        /// message for each combatant whose hitpoints component yields a pending message.
        /// </summary>
        private void CompileComponentMessages(ZeusGameState state)
        {
            // Troops come first, then towers, then castles. The combined sequence is enumerated
            // lazily by the foreach below.
            var entities = state.AllTroops.Select(x => (SimCombatant) x.Value).Concat(state.AllTowers.Select(x => (SimCombatant) x.Value)).Concat(state.AllCastles.Select(x => (SimCombatant) x.Value));
            foreach (var combatant in entities)
            {
                var hc = combatant.Hitpoints;
                if (hc != null)
                {
                    // Only a non-null result produces a message, so a combatant with nothing
                    // pending costs no serialisation.
                    var maybe = hc.GetMessage();
                    if (maybe != null)
                    {
                        // A starting capacity of 1 is enough because the FlatBuffers builder grows
                        // its buffer as data is added.
                        FlatBufferBuilder fbb = new FlatBufferBuilder(1);
                        
                        var offset = HealthChanged.CreateHealthChanged(
                            fbb,
                            combatant.id,
                            maybe.Value.currentHealth,
                            maybe.Value.effectFlags
                        );
                        HealthChanged.FinishHealthChangedBuffer(fbb, offset);
                        // SizedByteArray copies out only the used part of the builder's buffer,
                        // giving subscribers a standalone array.
                        byte[] data = fbb.SizedByteArray();
                        if (onSerialisedData != null) onSerialisedData(EventCode.HealthChanged, data);

                    }
                }
            }
        }

        /// <summary>
        /// Sends the batched moves, then the currency of Player1 and Player2, and only then clears
        /// the move maps. Clearing first would drop the moves collected in this batch.
        /// </summary>
        private void TickLowFrequencyUpdates()
        {
            SerialiseCombatantsMoved();
            SerialiseCardCurrencyUpdate(Faction.Player1);
            SerialiseCardCurrencyUpdate(Faction.Player2);
            combatantMovedMap.Clear();
            combatantTargetMap.Clear();

        }

        /// <summary>
        /// Does nothing for a faction that has not yet reported currency, so the first flushes may
        /// send fewer than two currency messages.
        /// </summary>
        private void SerialiseCardCurrencyUpdate(Faction faction)
        {
            if (cardCurrencyMap.ContainsKey(faction))
            {
                FlatBufferBuilder fbb = new FlatBufferBuilder(1);
                
                var offset = CardCurrencyChanged.CreateCardCurrencyChanged(
                    fbb,
                    faction,
                    cardCurrencyMap[faction]
                );
                CardCurrencyChanged.FinishCardCurrencyChangedBuffer(fbb, offset);
                byte[] data = fbb.SizedByteArray();
                if (onSerialisedData != null) onSerialisedData(EventCode.CardCurrencyChanged, data);
            }
            
        }

        /// <summary>
        /// Sends nothing here; health messages come from the polling in CompileComponentMessages
        /// instead.
        /// </summary>
        public void OnCombatantHealthChanged(int id, bool isDamage, int health)
        {
        }

        /// <summary>
        /// Only records the move. The message goes out in the next batched flush, carrying the
        /// latest target given for this id.
        /// </summary>
        public void OnCombatantMoved(SimCombatant combatant, GridVector target)
        {
            combatantMovedMap[combatant.id] = combatant;
            combatantTargetMap[combatant.id] = target;
        }

        /// <summary>
        /// Builds the table field by field between Start and End, then finishes it as the buffer
        /// root before copying it out.
        /// </summary>
        public void OnCombatantAttack(SimCombatant combatant, bool isAttacking)
        {
            FlatBufferBuilder builder = new FlatBufferBuilder(1);
            CombatantAttack.StartCombatantAttack(builder);
            CombatantAttack.AddId(builder, combatant.id);
            CombatantAttack.AddIsAttacking(builder, isAttacking);
            var offset = CombatantAttack.EndCombatantAttack(builder);
            CombatantAttack.FinishCombatantAttackBuffer(builder, offset);
            byte[] data = builder.SizedByteArray();

            if (onSerialisedData != null) onSerialisedData(EventCode.UpdateCombatantAttack, data);
        }

        public void OnCombatantUpdateTarget(int id, GridVector currentPosition, int victimId)
        {
            FlatBufferBuilder builder = new FlatBufferBuilder(1);
            UpdateTargetCombatant.StartUpdateTargetCombatant(builder);
            UpdateTargetCombatant.AddId(builder, id);
            // The position is converted while the table is open, inside the AddPosition call.
            UpdateTargetCombatant.AddPosition(builder, MessageConversion.Convert(builder, currentPosition));
            UpdateTargetCombatant.AddTargetId(builder, victimId);
            var offset = UpdateTargetCombatant.EndUpdateTargetCombatant(builder);
            UpdateTargetCombatant.FinishUpdateTargetCombatantBuffer(builder, offset);
            byte[] data = builder.SizedByteArray();

            if (onSerialisedData != null) onSerialisedData(EventCode.UpdateTargetCombatant, data);
        }

        /// <summary>
        /// The Create call takes faction, health and damage in that order, which differs from this
        /// method's parameter order.
        /// </summary>
        public void OnFactionWallHealthChanged(int damage, Faction faction, int health)
        {
            FlatBufferBuilder builder = new FlatBufferBuilder(1);

            var offset = UpdatePlayerHealth.CreateUpdatePlayerHealth
            (
                builder,
                faction,
                health,
                damage
            );
            
            UpdatePlayerHealth.FinishUpdatePlayerHealthBuffer(builder, offset);
            byte[] data = builder.SizedByteArray();

            if (onSerialisedData != null) onSerialisedData(EventCode.UpdatePlayerHealth, data);
        }

        public void OnInteractiveCardChargeUpdate(int spellChargeAccumlated, int maxSpellCharge, Faction faction)
        {
            // The message is only built when there is a subscriber, because the serializer call
            // sits inside the null check.
            if (onSerialisedData != null) onSerialisedData(EventCode.UpdateHeroPowerCharge, ZeusMessageSerializer.GetUpdateHeroPowerChargeMessage(spellChargeAccumlated, maxSpellCharge, faction));
        }

        public void OnInteractiveCardSpawned(Faction combatantFaction, int targetedSpellCardDataId, int level)
        {
            // Unlike OnInteractiveCardChargeUpdate, the payload here is built before the
            // subscriber check.
            byte[] data = ZeusMessageSerializer.GetSpawnHeroPowerMessage(combatantFaction, targetedSpellCardDataId, level);
            if (onSerialisedData != null) onSerialisedData(EventCode.SpawnHeroPower, data);
        }

        /// <summary>
        /// Sends the firing combatant, both endpoints and the target id in one table, with both
        /// positions converted while the table is open.
        /// </summary>
        public void OnMissilePrelaunch(int combatantId, GridVector initialPosition, GridVector targetPosition, int targetId)
        {
            FlatBufferBuilder fbuilder = new FlatBufferBuilder(1);
            MissilePrelaunch.StartMissilePrelaunch(fbuilder);
            MissilePrelaunch.AddCombatantId(fbuilder, combatantId);
            MissilePrelaunch.AddInitialPosition(fbuilder, MessageConversion.Convert(fbuilder, initialPosition));
            MissilePrelaunch.AddTargetPosition(fbuilder, MessageConversion.Convert(fbuilder, targetPosition));
            MissilePrelaunch.AddTargetId(fbuilder, targetId);
            var offset = MissilePrelaunch.EndMissilePrelaunch(fbuilder);
            MissilePrelaunch.FinishMissilePrelaunchBuffer(fbuilder, offset);
            byte[] data = fbuilder.SizedByteArray();
			
            if (onSerialisedData != null) onSerialisedData(EventCode.MissilePrelaunch, data);
        }

        public void OnMissileLaunched(AMissile missile, SimCombatant combatant)
        {
            // Serialisation of the missile and its shooter is left entirely to
            // ZeusMessageSerializer.
            if (onSerialisedData != null) onSerialisedData(EventCode.MissileLaunched, ZeusMessageSerializer.GetMissileLaunchedMessage(missile, combatant));
        }

        public void OnObstacleDestroyed(int obstacleId)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            var offset = ObstacleDestroyed.CreateObstacleDestroyed(fbb, obstacleId);
            ObstacleDestroyed.FinishObstacleDestroyedBuffer(fbb, offset);
            byte[] data = fbb.SizedByteArray();		
            if (onSerialisedData != null) onSerialisedData(EventCode.ObstacleDestroyed, data);
        }

        /// <summary>
        /// The message carries only the tower id and the id of the plot it stood on.
        /// </summary>
        public void OnTowerDeath(SimTower tower, SimPlot plot)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            // Both values come from the objects' id fields, so neither tower nor plot may be null.
            var offset = TowerDeath.CreateTowerDeath(fbb, tower.id, plot.id);
            TowerDeath.FinishTowerDeathBuffer(fbb, offset);
            byte[] data = fbb.SizedByteArray();		
            if (onSerialisedData != null) onSerialisedData(EventCode.TowerDeath, data);
        }

        public void OnTroopAttackEnded(int troopId)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            var offset = TroopAttackEnded.CreateTroopAttackEnded(fbb, troopId);
            TroopAttackEnded.FinishTroopAttackEndedBuffer(fbb, offset);
            byte[] data = fbb.SizedByteArray();		
            if (onSerialisedData != null) onSerialisedData(EventCode.TroopAttackEnded, data);
        }

        public void OnTroopAttackStarted(int troopId, int victimID)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            var offset = TroopAttackStarted.CreateTroopAttackStarted(fbb, troopId, victimID);
            TroopAttackStarted.FinishTroopAttackStartedBuffer(fbb, offset);
            byte[] data = fbb.SizedByteArray();		
            if (onSerialisedData != null) onSerialisedData(EventCode.TroopAttackStarted, data);
        }
        
        /// <summary>
        /// The bonus value is a float, written as-is after the combatant id and bonus type.
        /// </summary>
        public void OnBonusUpdated(int combatantId, BonusType bonusType, float value)
        {
            FlatBufferBuilder fbuilder = new FlatBufferBuilder(1);
            BonusUpdate.StartBonusUpdate(fbuilder);
            BonusUpdate.AddId(fbuilder, combatantId);
            BonusUpdate.AddBonusType(fbuilder, bonusType);
            BonusUpdate.AddValue(fbuilder, value);
            var offset = BonusUpdate.EndBonusUpdate(fbuilder);
            BonusUpdate.FinishBonusUpdateBuffer(fbuilder, offset);
            byte[] data = fbuilder.SizedByteArray();
			
            if (onSerialisedData != null) onSerialisedData(EventCode.BonusUpdate, data);
        }

        public void OnTroopDeath(int troopId)
        {
            // Troop deaths reuse the shared death payload under the TroopDeath event code.
            OnCombatantDeath(EventCode.TroopDeath, troopId);
        }

        /// <summary>
        /// The payload carries only the id. The event code passed in decides how receivers
        /// interpret it, so the same table layout can serve several kinds of death.
        /// </summary>
        private void OnCombatantDeath(byte eventCode, int id)
        {
            FlatBufferBuilder fbuilder = new FlatBufferBuilder(1);
            
            CombatantDeath.StartCombatantDeath(fbuilder);
            CombatantDeath.AddId(fbuilder, id);
            var offset = CombatantDeath.EndCombatantDeath(fbuilder);
            CombatantDeath.FinishCombatantDeathBuffer(fbuilder, offset);
            byte[] data = fbuilder.SizedByteArray();
			
            if (onSerialisedData != null) onSerialisedData(eventCode, data);
        }

        /// <summary>
        /// Serialises a ground effect with its owner, area and duration.
        /// </summary>
        public void ShowGroundEffect(int id, int cardId, Faction faction, GridVector impactPosition, GridVector range, GroundEffectType type, int effectLength)
        {
            FlatBufferBuilder fbuilder = new FlatBufferBuilder(1);
            // The message type is fully qualified because inside this class the bare name
            // ShowGroundEffect would resolve to this method.
            Zeus.Messaging.ShowGroundEffect.StartShowGroundEffect(fbuilder);
            Zeus.Messaging.ShowGroundEffect.AddId(fbuilder, id);
            Zeus.Messaging.ShowGroundEffect.AddCardId(fbuilder, cardId);
            Zeus.Messaging.ShowGroundEffect.AddFaction(fbuilder, faction);
            Zeus.Messaging.ShowGroundEffect.AddPosition(fbuilder, MessageConversion.Convert(fbuilder, impactPosition));
            // The range vector is sent in the Radius field.
            Zeus.Messaging.ShowGroundEffect.AddRadius(fbuilder, MessageConversion.Convert(fbuilder, range));
            // The effect type enum is written into the EffectName field.
            Zeus.Messaging.ShowGroundEffect.AddEffectName(fbuilder, type);
            Zeus.Messaging.ShowGroundEffect.AddEffectDuration(fbuilder, effectLength);
            var offset = Zeus.Messaging.ShowGroundEffect.EndShowGroundEffect(fbuilder);
            Zeus.Messaging.ShowGroundEffect.FinishShowGroundEffectBuffer(fbuilder, offset);
            byte[] data = fbuilder.SizedByteArray();
			
            if (onSerialisedData != null) onSerialisedData(EventCode.ShowGroundEffect, data);
        }

        public void OnTargetedSpellApplied(int spellId)
        {
            FlatBufferBuilder fb = new FlatBufferBuilder(1);
            var offset =  TargetedSpellApplied.CreateTargetedSpellApplied(fb, spellId);
            TargetedSpellApplied.FinishTargetedSpellAppliedBuffer(fb, offset);
            
            byte[] data = fb.SizedByteArray();
            if (onSerialisedData != null) onSerialisedData(EventCode.TargetedSpellApplied, data);
        }

        /// <summary>
        /// Only stores the value; it is sent at the next flush, and several changes between flushes
        /// collapse to the latest one.
        /// </summary>
        public void OnCardCurrencyChanged(Faction faction, float currentCurrency)
        {
            cardCurrencyMap[faction] = currentCurrency;
        }

        public void ShowFreezeSpell(int[] victimIds, GridVector origin, GridVector destination, int ticksFrozen, GridVector radius)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            
            // The victim id vector must be built before StartFreezeSpellMessage, since FlatBuffers
            // does not allow creating a vector while a table is under construction.
            var victims = FreezeSpellMessage.CreateVictimIdsVector(fbb, victimIds);
            FreezeSpellMessage.StartFreezeSpellMessage(fbb);
            
            FreezeSpellMessage.AddVictimIds(fbb, victims);
            FreezeSpellMessage.AddOrigin(fbb, MessageConversion.Convert(fbb, origin));
            FreezeSpellMessage.AddDestination(fbb, MessageConversion.Convert(fbb, destination));
            FreezeSpellMessage.AddTicksFrozen(fbb, ticksFrozen);

            // Only the x component of radius is sent. For example, a radius of (3, 7) goes out as
            // 3.
            FreezeSpellMessage.AddRadius(fbb, radius.x);

            var offset = FreezeSpellMessage.EndFreezeSpellMessage(fbb);

            FreezeSpellMessage.FinishFreezeSpellMessageBuffer(fbb, offset);
            
            byte[] data = fbb.SizedByteArray();
            if (onSerialisedData != null) onSerialisedData(EventCode.FreezeSpellMessage, data);
        }

        public void ShowHealSpell(int[] victimIds, GridVector origin, GridVector radius)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            // As with the freeze spell, the victim vector is created before the table is started.
            var victims = HealSpellMessage.CreateVictimIdsVector(fbb, victimIds);
            HealSpellMessage.StartHealSpellMessage(fbb);
            
            HealSpellMessage.AddVictimIds(fbb, victims);
            HealSpellMessage.AddOrigin(fbb, MessageConversion.Convert(fbb, origin));

            // As in ShowFreezeSpell, only radius.x is transmitted.
            HealSpellMessage.AddRadius(fbb, radius.x);

            var offset = HealSpellMessage.EndHealSpellMessage(fbb);

            HealSpellMessage.FinishHealSpellMessageBuffer(fbb, offset);
            
            byte[] data = fbb.SizedByteArray();
            if (onSerialisedData != null) onSerialisedData(EventCode.HealSpellMessage, data);
        }

        public void OnSpawnedTroop(SimTroop troop, int sourceId)
        {
            // Spawn serialisation, including the source id, is delegated to ZeusMessageSerializer.
            if (onSerialisedData != null) onSerialisedData(EventCode.SpawnTroop, ZeusMessageSerializer.GetSpawnTroopMessage(troop, sourceId));
        }

        public void OnGameOver(ZeusSimulation.GameOverState result, int player1TowersDestroyed, int player2TowersDestroyed)
        {
            // Local subscribers hear about the result before the network message is built.
            onGameOver?.Invoke(result, player1TowersDestroyed, player2TowersDestroyed);
            
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            GameOver.StartGameOver(fbb);
            GameOver.AddResult(fbb, MessageConversion.Convert(result));
            // A timeout means neither side reached 5 destroyed towers. For example, counts of 2
            // and 4 give true, while 5 and 1 give false.
            bool wasTimeOut = player1TowersDestroyed < 5 && player2TowersDestroyed < 5;
            GameOver.AddWasTimeOut(fbb, wasTimeOut);
            var offset = GameOver.EndGameOver(fbb);
            GameOver.FinishGameOverBuffer(fbb, offset);

            byte[] data = fbb.SizedByteArray();
            if (onSerialisedData  != null) onSerialisedData(EventCode.GameOver, data);
        }

        public void OnDrawnCard(CardData nextCard, Faction faction, int cardLevel)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            // Only the card's Id is sent, together with its level and faction.
            var offset = DrawCard.CreateDrawCard(fbb, nextCard.Id, cardLevel, faction);
            DrawCard.FinishDrawCardBuffer(fbb, offset);
            byte[] data = fbb.SizedByteArray();
            if (onSerialisedData != null) onSerialisedData(EventCode.DrawCard, data);
        }
        
        public void OnCastTargetedSpell(ISpellProjectile spell)
        {
            // The spell projectile is serialised by ZeusMessageSerializer.
            if (onSerialisedData != null) onSerialisedData(EventCode.TargetedSpellCast, ZeusMessageSerializer.GetTargetedSpellCastMessage(spell));
        }

        /// <summary>
        /// Unlike the other methods, this returns the InitGame bytes to the caller instead of
        /// raising onSerialisedData.
        /// </summary>
        public byte[] InitGameMessage(GameData gameSetup, int timeCode)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            // Elapsed seconds are timeCode ticks times the tick length in seconds, and the 1000.0
            // keeps the division in floating point. For example, with a 180-second game, timeCode
            // 605 and a 100 ms tick, 180 - 60.5 = 119.5, which the cast truncates to 119. A
            // timeCode past the game length gives a negative result.
            int remainingTimeSeconds = (Int32)(gameSetup.GameDurationSeconds - (timeCode * (Dravetor.Simulation.Simulation.TimeDeltaMillis / 1000.0)));
            var offset = InitGame.CreateInitGame(fbb, remainingTimeSeconds);
            InitGame.FinishInitGameBuffer(fbb, offset);
            return fbb.SizedByteArray();
        }

        /// <summary>
        /// Packs every recorded move into one CombatantsMoved message. With an empty map, nothing
        /// is sent.
        /// </summary>
        private void SerialiseCombatantsMoved()
        {
            var combatants = combatantMovedMap.Values;
            int count = combatantMovedMap.Values.Count;
            if (count > 0)
            {
                FlatBufferBuilder fbb = new FlatBufferBuilder(1);

                // Each MovedCombatant table must be finished and its offset kept before the vector
                // holding them can be created.
                Offset<MovedCombatant>[] movedCombatants = new Offset<MovedCombatant>[count];
                int i = 0;
                foreach (var combatant in combatants)
                {
                    // The target is looked up by the same id under which the combatant was stored,
                    // so the two maps stay paired.
                    movedCombatants[i] = CreateMovedCombatant(fbb, combatant, combatantTargetMap[combatant.id]);
                    i++;
                }
                // The vector is built after all element tables have ended and before the outer
                // CombatantsMoved table is created.
                var combatantVectorAll = CombatantsMoved.CreateCombatantsVector(fbb, movedCombatants);

                var offset = CombatantsMoved.CreateCombatantsMoved(fbb, combatantVectorAll);
                CombatantsMoved.FinishCombatantsMovedBuffer(fbb, offset);
                
                byte[] data = fbb.SizedByteArray();
                if (onSerialisedData != null) onSerialisedData(EventCode.CombatantsMoved, data);
            }
        }

        /// <summary>
        /// Writes one MovedCombatant table into the caller's builder and returns its offset. It
        /// must not be called while another table is open in that builder.
        /// </summary>
        private Offset<MovedCombatant> CreateMovedCombatant(FlatBufferBuilder bufferBuilder, SimCombatant combatant, GridVector targetPosition = new GridVector())
        {
            MovedCombatant.StartMovedCombatant(bufferBuilder);
            MovedCombatant.AddId(bufferBuilder, combatant.id);
            // The position is read from the combatant when the batch is flushed.
            MovedCombatant.AddPosition(bufferBuilder, MessageConversion.Convert(bufferBuilder, combatant.position));
            // When no target is passed, a default GridVector is written.
            MovedCombatant.AddTargetPosition(bufferBuilder, MessageConversion.Convert(bufferBuilder, targetPosition));
            
            return MovedCombatant.EndMovedCombatant(bufferBuilder);
        }

        /// <summary>
        /// Begins a charge beam from the origin id to the destination id, which is sent as
        /// VictimID.
        /// </summary>
        public void ShowChargeBeamEffect(int originID, int destinationID)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            BeginChargeBeam.StartBeginChargeBeam(fbb);
            BeginChargeBeam.AddId(fbb, originID);
            BeginChargeBeam.AddVictimID(fbb, destinationID);
            var offset = BeginChargeBeam.EndBeginChargeBeam(fbb);
            BeginChargeBeam.FinishBeginChargeBeamBuffer(fbb, offset);
            byte[] data = fbb.SizedByteArray();
            if (onSerialisedData != null) onSerialisedData(EventCode.BeginChargeBeam, data);
        }

        /// <summary>
        /// Works like ShowChargeBeamEffect but uses the drain beam message and event code.
        /// </summary>
        public void ShowDrainBeamEffect(int originID, int destinationID)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            BeginDrainBeam.StartBeginDrainBeam(fbb);
            BeginDrainBeam.AddId(fbb, originID);
            BeginDrainBeam.AddVictimID(fbb, destinationID);
            var offset = BeginDrainBeam.EndBeginDrainBeam(fbb);
            BeginDrainBeam.FinishBeginDrainBeamBuffer(fbb, offset);
            byte[] data = fbb.SizedByteArray();
            if (onSerialisedData != null) onSerialisedData(EventCode.BeginDrainBeam, data);
        }

        /// <summary>
        /// The cast time is written to the Ticks field, alongside the caster id.
        /// </summary>
        public void ShowFreezeCast(int combatantID, int castTime)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            FreezeSpellCast.StartFreezeSpellCast(fbb);
            FreezeSpellCast.AddCaster(fbb, combatantID);
            FreezeSpellCast.AddTicks(fbb, castTime);
            var offset = FreezeSpellCast.EndFreezeSpellCast(fbb);
            FreezeSpellCast.FinishFreezeSpellCastBuffer(fbb, offset);
            byte[] data = fbb.SizedByteArray();
            if (onSerialisedData != null) onSerialisedData(EventCode.FreezeSpellCast, data);
            
        }

        /// <summary>
        /// The stop message carries only the origin id, which receivers match against the beam
        /// begun with the same id.
        /// </summary>
        public void StopChargeBeamEffect(int originID)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            EndChargeBeam.StartEndChargeBeam(fbb);
            EndChargeBeam.AddId(fbb, originID);
            var offset = EndChargeBeam.EndEndChargeBeam(fbb);
            EndChargeBeam.FinishEndChargeBeamBuffer(fbb, offset);
            byte[] data = fbb.SizedByteArray();
            if (onSerialisedData != null) onSerialisedData(EventCode.EndChargeBeam, data);
        }

        /// <summary>
        /// The drain beam counterpart of StopChargeBeamEffect.
        /// </summary>
        public void StopDrainBeamEffect(int originID)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            EndDrainBeam.StartEndDrainBeam(fbb);
            EndDrainBeam.AddId(fbb, originID);
            var offset = EndDrainBeam.EndEndDrainBeam(fbb);
            EndDrainBeam.FinishEndDrainBeamBuffer(fbb, offset);
            byte[] data = fbb.SizedByteArray();
            if (onSerialisedData != null) onSerialisedData(EventCode.EndDrainBeam, data);
        }

        public void OnSpawnedTower(SimTower spawnedTower)
        {
            // Tower spawn data is serialised by ZeusMessageSerializer.
            if (onSerialisedData != null) onSerialisedData(EventCode.SpawnTower, ZeusMessageSerializer.GetSpawnTowerMessage(spawnedTower));
        }

        /// <summary>
        /// Fields are added in a different order from the schema accessors here, which FlatBuffers
        /// tables allow.
        /// </summary>
        public void OnShowCountdownClock(Faction faction, GridVector position, int ticks, int elixerCost)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            ShowCountdownClock.StartShowCountdownClock(fbb);
            ShowCountdownClock.AddTicks(fbb, ticks);
            ShowCountdownClock.AddPosition(fbb, MessageConversion.Convert(fbb, position));
            ShowCountdownClock.AddElixerCost(fbb, elixerCost);
            ShowCountdownClock.AddFaction(fbb, faction);
            var offset = ShowCountdownClock.EndShowCountdownClock(fbb);
            ShowCountdownClock.FinishShowCountdownClockBuffer(fbb, offset);
            byte[] data = fbb.SizedByteArray();
            if (onSerialisedData != null) onSerialisedData(EventCode.ShowCountdownClock, data);
        }

        /// <summary>
        /// Ammo changes produce no message.
        /// </summary>
        public void NotifyAmmoAmountChanged(SimCombatant combatant, int current, int max)
        {
        }

        public void OnSpawnedPlot(SimPlot plot)
        {
            // The plot is logged through its string form before being sent.
            logger.Info("Spawning plot: " + plot);
            if (onSerialisedData != null) onSerialisedData(EventCode.SpawnPlot, ZeusMessageSerializer.GetSpawnPlotMessage(plot));
        }

        public void OnSpawnBaseItem(SimObstacle baseItem)
        {
            // Obstacle spawn data comes from ZeusMessageSerializer.
            if (onSerialisedData != null) onSerialisedData(EventCode.SpawnBaseItem, ZeusMessageSerializer.GetSpawnBaseItemMessage(baseItem));
        }

        public void UpdatePlayerDeck(Faction faction)
        {
            // This only forwards the faction to local subscribers; nothing is serialised.
            onUpdatePlayerDeck(faction);
        }

        /// <summary>
        /// Sends just the tower id to mark that it produced troops.
        /// </summary>
        public void OnTowerSpawnedTroops(int towerId)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            TowerSpawnedTroops.StartTowerSpawnedTroops(fbb);
            TowerSpawnedTroops.AddId(fbb, towerId);
            var offset = TowerSpawnedTroops.EndTowerSpawnedTroops(fbb);
            TowerSpawnedTroops.FinishTowerSpawnedTroopsBuffer(fbb, offset);
            byte[] data = fbb.SizedByteArray();
            if (onSerialisedData != null) onSerialisedData(EventCode.TowerSpawnedTroops, data);
        }

        public void OnShowHeroAnimation(Faction faction, string name)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);
            // The name string is created before the table is started, since strings cannot be
            // built while a table is open.
            var heroName = fbb.CreateString(name);

            PlayHeroAnimation.StartPlayHeroAnimation(fbb);
            PlayHeroAnimation.AddName(fbb, heroName);
            PlayHeroAnimation.AddFaction(fbb, faction);

            var offset = PlayHeroAnimation.EndPlayHeroAnimation(fbb);

            PlayHeroAnimation.FinishPlayHeroAnimationBuffer(fbb, offset);
            byte[] data = fbb.SizedByteArray();
            if (onSerialisedData != null) onSerialisedData(EventCode.ShowHeroAnimation, data);
        }

        /// <summary>
        /// Sends the summon cast's id, owner, duration in ticks and converted position.
        /// </summary>
        public void OnCastSummonSpell(int id, Faction faction, int ticks, GridVector position)
        {
            FlatBufferBuilder fbb = new FlatBufferBuilder(1);

            SummonSpellCast.StartSummonSpellCast(fbb);
            SummonSpellCast.AddId(fbb, id);
            SummonSpellCast.AddFaction(fbb, faction);
            SummonSpellCast.AddTicks(fbb, ticks);
            SummonSpellCast.AddPosition(fbb, MessageConversion.Convert(fbb, position));

            var offset = SummonSpellCast.EndSummonSpellCast(fbb);

            SummonSpellCast.FinishSummonSpellCastBuffer(fbb, offset);
            
            byte[] data = fbb.SizedByteArray();
            if (onSerialisedData != null) onSerialisedData(EventCode.SummonSpellCast, data);
        }

        /// <summary>
        /// The elapsed tick count is serialised by ZeusMessageSerializer and sent immediately, not
        /// batched.
        /// </summary>
        public void UpdateTicksPassed(int ticksElapsed)
        {
            if (onSerialisedData != null) onSerialisedData(EventCode.UpdateTicksPassed, ZeusMessageSerializer.GetUpdateTicksPassedMessage(ticksElapsed));
        }
    }
}
