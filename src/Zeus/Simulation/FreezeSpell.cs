/*
 * Freezes enemy combatants in an ellipse around the target point in a single tick, stopping their
 * combat, movement and freeze aura for a set number of ticks, then tells the listener which ones
 * were hit.
 */
using System;
using System.Linq;

namespace Zeus.Simulation {
  public class FreezeSpell : ISpell, ICloneable {
    public FreezeSpell(int id, FreezeSpellData data, Zeus.Messaging.Faction faction, GridVector from, GridVector to, int sourceCombatantID, int cardId) {
      ID = id;
      CardId = cardId;
      Faction = faction;
      spellData = data;
      this.from = from;
      this.to = to;
      SourceCombatantID = sourceCombatantID;
    }
    public int ID { get; private set; }
    public int CardId { get; private set; }
    public Zeus.Messaging.Faction Faction { get; private set; }
    public GridVector from { get; private set; }
    public GridVector to { get; private set; }
    public int SourceCombatantID { get; private set; }

    public object Clone() {
      // The copy shares the same spellData object.
      return new FreezeSpell(ID, spellData, Faction, @from, to, SourceCombatantID, CardId);
    }

    /// <summary>
    /// CardId and SourceCombatantID are not compared, so two casts differing only in those count as
    /// equal.
    /// </summary>
    public bool Equals(ISpell other) {
      var test = other as FreezeSpell;
      return test != null &&
        ID == test.ID &&
        Faction == test.Faction &&
        spellData == test.spellData &&
        from == test.from &&
        to == test.to;
    }

    int TotalTicks;
    int TicksLeft;
    public FreezeSpellData spellData;

    public bool Tick(ZeusSimulation simulation, ICombatEventListener listener) {
      var state = simulation.GetZeusState();
      var eligibleTargets = state.GetObjectsInRange(
        to,
        Faction.Enemy(),
        spellData.RangeEllipse,
        x => x.Movement != null || x.Combat != null);

      foreach (var target in eligibleTargets) {
        if (target.Combat != null) {
          // NavMapMovement's StopForTicks keeps the longer of the new and the remaining stop.
          target.Combat.StopForTicks(spellData.TicksFrozen);
        }
        if (target.Movement != null) {
          target.Movement.StopForTicks(spellData.TicksFrozen);
        }
        if (target.FreezeAura != null) {
          //Note: This kind of breaks the neat Freeze pattern. Act very cautiously with modifications.
          target.FreezeAura.StopForTicks(spellData.TicksFrozen);
        }
      }
      
      // The listener may be null, in which case the visual is skipped.
      if (listener != null) {
        var targets =
          eligibleTargets.Select(new Func<SimCombatant, int>(x => x.id)).ToArray();
        listener.ShowFreezeSpell(
          targets,
          from,
          to,
          spellData.TicksFrozen,
          spellData.RangeEllipse
        );
      }
      // The spell is always done after one tick.
      return true;
    }
  }
}
