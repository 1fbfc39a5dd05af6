
/*
 * Design data for how a unit picks targets: awareness, sticky and combat ranges as ellipse sizes,
 * tag filters, and filter rules for ranged targeting and for movement and melee targeting.
 */
namespace Zeus.Simulation {
  public class TargetingData : JsonData {
    public TargetingData() {
    }

    [ShowUnityProperty("awarenessRange", "100,100", "Awareness range of this unit")]
    public GridVector AwarenessRange { get; set; }
    [ShowUnityProperty("awarenessRangeSticky", "100,100", "Cannot swich targets anymore when current is closer")]
    public GridVector AwarenessRangeSticky { get; set; }
    [ShowUnityProperty("combatRange", "100,100", "Ranged Combat distance of this unit")]
    public GridVector CombatRange { get; set; }
    /// <summary>
    /// Same TagSet.Match rules: the blacklist is checked first, and an empty whitelist, the
    /// default, accepts all units.
    /// </summary>
    [ShowUnityProperty("filterTags", "", "Only target units with at least one of these tags")]
    public TagSet Whitelist { get; protected set; }
    [ShowUnityProperty("filterTagsBlacklist", "", "Never target units with at least one of those tags")]
    public TagSet Blacklist { get; protected set; }
    [ShowUnityProperty("rangedFilter", "None", "Ranged Filter rules")]
    public Targeting.TargetingFilterType RangedFilter { get; protected set; }
    [ShowUnityProperty("movementFilter", "None", "Movement and Melee Filter rules")]
    public Targeting.TargetingFilterType MovementFilter { get; protected set; }
  }
}
