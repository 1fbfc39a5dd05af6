using UnityEngine;
using Zeus;

namespace Zeus.Simulation
{
    /// <summary>
    /// Simulation combatant interface.
    /// </summary>
    public interface ISimCombatant
    {
        /// <summary>
        /// Returns the grid position for the combatant.
        /// </summary>
        /// <returns>Return the grid position.</returns>
        GridVector GetPosition();

        /// <summary>
        /// Unity world coordinates, as opposed to the grid position from GetPosition.
        /// </summary>
        Vector3 GetWorldPosition();

        int Id { get;  }
    }
}
