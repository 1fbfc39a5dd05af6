/*
 * Holds design data for a summon spell that places several units of one troop type, each property
 * bound to an editor field by its attribute.
 */
using Zeus.Messaging;

namespace Zeus.Simulation {
  public class SummonSpellData : JsonData {
    public SummonSpellData() {
    }

    [ShowUnityProperty("numberOfUnits", 5)]
    public int NumberOfUnits { get; protected set; }

    /// <summary>
    /// Picked from the design troops table; unlike the other properties its setter is public.
    /// </summary>
    [ShowUnityPropertyTableSelection("design", "troops", "troopId", null, "The Troop.")]
    public int TroopId { get; set; }

    [ShowUnityProperty("troopLevel", 1)]
    public int TroopLevel { get; protected set; }

    [ShowUnityProperty("castTime", 3)]
    public float CastTime { get; protected set; }

    [ShowUnityProperty("indicatorSize", 50, "Size of the targeting indicator")]
    public int IndicatorSize { get; protected set; }

    [ShowUnityProperty("summonAnimation", "Ability", "Play this animation for summoning")]
    public string AnimationSummon { get; protected set; }
  }
}
