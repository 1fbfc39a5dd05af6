/*
 * Runs a fire-arrows volley: charge time plus flight time form one tick budget, followed by a
 * lingering ground effect that damages enemies in an ellipse around the target at a fixed tick
 * interval. Tick returns true once the effect counter runs out.
 */
using Zeus.Messaging;
using log4net;
using Dravetor.Simulation;
using System;

namespace Zeus.Simulation {
  public class FireArrowSpell : ISpell, ISpellProjectile {
    private static readonly ILog logger = LogManager.GetLogger(typeof(PayloadSpell));
    private readonly FireArrowsSpellData data;
    private bool projectileFinished;
    private int flightTicks;
    private int chargeTicks;

    public FireArrowSpell(int id, FireArrowsSpellData data, Faction faction, GridVector heroPos, GridVector targetPos, int source, int cardId) {
      this.ID = id;
      this.CardId = cardId;
      this.data = data;
      this.Faction = faction;
      this.OriginPosition = heroPos;
      this.TargetPosition = targetPos;

      var vectorOut = this.TargetPosition - this.OriginPosition;

      // Zero speed falls back to 1; flight ticks truncate, so a target closer than one speed step
      // gets no flight ticks.
      var speed = Math.Abs(data.ProjectileSpeed) < float.Epsilon ? 1 : data.ProjectileSpeed;
      this.flightTicks = (int)(vectorOut.Magnitude() / speed);
      // Charge seconds to ticks, e.g. 1.5 s at a 50 ms tick gives 30.
      this.chargeTicks = (int) (data.ChargeLength * 1000 / Dravetor.Simulation.Simulation.TimeDeltaMillis);

      logger.Info("Temp ticks: " + this.flightTicks + ", Charge Ticks: " + this.chargeTicks);

      TicksLeft = TotalTicks = this.flightTicks + this.chargeTicks;

      this.EffectTicksLeft = data.EffectLength;
      this.ChargeDuration = data.ChargeLength;
    }

    public Faction Faction { get; private set; }
    public int ID { get; private set; }
    public int CardId { get; private set; }
    public int TotalTicks { get; private set; }
    public int TicksLeft { get; private set; }
    public int EffectTicksLeft { get; private set; }
    public float ChargeDuration { get; private set; }
    public GridVector TargetPosition { get; private set; }
    public GridVector OriginPosition { get; private set; }
    public GridVector EffectArea {
      get { return data.RangeEllipse; }
    }
    public SpellProjectileType ProjectileType { get { return SpellProjectileType.FireArrows; } }

    public bool Tick(ZeusSimulation simulation, ICombatEventListener listener) {
      var state = simulation.GetZeusState();
      TicksLeft--;
      // Using <= 0 also covers a zero budget, where the effect starts on the very first call.
      if (this.TicksLeft <= 0) {
        // The flag makes the ground effect and applied events fire only once.
        if (!projectileFinished) {
          projectileFinished = true;
          listener.ShowGroundEffect(ID, CardId, Faction, TargetPosition, data.RangeEllipse, data.EffectVisual, data.EffectLength);
          listener.OnTargetedSpellApplied(ID);
        }
        return this.TickEffect(simulation, listener);
      }
      return false;
    }

    private bool TickEffect(ZeusSimulation simulation, ICombatEventListener listener) {
      // Frequency 0 is treated as 1, meaning damage on every effect tick.
      var effectiveFrequency = data.EffectFrequency == 0 ? 1 : data.EffectFrequency;
      // Tested before the decrement: EffectLength 10 with frequency 3 sees counts 10 down to 1,
      // deals damage at 9, 6 and 3, then finishes after ten effect ticks.
      if (EffectTicksLeft % effectiveFrequency == 0) {
        this.ResolveSpellDamage(simulation.GetZeusState(), listener);
      }
      EffectTicksLeft--;
      return EffectTicksLeft <= 0;
    }

    private void ResolveSpellDamage(ZeusGameState state, ICombatEventListener listener) {
      // Get objects in range, and filter them
      var eligibleVictims = state.GetObjectsInRange(
        TargetPosition,
        Faction.Enemy(),
        data.RangeEllipse,
        x => x.GetCombatantData().Tags.Match(data.Whitelist, data.Blacklist) && x.Hitpoints != null
      );
      foreach (var victim in eligibleVictims) {
        victim.Hitpoints.TakeDamage(state, listener, data.EffectDamage);
      }
    }

    public override string ToString() {
      return GetType().Name;
    }
  }
}
