using System;

namespace Zeus.Simulation
{
	/// <summary>
	/// Tracks health capped at the configured maximum and collects change flags until GetMessage
	/// reads them.
	/// </summary>
	public class Hitpoints : IHitpoints, IEquatable<IHitpoints>
	{
		/// <summary>
		/// Powers of two, so several kinds of change can be merged into one flags field.
		/// </summary>
		public enum DamageContext
		{
			Damage = 1,
			DamageDecay = 2,
			Heal = 4
		}

		protected readonly SimCombatant combatant;
		protected readonly HitpointsData hitpointsData;
		protected int currentHP;
		public bool IsDead { get; private set; }
		protected bool changePending;
		protected int messageFlags;

		public Hitpoints(SimCombatant combatant, HitpointsData data)
		{
			this.combatant = combatant;
			this.hitpointsData = data;
			currentHP = data.Hitpoints;
		}

		public int GetCurrentHealth()
		{
			return currentHP;
		}

		public int GetMaxHealth()
		{
			return hitpointsData.Hitpoints;
		}

		public int TakeDamage(ZeusGameState state, ICombatEventListener listener, int damage)
		{
			if (IsDead)
			{
				return 0;
			}

			int before = currentHP;

			// Negative damage heals, but the result is still capped at max health.
			currentHP -= damage;

			if (currentHP <= 0)
			{
				// Kill sets health to zero, so the difference returned includes the overkill cut.
				Kill(state, listener);
			}

			if (currentHP > hitpointsData.Hitpoints)
			{
				currentHP = hitpointsData.Hitpoints;
			}

			int hitPointsDiff = before - currentHP;

			if (listener != null)
			{
				listener.OnCombatantHealthChanged(combatant.id, true, currentHP);
			}

			RegisterChange(DamageContext.Damage);

			return hitPointsDiff;
		}

		protected virtual void RegisterChange(DamageContext context)
		{
			// True means a change is pending for GetMessage.
			changePending = true;
			messageFlags |= (int)context;
		}

		public static bool IsMessageFlagOn(int flags, DamageContext context)
		{
			return (flags & (int)context) > 0;
		}

		/// <summary>
		/// Adds hitpoints bonus.
		/// healAdd - plus this amount of hitpoints.
		/// healMul - plus this percentage of maximum hit points.
		/// both can be added.
		/// </summary>
		/// <param name="healAdd"> Plus this amount of hitpoints. Can be applied with health mul at the same time.</param>
		/// <param name="healMul"> Plus this amount of percents from maximum hit points. Can be applied with health add at the same time.</param>
		/// <returns>Hit points difference.</returns>
		public int Heal(ZeusGameState state, ICombatEventListener listener, int healAdd, int healMul)
		{
			if (IsDead)
			{
				return 0;
			}

			// Percent of max health, integer division. Example: max 250 and healMul 10 adds 25.
			healAdd += healMul * GetMaxHealth() / 100;
			int before = currentHP;

			currentHP = currentHP + healAdd;

			// A negative heal can kill.
			if (currentHP <= 0)
			{
				Kill(state, listener);
			}

			if (currentHP > hitpointsData.Hitpoints)
			{
				currentHP = hitpointsData.Hitpoints;
			}

			int hitPointsDiff = currentHP - before;

			if (listener != null)
			{
				listener.OnCombatantHealthChanged(combatant.id, false, currentHP);
			}

			RegisterChange(DamageContext.Heal);

			return hitPointsDiff;
		}

		/// <summary>
		/// Copies only current health; a death flag is not carried over.
		/// </summary>
		public IHitpoints Set(IHitpoints oldValue)
		{
			currentHP = oldValue.GetCurrentHealth();
			return this;
		}

		public bool Kill(ZeusGameState state, ICombatEventListener listener)
		{
			if (IsDead)
			{
				return false;
			}

			currentHP = 0;
			IsDead = true;

			if (combatant.DeathAction != null)
			{
				combatant.DeathAction.Perform(listener, state);
			}
			return true;
		}

		public virtual bool Equals(IHitpoints other)
		{
			if (!this.GetType().Equals(other.GetType()))
			{
				return false;
			}

			return currentHP == other.GetCurrentHealth();
		}

		public virtual void Tick(ZeusGameState state, ICombatEventListener listener)
		{
		}

		/// <summary>
		/// Returns pending changes once and clears them, so a second call before any new change
		/// returns null.
		/// </summary>
		public HitpointsChangedMessage? GetMessage()
		{
			if (changePending)
			{
				int flags = messageFlags;
				messageFlags = 0;
				changePending = false;
				return new HitpointsChangedMessage
				{
					currentHealth = GetCurrentHealth(),
					effectFlags = flags
				};
			}

			return null;
		}
	}
}
