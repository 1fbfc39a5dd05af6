using Zeus;

namespace Zeus.Simulation
{
    /// <summary>
    /// Interface for the actions of a combatant on death.
    /// </summary>
    public interface IDeathAction
    {
        /// <summary>
        /// Perform the death action on the given state of the simulation.
        /// </summary>
        void Perform(ICombatEventListener listener, ZeusGameState state);
    }
}
