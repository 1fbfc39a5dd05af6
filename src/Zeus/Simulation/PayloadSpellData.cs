/*
 * Holds the settings of a spell whose projectile hits an area with an initial damage and then
 * leaves a troop of the given id and level there; SpellLevelData carries it for levels of type
 * PayloadSpell.
 */
using Zeus.Messaging;

namespace Zeus.Simulation {
  /// <summary>
  /// A projectile that hits the area and drops a troop there.
  /// </summary>
  public class PayloadSpellData : JsonData {
    [ShowUnityProperty("projectileSpeed", "10")]
    public float ProjectileSpeed { get; protected set; }

    [ShowUnityProperty("chargeDuration", "0")]
    public float ChargeDuration { get; protected set; }

    [ShowUnityProperty("inititalImpactRadius", "50,50")]
    public GridVector InititalImpactRadius { get; protected set; }

    [ShowUnityProperty("initialImpactDamage", "0")]
    public int InitialImpactDamage { get; protected set; }

    [ShowUnityProperty("troopId", "0")]
    public int TroopId { get; protected set; }

    [ShowUnityProperty("troopLevel", "1")]
    public int TroopLevel { get; protected set; }

    /// <summary>
    /// Unlike MissileData's ViewPrefab, which is text, this one is an enum value of
    /// SpellProjectileType.
    /// </summary>
    [ShowUnityProperty("viewPrefab", "Payload")]
    public SpellProjectileType ViewPrefab { get; protected set; }

    [ShowUnityProperty("filterTags", "", "Only units with at least one of these tags are affected")]
    public TagSet Whitelist { get; protected set; }

    [ShowUnityProperty("filterTagsBlacklist", "", "No units with at least one of these tags are affected")]
    public TagSet Blacklist { get; protected set; }

    [ShowUnityProperty("indicatorSize", "50", "Size of the targeting indicator")]
    public float IndicatorSize { get; protected set; }
  }
}
