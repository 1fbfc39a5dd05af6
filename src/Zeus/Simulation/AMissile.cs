/*
 * Abstract base for missiles. Each instance gets a sequential Id and a fixed Faction when it is
 * constructed, and subclasses supply the per-tick behaviour, the target's id, and the launch and
 * impact times.
 */
using Zeus.Messaging;
using Zeus.Simulation.Components.Collision;

namespace Zeus.Simulation
{
    public abstract class AMissile
    {
        private static int idGen;

        public abstract bool Tick(ZeusGameState state, ICombatEventListener combatEventListener);
        
        public abstract int TargetId();

        public int Id { get; private set; }

        public Faction Faction { get; private set; }

        public bool HasArrived { get; set; }

        public MissileData Data { get; set; }

        public SimCombatant Firer { get; set; }

        public abstract float ImpactMillis();

        public abstract float LaunchMillis();

        protected AMissile(Faction faction)
        {
            // Post-increments a static counter that every subclass shares, so the first missile
            // gets Id 0 and each later one gets the next integer.
            Id = idGen++;
            Faction = faction;
        }
    }
}
