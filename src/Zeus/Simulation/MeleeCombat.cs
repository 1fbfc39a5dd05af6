/*
 * Single-target melee attack built on SyncCombat. Range testing and timers work as in
 * MeleeAoeCombat, but damage goes only to the navigation target, and the attacker's Bonus is
 * disabled after each hit. The base Tick runs on every tick, including frozen ones.
 */
using log4net;
using Dravetor.Simulation;
using Zeus.Simulation.Collision;

namespace Zeus.Simulation
{
	public class MeleeCombat : SyncCombat, ICombat
	{
		static readonly ILog logger = LogManager.GetLogger(typeof(MeleeCombat));

		public MeleeCombatData meleeCombatData;
		bool inMeleeRange;
		int nextAttack;
		int frozenForTicks;
		int attackAnimationSpan;
		bool attackAlreadySent;
		readonly int rangeColliderId;
		bool windingDown;
		int windDownTime;

		public MeleeCombat(SimCombatant combatant, MeleeCombatData meleeCombatData)
			: base(combatant)
		{
			this.meleeCombatData = meleeCombatData;
			DamageBonus = new BonusValue();
			attackAnimationSpan = meleeCombatData.TimeTillDamage;
			nextAttack = meleeCombatData.InititalWait;
			rangeColliderId = combatant.Collision.AddCollider(meleeCombatData.CombatRange,
				ColliderShapeType.Ellipse);
			combatant.Collision.DisableCollider(rangeColliderId);
		}

		public BonusValue DamageBonus { get; private set; }

		public override void Tick(ZeusGameState state, ICombatEventListener listener)
		{
			// The base tick runs before the freeze check, so SyncCombat keeps updating while this
			// attack is frozen.
			base.Tick(state, listener);
			if (frozenForTicks > 0)
			{
				frozenForTicks--;
				return;
			}

			if (IsTargetInRange(state) && !windingDown)
			{   // can attack
				// Unlike MeleeAoeCombat, entering range does not reset nextAttack. It is reset
				// only at construction and when range is lost.
				if (!inMeleeRange)
				{
					inMeleeRange = true;
				}

				tryDoAttack(state, listener);

				// Attacking is reported after the attack attempt, on every in-range tick.
				combatant.SyncCombat.NotifyAttacking();
			}
			else
			{   // out of combat
				if (inMeleeRange)
				{   // we left melee range
					inMeleeRange = false;
					nextAttack = meleeCombatData.InititalWait;

					windingDown = true;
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

		void tryDoAttack(ZeusGameState state, ICombatEventListener listener)
		{
			// The cycle goes: nextAttack reaches zero, the start event is sent once, then
			// attackAnimationSpan runs down to the hit, and both timers reset for the next cycle.
			nextAttack -= Dravetor.Simulation.Simulation.TimeDeltaMillis;
			if (nextAttack > 0)
			{
				return;
			}
			if (!attackAlreadySent)
			{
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

			attackAnimationSpan = meleeCombatData.TimeTillDamage;
			nextAttack = meleeCombatData.TimeTillAnimation;
			attackAlreadySent = false;
			var navigationTarget = combatant.Targeting.GetNavigationTarget(state);
			// The target is looked up again at the damage moment, so a target lost during the
			// animation takes no hit.
			if (navigationTarget != null)
			{

				var damage = (int) DamageBonus.ValuePercent(meleeCombatData.DamagePerAttack);
				navigationTarget.Hitpoints.TakeDamage(state, listener, damage);

				if (combatant.Bonus != null)
				{
					// Each landed hit ends any active bonus on the attacker.
					combatant.Bonus.DisableBonus(listener);
				}
			}
		}

		public void StopForTicks(int ticksFrozen)
		{
			// Freeze ticks accumulate across calls.
			frozenForTicks += ticksFrozen;
		}
	}
}
