using System;
using System.Collections.Generic;

namespace Zeus.Simulation.Collision {
  /// <summary>
  /// Holds a collider shape and the collisions detected against it
  /// </summary>
  public class CollisionBody {

    private readonly GridVector position;
    private readonly ColliderShape collider;


    /// <summary>
    /// colliderSize means different things per shape: x alone is the circle radius, both parts are
    /// the ellipse radii, and for a rectangle they are half extents.
    /// </summary>
    public CollisionBody(ColliderShapeType colliderShape, GridVector colliderSize, Func<GridVector> position) {
      ColliderShape = colliderShape;
      ColliderSize = colliderSize;
      HitResults = new List<CollisionResolver.HitInfo>();

      // A LineSegment type has no case here and leaves the collider null; Collides would then fail
      // when it casts the shape.
      switch (colliderShape) {
        case ColliderShapeType.Circle:
          this.collider = new Circle {
            Centre = position,
            Radius = ColliderSize.x
          };

          break;
        case ColliderShapeType.Ellipse:
          this.collider = new Ellipse {
            Centre = position,
            Radius = ColliderSize
          };

          break;
        case ColliderShapeType.Rectangle:
          this.collider = new Rectangle {
            Centre = position,
            HalfExtents = ColliderSize
          };

          break;
      }


      // New bodies take part in detection at once.
      IsEnabled = true;
    }

    public ColliderShapeType ColliderShape { get; private set; }

    public GridVector ColliderSize { get; private set; }

    public bool IsEnabled { get; set; }

    /// <summary>
    /// A list of HitInfo containing the collision information against other colliders, if no collisions occured it is empty
    /// </summary>
    public List<CollisionResolver.HitInfo> HitResults { get; private set; }

    public ColliderShape Collider => collider;
  }
}
