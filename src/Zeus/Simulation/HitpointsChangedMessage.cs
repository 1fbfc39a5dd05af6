namespace Zeus.Simulation
{
    /// <summary>
    /// The health of a combatant after its changes since the last message, with the kinds of
    /// change as Hitpoints.DamageContext flags.
    /// </summary>
    public struct HitpointsChangedMessage
    {
        public int currentHealth;
        public int effectFlags;
    }
}
