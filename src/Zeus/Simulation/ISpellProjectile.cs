using Zeus;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    /// <summary>
    /// Events on the movement of a projectile.
    /// </summary>
    public interface ISpellProjectile
    {
        // Spell ID, Card ID
        int ID { get; }
        /// <summary>
        /// The design-data id of the card. ID above identifies this projectile instance.
        /// </summary>
        int CardId { get; }

        // Speed related properties
        int TotalTicks { get; }
        /// <summary>
        /// Counts down from TotalTicks, so elapsed ticks are TotalTicks minus TicksLeft.
        /// </summary>
        int TicksLeft { get; }

        // Position related properties
        GridVector OriginPosition { get; }
        GridVector TargetPosition { get; }

        // The amount of time it takes the spell to reach it's target
        float ChargeDuration { get; }

        // The area the projectile affects when it arrives
        GridVector EffectArea { get; }

        Faction Faction { get; }

        SpellProjectileType ProjectileType { get; }
    }
}
