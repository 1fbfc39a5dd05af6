/*
 * Float 2D vector used for grid positions and offsets, with axis constants, distance and dot
 * helpers, arithmetic operators, interpolation, normalisation and a quarter turn. The direction
 * constants put up at +y and right at +x, which CCW90 and the edge normals in the collision code
 * rely on.
 */
using System;

namespace Zeus.Simulation
{
    /// <summary>
    /// Uses float because we actually do want floating positions on this grid.
    /// </summary>
    public struct GridVector
    {
        public static readonly GridVector zero = new GridVector(0, 0);
        public static readonly GridVector up = new GridVector(0, 1);
        public static readonly GridVector right = new GridVector(1, 0);
        public static readonly GridVector down = new GridVector(0, -1);
        public static readonly GridVector left = new GridVector(-1, 0);
        
        public float x;
        public float y;

        public GridVector(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
        
        public float SquareMagnitude()
        {
            return x * x + y * y;
        }

        /// <summary>
        /// Returns the squared distance, which can be compared against a squared radius without a
        /// square root; Distance takes the root of this value.
        /// </summary>
        public float SquareDistance(GridVector other)
        {
            float deltaX = other.x - x;
            float deltaY = other.y - y;
            return deltaX * deltaX + deltaY * deltaY;
        }
        
        public float Distance(GridVector other)
        {
            return (float)Math.Sqrt(SquareDistance(other));
        }

        /// <summary>
        /// Points from this vector to other, the same as other - this.
        /// </summary>
        public GridVector DeltaVector(GridVector other)
        {
            return new GridVector(other.x - x, other.y - y);
        }

        public float Magnitude()
        {
            return (float)Math.Sqrt(x*x + y*y);
        }

        public static float Dot(GridVector lhs, GridVector rhs)
        {
            return lhs.x * rhs.x + lhs.y * rhs.y;
        }

        /// <summary>
        /// An alpha of 0 returns this and 1 returns other; values outside 0 to 1 extrapolate, e.g.
        /// alpha 2 from (0,0) to (1,0) gives (2,0).
        /// </summary>
        public GridVector Lerp(float alpha, GridVector other)
        {
            float deltaX = other.x - x;
            float deltaY = other.y - y;
            return new GridVector(x + alpha * deltaX, y + alpha * deltaY);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            
            GridVector vector = (GridVector)obj;
            return vector == this;
        }

        /// <summary>
        /// Combines both components using seed 269 and multiplier 47, so vectors that differ on
        /// either axis tend to hash differently.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 269;
            hash = (hash * 47) + x.GetHashCode();
            hash = (hash * 47) + y.GetHashCode();
            return hash;
        }

        public static GridVector operator +(GridVector a, GridVector b)
        {
            return new GridVector(a.x + b.x, a.y + b.y);
        }

        public static GridVector operator -(GridVector a, GridVector b)
        {
            return new GridVector(a.x - b.x, a.y - b.y);
        }

        public static GridVector operator -(GridVector v)
        {
            return new GridVector(-v.x, -v.y);
        }

        public static GridVector operator *(GridVector v, int i)
        {
            return new GridVector(v.x * i, v.y * i);
        }

        public static GridVector operator *(int i, GridVector v)
        {
            return new GridVector(v.x * i, v.y * i);
        }

        public static GridVector operator *(GridVector v, float f)
        {
            return new GridVector(v.x * f, v.y * f);
        }
        
        public static GridVector operator *(float f,GridVector v)
        {
            return new GridVector(v.x * f, v.y * f);
        }

        /// <summary>
        /// Multiplies component by component rather than taking a dot product; use Dot for that.
        /// </summary>
        public static GridVector operator *(GridVector a, GridVector b)
        {
            return new GridVector(a.x * b.x, a.y * b.y);
        }

        public static GridVector operator /(GridVector v, int i)
        {
            return new GridVector(v.x / i, v.y / i);
        }

        public static GridVector operator /(GridVector v, float f)
        {
            return new GridVector(v.x / f, v.y / f);
        }

        /// <summary>
        /// C# float remainder keeps the dividend's sign, so (-3, 5) % 4 gives (-3, 1).
        /// </summary>
        public static GridVector operator %(GridVector v, int i)
        {
            return new GridVector(v.x % i, v.y % i);
        }

        /// <summary>
        /// float.Epsilon is the smallest positive float, so this holds only when both components
        /// are exactly equal.
        /// </summary>
        public static bool operator ==(GridVector lhs, GridVector rhs)
        {
            return Math.Abs(lhs.x - rhs.x) < float.Epsilon && Math.Abs(lhs.y - rhs.y) < float.Epsilon;
        }

        public static bool operator !=(GridVector lhs, GridVector rhs)
        {
            return Math.Abs(lhs.x - rhs.x) > float.Epsilon || Math.Abs(lhs.y - rhs.y) > float.Epsilon;
        }

        public override string ToString()
        {
            return String.Format("<{0}, {1}>", x, y);
        }
        
        /// <summary>
        /// Multiplies by the numerator before dividing, so going from (0,0) to (10,0) with 1 and 4
        /// gives (2.5, 0); a zero denominator divides floats and does not throw.
        /// </summary>
        public static GridVector Lerp(GridVector from, GridVector to, int numerator, int denominator)
        {
            GridVector delta = to - from;
            return from + delta * numerator / denominator;
        }

        /// <summary>
        /// Ties go to b.
        /// </summary>
        public static GridVector Max(GridVector a, GridVector b)
        {
            return a.Magnitude() > b.Magnitude() ? a : b;
        }

        /// <summary>
        /// The zero vector has no direction, so it maps to up instead of dividing by a zero
        /// magnitude; (3,4) gives (0.6,0.8).
        /// </summary>
        public GridVector Normalised()
        {
            if (this == zero)
            {
                return up;
            }
            
            return this / Magnitude();
        }

        /// <summary>
        /// Maps (x, y) to (-y, x), a quarter turn counter-clockwise with y up, so right becomes up.
        /// </summary>
        public GridVector CCW90()
        {
            return new GridVector(-y, x);
        }
    }
}
