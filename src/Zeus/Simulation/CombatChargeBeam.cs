/*
 * Runs a beam weapon whose damage ramps up the longer it stays on one target. Each Tick asks
 * Targeting for a ranged target. calcEffect then works out this tick's damage, applies it on
 * interval ticks and reports whether the beam is live. Tick compares that result and the tracked
 * target id with the previous state, so the listener gets a show call when the beam starts or
 * switches target and a stop call when it ends. Changing target restarts the ramp.
 */
using log4net;
using Dravetor.Simulation;

namespace Zeus.Simulation
{
	public class CombatChargeBeam : ICombat
	{
		static readonly ILog logger = LogManager.GetLogger(typeof(CombatChargeBeam));
		CombatChargeBeamData combatChargeBeamData;
		SimCombatant simCombatant;
		int ticksFrozen;
		int activeForTicks;
		int lastTargetID;
		bool effectActive;
		int runningForTicks;

		public CombatChargeBeam(SimCombatant simCombatant, CombatChargeBeamData combatChargeBeamData)
		{
			this.simCombatant = simCombatant;
			this.combatChargeBeamData = combatChargeBeamData;
			DamageBonus = new BonusValue();
		}

		public bool IsInCombat
		{
			get { return effectActive; }
		}

		public BonusValue DamageBonus { get; private set; }

		public GridVector Range
		{
			get { return combatChargeBeamData.Range; }
		}

		public void StopForTicks(int ticksFrozen)
		{
			this.ticksFrozen = ticksFrozen;
		}

		public void Tick(ZeusGameState state, ICombatEventListener listener)
		{
			if (simCombatant.IsInactiveBackTower())
			{
				return;
			}

			int curTargetID = lastTargetID;
			SimCombatant victim = simCombatant.Targeting.GetRangedCombatTarget(state);
			bool effectNow = calcEffect(victim, state, listener);
			// lastTargetID is read before and after calcEffect, so a new victim, or losing the
			// victim (id reset to 0), shows up as a different target.
			bool diffTarget = !(curTargetID == lastTargetID);
			if (effectNow)
			{   // beam
				if (!effectActive || diffTarget)
				{   // new start
					if (listener != null)
					{
						// effectNow is only true when calcEffect had a non-null victim, so
						// victim.id is valid here.
						listener.ShowChargeBeamEffect(simCombatant.id, victim.id);
					}
					effectActive = true;
				}
			}
			else
			{   // no beam
				if (effectActive)
				{   // stop old
					if (listener != null)
					{
						listener.StopChargeBeamEffect(simCombatant.id);
					}
					effectActive = false;
				}
			}
		}

		bool calcEffect(SimCombatant victim, ZeusGameState state, ICombatEventListener listener)
		{
			// Frozen ticks switch the beam off but leave the ramp counters untouched, so charging
			// resumes where it stopped.
			if (ticksFrozen > 0)
			{
				ticksFrozen--;
				return false;
			}

			if (victim == null)
			{
				lastTargetID = 0;
				return false;
			}

			// A new victim id restarts both the charge ramp and the damage interval.
			if (victim.id != lastTargetID)
			{   // this is a new run
				lastTargetID = victim.id;
				activeForTicks = 0;
				runningForTicks = 0;
			}

			// find damage by current active ticks
			int almostCurrentActiveTicks = activeForTicks - combatChargeBeamData.InitialTicks;
			activeForTicks++;

			// During InitialTicks the value is negative, which pulls damage below InititalDamge.
			// For example, with InitialTicks 2, ChargeTime 10, InititalDamge 5 and ChargedDamage
			// 20, the first tick gives 5 + (-0.2 × 20) = 1. The ramp reaches 25 after 12 ticks and
			// stays clamped there.
			if (almostCurrentActiveTicks > combatChargeBeamData.ChargeTime)
			{
				almostCurrentActiveTicks = combatChargeBeamData.ChargeTime;
			}

			// calc the real damage
			float factor = (float)almostCurrentActiveTicks / (float)combatChargeBeamData.ChargeTime;
			int damage = (int)(combatChargeBeamData.InititalDamge + factor * combatChargeBeamData.ChargedDamage);
			damage = (int)DamageBonus.ValuePercent(damage);
			// A non-positive result after the bonus counts as no beam this tick.
			if (damage <= 0)
			{
				return false;
			}

			// check if we need to deal damage
			runningForTicks++;
			// With DamageIntervalTicks 3, the counter must reach 4 before damage lands, so a hit
			// comes every fourth beam tick.
			if (runningForTicks > combatChargeBeamData.DamageIntervalTicks)
			{
				runningForTicks = 0;
				victim.Hitpoints.TakeDamage(state, listener, damage);
			}

			return true;
		}
	}
}
