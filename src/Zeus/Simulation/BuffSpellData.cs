/*
 * Buff spell settings loaded from design JSON by JsonData.FromJson; each property takes its
 * attribute's default when its key is missing. The Zeus.Messaging import supplies
 * GroundEffectType, and a JSON value for effectVisual must name one of its members, because
 * ReadValue parses it with Enum.Parse.
 */
using Zeus.Messaging;

namespace Zeus.Simulation {
  /// <summary>
  /// Boosts the speed and damage of friends in the area; lengths are in ticks.
  /// </summary>
  public class BuffSpellData : JsonData {
    [ShowUnityProperty("summonLength", "0")]
    public int SummonLength { get; protected set; }

    [ShowUnityProperty("effectLength", "0")]
    public int EffectLength { get; protected set; }

    [ShowUnityProperty("rangeEllipse", "100,100")]
    public GridVector RangeEllipse { get; protected set; }

    [ShowUnityProperty("effectVisual", "BoostSpell")]
    public GroundEffectType EffectVisual { get; protected set; }

    [ShowUnityProperty("filterTags", "", "Only units with at least one of these tags are affected")]
    public TagSet Whitelist { get; protected set; }

    [ShowUnityProperty("filterTagsBlacklist", "", "No units with at least one of these tags are affected")]
    public TagSet Blacklist { get; protected set; }

    /// <summary>
    /// SpeedBonus is an integer with no unit given here, while DamagePercent is stated in percent,
    /// so 20 means a fifth more damage.
    /// </summary>
    [ShowUnityProperty("speedBonus", "0")]
    public int SpeedBonus { get; protected set; }

    [ShowUnityProperty("damagePercent", "0", "Damage bonus in percent")]
    public int DamagePercent { get; protected set; }
  }
}
