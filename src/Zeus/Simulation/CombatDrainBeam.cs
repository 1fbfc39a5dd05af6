/*
 * Drain beam: like the charge beam, it ramps damage on one ranged target and applies it on
 * interval ticks. On those same ticks it can also heal its owner. Tick raises show and stop events
 * on the listener and mirrors beam start and stop into SyncCombat attacking notifications. Set
 * copies the freeze and ramp counters from another instance of the same type.
 */
using log4net;
using Dravetor.Simulation;

namespace Zeus.Simulation
{
	public class CombatDrainBeam : ICombat
	{
		static readonly ILog logger = LogManager.GetLogger(typeof(CombatDrainBeam));
		CombatDrainBeamData combatDrainBeamData;
		SimCombatant simCombatant;
		int ticksFrozen;
		int activeForTicks;
		int lastTargetID;
		bool effectActive;
		int runningForTicks;

		public CombatDrainBeam(SimCombatant simCombatant, CombatDrainBeamData combatDrainBeamData)
		{
			this.simCombatant = simCombatant;
			this.combatDrainBeamData = combatDrainBeamData;
			DamageBonus = new BonusValue();
		}

		public bool IsInCombat
		{
			get { return effectActive; }
		}

		public BonusValue DamageBonus { get; private set; }

		public GridVector Range
		{
			get { return combatDrainBeamData.MaximumRange; }
		}

		/// <summary>
		/// The cast assumes original is a CombatDrainBeam. Only the freeze and ramp counters are
		/// copied; the target id and interval counter are not.
		/// </summary>
		public void Set(ICombat original)
		{
			var o = original as CombatDrainBeam;
			ticksFrozen = o.ticksFrozen;
			activeForTicks = o.activeForTicks;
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
			bool diffTarget = !(curTargetID == lastTargetID);
			if (effectNow)
			{   // beam
				if (!effectActive || diffTarget)
				{   // new start
					if (listener != null)
					{
						listener.ShowDrainBeamEffect(simCombatant.id, victim.id);
					}
					effectActive = true;
					// Attacking is reported only on a beam start or target switch, not on every
					// beam tick.
					simCombatant.SyncCombat.NotifyAttacking();
				}
			}
			else
			{   // no beam
				if (effectActive)
				{   // stop old
					if (listener != null)
					{
						listener.StopDrainBeamEffect(simCombatant.id);
					}
					effectActive = false;
					// Stopped-attacking is paired with the start notification, so it fires once
					// per beam that ends.
					simCombatant.SyncCombat.NotifyStoppedAttacking();
				}
			}
		}

		bool calcEffect(SimCombatant victim, ZeusGameState state, ICombatEventListener listener)
		{
			if (ticksFrozen > 0)
			{
				ticksFrozen--;
				// Freezing also restarts the damage interval, so a full interval must pass after
				// thawing before the next hit.
				runningForTicks = 0;
				return false;
			}

			if (victim == null)
			{
				lastTargetID = 0;
				// Losing the target restarts the interval as well. The ramp itself resets only
				// once a different victim id appears.
				runningForTicks = 0;
				return false;
			}

			if (victim.id != lastTargetID)
			{   // this is a new run
				lastTargetID = victim.id;
				activeForTicks = 0;
				runningForTicks = 0;
			}

			// find damage by current active ticks
			int almostCurrentActiveTicks = activeForTicks - combatDrainBeamData.InitialTicks;
			activeForTicks++;

			// The ramp works as in the charge beam: the ratio is negative during InitialTicks and
			// capped at 1 once ChargeTime is reached. For example, with InitialTicks 0 and
			// ChargeTime 4, damage goes InititalDamge, +25%, +50%, +75% of ChargedDamage, then
			// stays at the full sum.
			if (almostCurrentActiveTicks > combatDrainBeamData.ChargeTime)
			{
				almostCurrentActiveTicks = combatDrainBeamData.ChargeTime;
			}

			// calc the real damage
			float factor = (float)almostCurrentActiveTicks / (float)combatDrainBeamData.ChargeTime;
			int damage = (int)(combatDrainBeamData.InititalDamge + factor * combatDrainBeamData.ChargedDamage);
			damage = (int)DamageBonus.ValuePercent(damage);
			if (damage <= 0)
			{
				return false;
			}

			// check if we need to deal damage
			runningForTicks++;
			// A hit needs the counter to exceed DamageIntervalTicks. An interval of 0 hits on
			// every beam tick.
			if (runningForTicks > combatDrainBeamData.DamageIntervalTicks)
			{
				runningForTicks = 0;
				if (victim.Hitpoints != null)
				{
					victim.Hitpoints.TakeDamage(state, listener, damage);
				}

				// The heal is the flat HitpointsAdditive with no percentage part. It applies only
				// on damage ticks and only when the victim's tags pass the heal whitelist and
				// blacklist.
				if (simCombatant.Hitpoints != null && victim.GetCombatantData().Tags.Match(combatDrainBeamData.WhitelistHeal, combatDrainBeamData.BlacklistHeal))
				{
					simCombatant.Hitpoints.Heal(state, listener, combatDrainBeamData.HitpointsAdditive, 0);
				}
			}

			return true;
		}
	}
}
