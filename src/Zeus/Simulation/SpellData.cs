/*
 * Maps a spell to its data per level: Levels holds one SpellLevelData per level, and each of those
 * names its spell class in Type beside nine data properties, one for each spell class.
 */
using System;

namespace Zeus.Simulation {
  /// <summary>
  /// A spell with its data per level; the level's Type picks the spell class and the data entry
  /// that configures it.
  /// </summary>
  [RegisterUnityTable(typeof(SpellData), "design", "spells")]
  public class SpellData : JsonDataConfiguration {
    [ShowUnityProperty("levels", ShowUnityPropertyAttribute.SpecialFlags.emptyArray)]
    public SpellLevelData[] Levels { get; protected set; }

    /// <summary>
    /// Indexes by level slot, which must be within Levels' bounds.
    /// </summary>
    public SpellLevelData this[int level] {
      // A slot outside the array throws IndexOutOfRangeException; it is not clamped to the last
      // level.
      get { return Levels[level]; }
    }

    /// <summary>
    /// Each data property's ShowComponentData attribute names Type and one spell class, pairing
    /// HealSpellData with HealSpell, FreezeSpellData with FreezeSpell and so on.
    /// </summary>
    public class SpellLevelData : JsonData {
      /// <summary>
      /// Holds the spell class itself as a System.Type, not a spell object; its attribute names the
      /// interface ISpell.
      /// </summary>
      [ShowComponent(typeof(ISpell), "type", null, "The kind of spell")]
      public Type Type { get; protected set; }

      /// <summary>
      /// The one entry whose name does not follow its class: it holds TargetedProjectileSpellData
      /// for TargetedProjectileSpell.
      /// </summary>
      [ShowComponentData("Type", "cometSpellData", typeof(TargetedProjectileSpell))]
      public TargetedProjectileSpellData CometSpellData { get; protected set; }

      [ShowComponentData("Type", "healSpellData", typeof(HealSpell))]
      public HealSpellData HealSpellData { get; protected set; }

      [ShowComponentData("Type", "freezeSpellData", typeof(FreezeSpell))]
      public FreezeSpellData FreezeSpellData { get; protected set; }

      [ShowComponentData("Type", "summonSpellData", typeof(SummonSpell))]
      public SummonSpellData SummonSpellData { get; protected set; }

      [ShowComponentData("Type", "payloadSpellData", typeof(PayloadSpell))]
      public PayloadSpellData PayloadSpellData { get; protected set; }

      [ShowComponentData("Type", "fireArrowsSpellData", typeof(FireArrowSpell))]
      public FireArrowsSpellData FireArrowsSpellData { get; protected set; }

      [ShowComponentData("Type", "poisonAreaSpellData", typeof(PoisonAreaSpell))]
      public PoisonAreaSpellData PoisonAreaSpellData { get; protected set; }

      [ShowComponentData("Type", "buffSpellData", typeof(BuffSpell))]
      public BuffSpellData BuffSpellData { get; protected set; }

      [ShowComponentData("Type", "boomerangSpellData", typeof(BoomerangSpell))]
      public BoomerangSpellData BoomerangSpellData { get; protected set; }
    }
  }
}
