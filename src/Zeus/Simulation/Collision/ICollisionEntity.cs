using UnityEngine;
using Zeus;
using Zeus.Simulation.Components.Collision;

namespace Zeus.Simulation.Collision
{
    /// <summary>
    /// A simple interface into combatants which have collision.
    /// </summary>
    public interface ICollisionEntity
    {
        /// <summary>
        /// Movable and immovable entities are kept in separate lists in ICollisionObjectState.
        /// </summary>
        CollisionComponent Collision { get; }
        void MoveFromExternalSource(GridVector displacement);
        void ResolveFullSpeedAfterImmovableCollision();
        GridVector GetSimPosition();
        GridVector GetMovementDirection();
        /// <summary>
        /// A float, so mass can take fractional values.
        /// </summary>
        float Mass { get; }
    }
}
