/*
 * Configuration classes for a combatant type and its per-level stats; attributes on the properties
 * tie each one to a key and, for component data, to the class it belongs to. Per-level Type
 * properties marked ShowComponent pick an implementation for a role such as hitpoints, combat or
 * movement. Sibling ShowComponentData properties in the same group each hold settings tied by
 * typeof to one candidate implementation. The top-level data also feeds collision setup through
 * Radius and SolidBodyData, and target filtering through Tags.
 */
using System;
using Zeus.Simulation.Components.Collision;

namespace Zeus.Simulation
{
	public class CombatantData : JsonDataConfiguration
    {
        public enum ActionType
        {
            Move,
            None
        }

        public CombatantData() {}
        
		
		[ShowUnityProperty("spawnAction", "Move")]
		public ActionType SpawnAction { get; set; }
		
		[ShowUnityProperty("introAnimation", "", "An optional animation to play at the start, overrides the default freeze behaviour.")]
		public string IntroAnimation { get; protected set; }
		
		[ShowUnityProperty("showSpawnClock", "false", "Show the spawn clock that waits for the initial time delay.")]
		public bool ShowSpawnClock { get; set; }
		
		[ShowUnityProperty("clockOffset", "0,0", "Grid coords for clock offset")]
		public GridVector ClockOffset { get; protected set; }
		
		[ShowUnityProperty("initialTimeDelay", "0", "Initial time delay in ms.")]
		public int InitialTimeDelay { get; set; }
		
		[ShowComponentData(null, "levels", null, "level data")]
		public CombatantLevelData[] LevelData { get; set; }
		
		/// <summary>
		/// AOEDeathDamage filters its targets by matching these tags against its whitelist and
		/// blacklist.
		/// </summary>
		[ShowUnityProperty("tags", "", "Add tags to filter attackers")]
		public TagSet Tags { get; set; }
		
		/// <summary>
		/// CollisionComponent uses this value as the size of its ellipse solid body.
		/// </summary>
		[ShowUnityProperty("radius", "30,30", "Radius (size) of this unit")]
		public GridVector Radius { get; set; }
		
		/// <summary>
		/// A solid-body collider is created only when this is set and its CollisionLayer is not
		/// None.
		/// </summary>
		[ShowComponentData("CollisionComponent", "solidBodyData", typeof(CollisionComponent), null)]
		public SolidBodyData SolidBodyData { get; protected set; }
		
		[ShowUnityProperty("shielded", "false", "Is the unit shielded")]
		public bool Shielded { get; protected set; }
		
		/// <summary>
		/// Indexes LevelData directly with no offset or clamp, so an index outside the array, or a
		/// null LevelData, throws.
		/// </summary>
		public CombatantLevelData this[int i]
		{
			get { return LevelData[i]; }
		}
    }

	public class CombatantLevelData : JsonData
    {
        public CombatantLevelData() {}
		
		/// <summary>
		/// This and the next property share the hitpointsData key but are tied to different
		/// implementations, HitpointsDecaying and Hitpoints.
		/// </summary>
		[ShowComponentData("Hitpoints", "hitpointsData", typeof(HitpointsDecaying), null)]
		public HitpointsDecayingData HitpointsDecayingData { get; protected set; }
		
		[ShowComponentData("Hitpoints", "hitpointsData", typeof(Hitpoints), null)]
		public HitpointsData HitpointsData { get; protected set;  }
		
		/// <summary>
		/// Chooses the IHitpoints implementation; each of the two data properties above is linked
		/// to one candidate.
		/// </summary>
		[ShowComponent(typeof(IHitpoints), "hitpoints", null, "Hitpoints component for this Unit")]
		public Type Hitpoints { get; protected set; }

		
		
		/// <summary>
		/// The Combat group holds five data entries, one each for launched missiles, melee, melee
		/// area, charge beam and drain beam attacks.
		/// </summary>
		[ShowComponentData("Combat", "missileData", typeof(CombatLaunchMissile), "This Unit's ranged attack")]
		public MissileData CombatMissileData { get; protected set; }
		
		/// <summary>
		/// Shares the meleeData key with MeleeAoeCombatData below, each tied to a different combat
		/// class.
		/// </summary>
		[ShowComponentData("Combat", "meleeData", typeof(MeleeCombat), "This Unit's melee attack")]
		public MeleeCombatData MeleeCombatData { get; protected set; }

		[ShowComponentData("Combat", "meleeData", typeof(MeleeAoeCombat), "This Unit's melee AOE attack")]
		public MeleeAoeCombatData MeleeAoeCombatData { get; protected set; }

		[ShowComponentData("Combat", "chargeBeamData", typeof(CombatChargeBeam), "This Unit's charge beam data")]
		public CombatChargeBeamData CombatChargeBeamData { get; protected set; }
		
		[ShowComponentData("Combat", "drainBeamData", typeof(CombatDrainBeam), "This Unit's drain beam data")]
		public CombatDrainBeamData CombatDrainBeamData { get; protected set; }
		
		/// <summary>
		/// Selects which ICombat implementation the level uses from the candidates above.
		/// </summary>
		[ShowComponent(typeof(ICombat), "combat", null, "The type of attack this unit uses")]
		public Type Combat { get; protected set; }
		
		
		[ShowComponentData("Aura", "freezeAuraData", typeof(FreezeAura), "This Unity's frosty appearance data")]
		public FreezeAuraData FreezeAuraData { get; protected set; }
		
		/// <summary>
		/// Unlike the interface-typed selectors, this one names the concrete FreezeAura class.
		/// </summary>
		[ShowComponent(typeof(FreezeAura), "aura", null, "This unit's aura attack")]
		public Type Aura { get; protected set; }
		
		
		
		/// <summary>
		/// ChargeBonus reads this for its out-of-combat delay and for the speed and damage values
		/// it writes into its bonus slot.
		/// </summary>
		[ShowComponentData("Bonus", "chargeBonusData", typeof(ChargeBonus), null)]
		public ChargeBonusData ChargeBonusData { get; protected set; }
		
		[ShowComponent(typeof(IBonus), "bonus", null, "Any timed or passive bonuses")]
		public Type Bonus { get; protected set; }
		
		
		[ShowComponentData("Targeting", "targetingData", typeof(Targeting), null)]
		public TargetingData TargetingData { get; protected set; }
		
		[ShowComponent(typeof(ITargeting), "targeting", null, "Basic Targeting component")]
		public Type Targeting { get; protected set; }
		
		
		[ShowComponentData("Movement", "navMapMovementData", typeof(NavMapMovement), null)]
		public MovementData NavMapMovementData { get; protected set; }
		
		[ShowComponent(typeof(IMovement), "movement", null, "What Kind of Movement this unit should use")]
		public Type Movement { get; protected set; }
		
		
		[ShowComponentData("Counter", "deathCounterData", typeof(DeathCounter), null)]
		public DeathCounterData DeathCounterData { get; protected set; }
		
		[ShowComponent(typeof(ICounter), "counter", null, "Should this unit have a counter?")]
		public Type Counter { get; protected set; }
		
		
		/// <summary>
		/// The three death-action entries correspond to DeathActionSpawnTroop, AOEDeathDamage and
		/// FixedDeathDamage, and the DeathAction property below picks among IDeathAction types.
		/// </summary>
		[ShowComponentData("DeathAction", "deathActionSpawnTroop", typeof(DeathActionSpawnTroop), null)]
		public DeathActionSpawnTroopData DeathActionSpawnTroop { get; set; }

		[ShowComponentData("DeathAction", "aoeDeathDamage", typeof(AOEDeathDamage), null)]
		public AOEDeathDamageData AOEDeathDamage { get; set; }

		[ShowComponentData("DeathAction", "fixedDeathDamage", typeof(FixedDeathDamage), null)]
		public FixedDeathDamageData FixedDeathAction { get; set; }

		[ShowComponent(typeof(IDeathAction), "action", null, "The action performed when this troop dies")]
		public Type DeathAction { get; set; }

		[ShowComponentData("CreateCardCurrency", "createCardCurrencyData", typeof(CreateCardCurrency), null)]
		public CreateCardCurrencyData CreateCardCurrencyData { get; protected set; }
		
		/// <summary>
		/// Like Aura, this selector and the SpawnTroopComponent one below name a concrete class
		/// rather than an interface.
		/// </summary>
		[ShowComponent(typeof(CreateCardCurrency), "createCardCurrency", null, "Creates Elixir as long as this unit is alive")]
		public Type CreateCardCurrency { get; protected set; }
		
		
		[ShowComponentData("SpawnTroopComponent", "spawnTroopComponentData", typeof(SpawnTroopComponent), null)]
		public SpawnTroopComponentData SpawnTroopComponentData { get; protected set; }

		[ShowComponent(typeof(SpawnTroopComponent), "spawnTroopComponent", null, "Spawns troops at a set period.")]
		public Type SpawnTroopComponent { get; protected set; }

	}
}
