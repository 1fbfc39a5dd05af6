/*
 * Simulates a spell that flies from the hero position to a target. On arrival it damages enemies
 * in an impact radius and then spawns one troop of the caster's faction at the target. The flight
 * time in ticks is fixed in the constructor. Tick counts it down and does all the work on the last
 * tick, returning true so the caller can drop the spell.
 */
using System;
using System.Linq;
using Zeus.Gameplay;
using Zeus.Messaging;
using log4net;

namespace Zeus.Simulation
{
    /// <summary>
    /// A spell that acts as a projectile, and lands at its target location. The spell then
    /// occurs an impact with damage effect on the location. The spell also spawns a payload
    /// object, in this case a troop, on the location.
    /// </summary>
    public class PayloadSpell : ISpell, ISpellProjectile
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(PayloadSpell));
        private readonly PayloadSpellData data;
        private readonly int source;

        public PayloadSpell(int id, PayloadSpellData data, Faction faction, GridVector heroPos, GridVector targetPos, int source, int cardId)
        {
            ID = id;
            CardId = cardId;
            this.data = data;
            Faction = faction;
            OriginPosition = heroPos;
            TargetPosition = targetPos;
            ProjectileType = data.ViewPrefab;

            var distance = TargetPosition - OriginPosition;
            // Flight ticks are the distance divided by ProjectileSpeed, truncated, with a floor of
            // one. Example: a distance of 10 at speed 4 gives 2.5, so 2 ticks, and a zero distance
            // still takes 1 tick.
            TicksLeft = TotalTicks = (int)Math.Max(1f, distance.Magnitude() / data.ProjectileSpeed);

            ChargeDuration = data.ChargeDuration;
        }

        public Faction Faction { get; private set; }

        public int ID { get; private set; }
        
        public int CardId { get; private set; }

        public int TotalTicks { get; private set; }

        public int TicksLeft { get; private set; }

        public GridVector TargetPosition { get; private set; }

        public float ChargeDuration { get; private set; }

        public GridVector OriginPosition { get; private set; }

        public GridVector EffectArea { get { return data.InititalImpactRadius; } }

        /// <summary>
        /// Exposes the id of the troop this spell will spawn, read straight from the spell data.
        /// </summary>
        public int RequiresTroopID { get { return data.TroopId; } }

        public SpellProjectileType ProjectileType { get; private set; }       

        public bool Tick(ZeusSimulation simulation, ICombatEventListener listener)
        {
            var state = simulation.GetZeusState();

            TicksLeft--;
            if (TicksLeft <= 0)
            {
                // Damage is resolved before the troop spawns, and both happen in the same tick.
                ResolveSpellDamage(state, listener);

                SpawnDependantUnit(simulation, listener);

                //Always true, since it is one-tick.
                return true;
            }
            return false;
        }

        private void ResolveSpellDamage(ZeusGameState state, ICombatEventListener listener)
        {
            // Only the caster's enemy faction is hit, filtered by the spell's tag whitelist and
            // blacklist and by having hitpoints.
            var victims = state.GetObjectsInRange(
                TargetPosition,
                EnumExtensions.Enemy(Faction),
                data.InititalImpactRadius,
                (SimCombatant x) => x.GetCombatantData().Tags.Match(data.Whitelist, data.Blacklist) && x.Hitpoints != null);

            foreach (var victim in victims)
            {
                victim.Hitpoints.TakeDamage(state, listener, data.InitialImpactDamage);
            }

            if (listener != null)
            {
                listener.OnTargetedSpellApplied(ID);
            }
        }


        private void SpawnDependantUnit(ZeusSimulation simulation, ICombatEventListener listener)
        {
            // This local shadows the spell-data field, so the spell's own settings are read
            // through this.data below.
            var data = simulation.GetDatabaseEntry<UnitData>(this.data.TroopId);

            // SpawnTroops receives one less than TroopLevel, so TroopLevel 3 spawns at level 2.
            // Exactly one unit is spawned at the target position.
            var level = this.data.TroopLevel - 1;
            simulation.SpawnTroops(Faction, level, data, 1, TargetPosition, 0, 0, true);
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
