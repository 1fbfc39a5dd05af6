/*
 * Drain beam settings read from design JSON. The first five keys are the same as
 * CombatChargeBeamData's, so both beams read their timing and damage fields from the same JSON
 * layout. The heal side has its own whitelist and blacklist tag filters.
 */
namespace Zeus.Simulation {
  /// <summary>
  /// A beam that damages its victim and heals the attacker and its friends nearby.
  /// </summary>
  public class CombatDrainBeamData : JsonData {
    [ShowUnityProperty("initialTicks", "0")]
    public int InitialTicks { get; protected set; }

    [ShowUnityProperty("chargeTime", "0")]
    public int ChargeTime { get; protected set; }

    [ShowUnityProperty("damageIntervalTicks", "1")]
    public int DamageIntervalTicks { get; protected set; }

    [ShowUnityProperty("inititalDamge", "0")]
    public int InititalDamge { get; protected set; }

    [ShowUnityProperty("chargedDamage", "0")]
    public int ChargedDamage { get; protected set; }

    [ShowUnityProperty("maximumRange", "100,100")]
    public GridVector MaximumRange { get; protected set; }

    [ShowUnityProperty("filterTagsHeal", "")]
    public TagSet WhitelistHeal { get; protected set; }

    [ShowUnityProperty("filterTagsBlacklistHeal", "")]
    public TagSet BlacklistHeal { get; protected set; }

    /// <summary>
    /// A flat hitpoint amount with no percentage counterpart, unlike HealSpellData, which has both.
    /// </summary>
    [ShowUnityProperty("hitpointsAdditive", "0")]
    public int HitpointsAdditive { get; protected set; }
  }
}
