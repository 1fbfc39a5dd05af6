namespace Zeus.Simulation {
  /// <summary>
  /// A missile thrown out and caught again, hitting enemies both ways; lengths are in seconds.
  /// </summary>
  public class BoomerangSpellData : JsonData {
    [ShowUnityProperty("summonLength", "0")]
    public float SummonLength { get; protected set; }

    [ShowUnityProperty("catchLength", "0")]
    public float CatchLength { get; protected set; }

    [ShowUnityProperty("missileSpeed", "10")]
    public float MissileSpeed { get; protected set; }

    [ShowUnityProperty("rangeEllipse", "50,50")]
    public GridVector RangeEllipse { get; protected set; }

    [ShowUnityProperty("damage", "0")]
    public int Damage { get; protected set; }

    [ShowUnityProperty("animationThrow", "Throw")]
    public string AnimationThrow { get; protected set; }

    [ShowUnityProperty("animationCatch", "Catch")]
    public string AnimationCatch { get; protected set; }
  }
}
