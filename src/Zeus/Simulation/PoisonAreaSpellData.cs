/*
 * Holds the settings of a spell that damages units inside a ground ellipse, filtered by tag lists,
 * with an enum picking its ground visual; SpellLevelData carries it for levels of type
 * PoisonAreaSpell.
 */
using Zeus.Messaging;

namespace Zeus.Simulation {
  /// <summary>
  /// Damages enemies in the area; lengths and frequencies are in ticks.
  /// </summary>
  public class PoisonAreaSpellData : JsonData {
    [ShowUnityProperty("summonLength", "0")]
    public int SummonLength { get; protected set; }

    [ShowUnityProperty("effectLength", "0")]
    public int EffectLength { get; protected set; }

    [ShowUnityProperty("effectFrequency", "1")]
    public int EffectFrequency { get; protected set; }

    [ShowUnityProperty("rangeEllipse", "100,100")]
    public GridVector RangeEllipse { get; protected set; }

    [ShowUnityProperty("effectVisual", "PoisonArea")]
    public GroundEffectType EffectVisual { get; protected set; }

    [ShowUnityProperty("filterTags", "", "Only units with at least one of these tags are affected")]
    public TagSet Whitelist { get; protected set; }

    [ShowUnityProperty("filterTagsBlacklist", "", "No units with at least one of these tags are affected")]
    public TagSet Blacklist { get; protected set; }

    [ShowUnityProperty("effectDamage", "0")]
    public int EffectDamage { get; protected set; }
  }
}
