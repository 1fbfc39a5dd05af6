/*
 * A troop is a combatant that waits out a spawn delay before its components run; until then, Tick
 * only advances its clock.
 */
namespace Zeus.Simulation
{
    using System.Collections.Generic;
    using Zeus.Messaging;
    using Zeus.Simulation.Navigation;

    public class SimTroop : SimCombatant
    {
        public UnitData unitData { get; set; }
        public ICombat combat;

        public bool IsPlayerCreated
        {
            get;
            internal set;
        }

        private int currentTime;
        int initialTimeDelay;

        public List<int> nearbyPlots = new List<int>();

        public SimTroop(ZeusSimulation simulation, UnitData data, int level, int timeDelay, GridVector initialPosition)
            : base(simulation, data, level)
        {
            this.unitData = data;
            this.initialTimeDelay = timeDelay;
            this.position = initialPosition;

            // Movement is seeded with the spawn point only if this level built a movement
            // component.
            if (Movement != null)
            {
                Movement.InitialPosition = initialPosition;
            }
        }

        public override bool IsStillBeingSpawned
        {
            get
            {
                return this.currentTime < initialTimeDelay;
            }
        }

        /// <summary>
        /// Each tick adds the 66 ms step before testing the delay. Example: timeDelay 200 gives 66,
        /// 132 and 198 on the first three ticks, which are all skipped; the fourth tick reaches 264
        /// and runs base.Tick. A delay of 0 runs from the first tick.
        /// </summary>
        public override void Tick(ZeusGameState state, ICombatEventListener listener)
        {
            this.currentTime += Dravetor.Simulation.Simulation.TimeDeltaMillis;
            if (IsStillBeingSpawned)
            {
                return;
            }

            base.Tick(state, listener);
        }

        public override CombatantData GetCombatantData()
        {
            return this.unitData;
        }
    }
}
