namespace Zeus.Simulation
{
    /// <summary>
    /// A timed or passive bonus on a unit's speed and damage.
    /// </summary>
    public interface IBonus
    {
        void Tick(ZeusGameState state, ICombatEventListener listener);
        void DisableBonus(ICombatEventListener listener);
        void StopForTicks(int ticks);
    }
}
