namespace Zeus.Simulation {
  /// <summary>
  /// Troops spawned where a unit dies.
  /// </summary>
  public class DeathActionSpawnTroopData : JsonData {
    [ShowUnityProperty("troopId", "0")]
    public int TroopId { get; protected set; }

    [ShowUnityProperty("amount", "1")]
    public int Amount { get; protected set; }
  }
}
