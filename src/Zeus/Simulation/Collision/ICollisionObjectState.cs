using System.Collections.Generic;
using UnityEngine;
using Zeus;

namespace Zeus.Simulation.Collision
{
    /// <summary>
    /// Interface to state needed to handle collisions
    /// </summary>
    public interface ICollisionObjectState
    {
        /// <summary>
        /// Kept apart from the immovable list, so only these entities are given displacement.
        /// </summary>
        List<ICollisionEntity> MovableCollisionCombatants { get; }
        List<ICollisionEntity> ImmovableCollisionCombatants { get; }
    }
}
