/*
 * Flies one missile at one target: a launch countdown runs, then flight time counts up to an
 * impact time fixed at construction, and the target takes the damage if it still exists. Tick
 * returns true once the missile is finished, whether it hit, missed or was dropped.
 */
using Zeus.Messaging;

namespace Zeus.Simulation
{
	/// <summary>
	/// A missile that flies at one target and damages only that target; it misses when the target
	/// is gone by the time it lands.
	/// </summary>
	public class MissileTarget : AMissile
	{
		readonly int targetID;
		MissileData config;
		BonusValue bonusDamage;
		readonly float impactTime;
		long millisPassed;
		int timeTillLaunch;
		private int combatantId;

		public MissileTarget(int timeTillLaunch, GridVector position, Faction faction, MissileData config, BonusValue bonusDamage, int targetId, GridVector targetPosition, int combatantId)
			: base(faction)
		{
			this.targetID = targetId;
			this.config = config;
			this.bonusDamage = bonusDamage;
			this.timeTillLaunch = timeTillLaunch;
			// Fixed once from the start distance, so a target that moves is not followed: distance
			// 200 at speed 10 gives 20 ticks, or 20 × TimeDeltaMillis ms.
			impactTime = targetPosition.Distance(position) / config.Speed * Dravetor.Simulation.Simulation.TimeDeltaMillis;
			this.combatantId = combatantId;
		}

		public override bool Tick(ZeusGameState simulation, ICombatEventListener combatEventListener)
		{
			if (timeTillLaunch > 0)
			{
				timeTillLaunch -= Dravetor.Simulation.Simulation.TimeDeltaMillis;
				if (timeTillLaunch > 0)
				{
					return false;
				}

				// Checked only on the tick the countdown runs out; a launcher that dies later does
				// not stop the missile.
				if (simulation.getCombatantByID(combatantId) == null)
				{
					return true;
				}
			}

			millisPassed += Dravetor.Simulation.Simulation.TimeDeltaMillis;
			if (millisPassed < impactTime)
			{
				return false;
			}

			SimCombatant target = simulation.getCombatantByID(targetID);
			if (target != null && target.Hitpoints != null)
			{
				target.Hitpoints.TakeDamage(simulation, combatEventListener, (int)bonusDamage.ValuePercent(config.Damage));
			}
			return true;
		}

		public override int TargetId()
		{
			return targetID;
		}

		public override float ImpactMillis()
		{
			return impactTime;
		}

		public override float LaunchMillis()
		{
			return config.TimeTillLaunch;
		}
	}
}
