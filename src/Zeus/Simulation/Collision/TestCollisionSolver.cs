/*
 * Runs fixed collision cases through CollisionSolver.TestCollision and logs each stage through
 * log4net, returning false at the first case whose result disagrees with what is expected. Each
 * case builds circles, ellipses or rectangles whose Centre is a delegate returning a constant
 * position. It then checks a pair that is apart, a pair that is touching or close, and a pair that
 * overlaps or is contained. Touching shapes are expected to collide, so the solver's boundary
 * comparison has to include equality for these cases to pass.
 */
using Zeus.Simulation.Collision;

namespace Zeus.Simulation.Collision
{
    /// <summary>
    /// Quick and dirty unit test for collision because we can't run proper unit tests in Unity (at least not easily)
    /// </summary>
    public static class TestCollisionSolver
    {
        /// <summary>
        /// The logger is obtained for the ZeusSimulation type, so these messages appear under that
        /// type's logger.
        /// </summary>
        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ZeusSimulation));

        public static bool RunTests()
        {
            Logger.Info("Running collision test");
            
            // Groups run in a fixed order and stop at the first failing group; later groups are
            // not run, and only the failing group's error is logged.
            if (!RunCircleToCircleCollision())
            {
                Logger.Error("Circle to circle collision tests failed");
                return false;
            }

            if (!RunEllipseToEllipseCollision())
            {
                Logger.Error("Ellipse to Ellipse collision tests failed");
                return false;
            }

            if (!RunCircleToRectangleCollision())
            {
                Logger.Error("Circle to Rectangle collision tests failed");
                return false;
            }

            if (!RunEllipseToRectangleCollision())
            {
                Logger.Error("Ellipse to Rectangle collision tests failed");
                return false;
            }

            return true;
        }

        public static bool RunEllipseToRectangleCollision()
        {
            // Each TestCollision call overwrites this through its out parameter; only the returned
            // flag is checked, never the collision details.
            CollisionSolver.CollisionInfo info = new CollisionSolver.CollisionInfo();
            
            Logger.Info("Running ellipse to rectangle collision test");
            Ellipse ellipse = new Ellipse()
            {
                Centre = () => GridVector.zero,
                Radius = new GridVector(10, 8)
            };
            // Centred at (25, 0) with half extents (10, 20), this rectangle spans x 15 to 35 and y
            // -20 to 20.
            Rectangle rectangleFar = new Rectangle()
            {
                Centre = () => new GridVector(25, 0),
                HalfExtents = new GridVector(10, 20)
            };
            // The ellipse's horizontal radius of 10 reaches x = 10, leaving a gap of 5 before the
            // rectangle's left edge at 15.
            if (CollisionSolver.TestCollision(ellipse, rectangleFar, out info))
            {
                Logger.Error("An ellipse and rectangle that are expected not to collide are reporting a collision.");
                return false;
            }
            
            Ellipse ellipseNear = new Ellipse()
            {
                Centre = () => new GridVector(0.8f, 14.2f),
                Radius = new GridVector(10, 8)
            };
            // Centred at (0.8, 14.2), the ellipse reaches at most x = 10.8, which is still short
            // of x = 15, so no contact is expected.
            if (CollisionSolver.TestCollision(ellipseNear, rectangleFar, out info))
            {
                Logger.Error("An ellipse and rectangle that are expected not to collide are reporting a collision.");
                return false;
            }
            
            Rectangle rectangleBig = new Rectangle()
            {
                Centre = () => GridVector.zero,
                HalfExtents = new GridVector(12, 12)
            };
            // Half extents of 12 enclose the 10 by 8 ellipse completely, and containment with no
            // edge crossing must still count as a collision.
            if (!CollisionSolver.TestCollision(ellipse, rectangleBig, out info))
            {
                Logger.Error("An ellipse fully inside of a rectangle are not reporting a collision.");
                return false;
            }
            
            Ellipse ellipse2 = new Ellipse()
            {
                Centre = () => new GridVector(19, 0),
                Radius = new GridVector(10, 8)
            };
            // At x = 19 the ellipse spans x 9 to 29, overlapping the rectangle's span of 15 to 35.
            if (!CollisionSolver.TestCollision(ellipse2, rectangleFar, out info))
            {
                Logger.Error("An ellipse colliding with a rectangle is not reporting a collision.");
                return false;
            }

            return true;
        }
        
        public static bool RunCircleToRectangleCollision()
        {
            CollisionSolver.CollisionInfo info = new CollisionSolver.CollisionInfo();
            
            Logger.Info("Running circle to rectangle collision test");
            Circle circle = new Circle()
            {
                Centre = () => GridVector.zero,
                Radius = 10
            };
            Rectangle rectangleFar = new Rectangle()
            {
                Centre = () => new GridVector(25, 0),
                HalfExtents = new GridVector(10, 20)
            };
            // The radius-10 circle ends at x = 10, five units short of the rectangle's left edge
            // at 15.
            if (CollisionSolver.TestCollision(circle, rectangleFar, out info))
            {
                Logger.Error("A circle and rectangle that are expected not to collide are reporting a collision.");
                return false;
            }
            
            Circle circleNear = new Circle()
            {
                Centre = () => new GridVector(0.8f, 14.2f),
                Radius = 10
            };
            // The rectangle point closest to (0.8, 14.2) is (15, 14.2), which is 14.2 away and
            // more than the radius of 10.
            if (CollisionSolver.TestCollision(circleNear, rectangleFar, out info))
            {
                Logger.Error("A circle and rectangle that are expected not to collide are reporting a collision.");
                return false;
            }
            
            Rectangle rectangleBig = new Rectangle()
            {
                Centre = () => GridVector.zero,
                HalfExtents = new GridVector(12, 12)
            };
            // The radius-10 circle sits wholly inside the 24 by 24 square without touching its
            // edges, so this checks containment rather than edge overlap.
            if (!CollisionSolver.TestCollision(circle, rectangleBig, out info))
            {
                Logger.Error("A circle fully inside of a rectangle are not reporting a collision.");
                return false;
            }
            
            Circle circle2 = new Circle()
            {
                Centre = () => new GridVector(19, 0),
                Radius = 10
            };
            // Centred at x = 19, the circle spans x 9 to 29 and crosses the rectangle's left edge
            // at 15.
            if (!CollisionSolver.TestCollision(circle2, rectangleFar, out info))
            {
                Logger.Error("A circle colliding with a rectangle is not reporting a collision.");
                return false;
            }

            return true;
        }

        private static bool RunEllipseToEllipseCollision()
        {
            Logger.Info("Running ellipse to ellipse collision test");
            Ellipse ellipse = new Ellipse()
            {
                Centre = () => GridVector.zero,
                Radius = new GridVector(50, 40)
            };

            Ellipse ellipse1 = new Ellipse()
            {
                Centre = () => new GridVector(25, 60),
                Radius = new GridVector(10, 8)
            };

            CollisionSolver.CollisionInfo info;
            // At x = 25 the large ellipse only reaches about y = 34.6 (40 times the square root of
            // 0.75), while the small one's lowest point is y = 52, so they stay apart.
            if (CollisionSolver.TestCollision(ellipse, ellipse1, out info))
            {
                Logger.Error("Two ellipses that are apart have shown to collide.");
                return false;
            }

            Ellipse ellipse2 = new Ellipse()
            {
                Centre = () => new GridVector(60, 0),
                Radius = new GridVector(10, 8)
            };

            // Horizontal radii of 50 and 10 meet exactly at x = 50 on the x axis, so this is the
            // touching case.
            if (!CollisionSolver.TestCollision(ellipse, ellipse2, out info))
            {
                Logger.Error("Two ellipses that should just be touching show as not colliding.");
                return false;
            }

            Ellipse ellipse3 = new Ellipse()
            {
                Centre = () => new GridVector(20, 0),
                Radius = new GridVector(20, 20)
            };

            // The round ellipse of radius 20 centred at x = 20 spans x 0 to 40, well inside the
            // larger ellipse's reach.
            if (!CollisionSolver.TestCollision(ellipse, ellipse3, out info))
            {
                Logger.Error("Two ellipses that overlap show as not colliding.");
                return false;
            }


            return true;
        }

        private static bool RunCircleToCircleCollision()
        {
            Logger.Info("Running circle to circle collision test");
            CollisionSolver.CollisionInfo info;
            Circle circle = new Circle()
            {
                Centre = () => GridVector.zero,
                Radius = 10
            };
            
            Circle circleFar = new Circle()
            {
                Centre = () => new GridVector(15.2f, 0),
                Radius = 5
            };
            
            // Centres 15.2 apart exceed the radius sum of 10 + 5 = 15 by 0.2, so no collision is
            // expected.
            if(CollisionSolver.TestCollision(circle, circleFar, out info))
            {
                Logger.Error("Two circles that are apart have shown to collide.");
                return false;
            }

            Circle circleTouching = new Circle()
            {
                Centre = () => new GridVector(15, 0),
                Radius = 5
            };

            // Centres exactly 15 apart equal the radius sum, and this touching case must report a
            // collision.
            if (!CollisionSolver.TestCollision(circle, circleTouching, out info))
            {
                Logger.Error("Two circles that should just be touching show as not colliding.");
                return false;
            }

            Circle circleOverlap = new Circle()
            {
                Centre = () => new GridVector(10, 0),
                Radius = 5
            };

            // Centres 10 apart, against a radius sum of 15, give an overlap of 5.
            if (!CollisionSolver.TestCollision(circle, circleOverlap, out info))
            {
                Logger.Error("Two circles that overlap show as not colliding.");
                return false;
            }

            return true;
        }
    }
}
