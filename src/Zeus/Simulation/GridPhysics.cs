namespace Zeus.Simulation
{
    /// <summary>
    /// Simple helper class for doing collision detection on a grid.
    /// </summary>
    public class GridPhysics
    {
        /// <summary>
        /// Tests a circle against a capsule, which is the segment capsuleStart to capsuleEnd swept
        /// by capsuleRadius. The circle centre is projected onto the segment, the nearest point on
        /// the segment is chosen, and a circle-circle test is run from that point.
        /// </summary>
        public static bool CapsuleCircleCollision(GridVector capsuleStart, GridVector capsuleEnd, int capsuleRadius, GridVector circlePosition, int circleRadius)
        {
            GridVector capsuleDelta = capsuleEnd - capsuleStart;
            GridVector startToCircle = circlePosition - capsuleStart;
            float startProjection = GridVector.Dot(capsuleDelta, startToCircle);

            // Off the start point
            if (startProjection <= 0)
            {
                return CircleCircleCollision(startToCircle, capsuleRadius, circleRadius);
            }
            else
            {
                float deltaSqrMagnitude = capsuleDelta.SquareMagnitude();
                // If the start and end points are close to the same position,
                // just check one
                if (deltaSqrMagnitude == 0)
                {
                    return CircleCircleCollision(startToCircle, capsuleRadius, circleRadius);
                }
                // This is the squared projection length in units of the segment. When it reaches
                // deltaSqrMagnitude, the nearest point is past the end. For example, a delta of
                // (4,0) and a circle at (6,0) give projection 24, 24*24/16 = 36 ≥ 16, so the end
                // point is used.
                float squareProjection = startProjection * startProjection / deltaSqrMagnitude;

                // Off the capsule end point
                if (deltaSqrMagnitude <= squareProjection)
                {
                    GridVector endToCircle = circlePosition - capsuleEnd;
                    return CircleCircleCollision(endToCircle, capsuleRadius, circleRadius);
                }
                else
                {
                    // The projection of startToCircle onto the segment. Subtracting it leaves the
                    // perpendicular offset from the nearest point on the segment to the circle
                    // centre.
                    GridVector closestToCentre = capsuleDelta * startProjection / deltaSqrMagnitude;
                    GridVector closePoint = startToCircle - closestToCentre;
                    return CircleCircleCollision(closePoint, capsuleRadius, circleRadius);
                }
            }
        }

        /// <summary>
        /// squareRadius is half the side length. The first four tests reject any circle lying more
        /// than circleRadius outside an edge's half-plane. After that, a circle whose centre lies
        /// within the square's span on either axis collides; otherwise the result depends on
        /// whether a corner lies within circleRadius of the circle centre.
        /// </summary>
        public static bool AxisAlignedSquareCircleCollision(GridVector squareCentre, int squareRadius, GridVector circleCentre, int circleRadius)
        {
            // Right edge
            GridVector pointOnLine = squareCentre + new GridVector(squareRadius, 0);
            if (!LineAreaCircleCollision(pointOnLine, GridVector.right, circleCentre, circleRadius))
            {
                return false;
            }

            // Bottom edge
            pointOnLine = squareCentre + new GridVector(0, -squareRadius);
            if (!LineAreaCircleCollision(pointOnLine, GridVector.down, circleCentre, circleRadius))
            {
                return false;
            }

            // Left edge
            pointOnLine = squareCentre + new GridVector(-squareRadius, 0);
            if (!LineAreaCircleCollision(pointOnLine, GridVector.left, circleCentre, circleRadius))
            {
                return false;
            }

            // Top edge
            pointOnLine = squareCentre + new GridVector(0, squareRadius);
            if (!LineAreaCircleCollision(pointOnLine, GridVector.up, circleCentre, circleRadius))
            {
                return false;
            }

            // Centre within the square's span on an axis
            float offsetX = GridVector.Dot(GridVector.right, circleCentre - squareCentre);
            float offsetY = GridVector.Dot(GridVector.up, circleCentre - squareCentre);
            if ((offsetX >= -squareRadius && offsetX <= squareRadius) || (offsetY >= -squareRadius && offsetY <= squareRadius))
            {
                return true;
            }

            // Perimeter points
            if (CircleCircleCollision(squareCentre + new GridVector(squareRadius, squareRadius), circleRadius, circleCentre, 0))
            {
                return true;
            }

            if (CircleCircleCollision(squareCentre + new GridVector(squareRadius, -squareRadius), circleRadius, circleCentre, 0))
            {
                return true;
            }

            if (CircleCircleCollision(squareCentre + new GridVector(-squareRadius, -squareRadius), circleRadius, circleCentre, 0))
            {
                return true;
            }

            if (CircleCircleCollision(squareCentre + new GridVector(-squareRadius, squareRadius), circleRadius, circleCentre, 0))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// normal must have unit length, or the dot product would not be a distance. Negative
        /// values mean the circle centre is on the inner side of the line.
        /// </summary>
        private static bool LineAreaCircleCollision(GridVector pointOnLine, GridVector normal, GridVector circleCentre, int circleRadius)
        {
            GridVector toCircle = circleCentre - pointOnLine;
            float distanceFromLine = GridVector.Dot(normal, toCircle);
            return distanceFromLine <= circleRadius;
        }

        /// <summary>
        /// Radii are compared as squared sums so that no square root is needed. Touching circles,
        /// where the distance equals the radius sum, count as colliding.
        /// </summary>
        public static bool CircleCircleCollision(GridVector aToB, int aRadius, int bRadius)
        {
            float distanceSqr = aToB.SquareMagnitude();
            int radiusSum = aRadius + bRadius;
            int radiusSumSqr = radiusSum * radiusSum;
            if (distanceSqr > radiusSumSqr)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        
        public static bool CircleCircleCollision(GridVector aPosition, int aRadius, GridVector bPosition, int bRadius)
        {
            GridVector aToB = bPosition - aPosition;
            return CircleCircleCollision(aToB, aRadius, bRadius);
        }
    }
}
