/*
 * Models a lingering damage area. After SummonLength ticks it shows a ground effect once, then
 * damages enemy combatants inside RangeEllipse every EffectFrequency ticks until EffectLength runs
 * out. It uses the same two-phase timing as the heal spell, but it targets the enemy faction and
 * sends no per-pulse notification.
 */
using log4net;
using Zeus.Gameplay;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public class PoisonAreaSpell : ISpell
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(PoisonAreaSpell));
        private readonly PoisonAreaSpellData data;

        /// <summary>
        /// Guards the one-time ShowGroundEffect call made when the summon countdown first reaches
        /// zero. That same tick also runs the first effect tick.
        /// </summary>
        bool summonFinished;

        public PoisonAreaSpell(int id, PoisonAreaSpellData data, Faction faction, GridVector targetPos, int source, int cardId)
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

        /// <summary>
        /// Tick the spell. The return value indicates whether the spell has ended.
        /// </summary>
        public bool Tick(ZeusSimulation simulation, ICombatEventListener listener)
        {
            SummonTicksLeft--;
            if (SummonTicksLeft <= 0)
            {
                if (!summonFinished)
                {
                    summonFinished = true;
                    // Needs a non-null listener here, since it is called without a check.
                    listener.ShowGroundEffect(ID, CardId, Faction, TargetPosition, data.RangeEllipse, data.EffectVisual, data.EffectLength);
                }
                return TickEffect(simulation, listener);
            }            

            return false;
        }

        bool TickEffect(ZeusSimulation simulation, ICombatEventListener listener)
        {
            // A frequency of zero is treated as one. Example: with EffectLength 4 and frequency 2,
            // damage lands when EffectTicksLeft is 4 and 2, and Tick returns true on the fourth
            // effect tick.
            var effectFrequency = data.EffectFrequency == 0 ? 1 : data.EffectFrequency;
            if (EffectTicksLeft % effectFrequency == 0)
            {
                ResolveSpellDamage(simulation.GetZeusState(), listener);
            }

            EffectTicksLeft--;


            return EffectTicksLeft <= 0;
        }

        private void ResolveSpellDamage(ZeusGameState state, ICombatEventListener listener)
        {
            // Victims are enemies of the caster that pass the tag whitelist and blacklist and have
            // hitpoints. Each one takes the full EffectDamage on every pulse.
            var victims = state.GetObjectsInRange(
                TargetPosition,
                EnumExtensions.Enemy(Faction),
                data.RangeEllipse,
                (SimCombatant x) => x.GetCombatantData().Tags.Match(data.Whitelist, data.Blacklist) && x.Hitpoints != null);

            foreach (var victim in victims)
            {
                victim.Hitpoints.TakeDamage(state, listener, data.EffectDamage);
            }
        }

        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
