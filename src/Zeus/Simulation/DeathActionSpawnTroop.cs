/*
 * Death action that stores a deferred troop spawn on the dying combatant instead of spawning at
 * once; CombatResolver runs that stored action after removing the dead. The clone shares the same
 * simulation, combatant and data.
 */
namespace Zeus.Simulation
{
    internal class DeathActionSpawnTroop : IDeathAction
    {
        private readonly SimCombatant combatant;
        private readonly DeathActionSpawnTroopData data;
        private ZeusSimulation simulation;

        public DeathActionSpawnTroop(ZeusSimulation simulation, SimCombatant combatant, DeathActionSpawnTroopData data)
        {
            this.combatant = combatant;
            this.data = data;
            this.simulation = simulation;
        }

        public object Clone()
        {
            return new DeathActionSpawnTroop(simulation, combatant, data);
        }

        public void Perform(ICombatEventListener listener, ZeusGameState state)
        {
            combatant.DeferredAction = () =>
            {
                // The unit data lookup and the read of the combatant's position and level happen
                // when the deferred action runs, not when Perform is called.
                UnitData unitData = simulation.GetDatabaseEntry<UnitData>(data.TroopId);
                simulation.SpawnTroops(combatant.faction, combatant.level, unitData, data.Amount, combatant.position, 0, 0, true);
            };
        }
    }
}
