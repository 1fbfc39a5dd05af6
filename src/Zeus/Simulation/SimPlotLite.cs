/*
 * Extends the client-side obstacle with a flag marking whether the plot is an enemy objective. It
 * also keeps a copy of its starting position, which stays fixed even if the inherited public
 * currentServerPos field changes.
 */
using Zeus.Messaging;

namespace Zeus.Simulation
{
    /// <summary>
    /// Used by ClientStates to manage Plot representations.
    /// </summary>
    public class SimPlotLite : SimObstacleLite
    {
        public SimPlotLite(int id, bool isEnemyObjective, GridVector position, ClientState state, Faction faction, ObstacleData obstacleData) : 
            base(state, id, faction, obstacleData, position)
        {
            IsEnemyObjective = isEnemyObjective;
            Position = position;
        }

        public bool IsEnemyObjective { get; private set; }

        public GridVector Position { get; private set; }
    }
}
