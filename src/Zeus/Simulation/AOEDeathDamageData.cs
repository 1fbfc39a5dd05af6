/*
 * Death-damage settings read from JSON: a range ellipse defaulting to 100 by 100, whitelist and
 * blacklist tag filters, and a damage amount. Each property falls back to its attribute's default
 * when its key is absent.
 */
namespace Zeus.Simulation {
  /// <summary>
  /// Damage dealt round a unit when it dies.
  /// </summary>
  public class AOEDeathDamageData : JsonData {
    [ShowUnityProperty("rangeEllipse", "100,100")]
    public GridVector RangeEllipse { get; protected set; }

    [ShowUnityProperty("filterTags", "", "Only units with at least one of these tags are affected")]
    public TagSet Whitelist { get; protected set; }

    [ShowUnityProperty("filterTagsBlacklist", "", "No units with at least one of these tags are affected")]
    public TagSet Blacklist { get; protected set; }

    [ShowUnityProperty("damage", "0")]
    public int Damage { get; protected set; }
  }
}
