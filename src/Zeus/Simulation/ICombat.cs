namespace Zeus.Simulation
{
    /// <summary>
    /// A unit's attack, run once a tick. Its damage bonus is in percent, and a freeze holds it off
    /// for a number of ticks.
    /// </summary>
    public interface ICombat
    {
        void Tick(ZeusGameState state, ICombatEventListener listener);
        BonusValue DamageBonus { get; }
        void StopForTicks(int ticks);
    }
}
