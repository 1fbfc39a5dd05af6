namespace Zeus.Simulation
{
    /// <summary>
    /// Keeps whether a combatant is attacking, and runs last each tick to tell the listener when
    /// the combatant has moved or has started or stopped attacking.
    /// </summary>
    public class SyncCombat
    {
        protected SimCombatant combatant;
        private bool attackSent;
        private GridVector positionSent;

        public SyncCombat(SimCombatant combatant)
        {
            this.combatant = combatant;
        }

        public bool IsInCombat { get; private set; }

        public void NotifyAttacking()
        {
            IsInCombat = true;
        }

        public void NotifyStoppedAttacking()
        {
            IsInCombat = false;
        }

        /// <summary>
        /// Only changes are sent, so running it twice in a tick sends nothing more.
        /// </summary>
        public virtual void Tick(ZeusGameState state, ICombatEventListener listener)
        {
            if (combatant.SyncCombat.IsInCombat != attackSent)
            {
                attackSent = combatant.SyncCombat.IsInCombat;
                listener.OnCombatantAttack(combatant, attackSent);
            }

            if (combatant.position != positionSent)
            {
                positionSent = combatant.position;
                listener.OnCombatantMoved(combatant, combatant.position + combatant.GetMovementDirection());
            }
        }
    }
}
