namespace Zeus.Simulation {
  /// <summary>
  /// How fast a unit moves, in units per tick, and whether it flies.
  /// </summary>
  public class MovementData : JsonData {
    [ShowUnityProperty("speed", "1")]
    public float Speed { get; protected set; }

    [ShowUnityProperty("isFlyer", "false")]
    public bool IsFlyer { get; protected set; }
  }
}
