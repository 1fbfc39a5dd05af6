/*
 * Loads the shipped DesignData.JSON into DesignDataLite and checks typed fields of units,
 * obstacles, spells, game config, cards, heroes and maps. It also checks that unknown or
 * mismatched lookups give null. ShippedData supplies the data for the other simulation tests as
 * well.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using Zeus.Simulation;
using Zeus.Simulation.Collision;
using Zeus.Simulation.Data;

namespace Zeus.Tests.Simulation
{
    public static class ShippedData
    {
        /// <summary>
        /// Reads the file from the test output folder on every call, so each caller gets its own
        /// JSON to tweak.
        /// </summary>
        public static WyrmTale.JSON Json()
        {
            var json = new WyrmTale.JSON();
            json.serialized = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "DesignData.JSON"));
            return json;
        }

        /// <summary>
        /// With no JSON given, the unchanged shipped file is loaded.
        /// </summary>
        public static DesignDataLite Load(WyrmTale.JSON json = null)
        {
            var design = new DesignDataLite();
            design.SetDesignData(json ?? Json());
            return design;
        }
    }

    public class DesignDataTests
    {
        [Fact]
        public void ShippedFileLoadsIntoTypedEntries()
        {
            var design = ShippedData.Load();

            var knight = design.GetDatabaseEntry<UnitData>(1);
            Assert.Equal("Knight", knight.Name);
            // The index selects a level, and level 0 is the one the matches use.
            Assert.Equal(typeof(MeleeCombat), knight[0].Combat);
            Assert.Equal(60, knight[0].MeleeCombatData.DamagePerAttack);
            Assert.Equal(new GridVector(20, 20), knight.Radius);
            Assert.Equal(CollisionResolver.CollisionLayer.Ground, knight.SolidBodyData.CollisionLayer);
            Assert.Equal(Targeting.TargetingFilterType.Maprules, knight[0].TargetingData.MovementFilter);

            var castle = design.GetDatabaseEntry<ObstacleData>(201);
            Assert.Equal(ObstacleData.Type.Castle, castle.ObstacleType);
            Assert.Equal(Zeus.Messaging.Faction.Player2, castle.Faction);
            Assert.Equal(typeof(MissileAOE), castle[0].CombatMissileData.Type);

            var fireball = design.GetDatabaseEntry<SpellData>(50);
            Assert.Equal(typeof(TargetedProjectileSpell), fireball[0].Type);
            Assert.Equal(Zeus.Messaging.SpellProjectileType.Fireball, fireball[0].CometSpellData.ProjectileType);
            Assert.Null(fireball[0].PayloadSpellData);

            var game = design.AllGameConfigs.Single();
            Assert.Equal(3, game.BlockedRegions.Length);
            // This is the per-tick card currency growth that GameTimerTests and CombatTests count
            // on.
            Assert.Equal(0.02f, game.CardCurrencyGrowth);

            Assert.Equal(CardData.Type.Hero, design.GetDatabaseEntry<CardData>(100).CardType);
            Assert.Equal(54, design.AllHeroes[0].EnableSpell);
            Assert.Equal(12, design.AllMaps[1].ObstacleItems.Length);
            Assert.True(design.IsValidCardId(58));

            Assert.Null(design.GetDatabaseEntry<UnitData>(999));
            // Id 1 is a unit, so asking for it as TowerData gives null, as does an id with no
            // entry.
            Assert.Null(design.GetDatabaseEntry<TowerData>(1));
        }
    }
}
