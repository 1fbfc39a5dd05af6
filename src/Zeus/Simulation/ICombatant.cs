using Zeus;

namespace Zeus.Simulation
{
    /// <summary>
    /// Combatant interface
    /// </summary>
    public interface ICombatant
    {
        /// <summary>
        /// Returns the SimCombatant that corresponds to this ICombatant
        /// </summary>
        SimCombatant GetCombatant();
    }
}
