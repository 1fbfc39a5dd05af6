namespace Zeus.Simulation {
  /// <summary>
  /// A close attack that hits every enemy in an area round the attacker or round its victim.
  /// </summary>
  public class MeleeAoeCombatData : MeleeCombatData {
    public enum AreaType {
      CircleAroundAttacker,
      CircleAroundVictim
    }

    [ShowUnityProperty("areaType", "CircleAroundVictim")]
    public AreaType Type { get; protected set; }

    [ShowUnityProperty("rangeEllipse", "50,50")]
    public GridVector RangeEllipse { get; protected set; }

    [ShowUnityProperty("filterTags", "", "Only units with at least one of these tags are affected")]
    public TagSet Whitelist { get; protected set; }

    [ShowUnityProperty("filterTagsBlacklist", "", "No units with at least one of these tags are affected")]
    public TagSet Blacklist { get; protected set; }
  }
}
