using System;
using System.Linq;

namespace Zeus.Simulation.Collision {
  /// <summary>
  /// Stores the logic for resolving movement of collider bodies intersections which are determined by Zeus.Simultion.Collision.CollisionResolver
  /// </summary>
  public static class CollisionSolver {

    public struct CollisionInfo {
      public GridVector Normal;
      public float Overlap;
    }

    /// <summary>
    /// Below this length a direction is treated as undefined and a fixed normal is used, avoiding
    /// division by zero.
    /// </summary>
    public static readonly float Epsilon = 0.00002f;

    /// <summary>
    /// Tests for collision of two circles and returns a normal of the collision in the direction from CircleB to CircleA and the overlap
    /// </summary>
    public static bool TestCollision(Circle a, Circle b, out CollisionInfo collision) {
      collision = new CollisionInfo();

      float totalRadius = a.Radius + b.Radius;
      var difference = a.Centre() - b.Centre();
      float distance = difference.Magnitude();

      // Touching circles (distance equal to the radius sum) count as colliding with zero overlap.
      if (totalRadius >= distance) {
        //adding this epsilon seemed to fix bug where objects would not separate sometimes
        collision.Normal = (distance < Epsilon) ? GridVector.up : (difference / distance);
        collision.Overlap = totalRadius - distance;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Tests two ellipses by comparing the distance between their centres with their radii along that direction.
    /// The normal points from the second ellipse towards the first.
    /// </summary>
    public static bool TestCollision(Ellipse a, Ellipse b, out CollisionInfo collision) {
      //http://stackoverflow.com/questions/25865738/is-it-possible-to-check-for-a-collision-between-two-ellipses-in-xna
      //http://www.java-gaming.org/index.php?topic=24294.0

      var dist = b.Centre() - a.Centre();
      var distance = dist.Magnitude();
      var distDir = (distance < Epsilon) ? GridVector.up : (dist / distance);
      // Multiplying the unit direction by the radii per axis approximates each ellipse's reach
      // towards the other; the test is not exact for ellipses.
      var r1 = (distDir * a.Radius).Magnitude();
      var r2 = (distDir * b.Radius).Magnitude();
      var combinedDist = r1 + r2;
      collision = new CollisionInfo();

      if (combinedDist >= distance) {
        collision.Normal = -distDir;
        collision.Overlap = combinedDist - distance;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Scales the radii so that the ellipses are circles, creates a circle in the new radial space and then tests the transformed circle against the original rectangle 
    /// with resulting collision normals scaled back to the ellipses radial space
    /// </summary>
    public static bool TestCollision(Ellipse e, Rectangle r, out CollisionInfo collision) {
      //make the ellipse look like a uniformly curved edge
      //distance from rectangle centre to ellipse centre along y direction
      var centreDist = r.Centre().y - e.Centre().y;
      // Stretches y by rx/ry so the ellipse becomes a circle of radius rx. E.g. radii (20, 10)
      // give scale 2: a rectangle 5 above the centre moves to 10 above and its half height
      // doubles.
      var xToyScale = e.Radius.x / e.Radius.y;
      var newY = e.Centre().y + (xToyScale * centreDist);

      //scale the rectangle edges to match the new ellipse edges
      var newHalfHeight = r.HalfExtents.y * xToyScale;
      var newCentre = new GridVector(r.Centre().x, newY);
      var halfExtents = new GridVector(r.HalfExtents.x, newHalfHeight);

      //now just do a Circle vs Rectangle test with the adjusted circle to rectangle
      var newRectangle = new Rectangle {
        Centre = () => newCentre,
        HalfExtents = halfExtents
      };
      var newCircle = new Circle {
        Centre = e.Centre,
        Radius = e.Radius.x
      };

      if (TestCollision(newCircle, newRectangle, out collision)) {
        var normal = collision.Normal * collision.Overlap;
        // Undoes the y stretch on the push vector so the normal and overlap are in world space
        // again.
        normal.y /= xToyScale;
        collision.Overlap = normal.Magnitude();
        collision.Normal = (collision.Overlap < Epsilon) ? GridVector.up : normal / collision.Overlap;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Just reverses what the types of ellipse and rectangle were
    /// </summary>
    public static bool TestCollision(Rectangle r, Ellipse e, out CollisionInfo collision) {
      if (TestCollision(e, r, out collision)) {
        collision.Normal = -collision.Normal;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Test if a circle and line segment intersect
    /// </summary>
    public static bool CircleIntersectsLineSegment(Circle c, LineSegment l, out CollisionInfo collision) {
      collision = new CollisionInfo();

      //define our line
      var lineDisplacement = l.End - l.Start;

      //define the distance from the line start to the centre of the circle
      var startToCentreDist = l.Start - c.Centre();

      var dot = GridVector.Dot(lineDisplacement, startToCentreDist);
      var lineSqrMag = GridVector.Dot(lineDisplacement, lineDisplacement);
      // Quadratic for where the line Start + t·D meets the circle; a negative discriminant means
      // the whole line misses it.
      var discriminant = 4.0f * dot * dot - 4.0f * lineSqrMag * (GridVector.Dot(startToCentreDist, startToCentreDist) - c.Radius * c.Radius);

      if (discriminant < 0) {
        return false;
      }

      var scaledDot = -2.0f * dot;
      var sqrtDisc = (float)Math.Sqrt(discriminant);
      var twoLineDist = 2.0f * lineSqrMag;

      var t1 = (scaledDot + sqrtDisc) / (twoLineDist);
      var t2 = (scaledDot - sqrtDisc) / (twoLineDist);

      // Only roots with t in [0, 1] lie on the segment itself, not past its ends; roots on both
      // sides of it mean the whole segment lies inside the circle.
      var t1Hit = (t1 >= 0 && t1 <= 1) || (t2 < 0 && t1 > 1);
      var t2Hit = t2 >= 0 && t2 <= 1;

      //normal is ccw90 rotation of the line
      var collisionNormal = lineDisplacement.CCW90().Normalised();

      if (t1Hit) {
        // Hits in the middle of the segment push along the edge normal; hits near the start push
        // away from the start corner.
        if (t2Hit || dot <= 0f) {
          collision.Normal = collisionNormal;
          var closestPointOnCircle = c.Centre() - c.Radius * collisionNormal;
          var startToCircleDist = closestPointOnCircle - l.Start;
          var lineUnit = lineDisplacement.Normalised();
          var distParraToLine = GridVector.Dot(startToCircleDist, lineUnit);
          var lineCollisionPoint = l.Start + lineUnit * distParraToLine;
          collision.Overlap = (lineCollisionPoint - closestPointOnCircle).Magnitude();
        } else {
          collision.Normal = -startToCentreDist.Normalised();
          collision.Overlap = (l.Start - (c.Centre() - collision.Normal * c.Radius)).Magnitude();
        }

        return true;
      }

      if (t2Hit) {
        var endToCentreDist = l.End - c.Centre();
        var dotToLine = GridVector.Dot(lineDisplacement, endToCentreDist);
        // As above, near the end point the push is directed away from that corner.
        if (dotToLine >= 0f) {
          collision.Normal = collisionNormal;
          var closestPointOnCircle = c.Centre() - c.Radius * collisionNormal;
          var startToCircleDist = closestPointOnCircle - l.Start;
          var lineUnit = lineDisplacement.Normalised();
          var distParraToLine = GridVector.Dot(startToCircleDist, lineUnit);
          var lineCollisionPoint = l.Start + lineUnit * distParraToLine;
          collision.Overlap = (lineCollisionPoint - closestPointOnCircle).Magnitude();
        } else {

          collision.Normal = (c.Centre() - l.End).Normalised();
          collision.Overlap = (l.End - (c.Centre() - collision.Normal * c.Radius)).Magnitude();
        }

        return true;
      }

      return false;
    }

    /// <summary>
    /// Tests the circle against each edge of the rectangle, then whether the circle's centre lies inside the rectangle
    /// </summary>
    public static bool TestCollision(Circle c, Rectangle r, out CollisionInfo collision) {
      var seg1End = new GridVector(r.Centre().x - r.HalfExtents.x, r.Centre().y + r.HalfExtents.y);
      var seg2End = r.Centre() + r.HalfExtents;
      var seg3End = new GridVector(r.Centre().x + r.HalfExtents.x, r.Centre().y - r.HalfExtents.y);
      var seg4End = r.Centre() - r.HalfExtents;

      var seg1 = new LineSegment {
        Start = seg1End,
        End = seg2End
      };

      if (CircleIntersectsLineSegment(c, seg1, out collision)) {
        return true;
      }

      var seg2 = new LineSegment {
        Start = seg2End,
        End = seg3End
      };

      if (CircleIntersectsLineSegment(c, seg2, out collision)) {
        return true;
      }

      var seg3 = new LineSegment {
        Start = seg3End,
        End = seg4End
      };

      if (CircleIntersectsLineSegment(c, seg3, out collision)) {
        return true;
      }

      var seg4 = new LineSegment {
        Start = seg4End,
        End = seg1End
      };

      if (CircleIntersectsLineSegment(c, seg4, out collision)) {
        return true;
      }

      //if none of the lines intersect then we check if the circle is inside of the rectangle
      if (r.Contains(c.Centre())) {
        var offset = c.Centre() - r.Centre();
        // Edges are tested in order and the first hit is returned, so a circle across a corner
        // gets only one edge's push.
        var overlapX = r.HalfExtents.x - Math.Abs(offset.x) + c.Radius;
        var overlapY = r.HalfExtents.y - Math.Abs(offset.y) + c.Radius;
        if (overlapX < overlapY) {
          collision.Normal = (offset.x < 0) ? GridVector.left : GridVector.right;
          collision.Overlap = overlapX;
        } else {
          collision.Normal = (offset.y < 0) ? GridVector.down : GridVector.up;
          collision.Overlap = overlapY;
        }
        return true;
      }

      return false;
    }

    /// <summary>
    /// Just reverses what the types of circle and rectangle were
    /// </summary>
    public static bool TestCollision(Rectangle r, Circle c, out CollisionInfo collision) {
      if (TestCollision(c, r, out collision)) {
        collision.Normal = -collision.Normal;
        return true;
      }

      return false;
    }

    /// <summary>
    /// Returns false if the ellipse extends past the bounds, with the normal and overlap needed to move it back inside
    /// </summary>
    public static bool IsEllipseInBounds(Ellipse e, GridVector bottomLeft, GridVector topRight, out CollisionInfo collision) {
      // bottom
      var ellipseBottom = e.Centre().y - e.Radius.y;
      if (ellipseBottom < bottomLeft.y) {
        collision = new CollisionInfo {Normal = GridVector.up, Overlap = bottomLeft.y - ellipseBottom};
        return false;
      }

      //left
      var ellipseLeft = e.Centre().x - e.Radius.x;
      if (ellipseLeft < bottomLeft.x) {
        collision = new CollisionInfo {Normal = GridVector.right, Overlap = bottomLeft.x - ellipseLeft};
        return false;
      }

      //top
      var ellipseTop = e.Centre().y + e.Radius.y;
      if (ellipseTop > topRight.y) {
        collision = new CollisionInfo {Normal = GridVector.down, Overlap = ellipseTop - topRight.y};
        return false;
      }

      //right
      var ellipseRight = e.Centre().x + e.Radius.x;
      if (ellipseRight > topRight.x) {
        collision = new CollisionInfo {Normal = GridVector.left, Overlap = ellipseRight - topRight.x};
        return false;
      }

      collision = new CollisionInfo();
      return true;
    }
  }
}
