using System.Collections.Generic;

using log4net;


namespace Zeus.Simulation.Collision {

  /// <summary>
  /// Contains the methods required to check if two collider bodies are interesecting or to resolve their movement if true
  /// </summary>
  public static class CollisionResolver {
    private static readonly ILog logger = LogManager.GetLogger(typeof(CollisionResolver));

    private static readonly GridVector bottomLeftBound = new GridVector(50f, 0f);
    private static readonly GridVector topRightBound = new GridVector(950f, 480f);

    private const float DeadlockThreshold = 0.975f;

    public enum CollisionLayer {
      None,
      Air,
      Ground
    }

    // Stores the other collider and the associated collision info (normal and overlap) so that the owning collider
    // can determine if it has been intersected and therefore needs to move appropriately
    public struct HitInfo {
      public CollisionSolver.CollisionInfo CollisionResult;
      public ICollisionEntity Combatant;
      public int ColliderId;
    }

    /// <summary>
    /// Iterates over all the combatants and performs collision detection on their colliders to existing combatant colliders
    /// </summary>
    public static void DetectCollisions(ICollisionObjectState state) {
      // 1. clear hit so I can re detect
      foreach (var combatant in state.MovableCollisionCombatants) {
        foreach (var collider in combatant.Collision.Colliders.Values) {
          collider.HitResults.Clear();
        }
      }

      //search for all of the combinations of movable objects that can interact with one another
      var movableCount = state.MovableCollisionCombatants.Count;
      for (var i = 0; i < movableCount; ++i) {
        var combatant = state.MovableCollisionCombatants[i];
        foreach (var collider in combatant.Collision.Colliders) {
          var collider1 = collider.Value;
          if (!collider1.IsEnabled) {
            continue;
          }

          // Starting at i + 1 tests each pair once; both sides get a hit below, with the normal
          // flipped for the second.
          for (var j = i + 1; j < movableCount; ++j) {
            var combatantToCheckAgainst = state.MovableCollisionCombatants[j];
            foreach (var combatantToCheckAgainstCollider in combatantToCheckAgainst.Collision.Colliders) {
              // Disabled colliders on either side are skipped.
              var collider2 = combatantToCheckAgainstCollider.Value;
              if (!collider2.IsEnabled) {
                continue;
              }

              CollisionSolver.CollisionInfo collision;
              if (Collides(collider1, collider2, out collision)) {
                var hit1 = new HitInfo {
                  CollisionResult = collision,
                  Combatant = combatantToCheckAgainst,
                  ColliderId = combatantToCheckAgainstCollider.Key
                };

                var otherCollision = new CollisionSolver.CollisionInfo {
                  Normal = -collision.Normal,
                  Overlap = collision.Overlap
                };

                var hit2 = new HitInfo {
                  CollisionResult = otherCollision,
                  Combatant = combatant,
                  ColliderId = collider.Key
                };

                collider1.HitResults.Add(hit1);
                collider2.HitResults.Add(hit2);
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Goes through each of the movable combatants and re-positions them to remove the overlap if their solid bodies are intersecting
    /// </summary>
    /// <param name="state">Make sure state is an up-to-date immutable object</param>
    public static void UpdatePositionsOfCollidedCombatants(ICollisionObjectState state) {
      // Order matters: bodies first push each other, then immovable bodies correct them, and the
      // arena bounds are applied last so they win.
      UpdatePositionsFromMovableBodies(state.MovableCollisionCombatants);
      UpdatePositionsFromImmovableBodies(state.MovableCollisionCombatants, state.ImmovableCollisionCombatants);
      UpdatePositionsFromOutOfBounds(state.MovableCollisionCombatants);
    }

    private static void UpdatePositionsFromOutOfBounds(List<ICollisionEntity> movableBodies) {
      //make sure solid body is within limits
      foreach (var combatant in movableBodies) {
        var currentSolidColliderId = combatant.Collision.SolidBodyId;
        // A SolidBodyId of 0 means the combatant has no solid body and is never moved by
        // collision.
        if (currentSolidColliderId == 0) {
          continue;
        }
        var colliderBody = combatant.Collision.GetColliderBody(currentSolidColliderId);

        CollisionSolver.CollisionInfo collisionInfo;
        // Only ellipse solid bodies are held inside the arena, and each pass moves a body out past
        // one edge at most.
        if (colliderBody.ColliderShape == ColliderShapeType.Ellipse &&
            !CollisionSolver.IsEllipseInBounds((Ellipse)colliderBody.Collider, bottomLeftBound, topRightBound, out collisionInfo)) {
          combatant.MoveFromExternalSource(collisionInfo.Normal * collisionInfo.Overlap);
        }
      }
    }

    private static void UpdatePositionsFromImmovableBodies(List<ICollisionEntity> movableBodies, List<ICollisionEntity> immovableBodies) {
      foreach (var combatant in immovableBodies) {
        var immovableCombatantColliderId = combatant.Collision.SolidBodyId;
        if (immovableCombatantColliderId == 0) {
          continue;
        }

        foreach (var combatantToMove in movableBodies) {
          var movableCombatantColliderId = combatantToMove.Collision.SolidBodyId;
          if (movableCombatantColliderId == 0) {
            continue;
          }

          CollisionSolver.CollisionInfo collisionInfo;
          // The movable body is the first argument, so the normal points from the immovable body
          // towards it.
          if (Collides(combatantToMove.Collision.GetColliderBody(movableCombatantColliderId), combatant.Collision.GetColliderBody(immovableCombatantColliderId), out collisionInfo)) {
            var displacement = CorrectToAvoidDeadlock(collisionInfo.Normal * collisionInfo.Overlap, combatantToMove.GetMovementDirection());
            combatantToMove.MoveFromExternalSource(displacement);
            // Lets the combatant restore its normal speed once it has been pushed off an immovable
            // body.
            combatantToMove.ResolveFullSpeedAfterImmovableCollision();
          }
        }
      }
    }

    private static void UpdatePositionsFromMovableBodies(List<ICollisionEntity> movableBodies) {
      foreach (var combatant in movableBodies) {
        var currentSolidColliderId = combatant.Collision.SolidBodyId;
        if (currentSolidColliderId == 0) {
          continue;
        }

        var totalDisplacement = GridVector.zero;
        var colliderBody = combatant.Collision.GetColliderBody(currentSolidColliderId);
        var mass = combatant.Mass;
        // The share applied is m·o²/(m³ + o²); with both
        // masses 1 each body moves half the overlap.
        var massCubed = mass * mass * mass;                                      // avoids calculating this internally each iteration
        foreach (var hitResult in colliderBody.HitResults) {
          //prioritises just the solid body collisions against other combatant solid bodies
          if (hitResult.ColliderId == hitResult.Combatant.Collision.SolidBodyId &&
              AreInSameCollisionLayer(combatant, hitResult.Combatant)) {
            var otherMass = hitResult.Combatant.Mass;
            var otherMassSquared = otherMass * otherMass;
            // based on relative impulse/force-magnitude that the *other* combatant is experiencing
            totalDisplacement += hitResult.CollisionResult.Normal * hitResult.CollisionResult.Overlap * (mass * otherMassSquared / (massCubed + otherMassSquared));
          }
        }

        // Displacements are summed first and corrected once, so many small hits cannot flip one at
        // a time.
        var displacement = CorrectToAvoidDeadlock(totalDisplacement, combatant.GetMovementDirection());
        combatant.MoveFromExternalSource(displacement);
      }
    }

    /// <summary>
    /// When the push points almost straight back against the direction of travel (cosine above
    /// 0.975, about 13 degrees) it is turned 90 degrees counter-clockwise so the body slides around
    /// instead of stalling. Pushes with length at most Epsilon are returned unchanged.
    /// </summary>
    public static GridVector CorrectToAvoidDeadlock(GridVector displacement, GridVector movementDirection) {
      var magnitude = displacement.Magnitude();
      if (magnitude > CollisionSolver.Epsilon) {
        var otherObjectDisplacementDirection = -displacement / magnitude;
        var dot = GridVector.Dot(otherObjectDisplacementDirection, movementDirection);
        
        if (dot > DeadlockThreshold) {
          return displacement.CCW90();
        }
      }
      
      return displacement;
    }

    private static bool AreInSameCollisionLayer(ICollisionEntity combatant1, ICollisionEntity combatant2) {
      var collisionLayer = combatant1.Collision.CollisionLayer;

      // Layer None never collides, not even with another None.
      return collisionLayer != CollisionLayer.None
             && collisionLayer == combatant2.Collision.CollisionLayer;
    }

    /// <summary>
    /// Returns true if the specified collider bodies are intersecting
    /// </summary>
    public static bool Collides(CollisionBody body1, CollisionBody body2, out CollisionSolver.CollisionInfo result) {
      result = new CollisionSolver.CollisionInfo();

      //test collision depending on the combinations of collider shapes
      //we cannot polymorphically test because 'Circle' is not an Ellipse
      switch (body1.ColliderShape) {
        //check against all possible shapes
        case ColliderShapeType.Ellipse: {
            var shape1 = (Ellipse)(body1.Collider);

            //shape 2 options
            switch (body2.ColliderShape) {
              case ColliderShapeType.Ellipse: {
                  var shape2 = (Ellipse)body2.Collider;
                  return CollisionSolver.TestCollision(shape1, shape2, out result);
                }

              case ColliderShapeType.Rectangle: {
                  var shape2 = (Rectangle)body2.Collider;
                  return CollisionSolver.TestCollision(shape1, shape2, out result);
                }
            }

            break;
          }

        case ColliderShapeType.Rectangle: {
            var shape1 = (Rectangle)(body1.Collider);

            //shape 2 options
            switch (body2.ColliderShape) {
              case ColliderShapeType.Ellipse: {
                  var shape2 = (Ellipse)body2.Collider;
                  return CollisionSolver.TestCollision(shape1, shape2, out result);
                }

              case ColliderShapeType.Circle: {
                  var shape2 = (Circle)body2.Collider;
                  return CollisionSolver.TestCollision(shape1, shape2, out result);
                }
            }

            break;
          }

        case ColliderShapeType.Circle: {
            var shape1 = (Circle)(body1.Collider);

            //shape 2 options
            switch (body2.ColliderShape) {
              case ColliderShapeType.Circle: {
                  var shape2 = (Circle)body2.Collider;
                  return CollisionSolver.TestCollision(shape1, shape2, out result);
                }

              case ColliderShapeType.Rectangle: {
                  var shape2 = (Rectangle)body2.Collider;
                  return CollisionSolver.TestCollision(shape1, shape2, out result);
                }
            }

            break;
          }
      }

      return false;
    }
  }
}
