/*
 * Simulates a projectile spell that travels from a fixed origin to a fixed target point. On the
 * tick it arrives, it damages every enemy inside RangeEllipse that passes the spell's tag filter.
 * Tick counts down the travel ticks and returns true on arrival. Clone copies the spell along with
 * its progress, and Equals compares two spells by identity and geometry.
 */
using System;
using log4net;
using Zeus.Gameplay;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    /// <summary>
    /// A projectile spell, with a specific target location that is calculated at
    /// the originally. The inflictor does not need forced to stay at the location,
    /// so we forget the target unit.
    /// </summary>
    public class TargetedProjectileSpell : ISpell, ICloneable, ISpellProjectile
    {
        int totalTicks;
        int ticksLeft;
        /// <summary>
        /// Kept so that Clone and Equals can carry and compare it.
        /// </summary>
        int sourceId;

        public readonly TargetedProjectileSpellData SpellData;

        public TargetedProjectileSpell(int id, TargetedProjectileSpellData data, Faction faction, GridVector from, GridVector to, int source, int cardId)
        {
            ID = id;
            CardId = cardId;
            this.SpellData = data;
            ProjectileType = data.ProjectileType;
            Faction = faction;
            OriginPosition = from;
            TargetPosition = to;
            sourceId = source;

            var distance = TargetPosition - OriginPosition;
            // Travel ticks are the distance divided by ProjectileSpeed, truncated, with a minimum
            // of one. Example: a distance of 7 at speed 2 gives 3.5, so 3 ticks.
            ticksLeft = totalTicks = (int)Math.Max(1f, distance.Magnitude() / this.SpellData.ProjectileSpeed);

            // Unlike the payload spell, this projectile has no charge-up.
            ChargeDuration = 0f;
        }

        public int ID
        {
            get;
            private set;
        }
        
        public int CardId
        {
            get;
            private set;
        }

        public Faction Faction
        {
            get;
            private set;
        }

        public GridVector TargetPosition { get; private set; }
   
        public GridVector OriginPosition { get; private set; }

        public float ChargeDuration { get; private set; }

        public GridVector EffectArea { get { return SpellData.RangeEllipse; } }

        public SpellProjectileType ProjectileType { get; private set; }

        public int TotalTicks { get { return totalTicks; } }

        public int TicksLeft { get { return ticksLeft; } }

        public object Clone()
        {
            // The constructor recomputes the tick counts from the positions, so the current
            // counters are copied over afterwards to keep mid-flight progress.
            return new TargetedProjectileSpell(ID, SpellData, Faction, OriginPosition, TargetPosition, sourceId, CardId) { ticksLeft = this.ticksLeft,
                totalTicks = this.totalTicks
            };
        }

        public bool Equals(ISpell other)
        {
            TargetedProjectileSpell o = other as TargetedProjectileSpell;

            // Tick counters and CardId are not compared, so a clone at a different progress still
            // counts as equal.
            return o != null
                && ID == o.ID
                && this.SpellData == o.SpellData
                && Faction == o.Faction
                && OriginPosition.Equals(o.OriginPosition)
                && TargetPosition.Equals(o.TargetPosition)
                && sourceId == o.sourceId;
        }
        /// <summary>
        /// Returns the same ellipse as EffectArea.
        /// </summary>
        public GridVector GetEffectArea()
        {
            return SpellData.RangeEllipse;
        }

        public bool Tick(ZeusSimulation simulation, ICombatEventListener listener)
        {
            var state = simulation.GetZeusState();

            ticksLeft--;
            // Damage lands only on the arrival tick, and nothing is applied while the projectile
            // is in flight.
            if (ticksLeft <= 0)
            {
                ResolveSpellDamage(state, listener);
                return true;
            }
            return false;
        }

        private void ResolveSpellDamage(ZeusGameState state, ICombatEventListener listener)
        {
            var victims = state.GetObjectsInRange(
                TargetPosition,
                EnumExtensions.Enemy(Faction),
                SpellData.RangeEllipse,
                (SimCombatant x) => x.GetCombatantData().Tags.Match(SpellData.Whitelist, SpellData.Blacklist) && x.Hitpoints != null);

            foreach(var victim in victims)
            {
                victim.Hitpoints.TakeDamage(state, listener, SpellData.Damage);
            }

            // The notification is skipped when no listener is passed, but damage has already been
            // applied.
            if(listener != null)
            {
                listener.OnTargetedSpellApplied(ID);
            }
            
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
