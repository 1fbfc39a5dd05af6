/*
 * Plays one emitter's sound and particle feedback for spawn, attack, death and two kinds of boost,
 * each started by a public call from outside and each skipped when its prefab or sound event name
 * is empty. An attack has two parts. The target part is spawned unparented at a launch point
 * pushed out from this transform toward the target. The local part is parented here, starts after
 * AttackDelay, and is offset toward the target by the unit radius. Boost effects are built once on
 * first show, kept as children, and only played or stopped afterwards. The missile helpers supply
 * the launch point and a live getter for the hit position.
 */
using UnityEngine;
using Zeus.Particles;
using Zeus.Simulation;
using Zeus.Gameplay;
using Fabric;

namespace Zeus
{
    /// <summary>
    /// Description:
    /// Standard CnC View for an emitter.
    /// 
    /// Notes:
    /// Attack Effects: Local Effects, Target Effects
    ///  Local: This is the effect that is played from the combatant toward the target. So, we use the combatant's position
    ///   and the target position to determine a direction. We then play the particle system in that direction, a certain distance (For example, if we we're a fire effect.
    ///   we'd want the effect to start near the combatant and not overlay him). This is optional.
    ///  Target: This is the effect that plays on the target, usually as a flash, or some indicator that something was hit.
    ///   This is very situationally dependant, certain emitters might have seperate effects for direct attacks versus attacking towers, etc..
    ///   
    /// Obstacle Effects: Move Effect, Boost Effect
    ///  Move: this an optional effect that is played while the the emitter is moving.
    ///  Boost: this is an optional effect that is played when the emitter is affects by a boost of some sort.
    /// </summary>
    public class SimEmitterView : MonoBehaviour
    {
        protected static Color BLUE_HIT_FLASH = new Color(0.36078432f, 0.38039216f, 0.7372549f, 1f);
        protected static Color RED_HIT_FLASH = new Color(0.62352943f, 0.25882354f, 0.25882354f, 1f);

        [Space(10f)]
        [Header("Sound Effects")]
        [SerializeField]
        private string onSpawnSoundEvent;
        [SerializeField]
        private string onAttackUnitSoundEvent;
        [SerializeField]
        private string onAttackTowerSoundEvent;
        [SerializeField]
        private string onDamageTakenSoundEvent;
        [SerializeField]
        private string onDeathSoundEvent;

        [Space(10f)]
        [Header("Particle Effects - VFX")]
        [SerializeField]
        protected GameObject spawnEffectPrefab;
        [SerializeField]
        protected float spawnEffectScale = 1;

        [SerializeField]
        protected GameObject localAttackEffectPrefab;
        [SerializeField]
        protected float localAttackScale = 1;

        [SerializeField]
        protected GameObject attackUnitEffectPrefab;
        [SerializeField]
        protected float attackUnitScale = 1;

        [SerializeField]
        protected GameObject attackTowerEffectPrefab;
        [SerializeField]
        protected float attackTowerScale = 1;

        [SerializeField]
        protected float attackDelay = 0.6f;

        [SerializeField]
        protected GameObject deathEffectPrefab;
        [SerializeField]
        protected Transform deathEffectLocator;
        [SerializeField]
        protected float deathEffectScale = 1;

        [SerializeField]
        protected GameObject moveEffectPrefab;
        /// <summary>
        /// These read-only properties let other code read inspector values without being able to
        /// change them.
        /// </summary>
        public GameObject MoveEffectPrefab => moveEffectPrefab;

        [SerializeField]
        protected float moveEffectScale = 1;
        public float MoveEffectScale => moveEffectScale;

        [SerializeField]
        protected GameObject speedBoostEffectPrefab;
        [SerializeField]
        protected float speedBoostEffectScale = 1;

        [SerializeField]
        protected GameObject damageBoostEffectPrefab;
        [SerializeField]
        protected float damageBoostEffectScale = 1;

        [Space(10f)]
        [Header("Hit Regions")]
        [SerializeField]
        protected Transform hitPosition;
        /// <summary>
        /// Falls back to this object's own transform when no hit region is assigned, so callers get
        /// a transform either way.
        /// </summary>
        public Transform HitPosition => hitPosition != null ? hitPosition : transform;

        /// <summary>
        /// The Show and Disable boost methods set and clear these even when no effect prefab
        /// exists, so they track boost state rather than whether anything is visible.
        /// </summary>
        protected bool isDamageBoosted = false;
        protected bool isSpeedBoosted = false;

        [SerializeField]
        protected float projectileOffsetDistance = 0f;
        public Vector3 ProjectileOffset => projectileOffset;

        public float ProjectileOffsetDistance => projectileOffsetDistance;

        [SerializeField]
        protected Vector3 projectileOffset = Vector3.zero;

        public float AttackDelay => attackDelay;

        public GameObject LocalAttackEffect => localAttackEffectPrefab;

        public float LocalAttackScale => localAttackScale;

        /// <summary>
        /// Boost instances are created on first show and reused by later shows; nothing here
        /// destroys them.
        /// </summary>
        private GameObject speedBoostEffect;
        private GameObject damageBoostEffect;


        #region Emitter Effects
        public void ShowSpeedBoostEffect()
        {
            isSpeedBoosted = true;
            // The flag is set before this check, so a missing prefab still records the boost.
            if (speedBoostEffectPrefab == null)
            {
                return;
            }

            // The instance is created only once, so repeated shows do not stack copies. Its
            // position is set after parenting, so it sits at the emitter's pivot at the configured
            // scale.
            if (speedBoostEffect == null)
            {
                speedBoostEffect = Instantiate(speedBoostEffectPrefab);
                speedBoostEffect.transform.SetParent(transform);
                speedBoostEffect.transform.position = transform.position;
                speedBoostEffect.transform.localScale = Vector3.one * speedBoostEffectScale;
            }

            // GetComponentsInChildren includes the root object itself, so every particle system in
            // the effect's hierarchy is restarted.
            ParticleSystem[] particles = speedBoostEffect.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particles.Length; ++i)
            {
                particles[i].Play();
            }
        }

        public void DisableSpeedBoostEffect()
        {
            isSpeedBoosted = false;
            // There is nothing to stop if no instance was ever built. The instance is kept so that
            // a later show can replay it.
            if (speedBoostEffect != null)
            {
                ParticleSystem[] particles = speedBoostEffect.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < particles.Length; ++i)
                {
                    particles[i].Stop();
                }
            }
        }

        public void ShowDamageBoostEffect()
        {
            isDamageBoosted = true;
            if (damageBoostEffectPrefab == null)
            {
                return;
            }

            if (damageBoostEffect == null)
            {
                damageBoostEffect = Instantiate(damageBoostEffectPrefab);
                damageBoostEffect.transform.SetParent(transform);
                damageBoostEffect.transform.position = transform.position;
                damageBoostEffect.transform.localScale = Vector3.one * damageBoostEffectScale;
            }

            ParticleSystem[] particles = damageBoostEffect.GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particles.Length; ++i)
            {
                particles[i].Play();
            }
        }

        public void DisableDamageBoostEffect()
        {
            isDamageBoosted = false;
            // Unity's implicit bool conversion acts as the same null check that the speed boost
            // variant uses.
            if(damageBoostEffect)
            {
                ParticleSystem[] particles = damageBoostEffect.GetComponentsInChildren<ParticleSystem>();
                for (int i = 0; i < particles.Length; ++i)
                {
                    particles[i].Stop();
                }
            }
        }
        #endregion //Emitter Effects


        #region Attack Effects
        /// <summary>
        /// Plays the Attack Effect, Local and Target.
        /// </summary>
        /// <param name="unitRadius">Combatant radius in grid coordinates.</param>
        public void PlayAttackEffect( bool targetIsTower, bool loadedUserPos, Vector3 combatantPos, Vector3 targetPos, GridVector unitRadius )
        {
            // The target sound and effect fire at once; only the local effect waits for
            // AttackDelay.
            PlayTargetAttackEffect(targetIsTower, targetPos);
            PlayLocalAttackEffect(loadedUserPos, combatantPos, targetPos, unitRadius);
        }

        /// <summary>
        /// Plays the Target Attack Effect.
        /// </summary>
        private void PlayTargetAttackEffect(bool targetIsTower, Vector3 targetPos)
        {
            if ( targetIsTower )
            {
                if (!string.IsNullOrEmpty(onAttackTowerSoundEvent))
                {
                    EventManager.Instance.PostEvent(onAttackTowerSoundEvent);
                }
                if (attackTowerEffectPrefab != null)
                {
                    // The effect spawns at the launch point, which is this emitter's offset
                    // position pushed toward the target, not at targetPos itself.
                    ParticleManager.Instance.Instantiate(attackTowerEffectPrefab, null, GetMissileLaunchPosition(targetPos), Vector3.one * attackTowerScale);
                }

            }
            else
            {
                if (!string.IsNullOrEmpty(onAttackUnitSoundEvent))
                {
                    EventManager.Instance.PostEvent(onAttackUnitSoundEvent);
                }
                if (attackUnitEffectPrefab != null)
                {
                    ParticleManager.Instance.Instantiate(attackUnitEffectPrefab, null, GetMissileLaunchPosition(targetPos), Vector3.one * attackUnitScale);
                }
            }
        }

        /// <summary>
        /// Plays the Local Attack Effect.
        /// </summary>
        private void PlayLocalAttackEffect( bool loadedUserPos, Vector3 combatantPos, Vector3 targetPos, GridVector unitRadius )
        {
            // Skipped when no local effect is assigned or when the caller reports that the user
            // position was not loaded.
            if (LocalAttackEffect != null && loadedUserPos)
            {
                // Example: combatant (0,0,0) and target (3,4,0) give direction (0.6,0.8,0). If
                // GridToWorld(unitRadius) returns x 2 and y 1, the offset becomes (1.2,0.8,0), and
                // z keeps the direction's value. When the two positions coincide, normalized
                // yields zero and the offset is zero.
                Vector3 pos = (targetPos - combatantPos).normalized;  // get the direction to the target
                Vector3 worldToGrid = MapHelper.GridToWorld(unitRadius);
                pos.x *= worldToGrid.x;
                pos.y *= worldToGrid.y;

                // The effect spawns under this transform only after AttackDelay, with the scaled
                // direction as its offset, so it starts past the combatant's radius instead of
                // overlaying it.
                ParticleManager.Instance.InstantiateAfterDelay(AttackDelay, LocalAttackEffect, transform, pos, Vector3.one * LocalAttackScale);
            }
        }
        #endregion //Attack Effects


        #region Extra Effects
        public void PlayDeathEffect()
        {
            if (!string.IsNullOrEmpty(onDeathSoundEvent))
            {
                EventManager.Instance.PostEvent(onDeathSoundEvent);
            }
            if (deathEffectPrefab != null)
            {
                // Uses the locator's world position when one is set, otherwise this object's
                // position. In both cases the effect gets no parent, so it is not tied to this
                // object.
                if (deathEffectLocator == null)
                {
                    ParticleManager.Instance.Instantiate(deathEffectPrefab, null, transform.position, Vector3.one * deathEffectScale);
                }
                else
                {
                    ParticleManager.Instance.Instantiate(deathEffectPrefab, null, deathEffectLocator.position, Vector3.one * deathEffectScale);
                }
            }
        }

        public void PlaySpawnEffect()
        {
            if (spawnEffectPrefab != null)
            {
                ParticleManager.Instance.Instantiate(spawnEffectPrefab, null, transform.position, Vector3.one * spawnEffectScale);
            }
            if (!string.IsNullOrEmpty(onSpawnSoundEvent))
            {
                EventManager.Instance.PostEvent(onSpawnSoundEvent);
            }
        }
        #endregion //Extra Effects

        #region Missile settings
        public Vector3 GetMissileLaunchPosition(Vector3 targetPosition)
        {
            // The direction runs from the emitter's pivot, so ProjectileOffset does not change it.
            // Example: pivot (0,0,0), offset (0,1,0), distance 0.5 and target (10,0,0) give
            // direction (1,0,0) and a launch point of (0.5,1,0).
            Vector3 fireDirection = (targetPosition - transform.position).normalized;
            // Draws the same segment in the Scene view for one second.
            Debug.DrawRay(transform.position + ProjectileOffset, fireDirection * ProjectileOffsetDistance, Color.cyan, 1f);

            return transform.position + ProjectileOffset + fireDirection * ProjectileOffsetDistance;
        }

        public System.Func<Vector3> GetMissileHitPosition()
        {
            // Returns a closure instead of a fixed position, so each call reads HitPosition again
            // and follows a moving target. SimMissileView.Init takes a getter of this shape and
            // calls it on every movement step.
            return () => HitPosition.position;
        }
        #endregion Missile settings
    }
}
