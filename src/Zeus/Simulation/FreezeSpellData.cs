namespace Zeus.Simulation {
  /// <summary>
  /// Freezes every enemy in the area.
  /// </summary>
  public class FreezeSpellData : JsonData {
    [ShowUnityProperty("rangeEllipse", "100,100")]
    public GridVector RangeEllipse { get; protected set; }

    [ShowUnityProperty("ticksFrozen", "0")]
    public int TicksFrozen { get; protected set; }
  }
}
