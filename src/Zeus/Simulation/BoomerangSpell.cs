/*
 * Runs a boomerang projectile as a per-tick state machine: a charge wait, an outward leg from the
 * hero to the target point, then a return leg. Tick counts are fixed in the constructor, and each
 * Tick call uses one step of the current phase, damaging enemies near the interpolated projectile
 * position. The targetsHit list limits each combatant to one hit per leg.
 */
using Zeus.Messaging;
using log4net;
using System.Collections.Generic;
using Dravetor.Simulation;
using System;

namespace Zeus.Simulation {
  class BoomerangSpell : ISpell, ISpellProjectile {
    private static readonly ILog logger = LogManager.GetLogger(typeof(BoomerangSpell));

    public readonly BoomerangSpellData SpellData;

    private int chargeTicks;
    private int catchTicks;
    private readonly int ticksPerDirection;
    private int ticksOut;
    private int ticksBack;
    private List<SimCombatant> targetsHit = new List<SimCombatant>();

    public BoomerangSpell(int id, BoomerangSpellData boomerangSpellData, Faction faction, GridVector heroPosition, GridVector targetPosition, int cardId) {
      ID = id;
      CardId = cardId;
      Faction = faction;
      SpellData = boomerangSpellData;
      OriginPosition = heroPosition;
      TargetPosition = targetPosition;
      ChargeDuration = boomerangSpellData.SummonLength;

      GridVector vectorOut = targetPosition - heroPosition;
      // A zero missile speed is replaced by 1 so the division below cannot be by zero.
      var speed = Math.Abs(boomerangSpellData.MissileSpeed) < float.Epsilon ? 1 : boomerangSpellData.MissileSpeed;
      // Each leg takes distance over speed ticks, at least one; e.g. 300 units at speed 10 gives
      // 30 ticks out and 30 back.
      this.ticksOut = this.ticksBack = this.ticksPerDirection = (int)Math.Max(1, vectorOut.Magnitude() / speed);
      // Seconds to ticks: a 0.5 s summon at a 50 ms tick is 10 charge ticks.
      chargeTicks = (int) (boomerangSpellData.SummonLength * 1000 / Dravetor.Simulation.Simulation.TimeDeltaMillis);
      catchTicks = (int)(boomerangSpellData.CatchLength * 1000 / Dravetor.Simulation.Simulation.TimeDeltaMillis);
      var ticks = this.ticksOut + this.ticksBack + this.chargeTicks;
      TicksLeft = ticks;
      TotalTicks = ticks;
    }

    public int ID { get; private set; }
    public int CardId { get; private set; }
    public Faction Faction { get; private set; }
    public GridVector OriginPosition { get; private set; }
    public GridVector TargetPosition { get; private set; }
    public int TotalTicks { get; private set; }
    public int TicksLeft { get; private set; }
    public GridVector EffectArea { get; private set; }
    public float ChargeDuration { get; private set; }
    public SpellProjectileType ProjectileType { get { return SpellProjectileType.Boomerang; } }

    private GridVector GetPositionAtTimeT(float t, GridVector start, GridVector end) {
      return start.Lerp(t, end);
    }

    private void GetTargetsAtPosition(ZeusSimulation simulation, ICombatEventListener listener, GridVector position) {
      var targetsHitThisTick = simulation.GetZeusState().GetObjectsInRange(
        position,
        Faction.Enemy(),
        SpellData.RangeEllipse,
        sim => !targetsHit.Contains(sim));
      // Targets without Hitpoints take no damage but are still recorded as hit.
      foreach (var target in targetsHitThisTick) {
        if (target.Hitpoints != null) {
          target.Hitpoints.TakeDamage(simulation.GetZeusState(), listener, SpellData.Damage);
        }
      }
      targetsHit.AddRange(targetsHitThisTick);
    }

    public bool Tick(ZeusSimulation simulation, ICombatEventListener listener) {

      // Checked before the decrement, so the throw plays on the first call and the catch when
      // catchTicks steps remain.
      if (TicksLeft == TotalTicks) {
        listener.OnShowHeroAnimation(Faction, SpellData.AnimationThrow);
      } else if (TicksLeft == catchTicks) {
        listener.OnShowHeroAnimation(Faction, SpellData.AnimationCatch);
      }

      TicksLeft--;
      if (chargeTicks > 0) {
        chargeTicks--;
        return false;
      } else if (ticksOut > 0) {
        // t runs 0, 1/N, ..., (N-1)/N, so the outward leg starts at the hero and stops one step
        // short of the target.
        var movementPosition = GetPositionAtTimeT(1-(float)ticksOut / ticksPerDirection, OriginPosition, TargetPosition);
        GetTargetsAtPosition(simulation, listener, movementPosition);
        ticksOut--;
        return false;
      } else {
        // Emptied once at the start of the return leg so targets hit going out can be hit again
        // coming back.
        if (ticksBack == ticksPerDirection) {
          targetsHit.Clear();
        }
        if (ticksBack > 0) {
          var movementPosition = GetPositionAtTimeT(1-(float)ticksBack / ticksPerDirection, TargetPosition, OriginPosition);
          GetTargetsAtPosition(simulation, listener, movementPosition);
          ticksBack--;
          return false;
        } else {
          // Completion is signalled on the call after the last return step.
          listener.OnTargetedSpellApplied(ID);
          return true;
        }
      }
    }
  }
}
