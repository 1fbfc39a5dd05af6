/*
 * Design data for a projectile spell that damages units in an ellipse at the target, with tag
 * filters read as TagSet masks.
 */
using Zeus.Messaging;

namespace Zeus.Simulation {
  public class TargetedProjectileSpellData : JsonData {

    public TargetedProjectileSpellData() {
    }

    [ShowUnityProperty("rangeEllipse", "100,100", "Effect radius of this spell")]
    public GridVector RangeEllipse { get; set; }

    [ShowUnityProperty("damage")]
    public int Damage { get; protected set; }

    [ShowUnityProperty("projectileSpeed")]
    public int ProjectileSpeed { get; protected set; }

    [ShowUnityProperty("chargeDuration", 0, "Used for fire arrows only")]
    public float ChargeDuration { get; protected set; }

    [ShowUnityProperty("projectileType", "Fireball")]
    public SpellProjectileType ProjectileType { get; protected set; }

    /// <summary>
    /// Filters follow TagSet.Match: a blacklist match excludes a unit even if it is whitelisted,
    /// and an empty whitelist lets every unit through.
    /// </summary>
    [ShowUnityProperty("filterTags", "", "Only units with at least one of these tags will be hit")]
    public TagSet Whitelist { get; protected set; }

    [ShowUnityProperty("filterTagsBlacklist", "", "No units with at least one of these tags will be hit")]
    public TagSet Blacklist { get; protected set; }
  }
}
