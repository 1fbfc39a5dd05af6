namespace Zeus.Simulation
{
    /// <summary>
    /// Counts down a unit's lifetime; once it has run out the counter is done and the unit is
    /// removed as dead.
    /// </summary>
    public class DeathCounter : ICounter
    {
        private int millisLeft;

        public DeathCounter(SimCombatant combatant, DeathCounterData data)
        {
            this.millisLeft = data.LifeTime;
        }

        public bool IsDone { get; set; }

        public void Tick(ZeusGameState state, ICombatEventListener listener)
        {
            millisLeft -= Dravetor.Simulation.Simulation.TimeDeltaMillis;
            if (millisLeft <= 0)
            {
                IsDone = true;
            }
        }
    }
}
