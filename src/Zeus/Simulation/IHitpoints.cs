using Zeus;

namespace Zeus.Simulation
{
    /// <summary>
    /// API for combat hitpoints.
    /// </summary>
    public interface IHitpoints : System.IEquatable<IHitpoints>
    {
        /// <summary>
        /// Indicates that the hitpoint points have reached 0.
        /// </summary>
        bool IsDead { get; }

        /// <summary>
        /// Return the current health
        /// </summary>
        /// <returns>The current health value.</returns>
        int GetCurrentHealth();

        /// <summary>
        /// Return the maximum health
        /// </summary>
        /// <returns>The maximum health value.</returns>
        int GetMaxHealth();

        /// <summary>
        /// Apply damage to the hitpoints.
        /// </summary>
        /// <param name="state">The state of the simulation.</param>
        /// <param name="listener">The simulation event listener.</param>
        /// <param name="damage">The damage to be taken.</param>
        int TakeDamage(ZeusGameState state, ICombatEventListener listener, int damage);
        
        /// <summary>
        /// Apply heals to the hitpoints
        /// </summary>
        /// <param name="state">The state of the simulation</param>
        /// <param name="listener">The simulation event listener</param>
        /// <param name="healAdd">The amount to be healed is added first</param>
        /// <param name="healMul">The multiplicative bonus to the healing</param>
        int Heal(ZeusGameState state, ICombatEventListener listener, int healAdd, int healMul);

        /// <summary>
        /// Set the current hitpoint with another existing hitpoint.
        /// </summary>
        /// <param name="oldValue">The hitpoints to set as a copy.</param>
        IHitpoints Set(IHitpoints oldValue);

        /// <summary>
        /// Handle changing states. (Unused)
        /// </summary>
        void Tick(ZeusGameState state, ICombatEventListener listener);

        /// <summary>
        /// Set the current hitpoints to 0.
        /// </summary>
        /// <param name="state">The simulation state.</param>
        /// <param name="listener">The simulation event listener.</param>
        /// <returns>True if the hitpoints are successfully killed.</returns>
        bool Kill(ZeusGameState state, ICombatEventListener listener);

        /// <summary>
        /// Nullable: a null result means there is no pending health change to report.
        /// </summary>
        HitpointsChangedMessage? GetMessage();
    }
}
