namespace Zeus.Simulation {
  /// <summary>
  /// Health that drains by a fixed amount every tick.
  /// </summary>
  public class HitpointsDecayingData : HitpointsData {
    [ShowUnityProperty("hitpointsDecay", "1", "Hitpoints lost per tick")]
    public int HitpointsDecay { get; protected set; }
  }
}
