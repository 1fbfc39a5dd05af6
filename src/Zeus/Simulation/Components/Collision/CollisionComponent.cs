/*
 * Holds a combatant's collision bodies keyed by integer id, each positioned from the parent's
 * simulation position. It exposes the solid-body settings from CombatantData, with neutral
 * defaults when none are configured.
 */
using System.Collections.Generic;
using Zeus.Simulation.Collision;
using static Zeus.Simulation.Collision.CollisionResolver;

namespace Zeus.Simulation.Components.Collision
{
    public class CollisionComponent
    {
        public CollisionComponent(ICollisionEntity parent, CombatantData data)
        {
            // Colliders has to exist before the AddSolidBodyCollider call below adds to it.
            this.Colliders = new Dictionary<int, CollisionBody>();
            this.solidBodyData = data.SolidBodyData;
            this.Parent = parent;

            if (data.SolidBodyData != null && data.SolidBodyData.CollisionLayer != CollisionLayer.None)
            {
                AddSolidBodyCollider(data.Radius, ColliderShapeType.Ellipse);
            }
        }

        private readonly SolidBodyData solidBodyData;
        /// <summary>
        /// Ids are pre-incremented, so the first collider gets 1 and 0 never names a collider.
        /// </summary>
        private int nextColliderId = 0;
        /// <summary>
        /// Zero means no solid body has been added yet.
        /// </summary>
        private int solidBodyId = 0;

        /// <summary>
        /// The collision bodies
        /// </summary>
        public Dictionary<int, CollisionBody> Colliders { get; private set; }

        public ICollisionEntity Parent { get; private set; }

        public bool IsImmovable
        {
            // Without solid-body data the component reports itself as not immovable, with mass 0
            // and the default layer.
            get { return this.solidBodyData == null ? false : this.solidBodyData.IsImmovable; }
        }

        public float Mass
        {
            get { return this.solidBodyData == null ? 0 : this.solidBodyData.Mass; }
        }

        public int SolidBodyId
        {
            get { return solidBodyId; }
        }

        public CollisionLayer CollisionLayer
        {
            get { return this.solidBodyData == null ? default(CollisionLayer) : this.solidBodyData.CollisionLayer; }
        }


        public int AddCollider(GridVector size, ColliderShapeType shape)
        {
            this.nextColliderId++;
            // The centre is a delegate, so the body follows the parent's current position rather
            // than one captured here.
            Colliders.Add(this.nextColliderId, new CollisionBody(shape, size, () => Parent.GetSimPosition()));


            return this.nextColliderId;
        }

        public void DisableCollider(int colliderId)
        {
            // Unknown ids are ignored here and in EnableCollider.
            if (this.Colliders.ContainsKey(colliderId))
                this.Colliders[colliderId].IsEnabled = false;
        }

        public void EnableCollider(int colliderId)
        {
            if (this.Colliders.ContainsKey(colliderId))
                this.Colliders[colliderId].IsEnabled = true;
        }

        public int AddSolidBodyCollider(GridVector size, ColliderShapeType shape)
        {
            // Only the first call creates a body; later calls return the existing id and ignore
            // their size and shape.
            if (this.solidBodyId == 0)
            {
                this.solidBodyId = AddCollider(size, shape);
            }

            return solidBodyId;
        }

        public CollisionBody GetColliderBody(int colliderId)
        {
            if (this.Colliders.ContainsKey(colliderId))
                return this.Colliders[colliderId];

            // Returns null for an unknown id instead of throwing.
            return null;
        }
    }
}
