/*
 * Simulation tests for targeted spell cards, run on the shipped game data with the Tweak changes
 * applied. Each test spawns dummy troops, queues spell commands as the client would, advances the
 * match a number of ticks, and then checks health, bonuses, positions and the spell lists. Damage
 * and heal amounts are read as exact numbers or multiples, so changes to the data show up here.
 */
using System.Collections.Generic;
using System.Linq;
using Dravetor.Simulation;
using Xunit;
using Zeus.Simulation;
using Faction = Zeus.Messaging.Faction;

namespace Zeus.Tests.Simulation
{
    public class SpellTests
    {
        static Match QuietMatch(int dummyHitpoints)
        {
            var json = Tweak.Quiet(Tweak.Dummies(ShippedData.Json()));
            // Troop entry 5's hitpoints are set to the given value, so every dummy of troop 5
            // starts at exactly 1000 in these tests.
            Tweak.Level(json, "troops", 5).ToJSON("hitpointsData")["hitpoints"] = dummyHitpoints;
            return new Match(json);
        }

        /// <summary>
        /// Casts a spell card the way AZeusGame sends a targeted spell, without drawing a card.
        /// </summary>
        static void Cast(Match match, Faction faction, int cardId, float x, float y)
        {
            // The parameter keys are the ones the command reader expects: 3 is the card, 4 and 5
            // are the target point, and 7 and 8 are sent as 0.
            match.Simulation.AddCommand(new ActionCommand
            {
                sourceId = (sbyte)faction,
                commandCode = (int)CommandCode.TargetedSpell,
                parameters = new Dictionary<byte, object> { { 3, cardId }, { 4, x }, { 5, y }, { 7, 0 }, { 8, 0 } }
            });
        }

        [Fact]
        public void DamageSpellsHitTheEnemiesInTheirArea()
        {
            var match = QuietMatch(1000);
            // Each Player2 dummy of troop 5 stands at the exact point where one spell is aimed.
            SimTroop fireballed = match.Spawn(Faction.Player2, 5, 600, 60);
            SimTroop besideFireball = match.Spawn(Faction.Player2, 5, 600, 180);
            SimTroop poisoned = match.Spawn(Faction.Player2, 5, 400, 420);
            SimTroop underArrows = match.Spawn(Faction.Player2, 5, 750, 420);
            SimTroop boomeranged = match.Spawn(Faction.Player2, 5, 600, 300);
            SimTroop bombed = match.Spawn(Faction.Player2, 5, 250, 60);
            Cast(match, Faction.Player1, 50, 600, 60);
            Cast(match, Faction.Player1, 56, 400, 420);
            Cast(match, Faction.Player1, 55, 750, 420);
            Cast(match, Faction.Player1, 58, 600, 300);
            Cast(match, Faction.Player1, 54, 250, 60);

            // By tick 12 only the payload has landed. Its target has lost 100, and Player1 has
            // gained a unit of troop 2.
            match.Run(12);
            // The payload lands on its target and drops an ogre there.
            Assert.Equal(900, bombed.Health());
            Assert.Contains(match.State.AllTroops.Values, t => t.faction == Faction.Player1 && t.unitData.Id == 2);

            match.Run(70);
            Assert.Equal(800, fireballed.Health());
            // This dummy is 120 units from the fireball's centre and keeps full health, so the
            // fireball's area reaches less than 120 units.
            Assert.Equal(1000, besideFireball.Health());
            // Poison deals 15 per hit and must have hit at least 8 times. The lost health is
            // checked as a multiple of 15, not an exact total, so the exact tick count does not
            // matter.
            Assert.True((1000 - poisoned.Health()) % 15 == 0 && poisoned.Health() <= 1000 - 8 * 15, poisoned.ToString());
            // Arrows deal 20 per hit, with at least 5 hits checked the same way.
            Assert.True((1000 - underArrows.Health()) % 20 == 0 && underArrows.Health() <= 1000 - 5 * 20, underArrows.ToString());
            // The boomerang strikes once on the way out and once on the way back.
            Assert.Equal(760, boomeranged.Health());
            // After 82 ticks all five of Player1's spells have expired and been removed.
            Assert.Empty(match.State.GetFaction(Faction.Player1).ActiveTargetedSpells);
        }

        [Fact]
        public void SupportSpellsHealFreezeBoostAndSummon()
        {
            var match = QuietMatch(1000);
            SimTroop wounded = match.Spawn(Faction.Player2, 5, 600, 60);
            // 700 damage leaves the dummy at 300, so the heal has room to raise it.
            wounded.Hitpoints.TakeDamage(match.State, null, 700);
            SimTroop frozen = match.Spawn(Faction.Player2, 1, 700, 240);
            SimTroop boosted = match.Spawn(Faction.Player1, 1, 200, 300);
            // Player2 heals its own dummy. Freeze and boost are Player1's, cast on an enemy and on
            // a friendly troop 1, and card 53 summons troops at an empty point.
            Cast(match, Faction.Player2, 51, 600, 60);
            Cast(match, Faction.Player1, 52, 700, 240);
            Cast(match, Faction.Player1, 57, 200, 300);
            Cast(match, Faction.Player1, 53, 300, 60);

            match.Run(6);
            // The position is recorded after six ticks, once the freeze has taken hold.
            GridVector frozenAt = frozen.position;
            Assert.Equal(2f, boosted.Movement.SpeedBonus.GetBonusValue(BonusValue.BonusValueSlot.BoostSpell));
            Assert.Equal(50f, boosted.Combat.DamageBonus.GetBonusValue(BonusValue.BonusValueSlot.BoostSpell));
            match.Run(30);
            Assert.Equal(frozenAt, frozen.position);
            // The summon spell adds three Player1 units of troop 5.
            Assert.Equal(3, match.State.AllTroops.Values.Count(t => t.faction == Faction.Player1 && t.unitData.Id == 5));
            // Six heals of 20 plus 5 percent of the maximum of 1000, then the spell is over.
            Assert.Equal(300 + 6 * 70, wounded.Health());

            match.Run(40);
            Assert.NotEqual(frozenAt, frozen.position);
            // Health is still 720, the total after six heals, so no heal is applied after the
            // spell ends.
            Assert.Equal(720, wounded.Health());
            // The boosted knight has walked out of the area and lost the boost.
            Assert.Equal(0f, boosted.Combat.DamageBonus.GetBonusValue(BonusValue.BonusValueSlot.BoostSpell));
        }

        [Fact]
        public void ARageThatEndsTakesItsBoostFromUnitsStillInside()
        {
            var match = QuietMatch(1000);
            SimTroop held = match.Spawn(Faction.Player1, 1, 200, 300);
            // The troop is held in place, so it cannot walk out. Any loss of the boost must come
            // from the spell ending.
            held.Movement.StopForTicks(1000);
            Cast(match, Faction.Player1, 57, 200, 300);

            match.Run(10);
            Assert.Equal(50f, held.Combat.DamageBonus.GetBonusValue(BonusValue.BonusValueSlot.BoostSpell));
            // 80 ticks in, the rage is over, and both its speed and damage bonuses are removed
            // from the troop still standing inside.
            match.Run(70);
            Assert.Equal(0f, held.Movement.SpeedBonus.GetBonusValue(BonusValue.BonusValueSlot.BoostSpell));
            Assert.Equal(0f, held.Combat.DamageBonus.GetBonusValue(BonusValue.BonusValueSlot.BoostSpell));
        }

        [Fact]
        public void APayloadIsAppliedOnceAndTwoHealsKeepTheirOwnEntries()
        {
            var match = QuietMatch(1000);
            Cast(match, Faction.Player1, 54, 250, 60);
            match.Run(20);
            // Twenty ticks give the payload time to land. Only one TargetedSpellApplied message
            // may be sent for it.
            Assert.Single(match.Messages, code => code == EventCode.TargetedSpellApplied);

            Cast(match, Faction.Player1, 51, 300, 60);
            Cast(match, Faction.Player2, 51, 600, 400);
            match.Run(1);
            // Both heals are listed even though they use the same card. The payload cast earlier
            // is no longer in the list, so the count is 2.
            Assert.Equal(2, match.State.AllTargetedSpells.Count);
        }
    }
}
