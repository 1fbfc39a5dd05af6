/*
 * Area melee attack driven by millisecond timers. The constructor adds an ellipse collider of
 * CombatRange to the attacker and disables it; IsTargetInRange still reads its body to test
 * overlap with the navigation target's solid body. In range, nextAttack counts down, then one
 * attack-start event is sent, then attackAnimationSpan counts down to the damage. Damage hits
 * every tag-matching enemy in RangeEllipse, centred on the attacker or the victim. Leaving range
 * starts a wind-down of TimeTillAnimation before the attack-ended event.
 */
using log4net;
using Dravetor.Simulation;
using Zeus.Simulation.Collision;

namespace Zeus.Simulation
{
	public class MeleeAoeCombat : ICombat
	{
		static readonly ILog logger = LogManager.GetLogger(typeof(MeleeAoeCombat));
		public MeleeAoeCombatData meleeCombatData;
		bool inMeleeRange;
		int nextAttack;
		int attackAnimationSpan;
		int frozenForTicks;
		bool attackAlreadySent;
		readonly SimCombatant combatant;
		readonly int rangeColliderId;
		bool windingDown;
		int windDownTime;

		public MeleeAoeCombat(SimCombatant combatant, MeleeAoeCombatData meleeCombatData)
		{
			this.combatant = combatant;
			this.meleeCombatData = meleeCombatData;
			DamageBonus = new BonusValue();
			attackAnimationSpan = meleeCombatData.TimeTillDamage;
			nextAttack = meleeCombatData.InititalWait;
			// The collider is created and disabled right away, yet GetColliderBody still uses it
			// for the range test.
			rangeColliderId = combatant.Collision.AddCollider(meleeCombatData.CombatRange,
				ColliderShapeType.Ellipse);
			combatant.Collision.DisableCollider(rangeColliderId);
		}

		public BonusValue DamageBonus { get; private set; }

		public void Tick(ZeusGameState state, ICombatEventListener listener)
		{
			if (frozenForTicks > 0)
			{
				frozenForTicks--;
				return;
			}

			// While winding down, a target back in range is not attacked until the wind-down
			// finishes.
			if (IsTargetInRange(state) && !windingDown)
			{   // can attack
				if (!inMeleeRange)
				{
					inMeleeRange = true;
					// Entering range restarts the initial wait, so every engagement begins with
					// InititalWait.
					nextAttack = meleeCombatData.InititalWait;
				}

				combatant.SyncCombat.NotifyAttacking();
				TryDoAttack(state, listener);	
			}
			else
			{   // out of combat
				if (inMeleeRange)
				{   // we left melee range
					inMeleeRange = false;
					nextAttack = meleeCombatData.InititalWait;

					windingDown = true;
					// The wind-down starts on the tick range is lost, and the block below already
					// subtracts one step on that tick.
					windDownTime = meleeCombatData.TimeTillAnimation;
				}
			}

			if (windingDown)
			{
				windDownTime -= Dravetor.Simulation.Simulation.TimeDeltaMillis;
				if (windDownTime <= 0)
				{
					if (listener != null)
					{
						listener.OnTroopAttackEnded(combatant.id);
					}
					combatant.SyncCombat.NotifyStoppedAttacking();
					windingDown = false;
				}
			}
		}

		bool IsTargetInRange(ZeusGameState state)
		{
			SimCombatant navigationTarget = combatant.Targeting.GetNavigationTarget(state);
			if (navigationTarget == null)
			{
				return false;
			}

			CollisionSolver.CollisionInfo info;
			var meleeAoeCollider = combatant.Collision.GetColliderBody(rangeColliderId);
			var victimCollider = navigationTarget.Collision.GetColliderBody(navigationTarget.Collision.SolidBodyId);
			return CollisionResolver.Collides(meleeAoeCollider, victimCollider, out info);
		}

		void TryDoAttack(ZeusGameState state, ICombatEventListener listener)
		{
			// If TimeDeltaMillis were 100, with InititalWait 500 and TimeTillDamage 300, the start
			// event goes out on the fifth tick and damage lands on the seventh. Meanwhile
			// nextAttack keeps falling below zero until it is reset.
			nextAttack -= Dravetor.Simulation.Simulation.TimeDeltaMillis;
			if (nextAttack > 0)
			{
				return;
			}
			if (!attackAlreadySent)
			{
				// This flag limits each attack cycle to a single start event.
				attackAlreadySent = true;
				if (listener != null)
				{
					listener.OnTroopAttackStarted(combatant.id, combatant.Targeting.NavigationTargetID);
				}
			}

			attackAnimationSpan -= Dravetor.Simulation.Simulation.TimeDeltaMillis;
			if (attackAnimationSpan > 0)
			{
				return;
			}

			// After damage, timers reset: the next start event waits TimeTillAnimation and the
			// next hit a further TimeTillDamage.
			attackAnimationSpan = meleeCombatData.TimeTillDamage;
			nextAttack = meleeCombatData.TimeTillAnimation;
			attackAlreadySent = false;
			switch (meleeCombatData.Type)
			{
				case MeleeAoeCombatData.AreaType.CircleAroundAttacker:
					DoDamageAround(combatant.position, state, listener);
					break;
				case MeleeAoeCombatData.AreaType.CircleAroundVictim:
					var navigationTarget = combatant.Targeting.GetNavigationTarget(state);
					// If the victim is gone by the damage moment, a victim-centred attack does
					// nothing, but the timers have already reset.
					if (navigationTarget != null)
					{
						DoDamageAround(navigationTarget.position, state, listener);
					}
					break;
			}
		}

		void DoDamageAround(GridVector position, ZeusGameState state, ICombatEventListener listener)
		{
			var list = state.GetObjectsInRange(position, combatant.faction.Enemy(),
				meleeCombatData.RangeEllipse, x =>  x.GetCombatantData().Tags.Match(meleeCombatData.Whitelist, meleeCombatData.Blacklist));
			if (list.Count <= 0)
			{
				return;
			}
			foreach (var enemy in list)
			{
				// The same bonus-adjusted damage is applied to each enemy in the list.
				var damage = (int) DamageBonus.ValuePercent(meleeCombatData.DamagePerAttack);
				enemy.Hitpoints.TakeDamage(state, listener, damage);
			}
		}

		public void StopForTicks(int ticksFrozen)
		{
			// Freeze ticks accumulate, unlike the beams, which overwrite their freeze count.
			this.frozenForTicks += ticksFrozen;
		}
	}
}
