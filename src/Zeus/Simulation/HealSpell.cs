/*
 * Models a ground-targeted heal that waits SummonLength ticks, shows a ground effect once, and
 * then heals combatants of the caster's faction in an ellipse around the target every
 * EffectFrequency ticks until EffectLength runs out. Tick returns true when the spell has
 * finished. The two phases share one tick: the tick that ends the summon also runs the first
 * effect tick.
 */
using System.Linq;
using log4net;
using Zeus.Gameplay;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public class HealSpell : ISpell
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(HealSpell));
        private readonly HealSpellData data;

        /// <summary>
        /// Makes ShowGroundEffect fire only on the first tick after the summon countdown reaches
        /// zero.
        /// </summary>
        bool summonFinished;

        public HealSpell(int id, HealSpellData data, Faction faction, GridVector targetPos, int source, int cardId)
        {
            ID = id;
            CardId = cardId;
            this.data = data;
            Faction = faction;
            TargetPosition = targetPos;
            SummonTicksLeft = data.SummonLength;
            EffectTicksLeft = data.EffectLength;
        }

        public Faction Faction { get; private set; }

        public int ID { get; private set; }
        
        public int CardId { get; private set; }

        public int TotalTicks { get; private set; }

        public int SummonTicksLeft { get; private set; }

        public int EffectTicksLeft { get; private set; }

        public GridVector TargetPosition { get; private set; }

        public GridVector EffectArea { get { return data.RangeEllipse; } }

        public bool Tick(ZeusSimulation simulation, ICombatEventListener listener)
        {
            var state = simulation.GetZeusState();

            SummonTicksLeft--;
            if (SummonTicksLeft <= 0)
            {
                if (!summonFinished)
                {
                    summonFinished = true;
                    // Needs a non-null listener once the summon phase ends, since it is called
                    // here without a check.
                    listener.ShowGroundEffect(ID, CardId, Faction, TargetPosition, data.RangeEllipse, data.EffectVisual, data.EffectLength);
                }
                return TickEffect(simulation, listener);
            }            

            return false;
        }

        bool TickEffect(ZeusSimulation simulation, ICombatEventListener listener)
        {
            // A frequency of zero is treated as one, which heals every tick and avoids a modulo by
            // zero. Example: with EffectLength 10 and EffectFrequency 3, heals happen when
            // EffectTicksLeft is 9, 6 and 3, and the spell ends after the tick that starts at 1.
            var effectFrequency = data.EffectFrequency == 0 ? 1 : data.EffectFrequency;
            if (EffectTicksLeft % effectFrequency == 0)
            {
                ApplyHeal(simulation.GetZeusState(), listener);
            }

            EffectTicksLeft--;


            return EffectTicksLeft <= 0;
        }

        private void ApplyHeal(ZeusGameState state, ICombatEventListener listener)
        {
            // Selects own-faction combatants inside RangeEllipse whose tags pass the whitelist and
            // blacklist. Combatants without a Hitpoints object are skipped, so Heal below is never
            // called on null.
            var healedCombatants = state.GetObjectsInRange(
                        TargetPosition,
                        Faction,
                        data.RangeEllipse,
                        (SimCombatant x) => x.GetCombatantData().Tags.Match(data.Whitelist, data.Blacklist) && x.Hitpoints != null);

            foreach (var combatant in healedCombatants)
            {
                combatant.Hitpoints.Heal(state, listener, data.HitpointsAdditive, data.HitpointsPercent);
            }

            if(listener != null)
            {
                // The id array is reported even when it is empty, and OnTargetedSpellApplied
                // follows every heal pulse.
                var healedCombatantIDs = healedCombatants.Select(x => x.id).ToArray();
                listener.ShowHealSpell(healedCombatantIDs, TargetPosition, data.RangeEllipse);
                listener.OnTargetedSpellApplied(ID);
            }            
        }
    }
}
