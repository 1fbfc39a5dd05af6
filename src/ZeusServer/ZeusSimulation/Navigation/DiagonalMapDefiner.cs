using System;
using System.Collections.Generic;
using Zeus.Simulation;
using Zeus.Simulation.Navigation;

namespace ZeusServer.ZeusSimulation.Navigation
{
	/// <summary>
	/// Defines the nav map for the new diagonal path style, that allows
	/// diagonal lines on the map and diagonal lines without the sharp
	/// 90 degree turns.
	/// </summary>
	public class DiagonalMapDefiner : INavMapDefiner
	{
		/// <summary>
		/// Cost of one step between cells in the same row. Heat only ever grows outward from an
		/// objective, so raising one of these three changes which route wins, for example a unit
		/// two cells to the left reads 2000.
		/// </summary>
		const int horizontalHeatIncrease = 1000;
		/// <summary>
		/// Cost of one diagonal step. It is below the 2000 of one horizontal and one vertical step
		/// and above the 1800 of two vertical steps, so a diagonal is preferred over an L-shaped
		/// turn.
		/// </summary>
		const int diagonalHeatIncrease = 1281;
		/// <summary>
		/// Cost of one step between cells in the same column. It is cheaper than a horizontal step,
		/// so spreading up or down is favoured when both give a route.
		/// </summary>
		const int verticalHeatIncrease = 800;

		public DiagonalMapDefiner()
		{
		}

		/// <summary>
		/// Gets the lowest heat value from the vertical neighbours
		/// of the current cell: directly above and directly below.
		/// </summary>
		int GetLowestVerticalHeat(GridVector cell, NavigationMap map)
		{
			// Starts as Empty so that a cell with no usable neighbour reports Empty rather than a
			// heat, which HeatToSet reads as "not reached yet".
			var heat = NavigationMap.Empty;

			var above = new GridVector(cell.x, cell.y - 1f);
			// Neighbours off the map, not yet filled, or blocked are skipped. Contains runs first
			// so the later lookups never read outside the grid.
			if (map.Contains((int)above.x, (int)above.y) &&
				!map.IsEmpty((int)above.x, (int)above.y) &&
				!map.IsBlocked((int)above.x, (int)above.y))
			{
				var neighbourHeat = map.GetCellHeat(above);
				// Any set heat replaces Empty, because Empty is -1 and would otherwise always win
				// the "less than" test.
				if (heat == NavigationMap.Empty || neighbourHeat < heat)
				{
					heat = neighbourHeat;
				}
			}

			var below = new GridVector(cell.x, cell.y + 1f);
			if (map.Contains((int)below.x, (int)below.y) &&
				!map.IsEmpty((int)below.x, (int)below.y) &&
				!map.IsBlocked((int)below.x, (int)below.y))
			{
				var neighbourHeat = map.GetCellHeat(below);
				if (heat == NavigationMap.Empty || neighbourHeat < heat)
				{
					heat = neighbourHeat;
				}
			}

			return heat;
		}

		/// <summary>
		/// Gets the lowest heat value from the horizontal neighbours of
		/// the current cell: to the left or the right.
		/// </summary>
		int GetLowestHorizontalHeat(GridVector cell, NavigationMap map)
		{
			var heat = NavigationMap.Empty;

			var left = new GridVector(cell.x - 1f, cell.y);
			if (map.Contains((int)left.x, (int)left.y) &&
				!map.IsEmpty((int)left.x, (int)left.y) &&
				!map.IsBlocked((int)left.x, (int)left.y))
			{
				var neighbourHeat = map.GetCellHeat(left);
				if (heat == NavigationMap.Empty || neighbourHeat < heat)
				{
					heat = neighbourHeat;
				}
			}

			var right = new GridVector(cell.x + 1f, cell.y);
			if (map.Contains((int)right.x, (int)right.y) &&
				!map.IsEmpty((int)right.x, (int)right.y) &&
				!map.IsBlocked((int)right.x, (int)right.y))
			{
				var neighbourHeat = map.GetCellHeat(right);
				if (heat == NavigationMap.Empty || neighbourHeat < heat)
				{
					heat = neighbourHeat;
				}
			}

			return heat;
		}

		/// <summary>
		/// Gets the lowest heat from the map at any of the diagonal
		/// neighbours of the current cell.
		/// </summary>
		int GetLowestDiagonalHeat(GridVector cell, NavigationMap map)
		{
			// Only corner neighbours are read here. Their step cost is applied by HeatToSet, not
			// in this method.
			var heat = NavigationMap.Empty;

			var upLeft = new GridVector(cell.x - 1f, cell.y - 1f);
			if (map.Contains((int)upLeft.x, (int)upLeft.y) &&
				!map.IsEmpty((int)upLeft.x, (int)upLeft.y) &&
				!map.IsBlocked((int)upLeft.x, (int)upLeft.y))
			{
				var neighbourHeat = map.GetCellHeat(upLeft);
				if (heat == NavigationMap.Empty || neighbourHeat < heat)
				{
					heat = neighbourHeat;
				}
			}

			var upRight = new GridVector(cell.x + 1f, cell.y - 1f);
			if (map.Contains((int)upRight.x, (int)upRight.y) &&
				!map.IsEmpty((int)upRight.x, (int)upRight.y) &&
				!map.IsBlocked((int)upRight.x, (int)upRight.y))
			{
				var neighbourHeat = map.GetCellHeat(upRight);
				if (heat == NavigationMap.Empty || neighbourHeat < heat)
				{
					heat = neighbourHeat;
				}
			}

			var downLeft = new GridVector(cell.x - 1f, cell.y + 1f);
			if (map.Contains((int)downLeft.x, (int)downLeft.y) &&
				!map.IsEmpty((int)downLeft.x, (int)downLeft.y) &&
				!map.IsBlocked((int)downLeft.x, (int)downLeft.y))
			{
				var neighbourHeat = map.GetCellHeat(downLeft);
				if (heat == NavigationMap.Empty || neighbourHeat < heat)
				{
					heat = neighbourHeat;
				}
			}

			var downRight = new GridVector(cell.x + 1f, cell.y + 1f);
			if (map.Contains((int)downRight.x, (int)downRight.y) &&
				!map.IsEmpty((int)downRight.x, (int)downRight.y) &&
				!map.IsBlocked((int)downRight.x, (int)downRight.y))
			{
				var neighbourHeat = map.GetCellHeat(downRight);
				if (heat == NavigationMap.Empty || neighbourHeat < heat)
				{
					heat = neighbourHeat;
				}
			}

			return heat;
		}

		/// <summary>
		/// The rules are:
		///   The target heat is the lowest of the horizontal neighbour + 1000,
		///   the vertical neighbour + 800 and the diagonal neighbour + 1281,
		///   taking only neighbours whose heat is already set;
		///   OR
		///   0 if no neighbour has its heat set yet.
		/// </summary>
		public int HeatToSet(GridVector cell, NavigationMap map)
		{
			// get the vertical neighbour with the lowest heat
			var vertHeat = GetLowestVerticalHeat(cell, map);

			// get the diagonal neighbour with the lowest heat
			var diagHeat = GetLowestDiagonalHeat(cell, map);

			// get the horizontal neighbour with the lowest heat
			var horizHeat = GetLowestHorizontalHeat(cell, map);


			// figure out the new heat

			// treat diagonal as the base case
			if (diagHeat == NavigationMap.Empty)
			{
				// if it is not adjacent to an already set neighbour, it can't have its
				// heat set yet, so ignore it until the waveform gets further on
				if (vertHeat == NavigationMap.Empty)
				{
					if (horizHeat == NavigationMap.Empty)
					{
						// No set neighbour in any direction gives 0. With only the goal seeded,
						// this is the heat an isolated cell ends up with.
						return 0;
					}
					else
					{
						return horizHeat + horizontalHeatIncrease;
					}
				}
				else
				{
					// heat is not adjacent to diagonal, so we just need the lower of the
					// horizontal and vertical neighbours' heat + their increase values
					if (horizHeat == NavigationMap.Empty)
					{
						return vertHeat + verticalHeatIncrease;
					}
					else
					{
						// With neighbours above at 3000 and to the left at 2500, this gives
						// min(3800, 3500) = 3500.
						return Math.Min(vertHeat + verticalHeatIncrease, horizHeat + horizontalHeatIncrease);
					}
				}
			}
			else // diagHeat is valid/set already
			{
				if (vertHeat == NavigationMap.Empty)
				{
					if (horizHeat == NavigationMap.Empty)
					{
						return diagHeat + diagonalHeatIncrease;
					}
					else
					{
						// Each candidate adds its own step cost before the compare, so an Empty
						// direction must never take part in a Math.Min, since -1 plus an increase
						// would look like the cheapest route.
						return Math.Min(horizHeat + horizontalHeatIncrease, diagHeat + diagonalHeatIncrease);
					}
				}
				else
				{
					if (horizHeat == NavigationMap.Empty)
					{
						return Math.Min(vertHeat + verticalHeatIncrease, diagHeat + diagonalHeatIncrease);
					}
					else
					{
						// have to test all 3 working rule cases
						return Math.Min(
							Math.Min(
								diagHeat + diagonalHeatIncrease,
								vertHeat + verticalHeatIncrease),
							horizHeat + horizontalHeatIncrease);
					}
				}
			}
		}

		/// <summary>
		/// Lists the neighbours whose heat this cell could lower or set for the first time, so the
		/// flood fill can queue them. Returns null rather than an empty array when there are none,
		/// and FloodFill checks for that.
		/// </summary>
		public GridVector[] PositionsToAdd(GridVector cell, NavigationMap map)
		{
			// Read once, before any neighbour is tested. Every neighbour is compared against this
			// cell's current heat.
			var cellHeat = map.GetCellHeat(cell);

			var returnCells = new List<GridVector>();

			var newCoords = new GridVector(cell.x - 1f, cell.y);
			if (CanAddCell(map, newCoords, cellHeat, horizontalHeatIncrease)) { returnCells.Add(newCoords); }

			newCoords = new GridVector(cell.x + 1f, cell.y);
			if (CanAddCell(map, newCoords, cellHeat, horizontalHeatIncrease)) { returnCells.Add(newCoords); }

			newCoords = new GridVector(cell.x, cell.y - 1f);
			if (CanAddCell(map, newCoords, cellHeat, verticalHeatIncrease)) { returnCells.Add(newCoords); }

			newCoords = new GridVector(cell.x, cell.y + 1f);
			if (CanAddCell(map, newCoords, cellHeat, verticalHeatIncrease)) { returnCells.Add(newCoords); }

			newCoords = new GridVector(cell.x - 1f, cell.y - 1f);
			if (CanAddCell(map, newCoords, cellHeat, diagonalHeatIncrease)) { returnCells.Add(newCoords); }

			newCoords = new GridVector(cell.x + 1f, cell.y - 1f);
			if (CanAddCell(map, newCoords, cellHeat, diagonalHeatIncrease)) { returnCells.Add(newCoords); }

			newCoords = new GridVector(cell.x - 1f, cell.y + 1f);
			if (CanAddCell(map, newCoords, cellHeat, diagonalHeatIncrease)) { returnCells.Add(newCoords); }

			newCoords = new GridVector(cell.x + 1f, cell.y + 1f);
			if (CanAddCell(map, newCoords, cellHeat, diagonalHeatIncrease)) { returnCells.Add(newCoords); }

			return (returnCells.Count > 0) ? returnCells.ToArray() : null;
		}

		/// <summary>
		/// A cell is queued when it is empty, or when its stored heat is above what a step from
		/// this cell would give. For example, with the neighbour at 1000 and a vertical step, a
		/// cell holding 2000 is re-queued because 1800 is lower. A cell at exactly 1800 is not.
		/// </summary>
		static bool CanAddCell(NavigationMap map, GridVector cell, int neighbourHeat, int increase)
		{
			// outside map size
			if (!map.Contains((int)cell.x, (int)cell.y)) return false;

			var heat = map.GetCellHeat(cell);
			// Blocked (-2) is tested first because it is also lower than any neighbourHeat +
			// increase and would otherwise never be re-queued only by luck.
			return heat != NavigationMap.Blocked && // blocked cells can never be added
				   (heat > neighbourHeat + increase || // can add cells with a heat value high enough
					heat == NavigationMap.Empty); // can add empty cells
		}
	}
}
