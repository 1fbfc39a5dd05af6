namespace Zeus.Simulation
{
    /// <summary>
    /// The command codes of the actions a player sends to the simulation.
    /// </summary>
    public enum CommandCode
    {
        Troop = 2,
        Tower = 5,
        TargetedSpell = 6,
        ReturnCard = 7
    }
}
