
namespace Zeus.Simulation
{
    /// <summary>
    /// API for a combatant's movement.
    /// </summary>
    public interface IMovement
    {
        /// <summary>
        /// Perform an onTick of the movement system.
        /// </summary>
        /// <param name="state">The state of the simulation</param>
        /// <param name="listener">The simulation event listener.</param>
        void Tick(ZeusGameState state, ICombatEventListener listener);

        /// <summary>
        /// Indicate that this combatant is stopped for the following number of ticks.
        /// </summary>
        /// <param name="ticksFrozen">The number of ticks to freeze the combatant.</param>
        void StopForTicks(int ticksFrozen);

        /// <summary>
        /// Get or set the bonus to movement speed
        /// </summary>
        BonusValue SpeedBonus { get; set; }

        /// <summary>
        /// Settable, so the starting point can be reassigned after construction.
        /// </summary>
        GridVector InitialPosition { get; set; }
        /// <summary>
        /// Same shape as ICollisionEntity.MoveFromExternalSource, so a movement component can serve
        /// collision pushes directly.
        /// </summary>
        void MoveFromExternalSource(GridVector displacement);
        /// <summary>
        /// Called after a collision with an immovable object, to restore the speed that the contact
        /// changed.
        /// </summary>
        void ResolveFullSpeedAfterImmovableCollision();
        bool IsFlyer { get; }
        GridVector GetMovementDirection();
    }
}
