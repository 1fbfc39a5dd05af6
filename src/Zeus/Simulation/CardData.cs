/*
 * Data shapes for cards read from JSON, where each ShowUnityProperty names a field's key and
 * default value. CardReference picks a card by id with a level and quantity, and can carry the
 * resolved CardData. CardData gives the card's type, placement rule, spawn amount, range visuals,
 * cost and per-level data. CardLevelData holds what one level needs and shows.
 */
using System.Collections.Generic;

public class CardReference : Zeus.Simulation.JsonData {
  [Zeus.Simulation.ShowUnityProperty("id", "0")]
  public int Id { get; set; }
  [Zeus.Simulation.ShowUnityProperty("level", "1")]
  public int Level { get; set; }
  [Zeus.Simulation.ShowUnityProperty("qty", "0")]
  public int Qty { get; set; }
  /// <summary>
  /// Starts null; nothing here fills it from Id.
  /// </summary>
  public Zeus.Simulation.CardData data = null;
}

namespace Zeus.Simulation {

  // description of the data that defines a card
  [RegisterUnityTable(typeof(CardData), "design", "cards")]
  public class CardData : JsonDataConfiguration {
    public enum Type {
      Troop, Tower, TargetedSpell, Hero
    }

    [ShowUnityProperty("placementRule", "None")]
    public SpawnRulesData.PlacementType PlacementRule { get; set; }

    [ShowUnityProperty("cardType", "Troop")]
    public Type CardType { get; set; }

    [ShowUnityProperty("cardId", 0)]
    public int CardId { get; set; }

    [ShowUnityProperty("spawnAmount", "0")]
    public int SpawnAmount { get; set; }

    [ShowUnityProperty("range1", "0,0",
      description: "Primary range visual size.")]
    public GridVector Range1 { get; set; }

    [ShowUnityProperty("range2", "0,0",
      description: "Secondary range visual size.")]
    public GridVector Range2 { get; set; }

    /// <summary>
    /// Defaults to an empty array rather than null.
    /// </summary>
    [ShowUnityProperty("levels", ShowUnityPropertyAttribute.SpecialFlags.emptyArray,
      description: "How this unit is upgraded to different levels, increases do not stack")]
    public CardLevelData[] Levels { get; set; }

    [ShowUnityProperty("cost", "0")]
    public int Cost { get; set; }

    /// <summary>
    /// Has an empty body, so linking leaves the card unchanged whatever database or time step is
    /// passed.
    /// </summary>
    public void Link(Dictionary<System.Type, Dictionary<int, JsonData>> database, int timeDeltaMillis) {

    }
  }

  public class CardLevelData : JsonData {

    /// <summary>
    /// The JSON key is cardNeeded, singular, while the property is cardsNeeded.
    /// </summary>
    [ShowUnityProperty("cardNeeded", "1",
      description: "The number of cards needed to attain this level")]
    public int cardsNeeded { get; set; }

    /// <summary>
    /// Defaults to null, so readers must handle a missing map.
    /// </summary>
    [ShowUnityProperty("statVisuals", null,
      description: "Visual stats for frontend card info")]
    public Dictionary<string, string> StatVisuals { get; set; }

    [ShowUnityProperty("statVisualsPrimary", null,
      description: "Primary important Stat")]
    public string StatVisualsPrimary { get; set; }

    [ShowUnityProperty("statVisualsSecondary", null,
      description: "Secondary important Stat")]
    public string StatVisualsSecondary { get; set; }

    [ShowUnityProperty("statVisualsTertiary", null,
      description: "Tertary important Stat")]
    public string StatVisualsTertiary { get; set; }
  }

}
