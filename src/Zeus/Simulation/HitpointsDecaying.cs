/*
 * Hitpoints that lose HitpointsDecay every tick. The owner is killed once health reaches zero or
 * below, each change is reported to the listener, and the DamageDecay flag is set for the next
 * GetMessage.
 */
namespace Zeus.Simulation
{
	public class HitpointsDecaying : Hitpoints
	{
		readonly HitpointsDecayingData data;

		public HitpointsDecaying(SimCombatant combatant, HitpointsDecayingData data)
			: base(combatant, data)
		{
			this.data = data;
		}

		public override void Tick(ZeusGameState state, ICombatEventListener listener)
		{
			currentHP -= data.HitpointsDecay;
			if (currentHP <= 0)
			{
				Kill(state, listener);
			}
			if (listener != null)
			{
				listener.OnCombatantHealthChanged(combatant.id, false, currentHP);
			}
			RegisterChange(DamageContext.DamageDecay);
		}

		/// <summary>
		/// Equality is by concrete type and current health only.
		/// </summary>
		public override bool Equals(IHitpoints other)
		{
			if (!this.GetType().Equals(other.GetType()))
			{
				return false;
			}

			return currentHP == other.GetCurrentHealth();
		}
	}
}
