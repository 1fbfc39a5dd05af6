/*
 * Death action that deals a fixed amount of damage to every enemy inside an ellipse around the
 * dead combatant, provided the enemy's tags pass the whitelist and blacklist.
 */
using Zeus.Simulation.Collision;

namespace Zeus.Simulation
{
    internal class AOEDeathDamage : IDeathAction
    {
        private readonly SimCombatant combatant;
        private readonly AOEDeathDamageData data;

        public AOEDeathDamage(SimCombatant combatant, AOEDeathDamageData data)
        {
            this.combatant = combatant;
            this.data = data;
        }

        public object Clone()
        {
            // The clone shares the same combatant and data references instead of copying them.
            return new AOEDeathDamage(combatant, data);
        }

        public void Perform(ICombatEventListener listener, ZeusGameState state)
        {
            var targets = state.GetObjectsInRange(
                combatant.position,
                combatant.faction.Enemy(),
                data.RangeEllipse,
                x => x.GetCombatantData().Tags.Match(data.Whitelist, data.Blacklist),
                null);

            foreach (var target in targets)
            {
                // Objects found in range that have no Hitpoints component are skipped rather than
                // damaged.
                if (target.Hitpoints != null)
                {
                    target.Hitpoints.TakeDamage(state, listener, data.Damage);
                }
            }
        }
    }
}
