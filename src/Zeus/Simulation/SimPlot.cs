/*
 * A plot is an obstacle that a tower can occupy. It records the current SimTower, a reservation
 * flag, its starting tower card and a skin name.
 */
namespace Zeus.Simulation
{
    public class SimPlot : SimObstacle
    {
        private SimTower tower;

        public int Id { get { return base.id; } }

        public readonly int initialTower;

        public string Skin { get; private set; }

        /// <summary>
        /// The base gets level 0 and the definition's faction, and this constructor then assigns
        /// faction and position again.
        /// </summary>
        public SimPlot(ZeusSimulation simulation, int id, GridVector position, ObstacleData definition, bool flexible, int initialCard, string skin)
            : base(simulation, id, definition, 0, definition.Faction, position)
        {
            this.position = position;
            this.faction = definition.Faction;

            this.initialTower = initialCard;
            this.Skin = skin;
        }

        public bool IsReserved { get; set; }

        public GridVector Position
        {
            get
            {
                return position;
            }
        }


        /// <summary>
        /// Placing a tower, or null, always clears IsReserved; afterwards HasTower reports whether
        /// the stored tower is non-null.
        /// </summary>
        public void UpdateCurrentTower(SimTower newTower)
        {
            this.tower = newTower;
            this.IsReserved = false;
        }

        public bool HasTower()
        {
            return this.tower != null;
        }

        public SimTower GetCurrentTower()
        {
            return this.tower;
        }

        public override string ToString()
        {
            return "SimPlot("+ id+", "+ObstacleDefinition.Name+", "+ObstacleDefinition.ObstacleType+")";
        }
    }
}
