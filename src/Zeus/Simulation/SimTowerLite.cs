/*
 * Represents a placed tower in the client-side view of the match. It stores a fixed grid position,
 * the tower's data and level, and its plot and faction. It also joins the collision system through
 * a CollisionComponent built from the tower data. Position queries always return the same grid
 * point. The movement hooks that collision calls do nothing, and the movement direction is always
 * zero. In the editor, Update draws debug ellipses for the tower's body and its targeting ranges.
 */
using Dravetor.Simulation;
using Zeus.Messaging;
using Zeus.Simulation.Collision;
using Zeus.Simulation.Components.Collision;
using Zeus.Simulation.Navigation;
using UnityEngine;
using Zeus.Gameplay;

namespace Zeus.Simulation
{
    public class SimTowerLite : ISimTowerLite, ISimCombatant, ICollisionEntity
    {
        private readonly ClientState state;
        private readonly TowerData towerData;
        private readonly GridVector towerPosition;
        private readonly int level;

        /// <summary>
        /// The CollisionComponent is created last so that the other fields are already set when it
        /// receives this instance.
        /// </summary>
        public SimTowerLite(ClientState state, int towerId, TowerData towerData, int level, GridVector towerPosition, int plotId, Faction faction)
        {
            this.state = state;
            Id = towerId;
            this.towerData = towerData;
            this.level = level;
            this.towerPosition = towerPosition;
            IdOfPlot = plotId;
            this.faction = faction;

            Collision = new CollisionComponent(this, towerData);
        }

        public int Id { get; private set; } // unique identifier for performing lookups
        public int IdOfPlot { get; private set; }
        public Faction faction { get; set; }
        public CollisionComponent Collision { get; private set; }

        public float Mass => Collision.Mass;

        /// <summary>
        /// Converts the fixed grid point to world space. It passes whether the local player is
        /// Player2 so the conversion can use that side's view.
        /// </summary>
        public Vector3 GetWorldPosition()
        {
            return MapHelper.GridToWorldPosition(towerPosition, state.PlayersFaction == Faction.Player2);
        }

        public GridVector GetPosition()
        {
            return towerPosition;
        }

        public void Update()
        {
            if (Application.isEditor)
            {
                DrawCircles();
            }
        }

        /// <summary>
        /// Draws an ellipse in the z = 0 plane as 100 line segments of 2π/100 radians each. Each
        /// segment joins the previous point to the next one, and x and y carry over between
        /// iterations. Dotted mode draws only even-numbered segments, which is 50 of the 100.
        /// </summary>
        private void DrawCircle(Vector3 worldPosition, Vector3 radius, Color color, bool dotted = false)
        {
            float theta = 0f;
            const int Increments = 100;
            var x = radius.x * Mathf.Cos(theta);//calculate the x component
            var y = radius.y * Mathf.Sin(theta);//calculate the y component
            const float inc = 2 * Mathf.PI / Increments;

            for (var i = 1; i < Increments + 1; i++)
            {
                theta += inc;
                var extremeX = radius.x * Mathf.Cos(theta);//calculate the x component
                var extremeY = radius.y * Mathf.Sin(theta);//calculate the y component
                var worldPosPlus = new Vector3(extremeX + worldPosition.x, extremeY + worldPosition.y, 0f);
                var worldPosMinus = new Vector3(x + worldPosition.x, y + worldPosition.y, 0f);

                if (!dotted || i % 2 == 0)
                {
                    Debug.DrawLine(worldPosPlus, worldPosMinus, color);
                }

                x = extremeX;
                y = extremeY;
            }
        }

        /// <summary>
        /// level indexes LevelData directly, so it must be a valid index into that array.
        /// </summary>
        public void DrawCircles()
        {
            var radius = new Vector3(towerData.Radius.x, towerData.Radius.y);
            var worldRadius = MapHelper.GridToWorld(radius);
            DrawCircle(GetWorldPosition(), worldRadius, Color.red);

            var unitX = towerData.Radius.x;
            var unitY = towerData.Radius.y;

            // Towers without targeting data draw only the red body outline.
            if (towerData.LevelData[level].TargetingData != null)
            {
                if (towerData.LevelData[level].TargetingData.MovementFilter != Targeting.TargetingFilterType.None)
                {
                    var awareness = towerData.LevelData[level].TargetingData.AwarenessRange;
                    // Each range is added to the body radius before conversion to world units. For
                    // example, an awareness range of 3 on a body radius of 1 draws a ring with
                    // radius 4.
                    DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(new Vector3(awareness.x + unitX, awareness.y + unitY)), Color.yellow, true);

                    var awarenessSticky = towerData.LevelData[level].TargetingData.AwarenessRangeSticky;
                    DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(new Vector3(awarenessSticky.x + unitX, awarenessSticky.y + unitY)), Color.white, true);
                }
                
                // The combat range ring uses the same red as the body outline but is dotted.
                if (towerData.LevelData[level].TargetingData.RangedFilter != Targeting.TargetingFilterType.None)
                {
                    var ranged = towerData.LevelData[level].TargetingData.CombatRange;
                    DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(new Vector3(ranged.x + unitX, ranged.y + unitY)), Color.red, true);
                }
            }
        }

        public void MoveFromExternalSource(GridVector displacement)
        {
            // Towers don't ever move
        }

        public void ResolveFullSpeedAfterImmovableCollision()
        {
            // Towers don't ever move, do nothing
        }

        public GridVector GetSimPosition() => GetPosition();
        /// <summary>
        /// Towers never move, so they report a zero direction to collision resolution.
        /// </summary>
        public GridVector GetMovementDirection() => GridVector.zero;
    }
}
