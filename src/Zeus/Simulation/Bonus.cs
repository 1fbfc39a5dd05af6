/*
 * Keeps additive percentage bonuses in named slots, and drives a charge bonus that raises a
 * combatant's speed and damage once it has stayed out of combat long enough. ChargeBonus writes
 * only the ChargeBonus slot of the movement SpeedBonus and the combat DamageBonus, so other slots
 * such as BoostSpell keep their values. The summed totals go to the listener only when the charge
 * bonus switches on or off.
 */
using System;
using Zeus.Messaging;
using Zeus.Simulation.Collision;

namespace Zeus.Simulation
{
    public class BonusValue
    {
        public enum BonusValueSlot
        {
            ChargeBonus,
            BoostSpell
        }

        /// <summary>
        /// One entry per slot, indexed by the slot enum's integer value.
        /// </summary>
        private float[] values;

        public float Value { get; private set; }

        public BonusValue()
        {
            // The array is sized from the largest enum value plus one. With ChargeBonus = 0 and
            // BoostSpell = 1 that gives two slots.
            int max = 0;

            foreach (int suit in Enum.GetValues(typeof(BonusValueSlot)))
            {
                max = Math.Max(suit, max);
            }

            values = new float[max + 1];
        }

        public void UpdateBonusValue(BonusValueSlot reference, float value)
        {
            // Overwrites the slot rather than adding to it, then recomputes Value as the sum of
            // all slots; slots holding 20 and 5 give a Value of 25.
            values[(int)reference] = value;
            float finalValue = 0;

            foreach (var val in values)
                finalValue += val;

            Value = finalValue;
        }

        public float GetBonusValue(BonusValueSlot reference)
        {
            return values[(int) reference];
        }

        public float ValuePercent(float input)
        {
            // Treats Value as a percentage: an input of 200 with Value 25 returns 200 + 50 = 250,
            // and a negative Value lowers the result.
            return input + (input * Value) / 100f;
        }
    }

    public class ChargeBonus : IBonus
    {
        private readonly SimCombatant combatant;
        private readonly ChargeBonusData chargeBonusData;

        private int stopForTicks;
        private int currentTime;
        private bool hasBonusBeenSent;

        public ChargeBonus(SimCombatant combatant, ChargeBonusData chargeBonusData)
        {
            this.combatant = combatant;
            this.chargeBonusData = chargeBonusData;
        }

        public void Tick(ZeusGameState state, ICombatEventListener listener)
        {
            const bool combat = true;
            // While frozen, the bonus is forced off on every tick and the charge timer is held at
            // zero.
            if (stopForTicks > 0)
            {
                stopForTicks--;
                DisableBonus(listener);
                return;
            }

            // A combatant without a Combat component never counts as in combat, so its timer keeps
            // running.
            bool ableToAttack = combatant.Combat != null && combatant.SyncCombat.IsInCombat == combat;

            if (ableToAttack)
            {
                // Being in combat only restarts the timer; a bonus that is already on stays on
                // until DisableBonus runs.
                currentTime = 0;
                return;
            }

            currentTime += Dravetor.Simulation.Simulation.TimeDeltaMillis;

            // EnableBonus is called on every tick past the threshold and rewrites the same slot
            // values. For example, with 100 ms ticks and a TimeUntilCharge of 1000, it first fires
            // on the tenth tick out of combat.
            if (currentTime >= chargeBonusData.TimeUntilCharge)
            {
                EnableBonus(listener);
            }
        }

        public void DisableBonus(ICombatEventListener listener)
        {
            if (combatant.Movement != null)
            {
                combatant.Movement.SpeedBonus.UpdateBonusValue(BonusValue.BonusValueSlot.ChargeBonus, 0);
            }

            if (combatant.Combat != null)
            {
                combatant.Combat.DamageBonus.UpdateBonusValue(BonusValue.BonusValueSlot.ChargeBonus, 0);
            }

            currentTime = 0;

            // The flag means the listener hears of the switch-off once, even though DisableBonus
            // runs on every frozen tick.
            if (hasBonusBeenSent)
            {
                hasBonusBeenSent = false;
                Sync(listener);
            }
            
        }

        private void EnableBonus(ICombatEventListener listener)
        {
            if (combatant.Movement != null)
            {
                combatant.Movement.SpeedBonus.UpdateBonusValue(BonusValue.BonusValueSlot.ChargeBonus, chargeBonusData.SpeedBonus);
            }

            if (combatant.Combat != null)
            {
                combatant.Combat.DamageBonus.UpdateBonusValue(BonusValue.BonusValueSlot.ChargeBonus, chargeBonusData.DamageModifierBonus);
            }

            // The flag means the listener is told once per activation, not on every tick the bonus
            // stays on.
            if (!hasBonusBeenSent)
            {
                hasBonusBeenSent = true;
                Sync(listener);
            }
        }

        private void Sync(ICombatEventListener listener)
        {
            if (combatant.Movement != null)
            {
                // Sends the total across all slots, not just the charge share.
                float moveBonus = combatant.Movement.SpeedBonus.Value;
                listener.OnBonusUpdated(combatant.id, BonusType.MoveSpeed, moveBonus);
            }

            if (combatant.Combat != null)
            {
                float combatBonus = combatant.Combat.DamageBonus.Value;
                listener.OnBonusUpdated(combatant.id, BonusType.Damage, combatBonus);
            }
        }

        public void StopForTicks(int ticksFrozen)
        {
            // A shorter freeze never cuts an existing longer one short: 5 ticks remaining and a
            // new request of 3 keeps 5.
            stopForTicks = Math.Max(ticksFrozen, stopForTicks);
        }
    }
}
