/*
 * Produces positions for a group of units around a centre point on a navigation map, plus a
 * separate point for the group's info display. GenerateStandardPositions picks a hand-placed
 * layout for certain sizes and passes it through FixInvalidPositions. That step moves each blocked
 * or off-map point to the first valid one on an outward square spiral. Every other size gets a
 * spiral layout built directly. Both spirals share the same walk, in which Positioner decides
 * after each step whether to turn and the Directions table supplies four tilted step vectors. A
 * null map skips every validity check.
 */
using Zeus.Simulation.Navigation;

namespace Zeus.Simulation
{
    public static class PositioningHelper
    {
        /// <summary>
        /// Counts steps along a square spiral so that the walker turns after runs of 1, 1, 2, 2, 3,
        /// 3 and so on steps; majorCount is the current run length and minorCount flips between -1
        /// and 0 so the run grows on every second turn.
        /// </summary>
        private class Positioner
        {
            private int majorCount;
            private int minorCount;
            private int counter;
            /// <summary>
            /// counter starts at -1 so the first call only brings it to 0 and returns false;
            /// traced, the calls return false, true, true, false, true, false, true, so starting
            /// from direction 0 the walker takes one step in 0, one in 1, two in 2, two in 3, three
            /// in 0.
            /// </summary>
            public Positioner()
            {
                majorCount = 1;
                minorCount = -1;
                counter = -1;
            }

            /// <summary>
            /// Returns true when the caller should turn before its next step; the counter resets at
            /// every turn.
            /// </summary>
            public bool WindOnwards()
            {
                counter++;
                if (counter == majorCount)
                {
                    counter = 0;
                    minorCount++;
                    if (minorCount == 1)
                    {
                        minorCount = -1;
                        majorCount++;
                    }
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Directions is initialised after these two fields because static initialisers run in
        /// textual order; if it were placed above them, it would be built from zeros.
        /// </summary>
        private static readonly int majorLength = 25;
        private static readonly int minorLength = 4;

        /// <summary>
        /// Each vector is the previous one turned 90° clockwise, (x, y) to (y, -x), so four runs
        /// close one lap; each step is about 25.3 units long, and the 4-unit sideways part tilts
        /// the spiral's square.
        /// </summary>
        private static readonly GridVector[] Directions =
        {
            new GridVector(minorLength, majorLength),
            new GridVector(majorLength, -minorLength),
            new GridVector(-minorLength, -majorLength),
            new GridVector(-majorLength, minorLength)
        };

        // extended struct to return positions for infos so to separate them from units
        public struct StandardPositions
        {
            /// <summary>
            /// For the fixed layouts, FixInvalidPositions has already moved these entries onto
            /// valid cells; for other sizes they come straight from the spiral.
            /// </summary>
            public GridVector[] unitPositions;
            /// <summary>
            /// Computed from the requested centre rather than from the corrected unit positions,
            /// and never checked against the map.
            /// </summary>
            public GridVector infoPosition;
        }

        /// <summary>
        /// Sizes with a case get a fixed layout, mirrored in x when isFlipped is set (the 1- and
        /// 2-unit layouts ignore the flag); every other size, including 0, falls to the spiral in
        /// the default branch.
        /// </summary>
        public static StandardPositions GenerateStandardPositions(GridVector centre, int quantity, NavigationMap map, bool isFlipped)
        {
            // SUPPORTED BATTLE SIZES ARE 1, 2, 3, 4, 6, 10, 12, 14, 16

            switch (quantity)
            {
                case 1: return GenerateStandard1(centre, map);
                case 2: return GenerateStandard2(centre, map);
                case 3: return GenerateStandard3(centre, map, isFlipped);
                case 4: return GenerateStandard4(centre, map, isFlipped);
                case 6: return GenerateStandard6(centre, map, isFlipped);
                case 10: return GenerateStandard10(centre, map, isFlipped);
                case 12: return GenerateStandard12(centre, map, isFlipped);
                case 14: return GenerateStandard14(centre, map, isFlipped);
                case 16: return GenerateStandard16(centre, map, isFlipped);
                default:
                    // On an open map with quantity 5, the spiral gives centre, +(4,25), +(29,21),
                    // +(25,-4) and +(21,-29), so maxY is 25 and the info point lands at centre +
                    // (0, 65); a null map yields only centre, whatever the quantity.
                    GridVector[] positions = GenerateWindingPositions(centre, quantity, map);
                    // maxY starts at 0, so the info position is never placed below centre.y + 40
                    // even if every unit is below the centre.
                    float maxY = 0;
                    foreach (GridVector position in positions)
                        if (position.y - centre.y > maxY)
                            maxY = position.y - centre.y;
                    // maxY is measured relative to centre, so the info offset follows only the
                    // spread of the units.
                    return new StandardPositions { unitPositions = positions, infoPosition = centre + new GridVector(0, maxY + 40) };
            }
        }

        private static StandardPositions GenerateStandard1(GridVector centre, NavigationMap map)
        {
            // A lone unit sits on centre, or on the first valid spiral cell from it.
            GridVector[] positions = { centre };
            FixInvalidPositions(positions, map);
            return new StandardPositions { unitPositions = positions, infoPosition = centre + new GridVector(0, 50) };
        }

        private static StandardPositions GenerateStandard2(GridVector centre, NavigationMap map)
        {
            // Two units sit 15 above and 15 below centre; the pair is symmetric in x, so no flip
            // is needed.
            GridVector[] positions = { centre + new GridVector(0, 15), centre + new GridVector(0, -15) };
            FixInvalidPositions(positions, map);
            return new StandardPositions { unitPositions = positions, infoPosition = centre + new GridVector(0, 50) };
        }

        private static StandardPositions GenerateStandard3(GridVector centre, NavigationMap map, bool isFlipped)
        {
            // isFlipped negates every x offset, which mirrors the triangle about the vertical
            // through centre: one unit 20 ahead and two 10 behind at ±18.
            GridVector[] positions =
            {
                centre + new GridVector(isFlipped ? -20: 20, 0),
                centre + new GridVector(isFlipped ? 10 : -10, 18),
                centre + new GridVector(isFlipped ? 10 : -10, -18)
            };
            FixInvalidPositions(positions, map);
            return new StandardPositions { unitPositions = positions, infoPosition = centre + new GridVector(isFlipped ? -5 : 5, 75) };
        }

        private static StandardPositions GenerateStandard4(GridVector centre, NavigationMap map, bool isFlipped)
        {
            // The first three entries repeat the 3-unit triangle; the fourth sits 36 above the
            // lead unit.
            GridVector[] positions =
            {
                centre + new GridVector(isFlipped ? -20: 20, 0),
                centre + new GridVector(isFlipped ? 10 : -10, 18),
                centre + new GridVector(isFlipped ? 10 : -10, -18),
                centre + new GridVector(isFlipped ? -20: 20, 36),
            };
            FixInvalidPositions(positions, map);
            return new StandardPositions { unitPositions = positions, infoPosition = centre + new GridVector(5, 75) };
        }

        private static StandardPositions GenerateStandard6(GridVector centre, NavigationMap map, bool isFlipped)
        {
            GridVector[] positions =
            {
                centre + new GridVector(isFlipped ? -10: 10, 18),
                centre,
                centre + new GridVector(isFlipped ? -10: 10, -18),
                centre + new GridVector(isFlipped ? 10: -10, 18),
                centre + new GridVector(isFlipped ? -20 : 20, 0),
                centre + new GridVector(isFlipped ? 10 : -10, -18)
            };
            FixInvalidPositions(positions, map);
            return new StandardPositions { unitPositions = positions, infoPosition = centre + new GridVector(0, 55) };
        }

        private static StandardPositions GenerateStandard10(GridVector centre, NavigationMap map, bool isFlipped)
        {
            // A hand-placed scatter; the 12-, 14- and 16-unit layouts repeat these ten entries in
            // the same order and append more, so unit i keeps its spot across those sizes.
            GridVector[] positions =
            {
                centre + new GridVector(isFlipped ? 24 : -24, -42),
                centre + new GridVector(isFlipped ? -12 : 12, -36),
                centre + new GridVector(isFlipped ? 38 : -38, -26),
                centre + new GridVector(isFlipped ? 14 : -14, -18),
                centre + new GridVector(isFlipped ? -32 : 32, 22),
                centre + new GridVector(isFlipped ? -16 : 16, -10),
                centre + new GridVector(isFlipped ? 32 : -32, 0),
                centre + new GridVector(isFlipped ? -4 : 4, 4),
                centre + new GridVector(isFlipped ? 16 : -16, 12),
                centre + new GridVector(isFlipped ? -30 : 30, 10)
            };
            FixInvalidPositions(positions, map);
            return new StandardPositions { unitPositions = positions, infoPosition = centre + new GridVector(0, 70) };
        }

        private static StandardPositions GenerateStandard12(GridVector centre, NavigationMap map, bool isFlipped)
        {
            // The ten entries of the 10-unit layout plus two points above centre.
            GridVector[] positions =
            {
                centre + new GridVector(isFlipped ? 24 : -24, -42),
                centre + new GridVector(isFlipped ? -12 : 12, -36),
                centre + new GridVector(isFlipped ? 38 : -38, -26),
                centre + new GridVector(isFlipped ? 14 : -14, -18),
                centre + new GridVector(isFlipped ? -32 : 32, 22),
                centre + new GridVector(isFlipped ? -16 : 16, -10),
                centre + new GridVector(isFlipped ? 32 : -32, 0),
                centre + new GridVector(isFlipped ? -4 : 4, 4),
                centre + new GridVector(isFlipped ? 16 : -16, 12),
                centre + new GridVector(isFlipped ? -30 : 30, 10),
                centre + new GridVector(isFlipped ? -18 : 18, 26),
                centre + new GridVector(isFlipped ? 8 : -8, 34)
            };
            FixInvalidPositions(positions, map);
            return new StandardPositions { unitPositions = positions, infoPosition = centre + new GridVector(0, 70) };
        }

        private static StandardPositions GenerateStandard14(GridVector centre, NavigationMap map, bool isFlipped)
        {
            GridVector[] positions =
            {
                centre + new GridVector(isFlipped ? 24 : -24, -42),
                centre + new GridVector(isFlipped ? -12 : 12, -36),
                centre + new GridVector(isFlipped ? 38 : -38, -26),
                centre + new GridVector(isFlipped ? 14 : -14, -18),
                centre + new GridVector(isFlipped ? -32 : 32, 22),
                centre + new GridVector(isFlipped ? -16 : 16, -10),
                centre + new GridVector(isFlipped ? 32 : -32, 0),
                centre + new GridVector(isFlipped ? -4 : 4, 4),
                centre + new GridVector(isFlipped ? 16 : -16, 12),
                centre + new GridVector(isFlipped ? -30 : 30, 10),
                centre + new GridVector(isFlipped ? -18 : 18, 26),
                centre + new GridVector(isFlipped ? 8 : -8, 34),
                centre + new GridVector(isFlipped ? 38 : -38, 24),
                centre + new GridVector(isFlipped ? -34 : 34, -42),
            };
            FixInvalidPositions(positions, map);
            return new StandardPositions { unitPositions = positions, infoPosition = centre + new GridVector(0, 70) };
        }

        private static StandardPositions GenerateStandard16(GridVector centre, NavigationMap map, bool isFlipped)
        {
            // The 14-unit list plus two corner points; the info point rises to 73 here, while the
            // 10-, 12- and 14-unit layouts use 70.
            GridVector[] positions =
            {
                centre + new GridVector(isFlipped ? 24 : -24, -42),
                centre + new GridVector(isFlipped ? -12 : 12, -36),
                centre + new GridVector(isFlipped ? 38 : -38, -26),
                centre + new GridVector(isFlipped ? 14 : -14, -18),
                centre + new GridVector(isFlipped ? -32 : 32, 22),
                centre + new GridVector(isFlipped ? -16 : 16, -10),
                centre + new GridVector(isFlipped ? 32 : -32, 0),
                centre + new GridVector(isFlipped ? -4 : 4, 4),
                centre + new GridVector(isFlipped ? 16 : -16, 12),
                centre + new GridVector(isFlipped ? -30 : 30, 10),
                centre + new GridVector(isFlipped ? -18 : 18, 26),
                centre + new GridVector(isFlipped ? 8 : -8, 34),
                centre + new GridVector(isFlipped ? 38 : -38, 24),
                centre + new GridVector(isFlipped ? -34 : 34, -42),
                centre + new GridVector(isFlipped ? -34 : 34, 38),
                centre + new GridVector(isFlipped ? 44 : -44, -44),
            };
            FixInvalidPositions(positions, map);
            return new StandardPositions { unitPositions = positions, infoPosition = centre + new GridVector(0, 73) };
        }

        /// <summary>
        /// A negative quantity gives null, and a null map gives a one-element array holding centre.
        /// Otherwise the first unit goes on the first valid cell of the spiral from centre, and
        /// each later unit on the next valid cell along that same spiral, since positioner and
        /// currentDir carry over between units.
        /// </summary>
        private static GridVector[] GenerateWindingPositions(GridVector centre, int quantity, NavigationMap map)
        {
            var units = quantity >= 0 ? new GridVector[quantity] : null;
            if (units == null)
            {
                return null;
            }

            if (map == null)
            {
                return new[] { centre };
            }

            Positioner positioner = new Positioner();
            int currentDir = 0;

            GridVector currentVector = centre;
            // Walk the spiral until the starting cell is valid; the walker's state then continues
            // into the loop instead of restarting.
            while (!IsValidPosition(currentVector, map))
            {
                if (positioner.WindOnwards())
                    currentDir = (currentDir + 1) % 4;
                currentVector += Directions[currentDir];
            }

            for (int i = 0; i < quantity; ++i)
            {
                units[i] = currentVector;
                if (positioner.WindOnwards())
                    currentDir = (currentDir + 1) % 4;
                currentVector += Directions[currentDir];

                // Skip off-map or blocked cells while keeping the spiral going; the spiral never
                // returns to a visited cell, so no two units share one.
                while (!IsValidPosition(currentVector, map))
                {
                    if (positioner.WindOnwards())
                        currentDir = (currentDir + 1) % 4;
                    currentVector += Directions[currentDir];
                }
            }

            return units;
        }

        /// <summary>
        /// Replaces each entry in place; entries are corrected independently, each with a fresh
        /// spiral, so two blocked entries can land on the same valid cell.
        /// </summary>
        private static void FixInvalidPositions(GridVector[] positions, NavigationMap map)
        {
            int numOfPositions = positions.Length;
            for (int i = 0; i < numOfPositions; ++i)
            {
                GridVector candidatePosition = positions[i];
                positions[i] = GetClosestAlternative(candidatePosition, map);
            }
        }

        /// <summary>
        /// Returns position itself when it is valid or map is null; otherwise it returns the first
        /// valid cell met along the outward spiral, which comes first in spiral order but is not
        /// necessarily nearest by distance. For example, if position and position+(4,25) are both
        /// blocked but position+(29,21) is free, that cell is the result.
        /// </summary>
        private static GridVector GetClosestAlternative(GridVector position, NavigationMap map)
        {
            if (map == null)
            {
                return position;
            }

            Positioner positioner = new Positioner();
            int currentDir = 0;

            GridVector currentVector = position;
            while (!IsValidPosition(currentVector, map))
            {
                if (positioner.WindOnwards())
                    currentDir = (currentDir + 1) % 4;
                currentVector += Directions[currentDir];
            }

            return currentVector;
        }

        /// <summary>
        /// The &amp;&amp; short-circuits, so IsBlocked is only asked about positions the map
        /// contains.
        /// </summary>
        private static bool IsValidPosition(GridVector position, NavigationMap map)
        {
            return map.Contains(position) && !map.IsBlocked(position);
        }
    }
}
