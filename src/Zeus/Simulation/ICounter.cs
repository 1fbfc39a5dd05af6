
/*
 * Per-tick counter contract: Tick advances it, IsDone flags completion.
 */
namespace Zeus.Simulation
{
    public interface ICounter
    {
        void Tick(ZeusGameState state, ICombatEventListener listener);
        bool IsDone { get; set; }
    }
}
