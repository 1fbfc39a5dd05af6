/*
 * Defines the shared base for towers and troops in the combat simulation. The constructor reads
 * the per-level entry data[level] and builds a component for each behaviour slot only when that
 * entry names a matching type, so any slot can stay null. Tick then drives the non-null components
 * in a fixed order each simulation step. The collision system reads the entity through
 * ICollisionEntity members such as Mass, GetSimPosition and GetMovementDirection. The shown
 * subclasses set position and faction after this constructor returns.
 */
namespace Zeus.Simulation
{
    using Zeus.Simulation.Collision;
    using Zeus.Simulation.Components.Collision;

    public abstract class SimCombatant : ICollisionEntity
    {
        public int id;
        public GridVector position;
        public GridVector positionOffset;
        public Zeus.Messaging.Faction faction;
        public int level;
        public CollisionComponent Collision { get; private set; }

        /// <summary>
        /// SyncCombat is the one component always created, before any other, and it is ticked last.
        /// </summary>
        public SyncCombat SyncCombat;

        public IHitpoints Hitpoints;
        public IDeathAction DeathAction;
        public ITargeting Targeting;
        public IMovement Movement;
        public ICombat Combat;
        public ICounter Counter;
        public IBonus Bonus;
        public FreezeAura FreezeAura;
        public CreateCardCurrency CreateCardCurrency;
        /// <summary>
        /// Readonly, so it can only be assigned in this constructor; it stays null unless the level
        /// entry names SpawnTroopComponent.
        /// </summary>
        public readonly SpawnTroopComponent SpawnTroopComponent;

        public BackTowerRules BackTowerRules;

        public abstract CombatantData GetCombatantData();

        /// <summary>
        /// Every data[level] lookup uses the same level, so all components come from one level
        /// entry; a type that the chains below do not list leaves that slot null without error.
        /// </summary>
        public SimCombatant(ZeusSimulation simulation, CombatantData data, int level)
        {
            this.SyncCombat = new SyncCombat(this);

            this.level = level;

            this.Collision = new CollisionComponent(this, data);

            // Death actions form an if/else chain: exactly one of the three types is built, or
            // none.
            if (data[level].DeathAction == typeof(FixedDeathDamage))
            {
                this.DeathAction = new FixedDeathDamage(data[level].FixedDeathAction, this);
            }
            else if (data[level].DeathAction == typeof(AOEDeathDamage))
            {
                this.DeathAction = new AOEDeathDamage(this, data[level].AOEDeathDamage);
            }
            else if (data[level].DeathAction == typeof(DeathActionSpawnTroop))
            {
                this.DeathAction = new DeathActionSpawnTroop(simulation, this, data[level].DeathActionSpawnTroop);
            }

            // Hitpoints may stay null; both ToString and Tick check for that.
            if (data[level].Hitpoints == typeof(Hitpoints))
            {
                this.Hitpoints = new Hitpoints(this, data[level].HitpointsData);
            }
            else if (data[level].Hitpoints == typeof(HitpointsDecaying))
            {
                this.Hitpoints = new HitpointsDecaying(this, data[level].HitpointsDecayingData);
            }

            if (data[level].Targeting == typeof(Targeting))
            {
                // Targeting also gets the base data.Radius, which is not taken per level.
                this.Targeting = new Targeting(this, data.Radius, data[level].TargetingData);
            }

            if (data[level].Movement == typeof(NavMapMovement))
            {
                this.Movement = new NavMapMovement(this, data[level].NavMapMovementData);
            }

            if (data[level].Counter == typeof(DeathCounter))
            {
                this.Counter = new DeathCounter(this, data[level].DeathCounterData);
            }

            if (data[level].CreateCardCurrency == typeof(CreateCardCurrency))
            {
                this.CreateCardCurrency = new CreateCardCurrency(this, data[level].CreateCardCurrencyData);
            }

            if (data[level].Aura == typeof(FreezeAura))
            {
                this.FreezeAura = new FreezeAura(this, data[level].FreezeAuraData);
            }

            if (data[level].Bonus == typeof(ChargeBonus))
            {
                this.Bonus = new ChargeBonus(this, data[level].ChargeBonusData);
            }

            if (data[level].SpawnTroopComponent == typeof(SpawnTroopComponent))
            {
                this.SpawnTroopComponent = new SpawnTroopComponent(this, data[level].SpawnTroopComponentData);
            }

            // Combat is chosen in InitCombat, after the other components exist.
            InitCombat(data,  level);
        }

        // This is a hack to give the troop an initial step of movement because they are being spawned
        // by the troop coming out of the base. This allows them to move towards their target before they
        // check if they are colliding with the base and move them out again.
        public virtual bool IsStillBeingSpawned
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Mass of a unit, usually 1
        /// </summary>
        public float Mass
        {
            get
            {
                // Example: a collision mass of 1 reads as 2 while IsStillBeingSpawned is true and
                // as 1 afterwards; in this base class that property is always false, so the factor
                // is 1.
                return this.Collision.Mass * (IsStillBeingSpawned ? 2 : 1);
            }
        }

        public System.Action DeferredAction { get; set; }

        private bool isTargetable = true;
        /// <summary>
        /// The state argument is unused here; the result is only the flag set by SetTargetable,
        /// which is true by default. SimTower overrides this to also ask its plot.
        /// </summary>
        public virtual bool IsTargetable(ZeusGameState state)
        {
            return this.isTargetable;
        }

        /// <summary>
        /// Picks at most one combat component from five types; any other type leaves Combat null,
        /// and Tick then skips combat.
        /// </summary>
        private void InitCombat(CombatantData data, int level)
        {
            if (data[level].Combat == typeof(CombatLaunchMissile))
            {
                this.Combat = new CombatLaunchMissile(data[level].CombatMissileData, this);
            }
            else if (data[level].Combat == typeof(MeleeCombat))
            {
                this.Combat = new MeleeCombat(this, data[level].MeleeCombatData);
            }
            else if (data[level].Combat == typeof(MeleeAoeCombat))
            {
                this.Combat = new MeleeAoeCombat(this, data[level].MeleeAoeCombatData);
            }
            else if (data[level].Combat == typeof(CombatChargeBeam))
            {
                this.Combat = new CombatChargeBeam(this, data[level].CombatChargeBeamData);
            }
            else if (data[level].Combat == typeof(CombatDrainBeam))
            {
                this.Combat = new CombatDrainBeam(this, data[level].CombatDrainBeamData);
            }
        }

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ZeusSimulation));

        public override string ToString()
        {
            // Health prints as "none" when no Hitpoints component was built; the cast to object
            // lets both branches of the conditional share one type.
            return string.Format("{{id: {0}; position: {1}; playerId: {2}; currentHealth: {3}}}", this.id, this.position, this.faction, this.Hitpoints != null ? (object)this.Hitpoints.GetCurrentHealth() : "none");
        }

        /// <summary>
        /// Components run in a fixed order: counter, hitpoints, targeting, movement, combat, aura,
        /// currency, bonus, troop spawning, then sync. Targeting runs before Movement and Combat,
        /// so both act after any target change made in this tick, and reordering these calls
        /// changes the outcome of a tick. Null slots are skipped.
        /// </summary>
        public virtual void Tick(ZeusGameState state, ICombatEventListener listener)
        {
            if (this.Counter != null)
            {
                this.Counter.Tick(state, listener);
            }

            if (this.Hitpoints != null)
            {
                this.Hitpoints.Tick(state, listener);
            }

            if (this.Targeting != null)
            {
                this.Targeting.Tick(state, listener);
            }

            if(this.Movement != null)
            {
                this.Movement.Tick(state, listener);
            }

            if (this.Combat != null)
            {
                this.Combat.Tick(state, listener);
            }

            if (this.FreezeAura != null)
            {
                this.FreezeAura.Tick(state, listener);
            }

            if (this.CreateCardCurrency != null)
            {
                this.CreateCardCurrency.Tick(state, listener);
            }

            if (this.Bonus != null)
            {
                this.Bonus.Tick(state, listener);
            }

            if (this.SpawnTroopComponent != null)
            {
                this.SpawnTroopComponent.Tick(state, listener);
            }

            if (this.SyncCombat != null)
            {
                this.SyncCombat.Tick(state, listener);
            }
        }

        public void SetTargetable(bool targetable)
        {
            this.isTargetable = targetable;
        }

        /// <summary>
        /// External pushes and the speed reset are forwarded to Movement and are silently ignored
        /// when the level entry named no movement type.
        /// </summary>
        public void MoveFromExternalSource(GridVector displacement)
        {
            if (this.Movement != null)
            {
                this.Movement.MoveFromExternalSource(displacement);
            }
        }

        public void ResolveFullSpeedAfterImmovableCollision()
        {
            if (this.Movement != null)
            {
                this.Movement.ResolveFullSpeedAfterImmovableCollision();
            }
        }

        public GridVector GetSimPosition()
        {
            return this.position;
        }

        /// <summary>
        /// Entities without movement report GridVector.zero as their direction.
        /// </summary>
        public GridVector GetMovementDirection()
        {
            if (Movement != null)
            {
                return Movement.GetMovementDirection();
            }
            else
            {
                return GridVector.zero;
            }
        }

        /// <summary>
        /// Only a combatant with BackTowerRules can be an inactive back tower; all others return
        /// false.
        /// </summary>
        public bool IsInactiveBackTower()
        {
            if (BackTowerRules == null)
            {
                return false;
            }
            else
            {
                return !BackTowerRules.IsActive();
            }
        }
    }
}
