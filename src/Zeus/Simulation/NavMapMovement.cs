/*
 * Moves a combatant each tick, either along a faction-wide navigation vector field or straight
 * toward a target. Tick picks one of three modes from the current navigation target, moves only
 * when not frozen and not in combat, and reports target changes to the listener plus a periodic
 * resend. The static step helpers probe the nav map for blocked cells and fall back to the field's
 * safe vector, a vertical-only step, or staying put. ResolveFullSpeedAfterImmovableCollision uses
 * the start-of-tick position and last field direction to restore full speed after a collision
 * moved the unit.
 */
using log4net;
using System;
using Zeus.Simulation.Collision;
using Zeus.Simulation.Navigation;

namespace Zeus.Simulation {
  public class NavMapMovement : IMovement {
    private static readonly ILog logger = LogManager.GetLogger(typeof(NavMapMovement));
    private static readonly int FORCE_SEND_FREQ = 10;
    /// <summary>
    /// Straight down the y axis; used when the field gives no direction or its safe vector has no y
    /// part.
    /// </summary>
    public static readonly GridVector FallbackDirection = new GridVector(0, -1);

    private readonly SimCombatant combatant;
    private readonly MovementData movementData;
    private int stopForTicks = 0;
    private GridVector positionAtStartOfTick;
    private int lastTargetID = 0;
    private int forceSendCounter;
    private GridVector initialPosition;
    private NavigationMap mostRecentlyUsedNavMap = null;
    private GridVector lastUsedMovementDirection;

    public NavMapMovement(SimCombatant combatant, MovementData movementData) {
      this.combatant = combatant;
      this.movementData = movementData;
      this.SpeedBonus = new BonusValue();
    }

    public bool IsFlyer { get { return movementData.IsFlyer; } }
    public BonusValue SpeedBonus { get; set; }

    public GridVector InitialPosition {
      get { return initialPosition; }
      // Also resets positionAtStartOfTick so collision correction has a baseline before the first
      // Tick.
      set {
        this.initialPosition = value;
        this.positionAtStartOfTick = value;
      }
    }

    public void Tick(ZeusGameState state, ICombatEventListener listener) {
      const bool forceSend = true;
      // Captured before the freeze check so a frozen unit's start position is still current.
      positionAtStartOfTick = combatant.position;
      // A frozen tick neither moves nor sends any update.
      if (stopForTicks > 0) {
        stopForTicks--;
        return;
      }

      // Being in combat stops movement in all three branches, but target bookkeeping still runs.
      var combatantIsInCombat = combatant.Combat != null && combatant.SyncCombat.IsInCombat == forceSend;

      SimCombatant localTarget = null;
      if (combatant.Targeting != null) {
        localTarget = combatant.Targeting.GetNavigationTarget(state);
      }

      var noValidLocalTarget = localTarget == null;

      bool didChangeTarget;
      if (noValidLocalTarget) {
        if (!combatantIsInCombat) {
          mostRecentlyUsedNavMap = state.GetNavMap(combatant.faction, movementData.IsFlyer);
          var oldPosition = combatant.position;
          // Flyers use the faction's flyer field; the step taken is kept for collision correction.
          var newPosition = TickIdleMovement(mostRecentlyUsedNavMap, combatant.position, GetSpeed());
          lastUsedMovementDirection = newPosition - oldPosition;
          UpdatePosition(newPosition);
        }
        didChangeTarget = lastTargetID != 0;
        lastTargetID = 0;
      } else if (!movementData.IsFlyer && ZeusSimulation.NavMapReversalAllowed(ZeusSimulation.GetZone(combatant.position), ZeusSimulation.GetZone(localTarget.position), combatant.faction)) {
        if (!combatantIsInCombat) {
          mostRecentlyUsedNavMap = state.GetNavMap(combatant.faction.Enemy(), false);
          var oldPosition = combatant.position;
          var newPosition = TickIdleMovement(mostRecentlyUsedNavMap, combatant.position, GetSpeed());
          lastUsedMovementDirection = newPosition - oldPosition;
          UpdatePosition(newPosition);
        }
        didChangeTarget = lastTargetID != localTarget.id;
        lastTargetID = localTarget.id;
      } else {
        if (!combatantIsInCombat) {
          var newPosition = TickTowardsTarget(localTarget.position, combatant.position, GetSpeed());
          lastUsedMovementDirection = GridVector.zero; //irrelevant
          UpdatePosition(newPosition);
        }
        didChangeTarget = lastTargetID != localTarget.id;
        lastTargetID = localTarget.id;
      }

      // The counter starts at 0 and is reset to 10, so with no target change an update goes out
      // every 12th unfrozen tick; a change sends at once and restarts the count.
      if (didChangeTarget || forceSendCounter-- < 0) {
        forceSendCounter = FORCE_SEND_FREQ;
        listener.OnCombatantUpdateTarget(combatant.id, combatant.position, lastTargetID);
      }
    }

    public static GridVector TickTowardsTarget(GridVector victimPosition, GridVector combatantPosition, float speed) {
      var vectorToTarget = victimPosition - combatantPosition;
      var distanceToTravel = vectorToTarget.Magnitude();
      if (distanceToTravel <= 0) {
        return combatantPosition;
      } else {
        // A full speed-length step is taken even when the target is closer than that.
        var movementVector = vectorToTarget * speed / distanceToTravel;
        return combatantPosition + movementVector;
      }
    }

    private static GridVector CorrectZeroSafeVector(float speed, GridVector initialPosition, NavigationMap navMap) {
      logger.Info("UpdateMovementThroughVectorField: zero vector found in navigation. Correcting. Look in to why this happened.");
      // Stays in place when no direction to a non-blocked position is found.
      var newDirection = navMap.GetDirectionToNearestNonBlockedPosition(initialPosition);
      if (newDirection == GridVector.zero) {
        return initialPosition;
      }
      var newMovementVector = newDirection * speed / newDirection.Magnitude();
      return initialPosition + newMovementVector;
    }

    private static GridVector Correct5050Split(float speed, GridVector initialPosition, NavigationMap navMap) {
      //50-50 split is impossible, vector will goind back and forth, setting y = -1
      var newDirection = FallbackDirection;
      var newMovementVector = newDirection * speed / newDirection.Magnitude();
      var newPosition = initialPosition + newMovementVector;
      return navMap.IsBlocked(newPosition) ? initialPosition : newPosition;
    }

    /// <summary>
    /// A blocked step from a free cell is retried along its y part, or along the fallback when it
    /// has none; from a blocked cell it is kept, so the unit can leave.
    /// </summary>
    private static GridVector GetSafePosition(GridVector direction, float speed, GridVector initialPosition, NavigationMap navMap) {
      // E.g. direction (3,4) at speed 5 steps (3,4); if that is blocked, the retry is (0,4) scaled
      // to (0,5).
      var movementVector = direction * speed / direction.Magnitude();
      var newPosition = initialPosition + movementVector;
      if (navMap.IsBlocked(newPosition)) {
        if (direction.y != 0 && navMap.IsBlocked(initialPosition)) {
          return newPosition;
        }
        direction = direction.y != 0 ? new GridVector(0, direction.y) : FallbackDirection;
        movementVector = direction * speed / direction.Magnitude();
        newPosition = initialPosition + movementVector;
        return navMap.IsBlocked(newPosition) ? initialPosition : newPosition;
      } else {
        return newPosition;
      }
    }

    private static GridVector GetUnblockedPosition(float speed, GridVector initialPosition, NavigationMap navMap) {
      // The field's safe vector picks the recovery: zero uses the nearest free position, no y part
      // uses the fallback, otherwise GetSafePosition.
      var direction = navMap.GetSafeVector(initialPosition);
      if (direction == GridVector.zero) {
        return CorrectZeroSafeVector(speed, initialPosition, navMap);
      }

      if (direction.y == 0) {
        return Correct5050Split(speed, initialPosition, navMap);
      }
      return GetSafePosition(direction, speed, initialPosition, navMap);
    }    

    public static GridVector TestNextStepPosition(GridVector direction, float speed, GridVector initialPosition, NavigationMap navMap) {
      // The direction is normalised first, so the step length always equals speed.
      var movementVector = direction * speed / direction.Magnitude();
      var newPosition = initialPosition + movementVector;
      return navMap.IsBlocked(newPosition) ? GetUnblockedPosition(speed, initialPosition, navMap) : newPosition;
    }

    public static GridVector TickIdleMovement(NavigationMap navMap, GridVector combatantPosition, float speed) {
      var direction = navMap.CalculateVector(combatantPosition);
      if (direction == GridVector.zero) {
        direction = FallbackDirection;
      }
      return TestNextStepPosition(direction, speed, combatantPosition, navMap);
    }

    private void UpdatePosition(GridVector newPosition) {
      combatant.position = newPosition;
    }
 
    public void StopForTicks(int ticksFrozen) {
      // Keeps the longer stop: a 3-tick freeze with 10 left stays 10, a 20-tick one raises it to
      // 20.
      this.stopForTicks = Math.Max(ticksFrozen, stopForTicks);
    }

    public void MoveFromExternalSource(GridVector displacement) {
      UpdatePosition(combatant.position + displacement);
    }

    public void ResolveFullSpeedAfterImmovableCollision() {
      // Actual displacement this tick after the collision moved the unit, corrected against the
      // last field direction.
      var intendedMovement = combatant.position - positionAtStartOfTick;
      var avoidDeadlockMovement = CollisionResolver.CorrectToAvoidDeadlock(intendedMovement,
        GetMovementDirection());
      var avoidDeadlockMovementMag = avoidDeadlockMovement.Magnitude();
      // Skipped when the corrected vector is near zero, which also avoids dividing by zero.
      if (avoidDeadlockMovementMag > CollisionSolver.Epsilon) {
        // Rescaled from the start-of-tick position to one full speed step.
        var targetAdjustedMovementVector = GetSpeed() * avoidDeadlockMovement / avoidDeadlockMovementMag;
        var targetMovement = positionAtStartOfTick + targetAdjustedMovementVector;
        UpdatePosition(targetMovement);
      }
    }

    private float GetSpeed() {
      // The bonus is added flat to the base speed.
      return movementData.Speed + SpeedBonus.Value;
    }

    public GridVector GetMovementDirection() {
      return lastUsedMovementDirection;
    }
  }
}
