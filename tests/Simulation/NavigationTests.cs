using System.Linq;
using Xunit;
using Zeus;
using Zeus.Simulation;
using Zeus.Simulation.Navigation;
using ZeusServer.ZeusSimulation.Navigation;
using Faction = Zeus.Messaging.Faction;

namespace Zeus.Tests.Simulation
{
    public class NavigationTests
    {
        // A river down the middle of the 1000 by 1000 field, crossed by one bridge at y 80..119.
        static readonly GridRect[] River =
        {
            new GridRect { Left = 450, Bottom = 0, Right = 549, Top = 79 },
            new GridRect { Left = 450, Bottom = 120, Right = 549, Top = 1000 }
        };

        static NavigationMap MapTowards(GridVector objective)
        {
            var map = new NavigationMap(40, 50, ZeusSimulation.playingFieldSize, NavigationMap.ClearType.Empty);
            map.GenerateHeatMap(new[] { objective }, River, new DiagonalMapDefiner());
            return map;
        }

        [Fact]
        public void HeatMapLeadsRoundBlockersAndFormationsAvoidThem()
        {
            NavigationMap map = MapTowards(new GridVector(900, 300));

            Assert.True(map.IsBlocked(new GridVector(500, 300)));
            Assert.Equal(0, map.GetCellHeat(map.GetMapCell(new GridVector(900, 300))));
            // Across the river from the objective the way goes round by the bridge, so it is
            // longer than the straight line and the flow points down towards the bridge.
            int across = map.GetCellHeat(map.GetMapCell(new GridVector(400, 300)));
            int sameSide = map.GetCellHeat(map.GetMapCell(new GridVector(600, 300)));
            Assert.True(across - sameSide > 8 * 1000, across + " " + sameSide);
            GridVector flow = map.CalculateVector(new GridVector(400, 300));
            Assert.True(flow.y < 0 && flow.x >= 0, flow.ToString());
            GridVector onBridge = map.CalculateVector(new GridVector(470, 100));
            Assert.True(onBridge.x > 0, onBridge.ToString());

            PositioningHelper.StandardPositions three = PositioningHelper.GenerateStandardPositions(new GridVector(300, 200), 3, map, false);
            Assert.Equal(3, three.unitPositions.Distinct().Count());
            Assert.All(three.unitPositions, p => Assert.True(p.Distance(new GridVector(300, 200)) < 30));
            PositioningHelper.StandardPositions onRiver = PositioningHelper.GenerateStandardPositions(new GridVector(500, 300), 5, map, false);
            Assert.Equal(5, onRiver.unitPositions.Length);
            Assert.All(onRiver.unitPositions, p => Assert.False(map.IsBlocked(p), p.ToString()));
        }

        [Fact]
        public void SpawnRulesKeepTroopsInTheirTerritoryUntilALaneIsWon()
        {
            var rules = new SpawnRules();
            foreach (Faction faction in new[] { Faction.Player1, Faction.Player2 })
            {
                rules.NotifyTowerSpawned(faction, ObstacleData.Type.TowerPlotFrontTop);
                rules.NotifyTowerSpawned(faction, ObstacleData.Type.TowerPlotFrontBottom);
            }
            var deepInEnemyTop = new GridVector(600, 420);

            // In the enemy's half a troop is pulled back to the player's side of the river.
            GridVector held = rules.GetValidPosition(deepInEnemyTop, SpawnRulesData.PlacementType.SpawnInTerritory, Faction.Player1);
            Assert.True(held.x < 450, held.ToString());
            Assert.Equal(deepInEnemyTop, rules.GetValidPosition(deepInEnemyTop, SpawnRulesData.PlacementType.Anywhere, Faction.Player1));
            Assert.Equal(deepInEnemyTop, rules.GetValidPosition(deepInEnemyTop, SpawnRulesData.PlacementType.SpawnAnywhere, Faction.Player1));
            // Nothing is placed in the river or off the field.
            GridVector inRiver = rules.GetValidPosition(new GridVector(490, 260), SpawnRulesData.PlacementType.SpawnAnywhere, Faction.Player2);
            Assert.False(rules.IsInGapRegion(rules.CalculateGridPosition(inRiver)), inRiver.ToString());
            Assert.False(rules.IsPositionOnField(new GridVector(50, 240), Faction.Player1));
            Assert.True(rules.IsPositionOnField(rules.GetValidPosition(new GridVector(50, 240), SpawnRulesData.PlacementType.Anywhere, Faction.Player1), Faction.Player1));

            // Once the enemy's top tower falls, its top lane up to the tower line is the player's.
            rules.NotifyTowerDied(Faction.Player2, ObstacleData.Type.TowerPlotFrontTop);
            Assert.True(rules.IsEnemyTopLaneAvailable(Faction.Player1));
            Assert.False(rules.IsEnemyBottomLaneAvailable(Faction.Player1));
            Assert.False(rules.IsEnemyTopLaneAvailable(Faction.Player2));
            Assert.Equal(deepInEnemyTop, rules.GetValidPosition(deepInEnemyTop, SpawnRulesData.PlacementType.SpawnInTerritory, Faction.Player1));
            // The lower half of the enemy's side is still closed and pulls up into the won lane or back.
            GridVector lower = rules.GetValidPosition(new GridVector(640, 60), SpawnRulesData.PlacementType.SpawnInTerritory, Faction.Player1);
            Assert.True(lower.x < 450 || lower.y >= 240, lower.ToString());
            // The end zone behind the tower line stays closed.
            Assert.True(rules.GetValidPosition(new GridVector(800, 420), SpawnRulesData.PlacementType.SpawnInTerritory, Faction.Player1).x < 700);
        }
    }
}
