/*
 * Ticks every active targeted spell of both factions once per call, faction1 first, and drops
 * finished spells from the faction's list and from the state's spell dictionary.
 */
using System;
using System.Collections.Generic;

namespace Zeus.Simulation
{
    using Zeus.Messaging;

    public class SpellResolver
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SpellResolver));

        public SpellResolver() {}
        
        public static void ResolveSpells(FactionData faction1, FactionData faction2, ZeusSimulation simulation, ICombatEventListener listener)
        {
            UpdateFactionSpells(faction1, faction2, simulation, listener);
            UpdateFactionSpells(faction2, faction1, simulation, listener);
        }

        private static void UpdateFactionSpells(
            FactionData friendlyFaction,
            FactionData enemyFaction,
            ZeusSimulation simulation,
            ICombatEventListener listener)
        {
            var spells = friendlyFaction.ActiveTargetedSpells;

            var state = simulation.GetZeusState();

            // Walking backwards keeps RemoveAt(i) from shifting spells that have not been visited
            // yet.
            for (int i = spells.Count-1; i >=0 ; i--)
            {
                var spell = spells[i];
                // Starting at true means a spell whose Tick throws is logged and then removed like
                // a finished one.
                bool killSpell = true;

                try
                {
                    killSpell = spell.Tick(simulation, listener);
                }
                catch (Exception e)
                {
                    logger.Error("Exception while ticking spell" + spell.ToString(), e);
                }

                if (killSpell)
                {
                    state.AllTargetedSpells.Remove(spell.ID);
                    // The dictionary removal goes by spell.ID, so a spell missing from the
                    // dictionary is still dropped from the list.
                    spells.RemoveAt(i);
                }
            }
        }
    }
}
