/*
 * Applies a friendly area buff of movement speed and damage percent after a summon countdown. Tick
 * counts the summon down, then on the first tick at or below zero announces the spell and its
 * ground effect, and from then on hands each tick to TickEffect. TickEffect compares this tick's
 * allies in range with the previous tick's list, so bonuses are sent on entry, cleared on exit,
 * and all cleared when the effect ends.
 */
using System.Collections.Generic;
using Zeus.Messaging;
using log4net;

namespace Zeus.Simulation {
  public class BuffSpell : ISpell {
    private static readonly ILog logger = LogManager.GetLogger(typeof(PayloadSpell));
    private readonly BuffSpellData data;
    private bool summonFinished;
    private List<int> affectedLastTick;

    public BuffSpell(int id, BuffSpellData data, Faction faction, GridVector targetPos, int source, int cardId) {
      this.ID = id;
      this.CardId = cardId;
      this.data = data;
      this.Faction = faction;
      this.TargetPosition = targetPos;
      this.affectedLastTick = new List<int>();
      // SummonLength is used directly as a tick count here, with no seconds conversion.
      this.TicksLeft = data.SummonLength;
      this.EffectTicksLeft = data.EffectLength;
    }

    public Faction Faction { get; private set; }
    public int ID { get; private set; }
    public int CardId { get; private set; }
    public int TotalTicks { get; private set; }
    public int TicksLeft { get; private set; }
    public int EffectTicksLeft { get; private set; }
    public GridVector TargetPosition { get; private set; }

    public GridVector EffectArea {
      get { return data.RangeEllipse; }
    }

    public bool Tick(ZeusSimulation simulation, ICombatEventListener listener) {
      TicksLeft--;
      if (this.TicksLeft <= 0) {
        // Guarded so the applied and ground-effect events fire once.
        if (!summonFinished) {
          summonFinished = true;
          listener.OnTargetedSpellApplied(ID);
          listener.ShowGroundEffect(ID, CardId, Faction, TargetPosition, data.RangeEllipse, data.EffectVisual, data.EffectLength);
        }
        return this.TickEffect(simulation, listener);
      } else {
        //fade out when summoning
        foreach (var lastTickAffected in affectedLastTick) {
          var combatant = simulation.GetZeusState().getCombatantByID(lastTickAffected);
          if (combatant != null) {
            UpdateValue(listener, combatant, 0, 0);
          }
        }
        affectedLastTick.Clear();
        return false;
      }
    }

    private bool TickEffect(ZeusSimulation simulation, ICombatEventListener listener) {
      var state = simulation.GetZeusState();

      // Get objects in range, and filter them
      var objectsInRange = state.GetObjectsInRange(
        this.TargetPosition,
        Faction,
        data.RangeEllipse,
        x => x.GetCombatantData().Tags.Match(data.Whitelist, data.Blacklist) && x.Hitpoints != null
      );

      var affectedThisTick = new List<int>();

      // we can add infinite buffs because each tick we track buffed combatants
      foreach (var victim in objectsInRange) {
        affectedThisTick.Add(victim.id);
        // Remove doubles as the membership test: what remains in affectedLastTick afterwards is
        // exactly the set that left the area.
        var wasAffectedLastTick = affectedLastTick.Remove(victim.id);
        if (!wasAffectedLastTick) {
          // The bonus is sent only on entry; e.g. a unit inside for five ticks gets one buff call
          // and one reset.
          UpdateValue(listener, victim, data.SpeedBonus, data.DamagePercent);
        }
      }

      foreach (var lastTickAffected in affectedLastTick) {
        var combatant = simulation.GetZeusState().getCombatantByID(lastTickAffected);
        if (combatant != null) {
          //reset
          UpdateValue(listener, combatant, 0, 0);
        }
      }

      affectedLastTick = affectedThisTick;

      // EffectLength 3 gives three effect ticks, the third clearing every bonus and returning
      // true; 0 or less ends after one.
      EffectTicksLeft--;
      if (EffectTicksLeft <= 0) {
        foreach (var stillAffected in affectedLastTick) {
          var combatant = state.getCombatantByID(stillAffected);
          if (combatant != null) {
            UpdateValue(listener, combatant, 0, 0);
          }
        }
        affectedLastTick.Clear();
      }
      return EffectTicksLeft <= 0;
    }

    /// <summary>
    /// Writes the BoostSpell slot of each bonus, so passing 0 is how a buff is removed; null
    /// components are skipped.
    /// </summary>
    private void UpdateValue(ICombatEventListener listener, SimCombatant combatant, int speed, int damage) {
      if (combatant.Combat != null) {
        //buff damage
        combatant.Combat.DamageBonus.UpdateBonusValue(BonusValue.BonusValueSlot.BoostSpell, damage);
        listener.OnBonusUpdated(combatant.id, BonusType.Damage, damage);
        logger.DebugFormat("Buffing {0} with {1} of type {2}", combatant.id, BonusType.Damage, damage);
      }
      if (combatant.Movement != null) {
        //buff movement
        combatant.Movement.SpeedBonus.UpdateBonusValue(BonusValue.BonusValueSlot.BoostSpell, speed);
        listener.OnBonusUpdated(combatant.id, BonusType.MoveSpeed, speed);
        logger.DebugFormat("Buffing {0} with {1} of type {2}", combatant.id, BonusType.MoveSpeed, speed);
      }
    }

    public override string ToString() {
      return GetType().Name;
    }
  }
}
