using System.Linq;
using Xunit;
using Zeus.Simulation;
using Zeus.Simulation.Collision;
using Faction = Zeus.Messaging.Faction;

namespace Zeus.Tests.Simulation
{
    public class CollisionTests
    {
        [Fact]
        public void OverlappingBodiesArePushedApartAndKeptInTheArena()
        {
            var match = new Match();
            ZeusSimulation simulation = match.Simulation;
            ZeusGameState state = match.State;
            UnitData knight = simulation.GetDatabaseEntry<UnitData>(1);
            SimObstacle castle = state.GetFactionCastle(Faction.Player1);
            GridVector castleAt = castle.position;

            simulation.SpawnTroops(Faction.Player1, 0, knight, 1, new GridVector(300, 240), 0, 0);
            simulation.SpawnTroops(Faction.Player2, 0, knight, 1, new GridVector(310, 240), 0, 0);
            simulation.SpawnTroops(Faction.Player1, 0, knight, 1, new GridVector(60, 420), 0, 0);
            simulation.SpawnTroops(Faction.Player1, 0, knight, 1, castleAt + new GridVector(30, 0), 0, 0);
            SimTroop[] troops = state.AllTroops.Values.OrderBy(t => t.id).ToArray();

            CollisionResolver.DetectCollisions(state);
            CollisionResolver.UpdatePositionsOfCollidedCombatants(state);

            // Equal masses share the push: each moves half of the overlap along the line between them.
            Assert.True(troops[1].position.x - troops[0].position.x >= 39, troops[0] + " " + troops[1]);
            Assert.Equal(305f, (troops[0].position.x + troops[1].position.x) / 2, 1);
            // The arena's left bound is x 50, so a body of radius 20 ends at 70 or more.
            Assert.True(troops[2].position.x >= 69.9f, troops[2].ToString());
            // The castle does not move; the troop is pushed away from it at its walking speed.
            Assert.Equal(castleAt, castle.position);
            Assert.Equal(34f, troops[3].position.Distance(castleAt), 1);
        }
    }
}
