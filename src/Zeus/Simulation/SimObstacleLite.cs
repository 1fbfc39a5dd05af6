/*
 * Represents a static obstacle on the client so the collision system can treat it as an entity
 * with a position and mass that never moves. Its position is the server grid position given at
 * construction. That position is converted to world space with a flip when the local player is
 * Player2. Update only draws the obstacle's elliptical radius as a debug outline.
 */
using log4net;
using Zeus.Gameplay;
using Zeus.Messaging;
using Zeus.Simulation.Collision;
using Zeus.Simulation.Components.Collision;
using UnityEngine;

namespace Zeus.Simulation
{
    public class SimObstacleLite : ISimCombatant, ICollisionEntity
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SimObstacleLite));

        private readonly ClientState state;
        public Faction faction;
        public GridVector currentServerPos;

        public SimObstacleLite(ClientState state, int id, Faction faction, ObstacleData obstacleData, GridVector position)
        {
            this.state = state;
            Id = id;
            this.currentServerPos = position;
            Data = obstacleData;
            this.faction = faction;

            // The collision component is built from the obstacle data, and Mass is read back from
            // it.
            Collision = new CollisionComponent(this, obstacleData);
        }

        #region Interface Implementations

        //ICollisionEntity (on ISimCombatant)
        public int Id { get; private set; }

        public ObstacleData Data { get; private set; }

        public CollisionComponent Collision { get; private set; }

        public float Mass { get { return Collision.Mass; } }

        public GridVector GetPosition()
        {
            return this.currentServerPos;
        }

        public Vector3 GetWorldPosition()
        {
            // The second argument is true only when the local player is Player2, which selects the
            // flipped grid-to-world conversion.
            return MapHelper.GridToWorldPosition(currentServerPos, this.state.PlayersFaction == Faction.Player2);
        }

        public void Update()
        {
            DrawRadius();
        }

        private void DrawRadius()
        {
            Vector3 center = GetWorldPosition();
            var gridRadius = this.Data.Radius;
            var scaledRadius = new Vector3(gridRadius.x, gridRadius.y, 0);
            // Converts the grid radii to world units so the outline matches the world-space
            // center.
            var radius = MapHelper.GridToWorld(scaledRadius);

            const int pointCount = 101;
            // One hundred steps of this angle add up to about 2π, so the 100 lines drawn by the
            // loop close the ellipse.
            const float angleStep = 0.06283186f;
            float angle = 0f;
            float previousX = radius.x * Mathf.Cos(angle);
            float previousY = radius.y * Mathf.Sin(angle);
            for (int i = 1; i < pointCount; i++)
            {
                angle += angleStep;
                float nextX = radius.x * Mathf.Cos(angle);
                float nextY = radius.y * Mathf.Sin(angle);
                var lineStart = new Vector3(nextX + center.x, nextY + center.y, 0f);
                var lineEnd = new Vector3(previousX + center.x, previousY + center.y, 0f);
                // Debug.DrawLine with no duration lasts one frame, so the outline only stays
                // visible while Update runs every frame.
                Debug.DrawLine(lineStart, lineEnd, Color.red);
                previousX = nextX;
                previousY = nextY;
            }
        }

        //IMovingEntity Collisions
        public void MoveFromExternalSource(GridVector displacement)
        {
            //No-op
        }

        /// <summary>
        /// Obstacles are immovable, so collision push-backs and speed restoration do nothing.
        /// </summary>
        public void ResolveFullSpeedAfterImmovableCollision()
        {
            //No-op
        }

        //ISimCombatant
        public GridVector GetSimPosition()
        {
            return GetPosition();
        }

        public GridVector GetMovementDirection()
        {
            return GridVector.zero;
        }

        #endregion
    }
}
