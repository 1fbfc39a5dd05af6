using UnityEngine;
using Zeus;

namespace Zeus.Simulation
{
    /// <summary>
    /// Keeps two separate targets: one the combatant walks toward and one it shoots at.
    /// </summary>
    public interface ITargeting
    {
        int NavigationTargetID { get; }
        int RangedCombatTargetID { get; }

        /// <summary>
        /// Resolves the target id against the given state, so the result depends on that state.
        /// </summary>
        SimCombatant GetNavigationTarget(ZeusGameState state);
        SimCombatant GetRangedCombatTarget(ZeusGameState state);

        /// <summary>
        /// On tick method.
        /// </summary>
        /// <param name="state">The game state.</param>
        /// <param name="listener">The listener.</param>
        void Tick(ZeusGameState state, ICombatEventListener listener);
    }
}
