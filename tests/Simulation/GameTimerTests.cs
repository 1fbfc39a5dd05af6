using System.Linq;
using Xunit;
using Zeus.Simulation;
using Faction = Zeus.Messaging.Faction;

namespace Zeus.Tests.Simulation
{
    public class GameTimerTests
    {
        // 2 s of play and 2 s of overtime, counted in whole seconds: overtime starts at tick 31
        // (2.046 s), and the overtime has run out at tick 76 (5.016 s, the first whole second past 4).
        static Match ShortMatch()
        {
            var json = ShippedData.Json();
            var game = json.ToArray<WyrmTale.JSON>("games")[0];
            game["gameDurationSeconds"] = 2;
            game["overtimeDurationSeconds"] = 2;
            game["increaseElixirAfter"] = 1;
            return new Match(json);
        }

        [Fact]
        public void OvertimeGoesToTheHealthierSideOrEndsInADraw()
        {
            var even = ShortMatch();
            even.Run(75);
            Assert.Empty(even.Results);
            even.Run(1);
            Assert.Equal(ZeusSimulation.GameOverState.Draw, even.Results.First());

            var ahead = ShortMatch();
            SimTower tower = ahead.State.AllTowers.Values.First(t => t.faction == Faction.Player2);
            tower.Hitpoints.Kill(ahead.State, null);
            ahead.Run(30);
            Assert.Equal(2, ahead.State.GetFaction(Faction.Player2).Health);
            Assert.Empty(ahead.Results);
            ahead.Run(1);
            Assert.Equal(ZeusSimulation.GameOverState.Faction1Wins, ahead.Results.First());

            var untimed = ShortMatch();
            untimed.Simulation.SetNoTimeLimit();
            untimed.Run(70);
            Assert.Empty(untimed.Results);
        }

        [Fact]
        public void CardCurrencyGrowsFasterLateAndStopsAtTheCap()
        {
            var match = ShortMatch();
            FactionData player1 = match.State.GetFaction(Faction.Player1);
            // The barracks pay their own currency every 46 ticks from the first, so they are
            // taken out to watch the timer alone.
            foreach (SimTower barracks in match.State.AllTowers.Values.Where(t => t.CreateCardCurrency != null).ToList())
            {
                barracks.CreateCardCurrency = null;
            }
            match.Run(30);
            Assert.Equal(5.6f, player1.CardCurrency, 3);
            match.Run(10);
            // From tick 31 on (2 whole seconds, past 1) the growth doubles to 0.04.
            Assert.Equal(6f, player1.CardCurrency, 3);
            match.Run(200);
            Assert.Equal(10f, player1.CardCurrency);
        }
    }
}
