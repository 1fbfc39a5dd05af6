namespace Zeus.Simulation {
  /// <summary>
  /// Health its owner loses when the unit dies.
  /// </summary>
  public class FixedDeathDamageData : JsonData {
    [ShowUnityProperty("damageToPlayer", "1")]
    public int DamageToPlayer { get; protected set; }
  }
}
