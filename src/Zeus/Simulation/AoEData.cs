/*
 * Immutable bundle of area-of-effect attack inputs: enemy faction data, centre cell, radius,
 * damage, a combat listener and the attacking faction, all fixed at construction.
 */
using Zeus.Gameplay;

namespace Zeus.Simulation
{
    public struct AoEData
    {
        public FactionData EnemyFactionInfo { get; private set;}
        public GridVector Centre { get; private set;}
        public int Radius {get; private set;}
        public int Damage {get; private set;}
        public ICombatEventListener Listener {get; private set;}
        public Zeus.Messaging.Faction SourceFaction {get; private set;}

        public AoEData(FactionData enemyFactionInfo, GridVector centre, int radius, int damage, ICombatEventListener listener, Zeus.Messaging.Faction sourceFaction)
        {
            // Assigning a default first makes every field definitely assigned, which C# requires
            // in a struct constructor before auto-property setters may be called.
            this = new AoEData();
            EnemyFactionInfo = enemyFactionInfo;
            Centre = centre;
            Radius = radius;
            Damage = damage;
            Listener = listener;
            SourceFaction = sourceFaction;
        }
    }
}
