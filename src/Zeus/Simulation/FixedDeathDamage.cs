/*
 * Death action that damages a player by a fixed amount when its combatant dies; the clone shares
 * the same data and combatant.
 */
using Zeus.Simulation.Collision;

namespace Zeus.Simulation
{
    public class FixedDeathDamage : IDeathAction
    {
        private readonly FixedDeathDamageData data;
        private readonly SimCombatant combatant;

        public FixedDeathDamage(FixedDeathDamageData data, SimCombatant combatant)
        {
            this.data = data;
            this.combatant = combatant;
        }

        public void Perform(ICombatEventListener listener, ZeusGameState state)
        {
            // Looks up the faction data for the dying combatant's own faction and applies
            // DamageToPlayer to that player.
            var opposingPlayerFaction = state.GetFaction(this.combatant.faction);
            opposingPlayerFaction.DamagePlayer(this.data.DamageToPlayer, listener);
        }

        public object Clone()
        {
            return new FixedDeathDamage(this.data, this.combatant);
        }
    }
}
