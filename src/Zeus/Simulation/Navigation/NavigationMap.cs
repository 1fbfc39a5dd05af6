/*
 * Holds a grid of integer heat values over the play area in one row-major array, where -1 marks an
 * unreached cell and -2 a blocked one. GenerateHeatMap first resets the grid, marking as Blocked
 * each cell whose sampled point lies inside a blocker rectangle. It then floods outward from each
 * objective, letting an INavMapDefiner choose each cell's heat and which neighbours to visit next.
 * Queries scale a world position by width or height over mappingScale to find its cell, then read
 * heat, test blocking, or take the difference of neighbouring heats as a steering vector.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zeus.Simulation.Navigation
{
    public class NavigationMap
    {
        static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ZeusSimulation));

        /// <summary>
        /// Sentinel heats: Empty is a cell no flood has reached yet and Blocked is a cell inside a
        /// blocker, so code must compare against both before doing arithmetic on a cell.
        /// </summary>
        public static readonly int Empty = -1;
        public static readonly int Blocked = -2;

        readonly int mapSize;
        readonly int width;
        readonly int height;
        /// <summary>
        /// Row-major cells: cell (x, y) lives at y * width + x, so with width 20 the cell (10, 3)
        /// is index 70.
        /// </summary>
        readonly int[] heatMap;
        /// <summary>
        /// World units spanning the whole grid on each axis: position x maps to column width * x /
        /// mappingScale, so width 20 and mappingScale 1000 put x = 500 in column 10.
        /// </summary>
        readonly int mappingScale;

        /// <summary>
        /// Both queues are reused by every FloodFill call: floodQueue collects the next wave while
        /// frontier holds the wave being processed, and both are drained before FloodFill returns.
        /// </summary>
        readonly Queue<GridVector> floodQueue = new Queue<GridVector>();
        readonly Queue<GridVector> frontier = new Queue<GridVector>();

        /// <summary>
        /// The grid starts uniformly Empty or Zero; blockers are only applied when GenerateHeatMap
        /// runs.
        /// </summary>
        public NavigationMap(int width, int height, int mappingScale, ClearType clearType)
        {
            this.width = width;
            this.height = height;
            mapSize = width * height;
            heatMap = new int[mapSize];
            this.mappingScale = mappingScale;

            ClearMap(clearType);
        }

        /// <summary>
        /// The internal representation of the map.
        /// </summary>
        public int[] HeatMap {
            // Returns the array itself, so a caller's writes change the map.
            get { return heatMap; }
        }

        public GridVector GetMapCell(GridVector position)
        {
            return new GridVector() { x = this.width * position.x / mappingScale, y = this.height * position.y / mappingScale };
        }

        /// <summary>
        /// The start cell is never tested, only its neighbours outward, so a free start still
        /// yields a neighbour offset; free cell (4, 6) from cell (4, 7) gives (0, -1000).
        /// </summary>
        public GridVector GetDirectionToNearestNonBlockedPosition(GridVector position)
        {
            var cell = GetMapCell(position);
            var nearestNonBlockedCell = GetNearestNonBlockedCell(cell);
            return (nearestNonBlockedCell - cell) * 1000;
        }

        public void Reset(ClearType clearType)
        {
            ClearMap(clearType);
        }

        /// <summary>
        /// The reset must come first, because the definer treats Empty cells as unreached.
        /// Objectives are then flooded in turn over heats left by earlier ones.
        /// </summary>
        public void GenerateHeatMap(IEnumerable<GridVector> objectives, GridRect[] blockers, INavMapDefiner definer)
        {
            ResetMap(blockers);

            CreateMapFromObjectives(objectives, definer);
        }

        /// <summary>
        /// Reset all points in the map grid. This is an easily testable step to preparing the grid
        /// for further processing.
        /// </summary>
        void ResetMap(GridRect[] blockers)
        {
            // Without blockers every cell becomes Empty, with none Blocked.
            if (blockers == null) 
                ClearMap(ClearType.Empty);
            else
                ClearMap(blockers);
        }

        void CreateMapFromObjectives(IEnumerable<GridVector> objectives, INavMapDefiner definer)
        {
            foreach (var objective in objectives)
            {
                var cell = new GridVector() { x = this.width * objective.x / mappingScale, y = this.height * objective.y / mappingScale };
                FloodFill(cell, definer);
            }
        }

        public override string ToString()
        {
            var str = new System.Text.StringBuilder();
            // Values are comma-separated, with a newline after every width values, so each grid
            // row prints as one line.
            for (var i = 0; i < mapSize; ++i)
            {
                str.Append(heatMap[i]);
                str.Append((i + 1) % width == 0 ? "\n" : ", ");
            }
            return str.ToString();
        }
        
        public int GetCellHeat(GridVector cell)
        {
            return heatMap[GridVectorToMapIndex(cell)];
        }

        /// <summary>
        /// Blocked cells keep their sentinel. An index outside the array is caught and logged; a
        /// column past the right edge, though, lands in the next row.
        /// </summary>
        public void AddHeat(GridVector position, int heatChange)
        {
            var cell = new GridVector() { x = this.width * position.x / mappingScale, y = this.height * position.y / mappingScale };
            var index = GridVectorToMapIndex(cell);

            try
            {
                if (heatMap[index] != Blocked)
                    heatMap[index] += heatChange;
            }
            catch(IndexOutOfRangeException e)
            {
                logger.Error("Unit out of bounds tried to add heat: {0}" + position, e);
            }
        }

        /// <summary>
        /// Detects if the map at the given position is a blocked position.
        /// </summary>
        public bool IsBlocked(GridVector position)
        {
            try
            {
                // Positions outside the grid count as blocked, so the map edge behaves like a
                // wall.
                if (!Contains(position)) return true;
                var cell = new GridVector() { x = width * position.x / mappingScale, y = height * position.y / mappingScale };
                return heatMap[GridVectorToMapIndex(cell)] == Blocked;
            }
            catch (IndexOutOfRangeException)
            {
                logger.DebugFormat("Failed to find blockmap entry at positin {0}", position);
                return true;
            }
        }

        /// <summary>
        /// Detects if the map at the given position is a blocked position.
        /// </summary>
        public bool IsBlocked(int x, int y)
        {
            try
            {
                if (!Contains(x, y)) return true;
                return heatMap[CoordsToMapIndex(x, y)] == Blocked;
            }
            catch (IndexOutOfRangeException)
            {
                logger.DebugFormat("Failed to find blockmap entry at cell ({0}, {1})", x, y);
                return true;
            }
        }

        /// <summary>
        /// Detects if the cell is empty of any value.
        /// </summary>
        public bool IsEmpty(int x, int y)
        {
            try
            {
                // No bounds check here: an x beyond width reads a cell in the next row, and only
                // an index outside the whole array yields false.
                return heatMap[CoordsToMapIndex(x, y)] == Empty;
            }
            catch (IndexOutOfRangeException)
            {
                logger.DebugFormat("Failed to find empty map entry at cell ({0}, {1})", x, y);
                return false;
            }
        }

        /// <summary>
        /// Like CalculateVector, but an axis becomes 0 when either neighbour on it is Blocked
        /// instead of substituting the cell's own heat.
        /// </summary>
        public GridVector GetSafeVector(GridVector position)
        {
            var cell = new GridVector() { x = (int)(this.width * position.x / mappingScale), y = (int)(this.height * position.y / mappingScale) };
            var index = GridVectorToMapIndex(cell);

            var x = EstimateSafeDerivative((int)cell.x, index, 1, this.width);
            var y = EstimateSafeDerivative((int)cell.y, index, this.width, this.height);

            return new GridVector(x, y);
        }

        /// <summary>
        /// Returns a vector pointing toward lower heat. With left 3000 and right 1000 the x part is
        /// 3000 - 1000 = 2000, pointing right.
        /// </summary>
        public GridVector CalculateVector(GridVector position)
        {
            var cell = new GridVector() { x = this.width * position.x / mappingScale, y = this.height * position.y / mappingScale };
            var index = GridVectorToMapIndex(cell);

            if (heatMap[index] == Blocked)
            {
                return GridVector.zero;
            }

            var x = EstimateDerivative((int) cell.x, index, 1, this.width);
            var y = EstimateDerivative((int) cell.y, index, this.width, this.height);

            return new GridVector(x, y);
        }

        /// <summary>
        /// Tests the scaled cell before any int cast, so a fractional column such as 19.5 still
        /// counts as inside a grid 20 wide.
        /// </summary>
        public bool Contains(GridVector position)
        {
            var cell = PositionToCell(position);
            if (cell.x < 0) return false;
            if (cell.x >= width) return false;
            if (cell.y < 0) return false;
            return cell.y < height;
        }

        GridVector PositionToCell(GridVector position)
        {
            return new GridVector() { x = this.width * position.x / mappingScale, y = this.height * position.y/ mappingScale };
        }

        public bool Contains(int x, int y)
        {
            if (x < 0) return false;
            if (x >= width) return false;
            if (y < 0) return false;
            return y < height;
        }

        int GetElementValue(int value, int bound, int index, int delta)
        {
            // On the edge of the grid the cell itself stands in for the missing neighbour, making
            // the difference one-sided.
            var newIndex = value == bound ? index : index + delta;
            var h = heatMap[newIndex];
            // A Blocked neighbour is replaced by the cell's own heat, so it adds nothing to the
            // slope; an Empty neighbour still counts as -1.
            return (h == Blocked) ? heatMap[index] : h;
        }

        /// <summary>
        /// indexDelta 1 steps along a row and width steps between rows, so the same routine serves
        /// both axes. Left heat 2000, blocked right, cell 1200: 2000 - 1200 = 800.
        /// </summary>
        int EstimateDerivative(int value, int index, int indexDelta, int upperBound)
        {
            var leftValue = GetElementValue(value, 0, index, -indexDelta);
            var rightValue = GetElementValue(value, upperBound - 1, index, indexDelta);
            return leftValue - rightValue;
        }

        int GetSafeElementValue(int value, int bound, int index, int delta, out bool isBlocked)
        {
            var newIndex = value == bound ? index : index + delta;
            var h = heatMap[newIndex];
            isBlocked = (h == Blocked);

            return h;
        }

        int EstimateSafeDerivative(int value, int index, int indexDelta, int upperBound)
        {
            bool isBlocked;
            // The right neighbour is only read once the left is known to be unblocked.
            var leftValue = GetSafeElementValue(value, 0, index, -indexDelta, out isBlocked);
            if (isBlocked)
            {
                return 0;
            }

            var rightValue = GetSafeElementValue(value, upperBound - 1, index, indexDelta, out isBlocked);
            return isBlocked ? 0 : leftValue - rightValue;
        }

        /// <summary>
        /// Each cell is sampled at its top-left corner in world units: with width 20 and
        /// mappingScale 1000, column 3 samples x = 150. A blocker that misses that point leaves the
        /// cell Empty.
        /// </summary>
        void ClearMap(GridRect[] blockers)
        {
            for (var i = 0; i < mapSize; ++i)
            {
                var cell = MapIndexToGridVector(i);
                var mappedPosition = new GridVector() { x = (mappingScale * cell.x / width), y = (mappingScale * cell.y / height) };

                heatMap[i] = blockers.Any(blocker => blocker.Contains(mappedPosition)) ? Blocked : Empty;
            }
        }

        /// <summary>
        /// Each objective's goal cell gets heat 0 whatever it held, including Blocked.
        /// </summary>
        void FloodFill(GridVector goal, INavMapDefiner definer)
        {
            // First in all outer maps fill initial pointers:
            heatMap[GridVectorToMapIndex(goal)] = 0;

            // find all initial cells to add:
            var cellsToAdd = definer.PositionsToAdd(goal, this);
            if (cellsToAdd != null)
            {
                // start the frontier off with neighbours to goal
                foreach (var coordinate in cellsToAdd)
                {
                    floodQueue.Enqueue(coordinate);
                }
            }

            // Works in waves: the pending cells move into frontier, and each is given its heat
            // from the definer. The cells it reports are queued for the next wave, and the loop
            // ends once a wave queues nothing.
            while (floodQueue.Count > 0)
            {
                while (floodQueue.Count > 0) frontier.Enqueue(floodQueue.Dequeue());
                while (frontier.Count > 0)
                {
                    var cell = frontier.Dequeue();
                    var index = GridVectorToMapIndex(cell);
                    heatMap[index] = definer.HeatToSet(cell, this);
                    var coordsToAdd = definer.PositionsToAdd(cell, this);
                    if (coordsToAdd == null)
                    {
                        continue;
                    }
                    foreach (var coordinate in coordsToAdd)
                    {
                        // Duplicates are only checked against the next wave, so a cell may be
                        // processed again in a later wave when the definer reports that its heat
                        // can still drop.
                        if (!floodQueue.Contains(coordinate))
                        {
                            floodQueue.Enqueue(coordinate);
                        }
                    }
                }
            }
        }

        GridVector MapIndexToGridVector(int index)
        {
            // Inverse of GridVectorToMapIndex: index 70 with width 20 is (10, 3).
            return new GridVector(index % width, index / width);
        }

        int GridVectorToMapIndex(GridVector cell)
        {
            return (int)cell.y * width + (int)cell.x;
        }

        int CoordsToMapIndex(int x, int y)
        {
            return y * width + x;
        }

        void ClearMap(ClearType clearType)
        {
            var clearValue = GetClearValue(clearType);
            for (var i = 0; i < mapSize; ++i)
            {
                heatMap[i] = clearValue;
            }
        }

        /// <summary>
        /// Any other value clears to Empty.
        /// </summary>
        int GetClearValue(ClearType clearType)
        {
            switch (clearType)
            {
                case ClearType.Empty:
                    return Empty;
                case ClearType.Zero:
                    return 0;
                default:
                    return Empty;
            }
        }

        /// <summary>
        /// Breadth-first search that expands only through Blocked cells and stops at the first cell
        /// that is not Blocked, so the hit is the nearest by four-way steps.
        /// </summary>
        GridVector GetNearestNonBlockedCell(GridVector cell)
        {
            var searchFrontier = new Queue<GridVector>();
            var closedList = new List<GridVector>();
            AddNeighbors(cell, searchFrontier, closedList);
            closedList.Add(cell);

            while (searchFrontier.Count > 0)
            {
                var testCell = searchFrontier.Dequeue();
                if (GetCellHeat(testCell) == Blocked)
                {
                    closedList.Add(testCell);
                    AddNeighbors(testCell, searchFrontier, closedList);
                }
                else
                {
                    return testCell;
                }
            }

            // hasn't found, bad performance alert! Should only happen with strange blockers.
            logger.Warn("Searched the whole map, could not find anything. But wasted A LOT of performace");
            // This fallback cell lies outside the grid.
            return new GridVector(0, -1);
        }

        /// <summary>
        /// Only the four straight neighbours are explored, never diagonals.
        /// </summary>
        void AddNeighbors(GridVector testCell, Queue<GridVector> searchFrontier, List<GridVector> closedList)
        {
            var cell = new GridVector(testCell.x, testCell.y - 1f);
            if (IsValidFrontierCell(cell, closedList))
                searchFrontier.Enqueue(cell);

            cell = new GridVector(testCell.x, testCell.y + 1f);
            if (IsValidFrontierCell(cell, closedList))
                searchFrontier.Enqueue(cell);

            cell = new GridVector(testCell.x - 1f, testCell.y);
            if (IsValidFrontierCell(cell, closedList))
                searchFrontier.Enqueue(cell);

            cell = new GridVector(testCell.x + 1f, testCell.y);
            if (IsValidFrontierCell(cell, closedList))
                searchFrontier.Enqueue(cell);
        }

        bool IsValidFrontierCell(GridVector testCell, List<GridVector> closedList)
        {
            if (testCell.x < 0) return false;
            if (testCell.x >= width) return false;
            if (testCell.y < 0) return false;
            if (testCell.y >= height) return false;
            return !closedList.Contains(testCell);
        }

        /// <summary>
        /// deltas are flat offsets from the position's cell, one per heat entry, so width means one
        /// row down. An out-of-range index stops the loop with the earlier additions kept.
        /// </summary>
        public void AddHeatFootprint(GridVector position, int[] heat, int[] deltas)
        {
            var cell = GetMapCell(position);
            var index = GridVectorToMapIndex(cell);

            try
            {
                for (var i = 0; i < heat.Length; ++i)
                {
                    var cellIndex = index + deltas[i];
                    if (heatMap[cellIndex] == Blocked) continue;
                    heatMap[cellIndex] += heat[i];
                }
            }
            catch (IndexOutOfRangeException)
            {
                logger.ErrorFormat("Index out of range when trying to add heat footpring to a map.");
            }
        }

        /// <summary>
        /// Mirrors AddHeatFootprint with subtraction, so the same arguments reverse it while the
        /// cells' blocked state is unchanged.
        /// </summary>
        public void RemoveHeatFootprint(GridVector position, int[] heat, int[] deltas)
        {
            var cell = GetMapCell(position);
            var index = GridVectorToMapIndex(cell);

            try
            {
                for (var i = 0; i < heat.Length; ++i)
                {
                    var cellIndex = index + deltas[i];
                    if (heatMap[cellIndex] == Blocked) continue;
                    heatMap[cellIndex] -= heat[i];
                }
            }
            catch (IndexOutOfRangeException)
            {
                logger.ErrorFormat("Index out of range when trying to add heat footpring to a map.");
            }
        }

        public enum ClearType
        {
            Empty,
            Zero
        };
    }
}
