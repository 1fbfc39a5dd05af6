/*
 * A tower is a combatant bound to a plot by id. Its targetability also depends on that plot, and
 * each of its ticks also ticks the plot.
 */
namespace Zeus.Simulation
{
    using Zeus.Messaging;

    public class SimTower : SimCombatant
    {
        public int IdOfPlot { get; set; }

        public string Skin { get; private set; }

        public TowerData towerData;

        public SimTower(ZeusSimulation simulation, int plotId, TowerData data, int level, string skin, GridVector position, Faction faction)
            : base(simulation, data, level)
        {
            this.IdOfPlot = plotId;
            this.towerData = data;
            this.Skin = skin;
            this.position = position;
            this.faction = faction;
            SimPlot plot = null;
            // BackTowerRules is created only when the plot id is found in the state at
            // construction, so IsInactiveBackTower is false for towers without one.
            if (simulation.GetZeusState().AllPlots.TryGetValue(plotId, out plot))
            {
                this.BackTowerRules = new BackTowerRules(this, simulation, plot);
            }
        }

        public override bool IsTargetable(ZeusGameState state)
        {
            if (!base.IsTargetable(state))
            {
                return false;
            }

            // The dictionary indexer throws KeyNotFoundException if IdOfPlot is absent; an entry
            // that is present but null counts as targetable.
            SimPlot plot = state.AllPlots[IdOfPlot];
            return plot == null || plot.IsTargetable(state);
        }

        public int Id { get { return base.id; } }

        public override CombatantData GetCombatantData()
        {
            return this.towerData;
        }

        public override void Tick(ZeusGameState state, ICombatEventListener listener)
        {
            base.Tick(state, listener);

            state.AllPlots[IdOfPlot].Tick(state, listener);
        }
    }
}
