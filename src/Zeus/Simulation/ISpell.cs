using Zeus;

namespace Zeus.Simulation
{
    /// <summary>
    /// A spell that runs per tick. Tick returns a bool flag that the caller reads after each step.
    /// </summary>
    public interface ISpell
    {
        /// <summary>
        /// The instance id, which is distinct from CardId, the design-data id of the card.
        /// </summary>
        int ID { get; }
        int CardId { get; }
        Zeus.Messaging.Faction Faction { get; }

        /// <summary>
        /// Notification of the spells onTick.
        /// </summary>
        /// <param name="simulation">The simulation</param>
        /// <param name="listener">The event listener.</param>
        bool Tick(ZeusSimulation simulation, ICombatEventListener listener);
    }
}
