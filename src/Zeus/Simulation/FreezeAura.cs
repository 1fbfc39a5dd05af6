/*
 * Area freeze spell with a tick-based cycle of cooldown, trigger, cast and effect. While cooling
 * down and not casting, it looks for an enemy matching the tag filter inside TriggerRadiusEllipse.
 * When one is found, it stops its owner's movement and combat for CastTime ticks and starts
 * casting. When casting ends, every targetable matching enemy with hitpoints in
 * EffectRadiusEllipse has its combat, movement, freeze aura and bonus stopped for FreezeDuration
 * and takes Damage. One-shot data skips the trigger and resolves once on the first unfrozen tick.
 */
using System.Linq;
using log4net;

namespace Zeus.Simulation
{
	public class FreezeAura
	{
		static readonly ILog logger = LogManager.GetLogger(typeof(FreezeAura));
		readonly SimCombatant combatant;
		readonly FreezeAuraData data;
		int ticksFrozen;
		int cooldownLeft;
		int castingLeft;
		bool isCasting;
		bool oneShotUsed;

		public FreezeAura(SimCombatant combatant, FreezeAuraData data)
		{
			this.combatant = combatant;
			this.data = data;
			isCasting = false;
			oneShotUsed = false;
		}

		public void Set(ICombat original)
		{
		}

		public void StopForTicks(int ticksFrozen)
		{
			this.ticksFrozen = ticksFrozen;
		}

		public void Tick(ZeusGameState state, ICombatEventListener listener)
		{
			if (ticksFrozen > 0)
			{
				ticksFrozen--;
				return;
			}

			if (data.IsOneShotOnSpawn)
			{
				if (!oneShotUsed)
				{
					// Zeroing castingLeft makes TickCasting resolve the effect on this same tick.
					// oneShotUsed then prevents any repeat.
					castingLeft = 0;
					TickCasting(state, listener);
					oneShotUsed = true;
				}
			}
			else if (isCasting)
			{
				TickCasting(state, listener);
			}
			else
			{
				TickCooldown(state, listener);
			}
		}

		private void TickCooldown(ZeusGameState state, ICombatEventListener listener)
		{
			logger.Debug("Tick Freeze Cooldown: " + cooldownLeft);
			if (cooldownLeft > 0)
			{
				cooldownLeft--;
				return;
			}

			// The closest object is used only as a presence check; the effect later uses the
			// effect radius around the owner.
			var target = state.GetClosestObject(state, combatant.faction.Enemy(), combatant,
				data.TriggerRadiusEllipse,
				(x, s) => x.GetCombatantData().Tags.Match(data.Whitelist, data.Blacklist));

			if (target == null)
			{
				return;
			}
			if (combatant.Movement != null)
			{
				combatant.Movement.StopForTicks(data.CastTime);
			}
			if (combatant.Combat != null)
			{
				combatant.Combat.StopForTicks(data.CastTime);
			}

			isCasting = true;
			// With CastTime 3, the next three ticks count castingLeft down 3→0, and the effect
			// resolves on the fourth tick.
			castingLeft = data.CastTime;
			logger.Debug("Tick Freeze cast started: " + data.CastTime);

			listener.ShowFreezeCast(combatant.id, data.CastTime);
		}

		private void TickCasting(ZeusGameState state, ICombatEventListener listener)
		{
			logger.Debug("Tick Freeze casting: " + castingLeft);
			if (castingLeft > 0)
			{
				castingLeft--;
				return;
			}

			// The cooldown restarts as soon as the cast resolves, before any enemy is processed.
			cooldownLeft = data.Cooldown;
			isCasting = false;

			var list = state.GetObjectsInRange(combatant.position, combatant.faction.Enemy(),
				data.EffectRadiusEllipse, x => x.GetCombatantData().Tags.Match(data.Whitelist, data.Blacklist) && x.Hitpoints != null);

			foreach (var enemy in list)
			{
				// Untargetable enemies are skipped here, and the listener's id list uses the same
				// IsTargetable filter.
				if (!enemy.IsTargetable(state))
				{
					continue;
				}
				if (enemy.Combat != null)
				{
					enemy.Combat.StopForTicks(data.FreezeDuration);
				}
				if (enemy.Movement != null)
				{
					enemy.Movement.StopForTicks(data.FreezeDuration);
				}
				if (enemy.FreezeAura != null)
				{
					enemy.FreezeAura.StopForTicks(data.FreezeDuration);
				}
				if (enemy.Bonus != null)
				{
					enemy.Bonus.StopForTicks(data.FreezeDuration);
				}
				if (enemy.Hitpoints != null)
				{
					enemy.Hitpoints.TakeDamage(state, listener, data.Damage);
				}
			}
			if (listener != null)
			{
				var enemyIDs = list.Where(x => x.IsTargetable(state)).Select(x => x.id).ToArray();
				listener.ShowFreezeSpell(enemyIDs, combatant.position, combatant.position,
					data.FreezeDuration, data.EffectRadiusEllipse);
			}
		}
	}
}
