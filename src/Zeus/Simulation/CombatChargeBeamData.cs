namespace Zeus.Simulation {
  /// <summary>
  /// A beam whose damage grows from the initial to the charged value; ticks count simulation steps.
  /// </summary>
  public class CombatChargeBeamData : JsonData {
    [ShowUnityProperty("initialTicks", "0")]
    public int InitialTicks { get; protected set; }

    [ShowUnityProperty("chargeTime", "0", "Ticks from the initial to the charged damage")]
    public int ChargeTime { get; protected set; }

    [ShowUnityProperty("damageIntervalTicks", "1")]
    public int DamageIntervalTicks { get; protected set; }

    [ShowUnityProperty("inititalDamge", "0")]
    public int InititalDamge { get; protected set; }

    [ShowUnityProperty("chargedDamage", "0")]
    public int ChargedDamage { get; protected set; }

    [ShowUnityProperty("range", "100,100")]
    public GridVector Range { get; protected set; }
  }
}
