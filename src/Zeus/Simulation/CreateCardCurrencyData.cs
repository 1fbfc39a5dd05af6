namespace Zeus.Simulation {
  /// <summary>
  /// Card currency made while the unit lives.
  /// </summary>
  public class CreateCardCurrencyData : JsonData {
    [ShowUnityProperty("tickRate", "15", "Ticks between payments")]
    public int TickRate { get; protected set; }

    [ShowUnityProperty("currencyPerTick", "1")]
    public int CurrencyPerTick { get; protected set; }
  }
}
