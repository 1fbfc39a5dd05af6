namespace Zeus.Simulation
{
    /// <summary>
    /// Minimal tower interface.
    /// </summary>
    public interface ISimTowerLite : ISimCombatant
    {
        /// <summary>
        /// The id of the plot this tower stands on. It is separate from the tower's own Id.
        /// </summary>
        int IdOfPlot { get; }

        int Id { get; }
    }
}
