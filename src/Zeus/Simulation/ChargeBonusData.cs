namespace Zeus.Simulation {
  /// <summary>
  /// A bonus that builds while the unit is out of combat.
  /// </summary>
  public class ChargeBonusData : JsonData {
    [ShowUnityProperty("timeUntilCharge", "0", "Time out of combat until the bonus, in ms")]
    public int TimeUntilCharge { get; protected set; }

    [ShowUnityProperty("speedBonus", "0")]
    public float SpeedBonus { get; protected set; }

    [ShowUnityProperty("damageModifierBonus", "0", "Damage bonus in percent")]
    public float DamageModifierBonus { get; protected set; }
  }
}
