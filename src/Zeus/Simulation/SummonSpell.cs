/*
 * Counts down a cast time converted to simulation ticks. It notifies the listener on the first
 * Tick, then spawns NumberOfUnits troops at the target when the count reaches zero, at which point
 * Tick returns true.
 */
using Zeus.Gameplay;
using Zeus.Messaging;

namespace Zeus.Simulation {
	public class SummonSpell : ISpell {

		private SummonSpellData summonSpellData;
		public int ID {get; private set;}
		public int CardId { get; private set; }

		private GridVector targetPosition;
		public Faction Faction { get; private set; }

        int ticksLeft;
        bool performedCast;

		public SummonSpell (int id, SummonSpellData summonSpellData, Faction faction, GridVector targetPosition, int cardId) { 
			ID = id;
            CardId = cardId;
			this.summonSpellData = summonSpellData;
			Faction = faction;
			this.targetPosition = targetPosition;
            // Cast time in seconds becomes a truncated tick count. Example: if TimeDeltaMillis
            // were 50, a CastTime of 1.5 would give 30 ticks, while a CastTime of 0 spawns on the
            // first tick.
            ticksLeft = (int)(summonSpellData.CastTime * 1000.0f / Dravetor.Simulation.Simulation.TimeDeltaMillis);
        }

		public object Clone()
		{
			return MemberwiseClone();
		}

		public bool Equals (ISpell other) {
			return true;
		}

		public bool Tick (ZeusSimulation simulation, ICombatEventListener listener)
		{
            if (!performedCast)
            {
                // Reports the full remaining count before the first decrement, and needs a
                // non-null listener.
                listener.OnCastSummonSpell(ID, Faction, ticksLeft, targetPosition);
                performedCast = true;
            }

            ticksLeft--;

            if (ticksLeft <= 0)
            {
                var unitData = simulation.GetDatabaseEntry<UnitData>(summonSpellData.TroopId);
                // As in the payload spell, the level passed is TroopLevel minus one.
                simulation.SpawnTroops(Faction, summonSpellData.TroopLevel-1, unitData, summonSpellData.NumberOfUnits, targetPosition, 0, 0, true);
                return true;
            }

            return false;
        }
	}
}
