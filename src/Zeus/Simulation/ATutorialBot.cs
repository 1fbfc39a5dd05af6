/*
 * Abstract bot base for tutorials, adding the hero and the front and back tower IDs and levels on
 * top of ABot.
 */
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public abstract class ATutorialBot : ABot
    {
        public ATutorialBot(AZeusGame game, Faction faction) : base(game, faction)
        {
        }

        public abstract int HeroCardId { get; }
        public abstract int HeroLevel { get; }
        public abstract int FrontTowerId { get; }
        public abstract int FrontTowerLevel { get; }
        public abstract int BackTowerId { get; }
        public abstract int BackTowerLevel { get; }
    }
}
