/*
 * Predicts a troop's movement on the client between authoritative server position updates.
 * UpdateCurrentPosition snaps the predicted position cachePos to the server position and restarts
 * the prediction clock. Each Update then converts the server time elapsed since that clock into
 * whole simulation ticks. It uses those ticks to advance cachePos, either through a faction's
 * navigation vector field or straight toward the current target. Collision calls
 * MoveFromExternalSource and ResolveFullSpeedAfterImmovableCollision, which adjust cachePos again
 * in the same frame. Facing is kept in cacheDirection, which is smoothed from frame-to-frame
 * changes in position.
 */
using System;
using log4net;
using Dravetor.Simulation;
using Zeus.Messaging;
using Zeus.Simulation.Collision;
using Zeus.Simulation.Components.Collision;
using Zeus.Simulation.Navigation;
using UnityEngine;
using Zeus.Gameplay;

namespace Zeus.Simulation
{
    public class SimTroopLite : ISimCombatant, ICollisionEntity
    {
        private DateTime lastServerUpdate;
        /// <summary>
        /// Server time up to which prediction has already been applied. Each movement step counts
        /// its ticks from this time.
        /// </summary>
        private DateTime cacheUpdate;
        /// <summary>
        /// Predicted grid position. Movement, collision and every position getter except
        /// GetServerPosition read or write it.
        /// </summary>
        private GridVector cachePos;
        /// <summary>
        /// Facing used for GetTargetPosition and the debug arrow. It is updated in
        /// RecordLastPosition.
        /// </summary>
        private GridVector cacheDirection;
        private readonly ClientState state;
        private int targetId;
        /// <summary>
        /// Seconds since creation, summed from frame deltas. IsStillBeingSpawned compares it with
        /// the spawn delay.
        /// </summary>
        private float timePassed;

        // Colliding encompasses both the collision solver as well as movement resolution (showing no change in position or marching through walls)
        private GridVector positionAtStartOfTick; // The position of the troop at the beginning of the tick
        private static readonly ILog logger = LogManager.GetLogger(typeof(SimTroopLite));

        public SimTroopLite(ClientState state, int id, UnitData data, int level, GridVector currentPos, Faction faction)
        {
            this.state = state;
            Id = id;
            unitData = data;
            this.level = level;
            lastServerPos = currentPos;
            cachePos = currentPos;
            this.faction = faction;
            // cachePos, faction, unitData and level must all be set before CalcInitialDirection
            // runs, because that method reads them to sample the nav map.
            lastServerUpdate = state.GetServerNow();
            cacheUpdate = lastServerUpdate;
            cacheDirection = CalcInitialDirection().Normalised();
            this.positionAtStartOfTick = currentPos;
            Collision = new CollisionComponent(this, data);
            SpeedBonus = 0f;
            DamageModifierBonus = 1f;
            // Setting previousPosition to the spawn point makes the first RecordLastPosition see
            // no movement.
            previousPosition = cachePos;
        }

        public int Id { get; private set; } // unique identifier for performing lookups
        public UnitData unitData { get; private set; }

        public int level { get; private set; }

        public Faction faction { get; private set; }

        public GridVector lastServerPos { get; private set; }

        public int Frozen { get; private set; }
        public bool IsAttacking { get; set; }
        public bool DidAttackLastTick { get; set; }
        public int MissilesFired { get; set; }
        public float SpeedBonus { get; set; }
        public float DamageModifierBonus { get; set; }
        public CollisionComponent Collision { get; private set; }

        /// <summary>
        /// Mass is doubled while the troop is still spawning.
        /// </summary>
        public float Mass => Collision.Mass * (IsStillBeingSpawned ? 2 : 1);

        public bool HasCustomIntroAnimation => !string.IsNullOrEmpty(unitData.IntroAnimation);

        /// <summary>
        /// Replaces any predicted drift with the server position and restarts prediction from the
        /// current server time.
        /// </summary>
        public void UpdateCurrentPosition(GridVector newPos)
        {
            lastServerPos = newPos;
            lastServerUpdate = state.GetServerNow();
            cacheUpdate = lastServerUpdate;
            cachePos = lastServerPos;
        }

        /// <summary>
        /// When the target exists, draws a yellow debug line for half a second from the server
        /// position to the target.
        /// </summary>
        public void UpdateTargetId(int targetId)
        {
            this.targetId = targetId;
            if (targetId != 0)
            {
                var target = state.GetCombatant(targetId);
                if (target != null)
                {
                    var posA = MapHelper.GridToWorldPosition(lastServerPos, Faction.Player2 == state.PlayersFaction);
                    var posB = MapHelper.GridToWorldPosition(target.GetPosition(), Faction.Player2 == state.PlayersFaction);
                    Debug.DrawLine(posA, posB, Color.yellow, 0.5f);
                }
            }
        }

        public Vector3 GetWorldPosition()
        {
            return MapHelper.GridToWorldPosition(cachePos, Faction.Player2 == state.PlayersFaction);
        }

        public Vector3 GetServerPosition()
        {
            return MapHelper.GridToWorldPosition(lastServerPos, Faction.Player2 == state.PlayersFaction);
        }

        public GridVector GetPosition()
        {
            return cachePos;
        }

        public Vector3 GetTargetPosition()
        {
            // Gives a point one cacheDirection step ahead. That step is unit length after
            // smoothing, but it is the raw offset toward the target in target mode.
            var targetPos = cachePos + cacheDirection; // normalized
            return MapHelper.GridToWorldPosition(targetPos, state.PlayersFaction == Faction.Player2);
        }
        
        public bool IsStillBeingSpawned
        {
            get
            {
                // InitialTimeDelay is in milliseconds, and timePassed is in seconds.
                float timeDelayInSeconds = unitData.InitialTimeDelay / 1000f;
                if (this.timePassed < timeDelayInSeconds)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The last per-tick displacement from vector-field movement. Target-mode movement sets it
        /// to zero, and collision reads it through GetMovementDirection.
        /// </summary>
        private GridVector lastUsedMovementDirection;
        private GridVector previousPosition;
        /// <summary>
        /// Stored but only written here. The nav map is looked up again on each Update.
        /// </summary>
        private NavigationMap mostRecentlyUsedNavMap;
        /// <summary>
        /// Reset on each Update after RecordLastPosition has read it, so RecordLastPosition sees
        /// the branch chosen on the previous frame.
        /// </summary>
        private bool updatingToTarget;

        /// <summary>
        /// Order matters here. Facing is updated from the last frame's movement, then the
        /// start-of-tick position is saved for collision correction, then the new movement runs.
        /// </summary>
        public void Update()
        {
            // The most recently recorded change in position. The direction troop is walking
            RecordLastPosition();

            positionAtStartOfTick = cachePos;

            timePassed += Time.deltaTime;
            updatingToTarget = false;
            // While the troop is still being spawned it doesn't move
            if (!IsStillBeingSpawned)
            {
                // Moving cacheUpdate to now makes the movement step below compute 0 ticks and
                // return, so an attacking troop does not advance locally.
                if (IsAttacking)
                {
                    // If a unit is attacking, the time delta should be reset.
                    // That will make disappear hit sparks popping up randomly.
                    // This has effect only to local simulaiton, not the network simulation.
                    // Local simulaiton moves troop to the target position, but never attacks with out of sync networking.
                    cacheUpdate = state.GetServerNow();
                }

                // Without a target, use vector fields
                if (targetId == 0)
                {
                    // With no target, the troop follows its own faction's field.
                    mostRecentlyUsedNavMap = state.GetNavMap(faction, IsFlyer());
                    UpdateMovementThroughVectorField(mostRecentlyUsedNavMap);
                }
                else
                {
                    var target = state.GetCombatant(targetId);
                    // When the target exists, the enemy faction's nav map is used instead of the
                    // troop's own.
                    var navFaction = target == null ? faction : faction.Enemy();

                    if (target == null)
                    {
                        // Use the stale vector fields when to target.
                        // The stale vector field will move the combatant out of range of the target for the next tick and cancel the attack
                        mostRecentlyUsedNavMap = state.GetNavMap(navFaction, IsFlyer());
                        UpdateMovementThroughVectorField(mostRecentlyUsedNavMap);
                    }
                    else if (!IsFlyer() && ZeusSimulation.NavMapReversalAllowed(ZeusSimulation.GetZone(cachePos), ZeusSimulation.GetZone(target.GetPosition()),
                        faction))
                    {
                        // Ground troops whose zone and target's zone allow reversal follow the
                        // enemy field rather than walking straight at the target.
                        mostRecentlyUsedNavMap = state.GetNavMap(navFaction, IsFlyer());
                        UpdateMovementThroughVectorField(mostRecentlyUsedNavMap);
                    }
                    else
                    {
                        // Flyers, and ground troops for which reversal is not allowed, move
                        // directly toward the target's position.
                        updatingToTarget = true;
                        UpdateToTarget();
                    }
                }
            }

            if (Application.isEditor)
            {
                DrawCircles();
            }
        }

        /// <summary>
        /// Facing is left unchanged while the troop is spawning or frozen, and when the offset is
        /// 0.002 or smaller.
        /// </summary>
        private void RecordLastPosition()
        {
            if (!IsStillBeingSpawned && Frozen <= 0)
            {
                var offset = GridVector.zero;

                // In target mode the offset points from the previous position to the target, not
                // along the troop's actual step.
                if (updatingToTarget)
                {
                    if (targetId != 0 && state.GetCombatant(targetId) != null)
                    {
                        offset = state.GetCombatant(targetId).GetPosition() - previousPosition;  // targeting
                    }
                    else
                    {
                        offset = cachePos - previousPosition;
                    }
                }
                else
                {
                    offset = cachePos - previousPosition;
                }

                var magnitude = offset.Magnitude();
                if (magnitude > 0.002)
                {
                    if (updatingToTarget)
                    {
                        // Target mode uses the raw offset without smoothing or normalising it.
                        cacheDirection = offset;
                    }
                    else
                    {
                        offset /= magnitude;
                        // Exponential smoothing that gives 1/20 weight to the new unit step. With
                        // facing (1, 0) and a step toward (0, 1), the sum is (0.95, 0.05), which
                        // normalises to about (0.9986, 0.0526).
                        cacheDirection = ((19 * cacheDirection + offset) / 20).Normalised();
                    }

                }
            }

            // Runs on every call, including spawning and frozen frames, so the next offset
            // measures only one frame of movement.
            previousPosition = cachePos;
        }

        private void UpdateToTarget()
        {
            DateTime now = state.GetServerNow();
            var delta = now.Subtract(cacheUpdate);
            // The cast applies before the integer division. If TimeDeltaMillis were 50, then 130
            // ms gives 2 ticks.
            int ticks = (int)delta.TotalMilliseconds / Dravetor.Simulation.Simulation.TimeDeltaMillis;
            // Limits catch-up to 10 ticks after a long gap.
            ticks = Mathf.Clamp(ticks, 0, 10);

            if (ticks <= 0)
            {
                return;
            }

            // Moving cacheUpdate to now drops the leftover time. In the 130 ms example, the extra
            // 30 ms is not carried to the next frame.
            cacheUpdate = now;

            for (int i = 0; i < ticks; ++i)
            {
                // Troops that are frozen do not move
                if (Frozen > 0)
                {
                    Frozen--;
                    continue;
                }

                // cacheUpdate has already moved forward, so any ticks left after a break are lost
                // rather than deferred.
                var target = state.GetCombatant(targetId);
                if (target == null)
                {
                    // Current target doesn't exist anymore. This really should be impossible, but let's
                    // guard against it to prevent a null reference, and just don't move this tick.
                    break;
                }

                cachePos = NavMapMovement.TickTowardsTarget(target.GetPosition(), cachePos, GetSpeed());
                // Zeroing this makes GetMovementDirection report no direction while the troop is
                // chasing a target.
                lastUsedMovementDirection = GridVector.zero;
            }
        }

        /// <summary>
        /// Same ellipse drawing as the tower's: 100 segments, with only even-numbered segments
        /// drawn in dotted mode.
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

        public void DrawCircles()
        {
            var radius = new Vector3(unitData.Radius.x, unitData.Radius.y);
            var worldRadius = MapHelper.GridToWorld(radius);
            DrawCircle(GetWorldPosition(), worldRadius, Color.red);

            // Normalising the facing vector means the white arrow is always 5 world units long,
            // whatever length cacheDirection has.
            var pos = GetWorldPosition() + (GetTargetPosition() - GetWorldPosition()).normalized * 5f;
            Debug.DrawLine(GetWorldPosition(), pos, Color.white);

            var unitX = unitData.Radius.x;
            var unitY = unitData.Radius.y;

            // level must be a valid index into LevelData.
            var targeting = unitData.LevelData[level].TargetingData;
            if (targeting != null)
            {
                if (unitData.LevelData[level].TargetingData.MovementFilter != Targeting.TargetingFilterType.None)
                {
                    var awareness = unitData.LevelData[level].TargetingData.AwarenessRange;
                    DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(new Vector3(awareness.x + unitX, awareness.y + unitY)), Color.yellow, true);

                    var awarenessSticky = unitData.LevelData[level].TargetingData.AwarenessRangeSticky;
                    DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(new Vector3(awarenessSticky.x + unitX, awarenessSticky.y + unitY)), Color.white, true);
                }
                
                if (unitData.LevelData[level].TargetingData.RangedFilter != Targeting.TargetingFilterType.None)
                {
                    var ranged = unitData.LevelData[level].TargetingData.CombatRange;
                    // Each range is added to the body radius. A combat range of 2 on a body radius
                    // of 1 draws a dotted red ring with radius 3.
                    DrawCircle(GetWorldPosition(), MapHelper.GridToWorld(new Vector3(ranged.x + unitX, ranged.y + unitY)), Color.red, true);
                }
            }
        }


        /// <summary>
        /// Base speed for the level plus the additive SpeedBonus. SpeedBonus starts at 0.
        /// </summary>
        public float GetSpeed()
        {
            return unitData[level].NavMapMovementData.Speed + SpeedBonus;
        }

        public bool IsFlyer()
        {
            return unitData[level].NavMapMovementData.IsFlyer;
        }

        /// <summary>
        /// Overwrites any remaining freeze. Each movement tick that runs uses up one frozen tick
        /// instead of moving.
        /// </summary>
        public void Freeze(int freezeForTicks)
        {
            Frozen = freezeForTicks;
        }

        private GridVector CalcInitialDirection()
        {
            NavigationMap navMap = state.GetNavMap(faction, IsFlyer());
            // A zero vector from the field at the spawn point falls back to
            // NavMapMovement.FallbackDirection, so the initial facing is never zero before
            // Normalised runs.
            GridVector direction = navMap.CalculateVector(cachePos);

            if (direction == GridVector.zero)
            {
                direction = NavMapMovement.FallbackDirection;
            }

            return direction;
        }

        /// <summary>
        /// Uses the same tick count, clamp and dropped remainder as UpdateToTarget, but steps
        /// through the vector field.
        /// </summary>
        private void UpdateMovementThroughVectorField(NavigationMap navMap)
        {
            DateTime now = state.GetServerNow();
            var delta = now.Subtract(cacheUpdate);
            int ticks = (int)delta.TotalMilliseconds / Dravetor.Simulation.Simulation.TimeDeltaMillis;
            ticks = Mathf.Clamp(ticks, 0, 10);

            if (ticks <= 0)
            {
                return;
            }

            cacheUpdate = now;

            for (int i = 0; i < ticks; ++i)
            {
                // Troops that are frozen do not move
                if (Frozen > 0)
                {
                    Frozen--;
                    continue;
                }

                var oldPos = cachePos;
                cachePos = NavMapMovement.TickIdleMovement(navMap, cachePos, GetSpeed());
                // Records each tick's actual displacement, including zero when the field gives no
                // movement.
                lastUsedMovementDirection = cachePos - oldPos;
            }
        }

        /// <summary>
        /// Adds the displacement to the predicted position only. The server position and
        /// lastUsedMovementDirection stay unchanged.
        /// </summary>
        public void MoveFromExternalSource(GridVector displacement)
        {
            // Causes troop to move away momentarily
            cachePos += displacement;
        }

        public void ResolveFullSpeedAfterImmovableCollision()
        {
            // The correction starts from the last vector-field step, so it is zero after
            // target-mode movement.
            GridVector currentDirection = this.GetMovementDirection();

            // Avoid a deadlock by crossing a Wall
            GridVector newDirection = CollisionResolver.CorrectToAvoidDeadlock(cachePos - positionAtStartOfTick, currentDirection);

            // Normalise the inputs
            float magnitude = newDirection.Magnitude();
            // Below Epsilon the position is left as collision set it. Otherwise the result
            // replaces any collision displacement with a full-speed step from the start-of-tick
            // position.
            if (magnitude > CollisionSolver.Epsilon)
            {
                // Dividing by the magnitude gives a unit vector, so the step length equals
                // GetSpeed().
                cachePos = positionAtStartOfTick + GetSpeed() * newDirection / magnitude;
            }
        }

        /// <summary>
        /// Collision reads and writes the predicted position, not the last server position.
        /// </summary>
        public GridVector GetSimPosition() => cachePos;
        public GridVector GetMovementDirection() => lastUsedMovementDirection;
    }
}
