/*
 * Fire arrows spell settings read from design JSON. The import brings in GroundEffectType for
 * EffectVisual, and a JSON value for effectVisual must name one of its members, because ReadValue
 * parses it with Enum.Parse.
 */
using Zeus.Messaging;

namespace Zeus.Simulation {
  /// <summary>
  /// Arrows that rain on the area; the charge is in seconds, lengths and frequencies in ticks.
  /// </summary>
  public class FireArrowsSpellData : JsonData {
    [ShowUnityProperty("projectileSpeed", "10")]
    public float ProjectileSpeed { get; protected set; }

    /// <summary>
    /// This charge is a float in seconds, unlike the integer tick counts of EffectLength and
    /// EffectFrequency below, so the two units must not be mixed when tuning.
    /// </summary>
    [ShowUnityProperty("chargeLength", "0")]
    public float ChargeLength { get; protected set; }

    [ShowUnityProperty("effectLength", "0")]
    public int EffectLength { get; protected set; }

    [ShowUnityProperty("effectFrequency", "1")]
    public int EffectFrequency { get; protected set; }

    [ShowUnityProperty("rangeEllipse", "100,100")]
    public GridVector RangeEllipse { get; protected set; }

    [ShowUnityProperty("effectVisual", "FireArrows")]
    public GroundEffectType EffectVisual { get; protected set; }

    [ShowUnityProperty("filterTags", "", "Only units with at least one of these tags are affected")]
    public TagSet Whitelist { get; protected set; }

    [ShowUnityProperty("filterTagsBlacklist", "", "No units with at least one of these tags are affected")]
    public TagSet Blacklist { get; protected set; }

    [ShowUnityProperty("effectDamage", "0")]
    public int EffectDamage { get; protected set; }
  }
}
