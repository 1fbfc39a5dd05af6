/*
 * Plays one Match built from the shipped design data through a whole game. The data is tweaked so
 * that one fireball can finish the second castle and both heroes start charged. A card's troop
 * walks, hits a tower and dies, a hero power is spent, and a final card ends the match. The object
 * from match.State is read between Run calls, so each check sees the state after the ticks run so
 * far.
 */
using System.Linq;
using Xunit;
using Zeus.Simulation;
using Faction = Zeus.Messaging.Faction;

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
            // 100 charges the hero power from the start, so the first request below succeeds and
            // the second finds the charge already spent.
            game["heroPowerStartingPercent"] = 100;
            game["startingCardCurrency"] = 10;
            var castle2 = json.ToArray<WyrmTale.JSON>("obstacles").First(o => o.ToInt("id") == 201);
            castle2.ToArray<WyrmTale.JSON>("levels")[0].ToJSON("hitpointsData")["hitpoints"] = 150;
            var match = new Match(json);
            var state = match.State;

            Assert.Equal(8, state.AllTowers.Count);
            Assert.Equal(2, state.AllCastles.Count);
            Assert.Equal(new[] { 1, 50, 2, 3 }, state.GetFaction(Faction.Player1).Hand.Select(c => c.Id));

            // With 10 currency to start and 7 left afterwards, card 1 costs 3.
            match.PlayCard(Faction.Player1, 1, new GridVector(250, 100), 0);
            Assert.Equal(7f, state.GetFaction(Faction.Player1).CardCurrency);
            // One tick lets the played card produce its troop, which must be the only troop on the
            // field.
            match.Run(1);
            SimTroop knight = state.AllTroops.Values.Single();
            Assert.Equal(Faction.Player1, knight.faction);
            Assert.DoesNotContain(1, state.GetFaction(Faction.Player1).Hand.Select(c => c.Id));
            float startX = knight.position.x;

            match.Run(60);
            Assert.True(knight.position.x > startX + 100, "the knight walks towards the enemy");

            // At the enemy's lower tower the knight strikes it and is shot down by its arrows.
            match.Run(60);
            SimTower tower = state.AllTowers.Values.Single(t => t.faction == Faction.Player2 && state.AllPlots[t.IdOfPlot].ObstacleDefinition.ObstacleType == ObstacleData.Type.TowerPlotFrontBottom);
            Assert.True(tower.Hitpoints.GetCurrentHealth() < tower.Hitpoints.GetMaxHealth());
            Assert.Contains(EventCode.MissileLaunched, match.Messages);
            Assert.Contains(EventCode.TroopDeath, match.Messages);
            Assert.Empty(state.AllTroops);

            // The hero power is charged; using it casts the hero's spell and spends the charge.
            Assert.True(match.RequestHeroPower(Faction.Player2, new GridVector(300, 100)));
            Assert.False(match.RequestHeroPower(Faction.Player2, new GridVector(300, 100)));
            match.Run(1);
            Assert.Single(state.GetFaction(Faction.Player2).ActiveTargetedSpells);

            match.PlayCard(Faction.Player1, 50, new GridVector(875, 240), 0);
            // Ticks one at a time, up to 100 times, and stops once Results holds an outcome, so
            // the check below reads the first result.
            for (int i = 0; i < 100 && match.Results.Count == 0; i++)
            {
                match.Run(1);
            }

            Assert.Equal(ZeusSimulation.GameOverState.Faction1Wins, match.Results.First());
            Assert.Equal(0, state.GetFaction(Faction.Player2).Health);
            Assert.Single(state.AllCastles);
        }
    }
}
