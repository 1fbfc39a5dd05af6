/*
 * Holds one missile's launch values plus its Position, the only property that can be written after
 * construction.
 */
namespace Zeus.Simulation
{
    using System;
    using Zeus.Messaging;

    public class SimMissile : ICloneable
    {
        /// <summary>
        /// InitialPosition and Position are separate arguments, so a missile can be built with its
        /// current position away from its start.
        /// </summary>
        public SimMissile(int id, GridVector initialPosition, int speed, int damage, Faction faction, GridVector position, int firerId, GridVector targetPosition)
        {
            this.Id = id;
            this.InitialPosition = initialPosition;
            this.Speed = speed;
            this.Damage = damage;
            this.Faction = faction;
            this.Position = position;
            this.FirerId = firerId;
            this.TargetPosition = targetPosition;
        }

        public int Id { get; private set; }

        public GridVector Position { get; set; }

        public int Speed { get; private set; }

        public int Damage { get; private set; }

        public Faction Faction { get; private set; }

        public GridVector InitialPosition { get; private set; }

        public GridVector TargetPosition { get; private set; }

        public int FirerId { get; private set; }

        /// <summary>
        /// The copy takes the current Position, not InitialPosition, so it resumes from wherever
        /// the source missile is now.
        /// </summary>
        public object Clone()
        {
            return new SimMissile(this.Id, InitialPosition, Speed, Damage, Faction, Position, FirerId, TargetPosition);
        }
    }
}
