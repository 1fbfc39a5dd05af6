/*
 * Fires missiles on a millisecond cooldown. Each Tick either counts the cooldown down by
 * TimeDeltaMillis or, once it has run out, picks a ranged target. It then creates a MissileTarget
 * or MissileAOE according to the missile data's Type, stores it in state.AllMissiles and notifies
 * the listener. When Ammo is positive, firing that many missiles adds ReloadTime to the next
 * cooldown.
 */
using System;
using log4net;
using Dravetor.Simulation;

namespace Zeus.Simulation
{
	public class CombatLaunchMissile : ICombat
	{
		static readonly ILog logger = LogManager.GetLogger(typeof (CombatLaunchMissile));

		readonly MissileData missileData;
		private int cooldown;
		private int missilesFired;
		private readonly bool usesAmmo;
		private SimCombatant combatant;

		public CombatLaunchMissile(MissileData missileData, SimCombatant combatant)
		{
			this.missileData = missileData;
			this.combatant = combatant;
			DamageBonus = new BonusValue();
			// Ammo of zero or less means unlimited shots with no reload.
			usesAmmo = missileData.Ammo > 0;
		}

		public BonusValue DamageBonus { get; private set; }

		public void Tick(ZeusGameState state, ICombatEventListener listener)
		{
			if (combatant.IsInactiveBackTower())
			{
				return;
			}

			if (cooldown > 0)
			{
				cooldown -= Dravetor.Simulation.Simulation.TimeDeltaMillis;
				return;
			}
			// Reached only once cooldown is at or below zero; any overshoot past zero is dropped.
			cooldown = 0;


			SimCombatant target = null;
			if (combatant.Targeting != null)
			{
				target = combatant.Targeting.GetRangedCombatTarget(state);
			}
			if (target == null)
			{
				combatant.SyncCombat.NotifyStoppedAttacking();
				return;
			}

			// The cooldown is set before the missile type is checked, so an unrecognised type
			// still waits a full cycle before retrying.
			cooldown = GetMissileData().TimeTillAnimation + GetMissileData().TimeTillLaunch;

			AMissile missile = null;
			if (GetMissileData().Type == typeof(MissileTarget))
			{
				missile = new MissileTarget(missileData.TimeTillLaunch, combatant.position, combatant.faction,
					GetMissileData(), DamageBonus, target.id, target.position, combatant.id);
			}
			else if (GetMissileData().Type == typeof(MissileAOE))
			{
				missile = new MissileAOE(missileData.TimeTillLaunch, combatant.position, combatant.faction, target.id,
					target.position, GetMissileData(), DamageBonus, combatant.id);
			}
			else
			{
				return;
			}
			missile.Data = missileData;
			missile.Firer = combatant;

			state.AllMissiles[missile.Id] = missile;
			listener.OnMissileLaunched(missile, combatant);

			combatant.SyncCombat.NotifyAttacking();

			missilesFired++;
			// For example, with Ammo 3, the third missile adds ReloadTime on top of
			// TimeTillAnimation + TimeTillLaunch and resets the count.
			if (usesAmmo && missilesFired >= GetMissileData().Ammo)
			{
				missilesFired = 0;
				cooldown += GetMissileData().ReloadTime;
			}
		}

		public void StopForTicks(int ticksFrozen)
		{
			// Freeze ticks are converted to milliseconds and added, so repeated freezes stack.
			cooldown += ticksFrozen * Dravetor.Simulation.Simulation.TimeDeltaMillis;
		}

		protected virtual MissileData GetMissileData()
		{
			return missileData;
		}
	}
}
