using Zeus.Simulation.Collision;

namespace Zeus.Simulation {
	/// <summary>
	/// Represents a Non moving object on the battlefield which can obstruct ground troops.
	/// Does not take damage, cannot attack
	/// Subclasses SimCombatant, so we can take advantage of the GridValue structs etc.
	/// </summary>
	public class SimObstacle : SimCombatant {
		
		public ObstacleData ObstacleDefinition {get; private set;}

		/// <summary>
		/// The id, faction and position are set directly because the base constructor only takes
		/// the definition and level.
		/// </summary>
		public SimObstacle (ZeusSimulation simulation, int id, ObstacleData definition, int level, Zeus.Messaging.Faction faction, GridVector position) : base(simulation, definition, level) {
			/// Setup Game State Data
			this.id = id;
			this.faction = faction;
			this.position = position;
			
			/// Copy the definition across for the renderer to use
			ObstacleDefinition = definition;

			this.BackTowerRules = new BackTowerRules(this, simulation, this);
		}

        public override CombatantData GetCombatantData() {
			return ObstacleDefinition;
		}
    }
}
