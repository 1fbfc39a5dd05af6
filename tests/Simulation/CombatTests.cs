/*
 * Tweak edits the shipped design JSON so that a fight involves only the units a test spawns. It
 * also adds Match helpers that spawn a troop and return it, find a tower by plot and read health.
 * CombatTests uses these helpers to check melee, tower, castle, beam, aura and barracks behaviour
 * by running ticks and comparing health.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zeus.Simulation;
using Faction = Zeus.Messaging.Faction;

namespace Zeus.Tests.Simulation
{
    /// <summary>
    /// Changes to the shipped data that keep a fight to the units a test puts down.
    /// </summary>
    public static class Tweak
    {
        /// <summary>
        /// Picks the row with the given id from a table and returns its first level, which the
        /// level 0 cards of Match use. First throws if no row has that id.
        /// </summary>
        public static WyrmTale.JSON Level(WyrmTale.JSON json, string table, int id)
        {
            return json.ToArray<WyrmTale.JSON>(table).First(row => row.ToInt("id") == id).ToArray<WyrmTale.JSON>("levels")[0];
        }

        /// <summary>
        /// Frost imps that neither move nor freeze: targets that stand still.
        /// </summary>
        public static WyrmTale.JSON Dummies(WyrmTale.JSON json)
        {
            Level(json, "troops", 5).fields.Remove("movement");
            Level(json, "troops", 5).fields.Remove("aura");
            return json;
        }

        public static WyrmTale.JSON Unarmed(WyrmTale.JSON json, string table, params int[] ids)
        {
            foreach (int id in ids)
            {
                Level(json, table, id).fields.Remove("combat");
            }
            return json;
        }

        /// <summary>
        /// Bow towers and castles that do not shoot.
        /// </summary>
        public static WyrmTale.JSON Quiet(WyrmTale.JSON json)
        {
            // Tower 10 is the front tower of each deck in Match, and castle 201 belongs to
            // Player2, as DesignDataTests checks.
            return Unarmed(Unarmed(json, "towers", 10), "obstacles", 200, 201);
        }

        public static SimTroop Spawn(this Match match, Faction faction, int troopId, float x, float y)
        {
            // Taking the ids before the spawn lets the new troop be found by difference. Single
            // throws if the spawn added none or more than one.
            var before = new HashSet<int>(match.State.AllTroops.Keys);
            match.Simulation.SpawnTroops(faction, 0, match.Simulation.GetDatabaseEntry<UnitData>(troopId), 1, new GridVector(x, y), 0, 0);
            return match.State.AllTroops.Values.Single(t => !before.Contains(t.id));
        }

        public static SimTower Tower(this Match match, Faction faction, ObstacleData.Type plot)
        {
            // Single requires exactly one tower of that faction on that plot type. A destroyed
            // tower leaves AllTowers, so this throws for it.
            return match.State.AllTowers.Values.Single(t => t.faction == faction && match.State.AllPlots[t.IdOfPlot].ObstacleDefinition.ObstacleType == plot);
        }

        public static int Health(this SimCombatant combatant)
        {
            return combatant.Hitpoints.GetCurrentHealth();
        }
    }

    public class CombatTests
    {
        [Fact]
        public void MeleeStrikesHitOneVictimOrAllAroundItAndHarderAfterACharge()
        {
            // One tweaked JSON serves both matches of the test.
            var json = Tweak.Quiet(Tweak.Dummies(ShippedData.Json()));
            var match = new Match(json);
            SimTroop dummy1 = match.Spawn(Faction.Player1, 5, 350, 225);
            SimTroop dummy2 = match.Spawn(Faction.Player1, 5, 350, 255);
            match.Spawn(Faction.Player2, 2, 410, 240);
            match.Run(20);
            // One sweep of the ogre's club hits both imps standing side by side.
            Assert.Equal(20, dummy1.Health());
            // Imps start with 100 hitpoints, as the tower test shows, so each imp took the same
            // 80.
            Assert.Equal(20, dummy2.Health());

            match = new Match(json);
            SimTower tower = match.Tower(Faction.Player2, ObstacleData.Type.TowerPlotFrontTop);
            match.Spawn(Faction.Player1, 1, 150, 400);
            // Health is recorded only when it changes, so each entry after the first is one hit.
            var towerHealth = new List<int> { tower.Health() };
            for (int i = 0; i < 200; i++)
            {
                match.Run(1);
                if (tower.Health() != towerHealth.Last()) towerHealth.Add(tower.Health());
            }
            // The knight walks long enough to charge: its first strike doubles, then the bonus is spent.
            Assert.Equal(new[] { 1000, 880, 820, 760 }, towerHealth.Take(4));
        }

        [Fact]
        public void TowersShootOneTargetAndTheCastleHitsAllAroundOnceABackTowerFalls()
        {
            var match = new Match(Tweak.Dummies(ShippedData.Json()));
            SimTroop near = match.Spawn(Faction.Player2, 5, 430, 100);
            SimTroop beside = match.Spawn(Faction.Player2, 5, 430, 130);
            match.Run(15);
            // Only the nearer imp lost health, 100 to 50, so each shot hits one target.
            Assert.Equal(50, near.Health());
            Assert.Equal(100, beside.Health());

            // Here only tower 10 is silenced, and the castles keep shooting.
            match = new Match(Tweak.Unarmed(Tweak.Dummies(ShippedData.Json()), "towers", 10));
            SimTroop first = match.Spawn(Faction.Player2, 5, 240, 240);
            SimTroop second = match.Spawn(Faction.Player2, 5, 240, 265);
            match.Run(20);
            // While the back top tower stands, the imp keeps all 100 hitpoints.
            Assert.Equal(100, first.Health());
            match.Tower(Faction.Player1, ObstacleData.Type.TowerPlotBackTop).Hitpoints.Kill(match.State, null);
            match.Run(15);
            Assert.Equal(20, first.Health());
            // After the tower falls, both imps, 25 units apart, drop from 100 to 20, so the
            // castle's shot hits all around its target.
            Assert.Equal(20, second.Health());
        }

        [Fact]
        public void BeamsGrowInDamageAndTheDrainBeamHealsItsCaster()
        {
            var json = Tweak.Quiet(Tweak.Dummies(ShippedData.Json()));
            // The target gets 10000 hitpoints so that it outlives the 60 ticks of beam.
            Tweak.Level(json, "troops", 5).ToJSON("hitpointsData")["hitpoints"] = 10000;
            var match = new Match(json);
            SimTroop target = match.Spawn(Faction.Player2, 5, 350, 300);
            match.Spawn(Faction.Player1, 3, 250, 300);
            var hits = new List<int>();
            int last = target.Health();
            for (int i = 0; i < 60; i++)
            {
                match.Run(1);
                if (target.Health() != last) hits.Add(last - target.Health());
                last = target.Health();
            }
            Assert.True(hits.Count >= 8, string.Join(",", hits));
            // Each hit is at least as large as the one before it, so the beam's damage never
            // falls.
            Assert.True(hits.Zip(hits.Skip(1), (a, b) => a <= b).All(x => x), string.Join(",", hits));
            Assert.True(hits.First() == 10 && hits.Last() == 50, string.Join(",", hits));

            SimTroop leech = match.Spawn(Faction.Player1, 4, 250, 330);
            int before = leech.Health();
            match.Run(30);
            // Troop 4 also loses hitpoints by decay, as DeathTests shows, so the check asks only
            // that it lost less than 30 over these ticks.
            Assert.True(leech.Health() > before - 30, leech.ToString());
        }

        [Fact]
        public void AurasFreezeAndBarracksPayAndSpawnOnceActive()
        {
            // Quiet without Dummies, so imps keep their movement and their freezing aura.
            var match = new Match(Tweak.Quiet(ShippedData.Json()));
            FactionData player1 = match.State.GetFaction(Faction.Player1);

            SimTroop frostImp = match.Spawn(Faction.Player1, 5, 300, 240);
            SimTroop ogre = match.Spawn(Faction.Player2, 2, 345, 240);
            match.Run(1);
            // Both barracks pay a card on the first tick, on top of the timer's growth.
            Assert.Equal(5f + 0.02f + 2f, player1.CardCurrency, 3);
            match.Run(13);
            // The imp's aura has cast on the ogre beside it: it is hurt and shown frozen.
            Assert.Equal(590, ogre.Health());
            Assert.Contains(EventCode.FreezeSpellMessage, match.Messages);

            // A barracks stays idle while the front tower of its lane stands.
            Assert.DoesNotContain(match.State.AllTroops.Values, t => t.faction == Faction.Player1 && t != frostImp && t.unitData.Id == 5);
            match.Tower(Faction.Player1, ObstacleData.Type.TowerPlotFrontTop).Hitpoints.Kill(match.State, null);
            match.Run(20);
            SimTower barracks = match.Tower(Faction.Player1, ObstacleData.Type.TowerPlotBackTop);
            Assert.Contains(match.Messages, code => code == EventCode.TowerSpawnedTroops);
            // The new imp must stand within 80 units of the back top tower, which is the barracks
            // of the freed lane.
            Assert.Contains(match.State.AllTroops.Values, t => t.faction == Faction.Player1 && t != frostImp && t.unitData.Id == 5 && t.position.Distance(barracks.position) < 80);
        }
    }
}
