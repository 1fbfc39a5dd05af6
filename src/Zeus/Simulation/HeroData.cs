/*
 * A hero row from the design heroes table, registered through RegisterUnityTable and filled from
 * JSON like any JsonData. EnableSpell, FrontTowerId and BackTowerId hold ids chosen from the cards
 * and towers tables. The view and audio fields are plain prefab name strings that default to
 * empty.
 */
namespace Zeus.Simulation {
  /// <summary>
  /// A hero: the spell card of its hero power, the towers it starts with and its views.
  /// </summary>
  [RegisterUnityTable(typeof(HeroData), "design", "heroes")]
  public class HeroData : JsonDataConfiguration {
    [ShowUnityPropertyTableSelection("design", "cards", "enableSpell", "0", "The spell card of the hero power")]
    public int EnableSpell { get; protected set; }

    [ShowUnityPropertyTableSelection("design", "towers", "frontTowerId", "0")]
    public int FrontTowerId { get; protected set; }

    [ShowUnityPropertyTableSelection("design", "towers", "backTowerId", "0")]
    public int BackTowerId { get; protected set; }

    /// <summary>
    /// The back tower has separate top and bottom views but only one tower id.
    /// </summary>
    [ShowUnityProperty("frontTowerView", "")]
    public string FrontTowerViewPrefab { get; protected set; }

    [ShowUnityProperty("backTowerTopView", "")]
    public string BackTowerTopViewPrefab { get; protected set; }

    [ShowUnityProperty("backTowerBottomView", "")]
    public string BackTowerBottomViewPrefab { get; protected set; }

    [ShowUnityProperty("view", "")]
    public string ViewPrefab { get; protected set; }

    [ShowUnityProperty("audio", "")]
    public string AudioPrefab { get; protected set; }
  }
}
