/*
 * Describes one obstacle row of the design data, built on CombatantData, with ShowUnityProperty
 * attributes giving each property's key and default. An extension class groups the obstacle Type
 * values into front, back and any tower plots.
 */
namespace Zeus.Simulation
{
	[RegisterUnityTable(typeof(ObstacleData), "design", "obstacles")]
	public class ObstacleData : CombatantData
	{
		public enum Type
		{
			TowerPlotFront,
			Castle,
			TopCastleTower,
			BottomCastleTower,
			TowerPlotBackTop,
			TowerPlotBackBottom,
			InvisibleMarker,
			TowerPlotFrontTop,
			TowerPlotFrontBottom
		}

		[ShowUnityProperty("obstacleType")]
		public Type ObstacleType { get; set; }

		[ShowUnityProperty("faction", "1")]
		public Messaging.Faction Faction { get; private set; }

		[ShowUnityProperty("friendView", "Base - Friendly")]
		public string FriendView { get; set; }

		[ShowUnityProperty("enemyView", "Base - Enemy")]
		public string EnemyView { get; set; }

		[ShowUnityProperty("isEnemyObjective", "false", "Whether the obstacle is used as a nav-map objective for the enemy.")]
		public bool IsEnemyObjective { get; set; }

		public void Link(System.Collections.Generic.Dictionary<System.Type, System.Collections.Generic.Dictionary<int, JsonData>> database)
		{
		}
	}

	static class TowerTypeExtensions
	{
		public static bool IsFrontTower(this ObstacleData.Type type)
		{
			return type == ObstacleData.Type.TowerPlotFront
				|| type == ObstacleData.Type.TowerPlotFrontTop
				|| type == ObstacleData.Type.TowerPlotFrontBottom;
		}

		public static bool IsBackTower(this ObstacleData.Type type)
		{
			return type == ObstacleData.Type.TowerPlotBackBottom
				|| type == ObstacleData.Type.TowerPlotBackTop;
		}

		/// <summary>
		/// Matches exactly the union of IsFrontTower and IsBackTower. Castle, TopCastleTower,
		/// BottomCastleTower and InvisibleMarker return false from all three methods.
		/// </summary>
		public static bool IsTower(this ObstacleData.Type type)
		{
			return type == ObstacleData.Type.TowerPlotBackBottom
				|| type == ObstacleData.Type.TowerPlotBackTop
				|| type == ObstacleData.Type.TowerPlotFront
				|| type == ObstacleData.Type.TowerPlotFrontTop
				|| type == ObstacleData.Type.TowerPlotFrontBottom;
		}
	}
}
