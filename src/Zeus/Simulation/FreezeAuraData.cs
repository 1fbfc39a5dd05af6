/*
 * Freeze aura settings read from design JSON. Two separate ellipses are kept: one for the distance
 * that triggers the aura and one for the area it then affects, and both default to 100 by 100.
 * Cast time, cooldown and freeze duration are tick counts.
 */
namespace Zeus.Simulation {
  /// <summary>
  /// Freezes enemies that come near; durations are in ticks.
  /// </summary>
  public class FreezeAuraData : JsonData {
    /// <summary>
    /// A bool read through Convert.ChangeType, so the JSON value must convert to true or false.
    /// </summary>
    [ShowUnityProperty("isOneShotOnSpawn", "false")]
    public bool IsOneShotOnSpawn { get; protected set; }

    [ShowUnityProperty("triggerRadiusEllipse", "100,100")]
    public GridVector TriggerRadiusEllipse { get; protected set; }

    [ShowUnityProperty("effectRadiusEllipse", "100,100")]
    public GridVector EffectRadiusEllipse { get; protected set; }

    [ShowUnityProperty("filterTags", "", "Only units with at least one of these tags are affected")]
    public TagSet Whitelist { get; protected set; }

    [ShowUnityProperty("filterTagsBlacklist", "", "No units with at least one of these tags are affected")]
    public TagSet Blacklist { get; protected set; }

    [ShowUnityProperty("castTime", "0")]
    public int CastTime { get; protected set; }

    [ShowUnityProperty("cooldown", "0")]
    public int Cooldown { get; protected set; }

    [ShowUnityProperty("freezeDuration", "0")]
    public int FreezeDuration { get; protected set; }

    [ShowUnityProperty("damage", "0")]
    public int Damage { get; protected set; }
  }
}
