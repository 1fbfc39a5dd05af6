/*
 * Turns simulation objects and game events into FlatBuffers byte arrays, with one static method
 * per message type. Each call uses its own builder and shares no state: strings and child tables
 * are created first, then the message table is opened, its fields are added, and it is closed and
 * marked as the buffer root before the used bytes are copied out. FlatBuffers forbids creating
 * strings or other objects while a table is open, which dictates that order.
 */
using System;
using System.Collections.Generic;
using FlatBuffers;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public static class ZeusMessageSerializer
    {
        public static byte[] GetSpawnPlotMessage(SimPlot plot)
        {
            // A starting capacity of 1 byte is only an initial size; the builder grows its buffer
            // as fields are added.
            FlatBufferBuilder builder = new FlatBufferBuilder(1);
            
            PlotSpawned.StartPlotSpawned(builder);
            PlotSpawned.AddPosition(builder, MessageConversion.Convert(builder, plot.position));
            PlotSpawned.AddPlotId(builder, plot.id);
            // Sends the Id of the plot's obstacle definition, so ObstacleDefinition must be set on
            // the plot.
            PlotSpawned.AddObstacleDataId(builder, plot.ObstacleDefinition.Id);
            
            // Closing the table yields its offset, which Finish needs in order to record the table
            // as the buffer's root.
            var messageOffset = PlotSpawned.EndPlotSpawned(builder);
            PlotSpawned.FinishPlotSpawnedBuffer(builder, messageOffset);

            // Copies out only the bytes written, so the array length equals the message size
            // rather than the builder's capacity.
            return builder.SizedByteArray();
        }

        public static byte[] GetSpawnTowerMessage(SimTower tower)
        {
            FlatBufferBuilder builder = new FlatBufferBuilder(1);
            
            // The skin string must be written before StartTowerSpawned opens the table; only its
            // offset is added inside.
            var skinStr = builder.CreateString(tower.Skin);

            TowerSpawned.StartTowerSpawned(builder);
            TowerSpawned.AddFaction(builder, tower.faction);
            TowerSpawned.AddPosition(builder, MessageConversion.Convert(builder, tower.position));
            TowerSpawned.AddId(builder, tower.id);
            TowerSpawned.AddPlotId(builder, tower.IdOfPlot);
            TowerSpawned.AddDataId(builder, tower.towerData.Id);
            TowerSpawned.AddLevel(builder, tower.level);
            TowerSpawned.AddSkin(builder, skinStr);
            // Hitpoints must be non-null here; the base item and troop messages instead send 0
            // when it is null.
            TowerSpawned.AddHealth(builder, tower.Hitpoints.GetCurrentHealth());

            var messageOffset = TowerSpawned.EndTowerSpawned(builder);
            TowerSpawned.FinishTowerSpawnedBuffer(builder, messageOffset);

            return builder.SizedByteArray();
        }

        public static byte[] GetSpawnBaseItemMessage(SimObstacle baseItem)
        {
            FlatBufferBuilder builder = new FlatBufferBuilder(1);

            BaseItemSpawned.StartBaseItemSpawned(builder);
            BaseItemSpawned.AddId(builder, baseItem.id);
            BaseItemSpawned.AddPosition(builder, MessageConversion.Convert(builder, baseItem.position));
            BaseItemSpawned.AddLevel(builder, baseItem.level);
            BaseItemSpawned.AddDataId(builder, baseItem.ObstacleDefinition.Id);
            // A base item without hitpoints is reported with 0 health.
            BaseItemSpawned.AddHealth(builder, baseItem.Hitpoints == null ? 0 : baseItem.Hitpoints.GetCurrentHealth());

            var messageOffset = BaseItemSpawned.EndBaseItemSpawned(builder);
            BaseItemSpawned.FinishBaseItemSpawnedBuffer(builder, messageOffset);

            return builder.SizedByteArray();
        }

        public static byte[] GetSpawnTroopMessage(SimTroop troop, int sourceId)
        {
            FlatBufferBuilder builder = new FlatBufferBuilder(1);

            // Fields go in a different order than in the other spawn messages; FlatBuffers stores
            // each field by its slot, so the order of the Add calls does not change what a reader
            // sees.
            TroopSpawned.StartTroopSpawned(builder);
            TroopSpawned.AddDataId(builder, troop.unitData.Id);
            TroopSpawned.AddFaction(builder, troop.faction);
            TroopSpawned.AddId(builder, troop.id);
            TroopSpawned.AddPosition(builder, MessageConversion.Convert(builder, troop.position));
            TroopSpawned.AddLevel(builder, troop.level);
            TroopSpawned.AddHealth(builder, troop.Hitpoints == null ? 0 : troop.Hitpoints.GetCurrentHealth());
            // sourceId comes from the caller, not from the troop.
            TroopSpawned.AddSourceId(builder, sourceId);

            var messageOffset = TroopSpawned.EndTroopSpawned(builder);
            TroopSpawned.FinishTroopSpawnedBuffer(builder, messageOffset);

            return builder.SizedByteArray();
        }
        
        public static byte[] GetMissileLaunchedMessage(AMissile missile, SimCombatant combatant)
        {
            FlatBufferBuilder builder = new FlatBufferBuilder(1);

            // A null or empty prefab name yields a default offset, so no string is written and the
            // field stays unset; otherwise the string is created before the table opens.
            var viewPrefabOffset = string.IsNullOrEmpty(missile.Data.ViewPrefab) ? new StringOffset() : builder.CreateString(missile.Data.ViewPrefab);

            MissileLaunched.StartMissileLaunched(builder);
            MissileLaunched.AddViewPrefab(builder, viewPrefabOffset);
            MissileLaunched.AddCombatantId(builder, combatant.id);
            MissileLaunched.AddFaction(builder, missile.Faction);
            MissileLaunched.AddImpactMillis(builder, missile.ImpactMillis());
            // TargetId and the two millisecond values come from the missile, while CombatantId is
            // taken from the separate combatant argument.
            MissileLaunched.AddTargetId(builder, missile.TargetId());
            MissileLaunched.AddLaunchMillis(builder, missile.LaunchMillis());

            var messageOffset = MissileLaunched.EndMissileLaunched(builder);
            MissileLaunched.FinishMissileLaunchedBuffer(builder, messageOffset);

            return builder.SizedByteArray();
        }

        
        public static byte[] GetTargetedSpellCastMessage(ISpellProjectile spell)
        {
            // Converts the remaining ticks to milliseconds; with 12 ticks left and a 50 ms tick it
            // would send 600.
            int timeToImpact = spell.TicksLeft * Dravetor.Simulation.Simulation.TimeDeltaMillis;

            FlatBufferBuilder builder = new FlatBufferBuilder(1);

            TargetedSpellCast.StartTargetedSpellCast(builder);
            TargetedSpellCast.AddId(builder, spell.ID);
            TargetedSpellCast.AddCardId(builder, spell.CardId);
            TargetedSpellCast.AddFaction(builder, spell.Faction);
            TargetedSpellCast.AddOriginPosition(builder, MessageConversion.Convert(builder, spell.OriginPosition));
            TargetedSpellCast.AddTargetPosition(builder, MessageConversion.Convert(builder, spell.TargetPosition));
            TargetedSpellCast.AddEffectRadius(builder, MessageConversion.Convert(builder, spell.EffectArea));
            TargetedSpellCast.AddChargeDuration(builder, spell.ChargeDuration);
            TargetedSpellCast.AddProjectileType(builder, spell.ProjectileType);
            TargetedSpellCast.AddTimeToImpact(builder, timeToImpact);
            
            var messageOffset = TargetedSpellCast.EndTargetedSpellCast(builder);
            TargetedSpellCast.FinishTargetedSpellCastBuffer(builder, messageOffset);

            return builder.SizedByteArray();
        }

        public static byte[] GetUpdateHeroPowerChargeMessage(int spellChargeAccumlated, int maxSpellCharge, Faction faction)
        {
            FlatBufferBuilder builder = new FlatBufferBuilder(1);

            // The generated Create helper opens, fills and closes the table in one call, which
            // works because every field is a scalar.
            var messageOffset = HeroPowerChargeUpdate.CreateHeroPowerChargeUpdate(builder, spellChargeAccumlated,
                maxSpellCharge, faction);
            HeroPowerChargeUpdate.FinishHeroPowerChargeUpdateBuffer(builder, messageOffset);

            return builder.SizedByteArray();
        }

        /// <summary>
        /// Takes plain values rather than a sim object, so only faction, card data id and level are
        /// sent.
        /// </summary>
        public static byte[] GetSpawnHeroPowerMessage(Faction combatantFaction, int targetedSpellCardDataId, int level)
        {
            FlatBufferBuilder builder = new FlatBufferBuilder(1);
            
            HeroPowerSpawned.StartHeroPowerSpawned(builder);
            HeroPowerSpawned.AddFaction(builder, combatantFaction);
            HeroPowerSpawned.AddTargetedSpellCardDataId(builder, targetedSpellCardDataId);
            HeroPowerSpawned.AddLevel(builder, level);
            
            var messageOffset = HeroPowerSpawned.EndHeroPowerSpawned(builder);
            HeroPowerSpawned.FinishHeroPowerSpawnedBuffer(builder, messageOffset);

            return builder.SizedByteArray();
        }

        public static byte[] GetUpdatePlayerScoresMessage(int player1Score, int player2Score)
        {
            FlatBufferBuilder builder = new FlatBufferBuilder(1);

            // Uses the same one-call form; the player 1 and player 2 scores are passed in that
            // order.
            var messageOffset = UpdatePlayerScores.CreateUpdatePlayerScores(builder, player1Score, player2Score);
            UpdatePlayerScores.FinishUpdatePlayerScoresBuffer(builder, messageOffset);

            return builder.SizedByteArray();
        }

        public static byte[] GetUpdateDestroyedTowerMessage(List<SimTower> destroyedTowers)
        {
            FlatBufferBuilder builder = new FlatBufferBuilder(1);

            // Skin strings for all towers are created first, because none may be created while a
            // TowerDestroyed table is open.
            StringOffset[] skinOffsets = new StringOffset[destroyedTowers.Count];
            for (int i = 0; i < destroyedTowers.Count; i++)
            {
                skinOffsets[i] = builder.CreateString(destroyedTowers[i].Skin);
            }

            // Each tower table is opened and closed in turn, and its offset is kept at the same
            // index as its tower.
            var towerOffsets = new Offset<TowerDestroyed>[destroyedTowers.Count];
            for (int i = 0; i < destroyedTowers.Count; i++)
            {
                var tower = destroyedTowers[i];
                TowerDestroyed.StartTowerDestroyed(builder);
                TowerDestroyed.AddFaction(builder, tower.faction);
                TowerDestroyed.AddPosition(builder, MessageConversion.Convert(builder, tower.position));
                TowerDestroyed.AddId(builder, tower.id);
                TowerDestroyed.AddPlotId(builder, tower.IdOfPlot);
                TowerDestroyed.AddDataId(builder, tower.towerData.Id);
                TowerDestroyed.AddLevel(builder, tower.level);
                TowerDestroyed.AddSkin(builder, skinOffsets[i]);
                // As in the spawn message, each destroyed tower's Hitpoints is read without a null
                // check, so it must be set.
                TowerDestroyed.AddHealth(builder, tower.Hitpoints.GetCurrentHealth());
                towerOffsets[i] = TowerDestroyed.EndTowerDestroyed(builder);
            }

            // The table offsets become a vector in list order; an empty list gives an empty
            // vector.
            VectorOffset towersVectorOffset = UpdateDestroyedTowers.CreateTowersVector(builder, towerOffsets);

            // The vector must exist before the outer message table is built around it.
            var messageOffset = UpdateDestroyedTowers.CreateUpdateDestroyedTowers(builder, towersVectorOffset);
            UpdateDestroyedTowers.FinishUpdateDestroyedTowersBuffer(builder, messageOffset);

            return builder.SizedByteArray();
        }

        public static byte[] GetUpdateTicksPassedMessage(int ticksElapsed)
        {
            FlatBufferBuilder builder = new FlatBufferBuilder(1);

            // Carries only the tick count passed in.
            var messageOffset = UpdateTicksPassed.CreateUpdateTicksPassed(builder, ticksElapsed);
            UpdateTicksPassed.FinishUpdateTicksPassedBuffer(builder, messageOffset);

            return builder.SizedByteArray();
        }
    }
}
