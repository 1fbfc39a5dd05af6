namespace Zeus.Simulation {
  /// <summary>
  /// Maximum and starting health of a unit.
  /// </summary>
  public class HitpointsData : JsonData {
    [ShowUnityProperty("hitpoints", "100")]
    public int Hitpoints { get; protected set; }
  }
}
