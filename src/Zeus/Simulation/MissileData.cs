/*
 * Holds the settings of a ranged attack, each property tagged with a data key and a text value;
 * MissileTarget reads Speed, Damage and TimeTillLaunch to time and size its hit.
 */
using System;

namespace Zeus.Simulation {
  /// <summary>
  /// A ranged attack: the missile kind, its timings in milliseconds, its speed in units per tick and its hit.
  /// </summary>
  public class MissileData : JsonData {
    [ShowType(typeof(AMissile), "type", "Zeus.Simulation.MissileAOE", "The kind of missile")]
    public Type Type { get; protected set; }

    /// <summary>
    /// MissileTarget reports this value from LaunchMillis, but it counts down its own launch delay,
    /// which is passed to its constructor.
    /// </summary>
    [ShowUnityProperty("timeTillLaunch", "0", "Delay from the start of the attack to the launch, in ms")]
    public int TimeTillLaunch { get; protected set; }

    [ShowUnityProperty("timeTillAnimation", "1000", "Time between attacks, in ms")]
    public int TimeTillAnimation { get; protected set; }

    [ShowUnityProperty("reloadTime", "0", "Extra wait after the last round, in ms")]
    public int ReloadTime { get; protected set; }

    [ShowUnityProperty("ammo", "0", "Rounds before a reload; 0 never reloads")]
    public int Ammo { get; protected set; }

    /// <summary>
    /// MissileTarget divides the start distance by this to get ticks of flight: distance 200 at
    /// speed 10 lands 20 ticks after launch.
    /// </summary>
    [ShowUnityProperty("speed", "10", "Units per tick")]
    public float Speed { get; protected set; }

    /// <summary>
    /// MissileTarget scales this by the attacker's BonusValue.ValuePercent and truncates the result
    /// to int.
    /// </summary>
    [ShowUnityProperty("damage", "0")]
    public int Damage { get; protected set; }

    [ShowUnityProperty("aoeRangeEllipse", "0,0", "Area hit around the impact point")]
    public GridVector AoeRangeEllipse { get; protected set; }

    [ShowUnityProperty("filterTags", "")]
    public TagSet AoeWhitelist { get; protected set; }

    [ShowUnityProperty("filterTagsBlacklist", "")]
    public TagSet AoeBlacklist { get; protected set; }

    [ShowUnityProperty("viewPrefab", "")]
    public string ViewPrefab { get; protected set; }

    [ShowUnityProperty("reloadAnimation", "")]
    public string ReloadAnimation { get; protected set; }
  }
}
