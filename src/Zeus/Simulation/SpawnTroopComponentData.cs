/*
 * Holds how many troops of which id and level a tower spawns and the waits around each spawn, with
 * times as float seconds, unlike the integer milliseconds of MissileData.
 */
namespace Zeus.Simulation {
  /// <summary>
  /// Troops a tower spawns at a set period; times are in seconds.
  /// </summary>
  public class SpawnTroopComponentData : JsonData {
    [ShowUnityProperty("troopCount", "1")]
    public int TroopCount { get; protected set; }

    [ShowUnityProperty("troopId", "0")]
    public int TroopId { get; protected set; }

    [ShowUnityProperty("troopLevel", "0")]
    public int TroopLevel { get; protected set; }

    [ShowUnityProperty("periodInSeconds", "10")]
    public float PeriodInSeconds { get; protected set; }

    [ShowUnityProperty("majorWaitTimeSeconds", "0")]
    public float MajorWaitTimeSeconds { get; protected set; }

    [ShowUnityProperty("minorWaitTimeSeconds", "0")]
    public float MinorWaitTimeSeconds { get; protected set; }
  }
}
