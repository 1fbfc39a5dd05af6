namespace Zeus.Simulation {
  /// <summary>
  /// A close attack; the times are in milliseconds and the range is an ellipse round the attacker.
  /// </summary>
  public class MeleeCombatData : JsonData {
    [ShowUnityProperty("inititalWait", "0", "Wait before the first strike")]
    public int InititalWait { get; protected set; }

    [ShowUnityProperty("timeTillDamage", "0", "From the start of a strike to its hit")]
    public int TimeTillDamage { get; protected set; }

    [ShowUnityProperty("timeTillAnimation", "1000", "Time between strikes")]
    public int TimeTillAnimation { get; protected set; }

    [ShowUnityProperty("combatRange", "40,40")]
    public GridVector CombatRange { get; protected set; }

    [ShowUnityProperty("damagePerAttack", "0")]
    public int DamagePerAttack { get; protected set; }
  }
}
