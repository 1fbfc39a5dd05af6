/*
 * Kills units and towers directly and runs a tick to check death actions, lane unlocking and owner
 * health. It then follows a decaying troop to the end of its lifetime.
 */
using System.Linq;
using Xunit;
using Zeus.Simulation;
using Faction = Zeus.Messaging.Faction;

namespace Zeus.Tests.Simulation
{
    public class DeathTests
    {
        /// <summary>
        /// Silenced towers and castles and still, non-freezing imps limit the changes to the death
        /// actions.
        /// </summary>
        static Match QuietMatch()
        {
            return new Match(Tweak.Quiet(Tweak.Dummies(ShippedData.Json())));
        }

        [Fact]
        public void DeathActionsSpawnTroopsDamageTheAreaAndCostTheOwnerHealth()
        {
            var match = QuietMatch();
            ZeusGameState state = match.State;

            SimTroop ogre = match.Spawn(Faction.Player2, 2, 400, 240);
            ogre.Hitpoints.Kill(state, null);
            // One tick processes the death: the ogre is gone, and two imps of troop 5 stand in its
            // place.
            match.Run(1);
            Assert.False(state.AllTroops.ContainsKey(ogre.id));
            SimTroop[] imps = state.AllTroops.Values.Where(t => t.faction == Faction.Player2).ToArray();
            Assert.Equal(2, imps.Length);
            Assert.All(imps, imp => Assert.Equal(5, imp.unitData.Id));

            SimTroop wizard = match.Spawn(Faction.Player1, 3, 420, 240);
            wizard.Hitpoints.Kill(state, null);
            match.Run(1);
            // The wizard's death damage reaches both imps near x 400.
            Assert.DoesNotContain(state.AllTroops.Values, t => t.faction == Faction.Player2);

            SimTower tower = match.Tower(Faction.Player2, ObstacleData.Type.TowerPlotFrontTop);
            Assert.False(match.Simulation.GetSpawnRules().IsEnemyTopLaneAvailable(Faction.Player1));
            tower.Hitpoints.Kill(state, null);
            match.Run(1);
            // The fallen tower costs Player2 health, leaving 2, and opens the top lane to Player1.
            Assert.Equal(2, state.GetFaction(Faction.Player2).Health);
            Assert.DoesNotContain(tower, state.AllTowers.Values);
            Assert.True(match.Simulation.GetSpawnRules().IsEnemyTopLaneAvailable(Faction.Player1));
        }

        [Fact]
        public void DecayingHitpointsDrainAndTheLifetimeEndsTheUnit()
        {
            var match = QuietMatch();
            SimTroop leech = match.Spawn(Faction.Player1, 4, 200, 240);
            match.Run(50);
            // After 50 ticks, decay has taken troop 4 down to 350.
            Assert.Equal(350, leech.Health());
            // 20 s are 303.03 ticks of 66 ms, so the counter runs out on tick 304.
            match.Run(253);
            Assert.True(match.State.AllTroops.ContainsKey(leech.id));
            match.Run(1);
            Assert.False(match.State.AllTroops.ContainsKey(leech.id));
            // The troop still had health when it was removed, so its lifetime ended it, not
            // damage.
            Assert.True(leech.Health() > 0);
        }
    }
}
