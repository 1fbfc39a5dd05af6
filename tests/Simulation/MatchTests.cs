using System.Linq;
using Xunit;
using Faction = Zeus.Messaging.Faction;
using Zeus.Simulation;

namespace Zeus.Tests.Simulation
{
    public class MatchTests
    {
        [Fact]
        public void MatchFromDesignDataPlaysCardsFightsAndEnds()
        {
            var json = ShippedData.Json();
            // The second castle is weak enough for one fireball, and both heroes start charged.
            var game = json.ToArray<WyrmTale.JSON>("games")[0];
            game["heroPowerStartingPercent"] = 100;
            game["startingCardCurrency"] = 10;
            var castle2 = json.ToArray<WyrmTale.JSON>("obstacles").First(o => o.ToInt("id") == 201);
            castle2.ToArray<WyrmTale.JSON>("levels")[0].ToJSON("hitpointsData")["hitpoints"] = 150;
            var match = new Match(json);
            var state = match.State;

            Assert.Equal(8, state.AllTowers.Count);
            Assert.Equal(2, state.AllCastles.Count);
            Assert.Equal(new[] { 1, 50, 2, 3 }, state.GetFaction(Faction.Player1).Hand.Select(c => c.Id));

            Assert.True(match.PlayCard(Faction.Player1, 1, new GridVector(250, 100)));
            Assert.Equal(7f, state.GetFaction(Faction.Player1).CardCurrency);
            match.Run(1);
            SimTroop knight = state.AllTroops.Values.Single();
            Assert.Equal(Faction.Player1, knight.faction);
            Assert.DoesNotContain(1, state.GetFaction(Faction.Player1).Hand.Select(c => c.Id));
            float startX = knight.position.x;

            match.Run(60);
            Assert.True(knight.position.x > startX + 100, "the knight walks towards the enemy");

            // At the enemy's lower tower the knight strikes it and is shot down by its arrows.
            match.Run(60);
            SimTower tower = state.AllTowers.Values.Single(t => t.faction == Faction.Player2 && t.IdOfPlot == state.GetFaction(Faction.Player2).Plots.First(p => p.ObstacleDefinition.ObstacleType == ObstacleData.Type.TowerPlotFrontBottom).id);
            Assert.True(tower.Hitpoints.GetCurrentHealth() < tower.Hitpoints.GetMaxHealth());
            Assert.Contains(match.Events.Of("OnMissileLaunched"), call => ((AMissile)call[0]).TargetId() == knight.id);
            Assert.Contains(match.Events.Of("OnTroopDeath"), call => (int)call[0] == knight.id);
            Assert.Empty(state.AllTroops);

            // The hero power is charged; casting it spends the charge.
            Assert.True(match.Simulation.TryCastHeroAbility(Faction.Player2));
            Assert.False(match.Simulation.TryCastHeroAbility(Faction.Player2));

            Assert.True(match.PlayCard(Faction.Player1, 50, new GridVector(875, 240)));
            for (int i = 0; i < 100 && !match.Events.Of("OnGameOver").Any(); i++)
            {
                match.Run(1);
            }

            object[] gameOver = match.Events.Of("OnGameOver").First();
            Assert.Equal(ZeusSimulation.GameOverState.Faction1Wins, gameOver[0]);
            Assert.Equal(0, state.GetFaction(Faction.Player2).Health);
            Assert.Single(state.AllCastles);
        }
    }
}
