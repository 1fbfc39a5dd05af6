namespace Zeus.Simulation {
  /// <summary>
  /// How long a unit lives before it dies on its own.
  /// </summary>
  public class DeathCounterData : JsonData {
    [ShowUnityProperty("lifeTime", "0", "Lifetime in ms")]
    public int LifeTime { get; protected set; }
  }
}
