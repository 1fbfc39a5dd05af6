/*
 * Adds Faction helpers: Enemy swaps Player1 and Player2, and GetName returns the enum member's
 * name.
 */
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public static class EnumExtensions
    {
        public static Faction Enemy(this Faction faction)
        {
            switch (faction)
            {
                case Faction.Player1:
                    return Faction.Player2;
                case Faction.Player2:
                    return Faction.Player1;
                // Unassigned and any other value map to Unassigned.
                default:
                    return Faction.Unassigned;
            }
        }

        public static string GetName(this Faction faction)
        {
            return System.Enum.GetName(typeof(Faction), faction);
        }
    }
}
