/*
 * Area missile that waits out a launch delay, then flies for a precomputed time and damages every
 * tag-matching enemy around the impact point. While the target exists, the missile tracks its
 * position; otherwise it lands at the last known spot. Tick returns true once the missile is
 * finished, either after impact or when its firer is gone at launch.
 */
using Zeus.Messaging;

namespace Zeus.Simulation
{
	public class MissileAOE : AMissile
	{
		readonly int targetID;
		GridVector targetPosition;
		MissileData config;
		BonusValue bonusDamage;
		readonly float impactTime;
		long millisPassed;
		int timeTillLaunch;
		private int combatantId;

		public MissileAOE(int timeTillLaunch, GridVector Position, Faction faction, int targetID, GridVector targetPosition, MissileData config, BonusValue bonusDamage, int combatantId)
			: base(faction)
		{
			this.targetID = targetID;
			this.targetPosition = targetPosition;
			this.config = config;
			this.bonusDamage = bonusDamage;
			this.timeTillLaunch = timeTillLaunch;
			float distance = targetPosition.Distance(Position);
			// Flight time in milliseconds is distance divided by speed, times TimeDeltaMillis. For
			// example, distance 10 at Speed 2 gives 5 ticks' worth. It is fixed from the firing
			// position and is not updated as the target moves.
			impactTime = distance / config.Speed * Dravetor.Simulation.Simulation.TimeDeltaMillis;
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

				// The firer is checked only on the tick the launch delay ends; if it is gone, the
				// missile ends with no damage.
				if (simulation.getCombatantByID(combatantId) == null)
				{
					return true;
				}
			}
			SimCombatant target = simulation.getCombatantByID(targetID);
			if (target != null)
			{
				targetPosition = target.position;
			}

			// Flight time starts counting on the tick the launch delay ends.
			millisPassed += Dravetor.Simulation.Simulation.TimeDeltaMillis;
			if (millisPassed < impactTime)
			{
				return false;
			}

			// Faction.Enemy() is taken from the missile's own faction, passed in by the firer.
			var list = simulation.GetObjectsInRange(targetPosition, Faction.Enemy(), config.AoeRangeEllipse,
					x => x.GetCombatantData().Tags.Match(config.AoeWhitelist, config.AoeBlacklist));

            foreach (var s in list)
			{
				if (s.Hitpoints != null)
				{
					var damage = (int)bonusDamage.ValuePercent(config.Damage);
					s.Hitpoints.TakeDamage(simulation, combatEventListener, damage);
				}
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
			// Reports the configured launch delay, not the remaining countdown.
			return config.TimeTillLaunch;
		}
	}
}
