using System;
using System.Collections.Generic;
using System.Linq;
using Faction = Zeus.Messaging.Faction;
using Zeus.Simulation;

namespace Zeus
{
	/// <summary>
	/// Where a card may be placed. Positions are in world units and are looked up on the fine grid
	/// of SpawnRulesData; a position in a correction area is moved one cell at a time the way the
	/// area points until it is clear. An enemy lane becomes the player's territory once the enemy's
	/// front tower on that lane has died.
	/// </summary>
	public class SpawnRules : SpawnRulesData
	{
		private const int MaxCorrectionSteps = 64;

		private readonly HashSet<Tuple<Faction, bool>> towersAlive = new HashSet<Tuple<Faction, bool>>();

		private static readonly CorrectionArea[] BuildingAreas =
		{
			Castle1CorrectionArea, Castle1TopCorrectionArea, Castle1BottomCorrectionArea,
			Castle2CorrectionArea, Castle2TopCorrectionArea, Castle2BottomCorrectionArea,
			Player1UpperTowerArea, Player1LowerTowerArea, Player2UpperTowerArea, Player2LowerTowerArea
		};

		public void NotifyTowerSpawned(Faction faction, ObstacleData.Type type)
		{
			if (IsLaneTower(type))
			{
				towersAlive.Add(Tuple.Create(faction, type == ObstacleData.Type.TowerPlotFrontTop));
			}
		}

		public void NotifyTowerDied(Faction faction, ObstacleData.Type type)
		{
			if (IsLaneTower(type))
			{
				towersAlive.Remove(Tuple.Create(faction, type == ObstacleData.Type.TowerPlotFrontTop));
			}
		}

		public bool IsEnemyTopLaneAvailable(Faction faction)
		{
			return !towersAlive.Contains(Tuple.Create(faction.Enemy(), true));
		}

		public bool IsEnemyBottomLaneAvailable(Faction faction)
		{
			return !towersAlive.Contains(Tuple.Create(faction.Enemy(), false));
		}

		public GridVector CalculateGridPosition(GridVector worldPosition)
		{
			return new GridVector((float)Math.Floor(worldPosition.x / PlayingFieldFineGridCellWidth),
				(float)Math.Floor(worldPosition.y / PlayingFieldFineGridCellHeight));
		}

		public bool IsPositionOnField(GridVector worldPosition, Faction faction)
		{
			return PlayingField.Contains(CalculateGridPosition(worldPosition));
		}

		public bool IsInGapRegion(GridVector gridPosition)
		{
			return GapRegions.Any(area => area.Bounds.Contains(gridPosition));
		}

		/// <summary>
		/// None leaves the position as it is and Anywhere keeps it on the field. SpawnAnywhere also
		/// keeps it off the buildings and out of the gap regions; SpawnInTerritory moreover keeps it
		/// on the player's side, the enemy's lanes already gained, and out of the enemy's end zone.
		/// The territory areas come first, so that their pull wins over that of a gap region.
		/// </summary>
		public GridVector GetValidPosition(GridVector worldPosition, PlacementType placement, Faction faction)
		{
			if (placement == PlacementType.None)
			{
				return worldPosition;
			}

			GridRect allowed = PlayingField;
			var areas = new List<CorrectionArea>();
			if (placement == PlacementType.SpawnInTerritory)
			{
				bool isPlayer1 = faction == Faction.Player1;
				bool topGained = IsEnemyTopLaneAvailable(faction);
				bool bottomGained = IsEnemyBottomLaneAvailable(faction);
				allowed = isPlayer1 ? Player1Area : Player2Area;
				if (topGained || bottomGained)
				{
					GridRect endZone = isPlayer1 ? Player2EndZone : Player1EndZone;
					allowed = isPlayer1
						? new GridRect { Left = allowed.Left, Bottom = allowed.Bottom, Right = endZone.Left - 1, Top = allowed.Top }
						: new GridRect { Left = endZone.Right + 1, Bottom = allowed.Bottom, Right = allowed.Right, Top = allowed.Top };
				}
				if (!topGained)
				{
					areas.Add(isPlayer1 ? Player1GainedTerritoryUpper : Player2GainedTerritoryUpper);
				}
				if (!bottomGained)
				{
					areas.Add(isPlayer1 ? Player1GainedTerritoryLower : Player2GainedTerritoryLower);
				}
			}

			if (placement != PlacementType.Anywhere)
			{
				areas.AddRange(BuildingAreas);
				areas.AddRange(GapRegions);
			}

			GridVector position = Clamp(worldPosition, allowed);
			for (int step = 0; step < MaxCorrectionSteps; step++)
			{
				GridVector cell = CalculateGridPosition(position);
				CorrectionArea.CorrectionDirection direction = areas
					.Select(area => area.GetDirectionAt(cell))
					.FirstOrDefault(d => d != CorrectionArea.CorrectionDirection.None);
				if (direction == CorrectionArea.CorrectionDirection.None)
				{
					break;
				}
				position = Clamp(position + CellStep(direction), allowed);
			}
			return position;
		}

		private static bool IsLaneTower(ObstacleData.Type type)
		{
			return type == ObstacleData.Type.TowerPlotFrontTop || type == ObstacleData.Type.TowerPlotFrontBottom;
		}

		private static GridVector CellStep(CorrectionArea.CorrectionDirection direction)
		{
			switch (direction)
			{
				case CorrectionArea.CorrectionDirection.Up: return new GridVector(0, PlayingFieldFineGridCellHeight);
				case CorrectionArea.CorrectionDirection.Down: return new GridVector(0, -PlayingFieldFineGridCellHeight);
				case CorrectionArea.CorrectionDirection.Left: return new GridVector(-PlayingFieldFineGridCellWidth, 0);
				default: return new GridVector(PlayingFieldFineGridCellWidth, 0);
			}
		}

		/// <summary>
		/// Keeps a world position inside the cells of an inclusive grid rectangle.
		/// </summary>
		private static GridVector Clamp(GridVector worldPosition, GridRect cells)
		{
			return new GridVector(
				Math.Max(cells.Left * PlayingFieldFineGridCellWidth, Math.Min(worldPosition.x, (cells.Right + 1) * PlayingFieldFineGridCellWidth - 1)),
				Math.Max(cells.Bottom * PlayingFieldFineGridCellHeight, Math.Min(worldPosition.y, (cells.Top + 1) * PlayingFieldFineGridCellHeight - 1)));
		}
	}
}
