using System.Collections.Generic;

namespace Zeus.Simulation {
  /// <summary>
  /// A hero's arena: the obstacles placed on it, for both factions. The maps are listed by hero id.
  /// </summary>
  [RegisterUnityTable(typeof(MapData), "design", "maps")]
  public class MapData : JsonDataConfiguration {
    [ShowUnityProperty("obstacleItems", ShowUnityPropertyAttribute.SpecialFlags.emptyArray)]
    public MapItem[] ObstacleItems { get; protected set; }

    /// <summary>
    /// Called once every table is loaded; a map needs nothing resolved, so it does nothing.
    /// </summary>
    public void Link(Dictionary<System.Type, Dictionary<int, JsonData>> database) {
    }

    /// <summary>
    /// An obstacle at a position in world units; only layer 0 is spawned.
    /// </summary>
    public class MapItem : JsonData {
      [ShowUnityProperty("x", "0")]
      public float x { get; protected set; }

      [ShowUnityProperty("y", "0")]
      public float y { get; protected set; }

      [ShowUnityProperty("layerId", "0")]
      public int layerId { get; protected set; }

      [ShowUnityPropertyTableSelection("design", "obstacles", "obstacleId", "0")]
      public int obstacleId { get; protected set; }
    }
  }
}
