/*
 * Grants a faction card currency periodically on behalf of a combatant, reporting the new total
 * after each grant.
 */
using System;
using log4net;
using Zeus.Simulation.Collision;

namespace Zeus.Simulation {
  public class CreateCardCurrency : ICloneable {
    private readonly SimCombatant combatant;
    private readonly CreateCardCurrencyData data;
    private int ticksLeft;
    public CreateCardCurrency(SimCombatant combatant, CreateCardCurrencyData data) {
      this.combatant = combatant;
      this.data = data;
    }

    public void Tick(ZeusGameState state, ICombatEventListener listener) {
      // ticksLeft starts at 0, so the first Tick pays at once; with TickRate 4 payments fall on
      // ticks 1, 6, 11.
      if (ticksLeft > 0) {
        ticksLeft--;
        return;
      }
      ticksLeft = data.TickRate;

      state.AddFactionCurrency(combatant.faction, data.CurrencyPerTick);
      listener.OnCardCurrencyChanged(combatant.faction, state.GetFaction(combatant.faction).CardCurrency);
    }

    public object Clone() {
      return new CreateCardCurrency(combatant, data);
    }

  }
}
