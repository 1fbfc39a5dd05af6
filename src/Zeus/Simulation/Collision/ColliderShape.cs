using System;

using Zeus;

namespace Zeus.Simulation.Collision {
  ///<summary>
  /// Standard geometrical shapes used to drive collision calculations
  ///</summary>
  public abstract class ColliderShape {
    /// <summary>
    /// A delegate rather than a stored point, so the shape always reads its owner's current
    /// position without being updated.
    /// </summary>
    public Func<GridVector> Centre;
  }

  public class Circle : ColliderShape {
    public float Radius;
    
    /// <summary>
    /// Returns true iff  the point is contained within or on the edge of the circle
    /// </summary>
    public bool Contains(GridVector point) {
      // Compares squared lengths to avoid a square root; being exactly on the edge counts as
      // inside.
      var radius2 = Radius * Radius;
      return (point - Centre()).SquareMagnitude() <= radius2;
    }
  }

  public class Ellipse : ColliderShape {
    /// <summary>
    /// Semi-axes along x and y; the ellipse is axis-aligned.
    /// </summary>
    public GridVector Radius;
  }

  public class Rectangle : ColliderShape {
    //stores the half extents i.e. half the width and height
    public GridVector HalfExtents;

    /// <summary>
    /// Returns true iff the point is contained within or on the edge of the ractangle
    /// </summary>
    public bool Contains(GridVector point) {
      //point outside of left edge
      if (point.x < Centre().x - HalfExtents.x) {
        return false;
      }

      //point is outside of the right edge
      if (point.x > Centre().x + HalfExtents.x) {
        return false;
      }

      //point is outside of the bottom edge
      if (point.y < Centre().y - HalfExtents.y) {
        return false;
      }

      //point is outside of the top edge
      if (point.y > Centre().y + HalfExtents.y) {
        return false;
      }

      //if all those conditions for outside failed then the point is inside (or on the boundary)
      return true;
    }
  }

  public class LineSegment : ColliderShape {
    public GridVector Start;
    /// <summary>
    /// Endpoints are plain values, unlike Centre, so a segment does not follow any owner.
    /// </summary>
    public GridVector End;
  }
}
