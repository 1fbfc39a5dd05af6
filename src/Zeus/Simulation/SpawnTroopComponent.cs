/*
 * Periodically queues troop spawns at a combatant's position, pausing while it is an inactive back
 * tower.
 */
using Dravetor.Simulation;

namespace Zeus.Simulation {
  public class SpawnTroopComponent {
    private readonly SimCombatant combatant;
    private readonly SpawnTroopComponentData data;
    private int ticksUntilNextSpawn;
    private readonly int spawnPeriodInTicks;
    private bool isActivated = true;

    public SpawnTroopComponent(SimCombatant combatant, SpawnTroopComponentData data) {
      this.combatant = combatant;
      this.data = data;

      // Seconds converted to ticks; e.g. a 2 s period at a 50 ms tick is 40 ticks.
      spawnPeriodInTicks = (int)(data.PeriodInSeconds * 1000 / Dravetor.Simulation.Simulation.TimeDeltaMillis);
      // The first spawn waits the major delay; Activate replaces it with the minor delay after any
      // inactive stretch.
      ticksUntilNextSpawn = (int)(data.MajorWaitTimeSeconds * 1000 / Dravetor.Simulation.Simulation.TimeDeltaMillis);
    }

    public void Tick(ZeusGameState state, ICombatEventListener listener) {
      if (combatant.IsInactiveBackTower()) {
        isActivated = false;
        return;
      }
      if (!isActivated) {
        Activate();
      }
      ticksUntilNextSpawn--;
      if (ticksUntilNextSpawn <= 0) {
        // The spawn is queued on DeferredTroopSpawns rather than created here, with this combatant
        // as source and ElixerCost 0.
        state.DeferredTroopSpawns.Enqueue(new ZeusGameState.SpawnTroopInfo() {
          Count = data.TroopCount,
          Id = data.TroopId,
          Level = data.TroopLevel,
          Faction = combatant.faction,
          Position = combatant.position,
          SourceId = combatant.id,
          ElixerCost = 0
        });
        // Adding the period instead of assigning keeps the cadence when the counter went below
        // zero.
        ticksUntilNextSpawn += spawnPeriodInTicks;

        listener.OnTowerSpawnedTroops(combatant.id);
      }
    }

    private void Activate() {
      ticksUntilNextSpawn = (int)(data.MinorWaitTimeSeconds * 1000 / Dravetor.Simulation.Simulation.TimeDeltaMillis);
      isActivated = true;
    }
  }
}
