/*
 * Maps between simulation grid cells and world positions on a field running from x -10.4 to 10.4
 * and y -5.2 to 16.4, mirroring x for the second player. It also turns a world height into a
 * sprite sorting order so lower objects draw in front, and defines fixed orders for layers below
 * and above that range. RunTest2D checks that the grid-to-world round trip is exact, and
 * SnapWorldPositionToFineGrid moves a position to the centre of a 25 by 20 cell block.
 */
using Zeus.Messaging;
using Zeus.Simulation;
using GridVector = Zeus.Simulation.GridVector;
using UnityEngine;

namespace Zeus.Gameplay
{
	public class MapHelper
	{
        public const float friendlyX = -10.4f;
        public const float enemyX = 10.4f;
        public const float bottomY = -5.2f;
        public const float topY = 16.4f;

        /// <summary>
        /// GetSortOrderForHeight yields values from -32068 at topY up to 700 at bottomY, so these
        /// layers sort below every object and the health bar order of 1000 sorts above them.
        /// </summary>
        public const int BACKGROUND_LAYER_SORTING_ORDER = - 32102;
        public const int PLOT_LAYER_SORTING_ORDER = -32101;
        public const int SHADOW_LAYER_SORTING_ORDER = -32100;
        public const int GROUND_FX_SORTING_ORDER = -32099;

        public const int HEALTH_BAR_LAYER_SORTING_ORDER = 1000;
        private const float SORT_ORDER_RANGE_MIN = -32068;
        private const float SORT_ORDER_RANGE = 32768;

        public static int GetSortOrderForHeight(float yHeight)
        {
            // Example: y at bottomY gives 1, so -32068 + 32768 = 700; y at topY gives -32068; the
            // midpoint 5.6 gives -32068 + 16384 = -15684; the int cast truncates toward zero.
            float heightNormalised = 1 - ((yHeight - bottomY) / (topY - bottomY));
            return (int)(SORT_ORDER_RANGE_MIN + (heightNormalised * SORT_ORDER_RANGE));
        }

        public static Vector3 GridToWorldPosition(GridVector gridPosition, bool isSecondPlayer)
		{
			//we are 10.4 * 2 wide
			float xNorm = gridPosition.x / (ZeusSimulation.playingFieldSize-1);
			// For the second player grid x 0 lands at enemyX instead of friendlyX.
			if (isSecondPlayer) xNorm = 1.0f - xNorm;
			float yNorm = gridPosition.y / (float)(ZeusSimulation.playingFieldSize-1);

            // Linear map from 0 to 1 across the field; example: xNorm 0.5 gives -10.4 + 0.5 * 20.8
            // = 0.
            float x = MapHelper.friendlyX + (xNorm * (MapHelper.enemyX - MapHelper.friendlyX));
            float y = (MapHelper.bottomY + (yNorm * (MapHelper.topY - MapHelper.bottomY)));

            return new Vector3(x,y,0.0f);
		}

		public static GridVector WorldToGridPosition(Vector3 worldPosition, bool isSecondPlayer)
		{
		    float xNorm = (worldPosition.x - MapHelper.friendlyX) / (MapHelper.enemyX - MapHelper.friendlyX);
		    if (isSecondPlayer) xNorm = 1.0f - xNorm;
		    float yNorm = (worldPosition.y - MapHelper.bottomY) / (MapHelper.topY - MapHelper.bottomY);
            // Mirroring happens before scaling, undoing GridToWorldPosition, and rounding picks
            // the nearest grid cell.
            int x = Mathf.RoundToInt(xNorm * (ZeusSimulation.playingFieldSize - 1));
			int y = Mathf.RoundToInt(yNorm * (ZeusSimulation.playingFieldSize - 1));

			return new GridVector(x,y);
		}

		//this function is a stop gap until we facilitate a proper vector3 for the gridvector
		public static Vector3 GridToWorld(Vector3 input)
		{
			Vector3 result = Vector3.zero;

			// Scales only, with no offset or mirroring, so it fits grid-space distances rather
			// than positions.
			result.x = input.x*(MapHelper.enemyX - MapHelper.friendlyX) / (ZeusSimulation.playingFieldSize-1); 
			result.y = input.y*(MapHelper.topY - MapHelper.bottomY) / (ZeusSimulation.playingFieldSize-1);
			return result;
		}

		//this function is a stop gap until we facilitate a proper vector3 for the gridvector
		public static Vector3 GridToWorld(GridVector input)
		{
			Vector3 result = Vector3.zero;

			result.x = input.x*(MapHelper.enemyX - MapHelper.friendlyX) / (ZeusSimulation.playingFieldSize-1); 
			result.y = input.y*(MapHelper.topY - MapHelper.bottomY) / (ZeusSimulation.playingFieldSize-1);
			return result;
		}

		public static void RunTest2D()
		{
			// Round-trips every grid point from (0, 0) to (999, 999) for both players, logs the
			// first mismatch and stops.
			for (int y = 0; y < 1000; ++y)
			{
				for (int x = 0; x < 1000; ++x)
				{
					GridVector grid = new GridVector(x, y);

					Vector3 world = MapHelper.GridToWorldPosition(grid, false);

					GridVector test = MapHelper.WorldToGridPosition(world, false);

					if (test != grid)
					{
						Debug.Log(("(first player)" + test + ": failed. Initial: " + grid));
						return;
					}

					world = MapHelper.GridToWorldPosition(grid, true);

					test = MapHelper.WorldToGridPosition(world, true);

					if (test != grid)
					{
						Debug.Log(("(second player)" + test + ": failed. Initial: " + grid));
						return;
					}
				}
			}

			Debug.Log("RunTest2D::Passed");
		}

        public static Vector3 SnapWorldPositionToFineGrid(Vector3 worldPosition, bool isSecondPlayer)
        {
            GridVector gridPosition = MapHelper.WorldToGridPosition(worldPosition, isSecondPlayer);
            // The int casts truncate; example: grid (60, 45) gives coarse (2, 2), squared (50, 40)
            // and centre (62, 50).
            GridVector coarse = new GridVector((int)(gridPosition.x / 25f), (int)(gridPosition.y / 20f));
            GridVector squaredUp = new GridVector((int)(coarse.x * 25f), (int)(coarse.y * 20f));
            // Adds 12 and 10 to reach the middle of the 25 by 20 block before converting back to
            // world space.
            GridVector cellCentre = squaredUp + new GridVector(12f, 10f);
            return MapHelper.GridToWorldPosition(cellCentre, isSecondPlayer);
        }
	}
}
