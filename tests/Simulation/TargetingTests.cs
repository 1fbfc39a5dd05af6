using System.Linq;
using Xunit;
using Zeus.Simulation;
using Faction = Zeus.Messaging.Faction;

namespace Zeus.Tests.Simulation
{
    public class TargetingTests
    {
        [Fact]
        public void FiltersPickTargetsByZoneAndTags()
        {
            var json = Tweak.Quiet(Tweak.Dummies(ShippedData.Json()));
            Tweak.Level(json, "troops", 1).ToJSON("targetingData")["filterTagsBlacklist"] = "air";
            var match = new Match(json);

            // Across the river in the other half, map rules forbid what a beeline allows.
            SimTroop acrossRiver = match.Spawn(Faction.Player2, 5, 560, 100);
            SimTroop knight = match.Spawn(Faction.Player1, 1, 420, 100);
            SimTroop ogre = match.Spawn(Faction.Player1, 2, 420, 60);
            // A flyer right beside the knight is on its black list; a ground unit further off is not.
            SimTroop wizard = match.Spawn(Faction.Player2, 3, 200, 440);
            SimTroop imp = match.Spawn(Faction.Player2, 5, 300, 440);
            SimTroop picky = match.Spawn(Faction.Player1, 1, 230, 440);
            match.Run(1);

            Assert.Equal(0, knight.Targeting.NavigationTargetID);
            Assert.Equal(acrossRiver.id, ogre.Targeting.NavigationTargetID);
            Assert.Equal(imp.id, picky.Targeting.NavigationTargetID);
            Assert.NotEqual(wizard.id, picky.Targeting.NavigationTargetID);
        }
    }
}
