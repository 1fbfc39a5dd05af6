/*
 * A Unity view for one tower that draws it either as a 3D turret model or as directional 2D sprite
 * animations. Init stores the tower data and level, and it must run before UpdateHealth or
 * RegisterSpawnTroop, because both read data[level]. AttachView or AttachView3D then parents the
 * art instance under attachmentLocator and caches its components. StartAttackAnimation looks up
 * the target in State, picks a firing point and passes it to FireProjectile. FireProjectile either
 * tweens the turret's yaw and pitch or plays an angle-named sprite animation. FixedUpdate keeps
 * depth, facing and idle motion up to date and drives Tower.Update, so Tower must be assigned
 * before play.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Dravetor.Animation2D;
using Dravetor.Patterns;
using UnityEngine;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Views;

namespace Zeus
{
    /// <summary>
    /// The lifecycle callbacks of this component run in edit mode as well as in play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class SimTowerView : DestructableTowerView
    {
        /// <summary>
        /// After a shot, the turret waits this many seconds before its first idle sweep. Later idle
        /// waits fall anywhere from 3 to 6 seconds.
        /// </summary>
        private const float TURRET_IDLE_TIME = 3.0f;
        private const float TURRET_IDLE_RANDOM_TIME = 3.0f;
        /// <summary>
        /// When aiming at a target, yaw snaps round quickly while pitch eases in more slowly.
        /// </summary>
        private const float YAW_TIME_TO_MOVE_INTO_POSITION = 0.1f;
        private const float PITCH_TIME_TO_MOVE_INTO_POSITION = 0.3f;

        /// <summary>
        /// Only FixedUpdate branches on this value. Firing chooses its path by whether a
        /// CogTurretView was attached.
        /// </summary>
        public enum TowerArtStyle
        {
            Model3D,
            CastleCreeps2D
        }

        [SerializeField]
        private TowerArtStyle towerArtStyle;

        [Header("Castle Creeps Style Only")]
        [SerializeField]
        private Animator animationController;

        [SerializeField]
        private SpriteAnimator spriteAnimator;

        [SerializeField]
        private SpriteRenderer spriteRenderer;

        /// <summary>
        /// Die deactivates these objects, so every element must be non-null.
        /// </summary>
        [SerializeField]
        private List<GameObject> additionalViews;

        [Header("Model 3D Style Only")]
        public Transform towerRoot;

        public Transform healthBarLocator;
        public Transform attachmentLocator;
        public Transform ammoBarLocator;

        /// <summary>
        /// OnDisable hands this object back to the pool manager.
        /// </summary>
        private GameObject attachedView;

        public int TowerId { get; set; }

        public Faction Faction { get; set; }

        public bool IsOwnedByPlayer { get; set; }

        public SimTowerLite Tower { get; set; }

        public ClientState State { get; set; }

        private Zeus.Simulation.TowerData data;
        private int level;

        private CircleCollider2D circleCollider;
        private CogTurretView cogTurretView;
        private Animator cogTurretAnimator;
        private Tween turretYawTween;
        private Tween turretPitchTween;

        private BoneLocatorView firingBoneLocator;
        public BoneLocatorView FiringBoneLocator { get { return firingBoneLocator; } }

        public Vector3 TroopSpawnRoot { get { return transform.position; } }

        private Renderer[] towerRenderers;

        [Tooltip("The number of seconds between each spawn of a troop, per batch.")]
        public float troopSpawnDelayInterval = 0.2f;
        /// <summary>
        /// Counts troops across RegisterSpawnTroop calls and wraps to zero once a full batch has
        /// been registered.
        /// </summary>
        private int troopsSpawnedThisBatch = 0;
        private float timeUntilIdle = TURRET_IDLE_TIME;
        /// <summary>
        /// This is the lower bound of the idle yaw range. Player towers sweep from 45 to 135
        /// degrees and other towers from 225 to 315 degrees.
        /// </summary>
        private float startYawOffset = 45f;

        /// <summary>
        /// Holds the flash tweens from the most recent Hit, so the next hit can kill them before
        /// starting its own.
        /// </summary>
        private List<Tween> activeTweens = new List<Tween>();
        public float spawnTriggerOffsetSeconds = 0.4f;
        /// <summary>
        /// Each value is a sprite angle in steps of about 11.25 degrees from 0 to 180. Each one is
        /// appended to an animation id to form a clip name.
        /// </summary>
        private readonly int[] castleCreepsTowerAngles = new int[] { 0, 11, 22, 33, 45, 56, 67, 78, 90, 101, 112, 123, 135, 146, 157, 168, 180 };

        /// <summary>
        /// Pitch falls linearly with distance. A target at distance 0 gets 60 degrees, one at 2.5
        /// gets 30, and one at 5 or beyond gets 0.
        /// </summary>
        private float maxDistance = 5.0f;
        private float maxAngle = 60.0f;

        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SimTowerView));

        /// <summary>
        /// Its arguments are the current health followed by the total hitpoints for this level.
        /// </summary>
        public event Action<int, int> onHealthChanged;

        public event Action onViewDestroyed;

        private void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawSphere(transform.position + projectileOffset, 0.1f);
        }

        /// <summary>
        /// Returns the pooled art objects and then raises onViewDestroyed. This also runs when
        /// RemoveFromPlay destroys the object.
        /// </summary>
        void OnDisable()
        {
            if (attachedView != null && UnitySingleton<LazyAssetPoolManager>.Instance != null)
            {
                UnitySingleton<LazyAssetPoolManager>.Instance.Destroy(attachedView);
                attachedView = null;
            }

            if (cogTurretView != null && UnitySingleton<LazyAssetPoolManager>.Instance != null)
            {
                UnitySingleton<LazyAssetPoolManager>.Instance.Destroy(cogTurretView.gameObject);
                cogTurretView = null;
            }

            if (onViewDestroyed != null)
            {
                onViewDestroyed();
            }
        }

        /// <summary>
        /// Re-enables the collider, so a view that Die switched off can be hit again after a new
        /// Init.
        /// </summary>
        public void Init(Zeus.Simulation.TowerData data, int level, Vector3 enemyWallPosition)
        {
            this.data = data;
            this.level = level;
            enemyWallPosition.z = transform.position.z;
            enemyWallPosition.y = transform.position.y;

            if (circleCollider == null)
            {
                circleCollider = GetComponent<CircleCollider2D>();
            }
            if (circleCollider != null && !circleCollider.isActiveAndEnabled)
            {
                circleCollider.enabled = true;
            }
        }

        /// <summary>
        /// Replaces the serialized sprite components with the ones on the instance. Because
        /// worldPositionStays is false, the instance keeps its local transform relative to the
        /// locator.
        /// </summary>
        public void AttachView(Transform instance)
        {
            spriteAnimator = instance.GetComponent<SpriteAnimator>();
            spriteRenderer = instance.GetComponent<SpriteRenderer>();
            instance.SetParent(attachmentLocator, false);

            attachedView = instance.gameObject;
        }

        /// <summary>
        /// The instance root must carry a CogTurretView, otherwise setting Yaw throws. Player
        /// towers start at yaw 90 and other towers start at yaw 270.
        /// </summary>
        public void AttachView3D(Transform instance, bool isOwnedByPlayer)
        {
            IsOwnedByPlayer = isOwnedByPlayer;
            cogTurretView = instance.GetComponent<CogTurretView>();
            cogTurretAnimator = instance.GetComponentInChildren<Animator>();
            firingBoneLocator = instance.GetComponentInChildren<BoneLocatorView>();
            towerRenderers = instance.GetComponentsInChildren<Renderer>();
            this.cogTurretView.Yaw = isOwnedByPlayer ? 90 : 270;
            startYawOffset = isOwnedByPlayer ? 45 : 225;

            instance.SetParent(attachmentLocator, false);
        }

        public override void Hit()
        {
            // Kills earlier flash tweens so that overlapping hits restart the flash instead of
            // fighting over the colour.
            base.Hit();

            for (int i = 0; i < activeTweens.Count; i++)
            {
                if (activeTweens[i] != null)
                {
                    activeTweens[i].Kill();
                }
            }

            activeTweens.Clear();

            // Set up tweens for flash effect
            if (towerRenderers != null)
            {
                for (int i = 0; i < towerRenderers.Length; ++i)
                {
                    Renderer renderer = towerRenderers[i];

                    // The tint depends on the team, and the current alpha is kept.
                    if (IsOwnedByPlayer)
                    {
                        renderer.material.color = new Color(SimEmitterView.BLUE_HIT_FLASH.r, SimEmitterView.BLUE_HIT_FLASH.g, SimEmitterView.BLUE_HIT_FLASH.b, renderer.material.color.a);
                    }
                    else
                    {
                        renderer.material.color = new Color(SimEmitterView.RED_HIT_FLASH.r, SimEmitterView.RED_HIT_FLASH.g, SimEmitterView.RED_HIT_FLASH.b, renderer.material.color.a);
                    }

                    // Each tween captures its own loop-local renderer. After a 0.1 second delay it
                    // fades that renderer's colour to black over 0.2 seconds.
                    var tween = DOTween.To(() => renderer.material.color, x => renderer.material.color = x, Color.black, 0.2f)
                    .SetDelay(0.1f);

                    activeTweens.Add(tween);
                }
            }
        }

        public Vector3 FireProjectile(Vector3 firingPosition, Vector3 target, bool setPitchBasedOnDistance)
        {
            return OnFireProjectile(firingPosition, target, setPitchBasedOnDistance);
        }

        /// <summary>
        /// This virtual hook returns firingPosition unchanged, whichever aiming path runs.
        /// </summary>
        protected virtual Vector3 OnFireProjectile(Vector3 firingPosition, Vector3 target, bool setPitchBasedOnDistance)
        {
            if (cogTurretView != null)
            {
                AimAtTarget3D(firingPosition, target, setPitchBasedOnDistance);
            }
            else
            {
                CastleCreepsAimAtTarget("Attack", target);
            }

            return firingPosition;
        }

        /// <summary>
        /// Yaw comes from Atan2(dx, dy), measured from +y toward +x and wrapped into 0 to 360. A
        /// target to the right gives 90, one below gives 180, and one to the left gives -90, which
        /// becomes 270.
        /// </summary>
        private void AimAtTarget3D(Vector3 firingPosition, Vector3 lookAtTarget, bool setPitchBasedOnDistance)
        {
            Vector3 turretPosition = transform.position;
            firingPosition.z = 0f;
            turretPosition.z = 0f;
            lookAtTarget.z = 0f;

            var newYaw = Mathf.Atan2(lookAtTarget.x - turretPosition.x, lookAtTarget.y - turretPosition.y) * Mathf.Rad2Deg;
            if (newYaw < 0f)
            {
                newYaw += 360f;
            }

            var distance = (lookAtTarget - turretPosition).magnitude;
            var newPitch = setPitchBasedOnDistance ? maxAngle * (1f - Mathf.Clamp01(distance / maxDistance)) : 0f;

            // Killing the running tweens stops an older tween from writing Yaw or Pitch at the
            // same time as the new one.
            if (turretYawTween != null)
            {
                turretYawTween.Kill();
            }
            if (turretPitchTween != null)
            {
                turretPitchTween.Kill();
            }

            // Resetting the timer makes the idle sweep wait for the full idle time after each
            // shot.
            timeUntilIdle = TURRET_IDLE_TIME;

            turretYawTween = DOTween.To(() => cogTurretView.Yaw, x => cogTurretView.Yaw = x, newYaw, YAW_TIME_TO_MOVE_INTO_POSITION);
            turretPitchTween = DOTween.To(() => cogTurretView.Pitch, x => cogTurretView.Pitch = x, newPitch, PITCH_TIME_TO_MOVE_INTO_POSITION);

            if (cogTurretAnimator != null)
            {
                cogTurretAnimator.Play("Fire");
            }
        }

        /// <summary>
        /// Copies y into z on every step, so a tower's depth follows its vertical position.
        /// </summary>
        private void FixedUpdate()
        {
            var p = transform.position;
            p.z = p.y;
            transform.position = p;

            if (towerArtStyle == TowerArtStyle.CastleCreeps2D)
            {
                var cameraTransform = Camera.main;
                if (spriteRenderer != null)
                {
                    // Points the sprite along the camera's forward and up axes, so the sprite
                    // always faces the same way the camera does.
                    spriteRenderer.transform.LookAt(
                        spriteRenderer.transform.position + cameraTransform.transform.rotation * Vector3.forward,
                        cameraTransform.transform.rotation * Vector3.up
                    );
                }
                else
                {
                    Debug.LogError("Failed to update sprite renderer on tower because it was null for " + this.name);
                }
            }
            else if (towerArtStyle == TowerArtStyle.Model3D)
            {
                if (cogTurretView != null)
                {
                    UpdateTurretIdleBehaviour();
                }
            }

            if (Tower != null)
            {
                Tower.Update();
            }
            else
            {
                Debug.LogError("Failed to Update Tower attached to view, cause it was null for " + this.name);
            }
        }

        /// <summary>
        /// When the timer runs out, it picks a new wait, a random yaw within 90 degrees above
        /// startYawOffset, and a pitch of 0. Both tweens last 1.5 seconds.
        /// </summary>
        private void UpdateTurretIdleBehaviour()
        {
            timeUntilIdle -= Time.deltaTime;
            if (timeUntilIdle < 0)
            {
                timeUntilIdle = TURRET_IDLE_TIME + UnityEngine.Random.value * TURRET_IDLE_RANDOM_TIME;
                var randomTargetYaw = startYawOffset + UnityEngine.Random.value * 90f;

                turretYawTween = DOTween.To(() => cogTurretView.Yaw, x => cogTurretView.Yaw = x, randomTargetYaw, 1.5f);
                turretPitchTween = DOTween.To(() => cogTurretView.Pitch, x => cogTurretView.Pitch = x, 0f, 1.5f);
            }
        }

        /// <summary>
        /// A negative angle means the target is to the left. The sprite is flipped and the angle
        /// mirrored, then 180 minus the angle is taken. A target to the right becomes "Attack90". A
        /// target up-left at -45 is flipped to 45, which becomes 135 and plays "Attack135".
        /// spriteRenderer must be non-null here.
        /// </summary>
        private void CastleCreepsAimAtTarget(string animationId, Vector3 lookAtTarget)
        {
            var towerPos = transform.position;
            var target = lookAtTarget;
            var angle = Mathf.Atan2(target.x - towerPos.x, target.y - towerPos.y) * Mathf.Rad2Deg;
            var needsFlip = angle < 0;
            spriteRenderer.flipX = needsFlip;
            if (angle < 0)
            {
                angle *= -1;
            }

            var animationAngle = FindNearestAngle(180 - (int)angle);
            // The SpriteAnimator is tried first, and the Animator is used only when no
            // SpriteAnimator is present.
            if (spriteAnimator != null)
            {
                spriteAnimator.Play(animationId + animationAngle.ToString());
            }
            else if (animationController != null)
            {
                animationController.Play(animationId + animationAngle.ToString());
            }
        }

        /// <summary>
        /// Returns the first table entry that is at least the input, so the input is rounded up
        /// rather than to the nearest entry. For example, 46 gives 56 and 100 gives 101. Inputs
        /// above 180 fall through to 0.
        /// </summary>
        private int FindNearestAngle(int actualAngle)
        {
            for (int i = 0; i < castleCreepsTowerAngles.Length; i++)
            {
                if (actualAngle <= castleCreepsTowerAngles[i])
                {
                    return castleCreepsTowerAngles[i];
                }
            }

            return 0;
        }

        public void RemoveFromPlay()
        {
            // Destroying the object triggers OnDisable, which releases the pooled views and fires
            // onViewDestroyed.
            Destroy(gameObject);
        }

        /// <summary>
        /// Validates the health and returns the health percent left, as a 0.0 to 1.0 float so the UI can color the progress bar
        /// </summary>
        /// <param name="health">Health.</param>
        public float UpdateHealth(int health)
        {
            // Total hitpoints come from HitpointsData first and from HitpointsDecayingData
            // otherwise. If neither exists, the method returns 0 and raises no event. For example,
            // health 30 of 120 gives 0.25. The result is not clamped, so health above the total
            // gives a value over 1.
            int totalHealth = 0;
            if (data[level].HitpointsData != null)
            {
                totalHealth = data[level].HitpointsData.Hitpoints;
            }
            else if (data[level].HitpointsDecayingData != null)
            {
                totalHealth = data[level].HitpointsDecayingData.Hitpoints;
            }
            else
            {
                return 0f;
            }

            if (onHealthChanged != null)
            {
                onHealthChanged(health, totalHealth);
            }

            // When the total is zero the method returns 0 instead of dividing.
            return totalHealth == 0 ? 0f : (float)health / (float)totalHealth;
        }

        /// <summary>
        /// Hides the art instead of destroying it, so OnDisable can still return it to the pool
        /// later. Disabling the collider stops further collisions.
        /// </summary>
        public void Die()
        {
            if (attachedView != null)
            {
                attachedView.SetActive(false);
            }

            if (cogTurretView != null)
            {
                cogTurretView.gameObject.SetActive(false);
            }

            if (additionalViews != null)
            {
                for (int i = 0; i < additionalViews.Count; i++)
                {
                    additionalViews[i].SetActive(false);
                }
            }

            if (circleCollider != null)
            {
                circleCollider.enabled = false;
            }
        }

        public void PlaySpawnTroop()
        {
            if (cogTurretAnimator != null)
            {
                cogTurretAnimator.Play("SpawnTroops");
            }
        }

        /// <summary>
        /// Intro delays stagger each troop's appearance, and the outro delay covers the troops
        /// still to come. With TroopCount 3, an interval of 0.2 and an offset of 0.4, the
        /// intro/outro delays are 0.4/0.4, then 0.6/0.2, then 0.8/0. Calls must come in full
        /// batches of TroopCount, or the counter carries over into the next batch.
        /// </summary>
        public void RegisterSpawnTroop(SimTroopView troopView)
        {
            var spawnTroopsData = data[level].SpawnTroopComponentData;
            var totalTroopsInBatch = spawnTroopsData.TroopCount;
            troopView.SpawnDelayTimeIntro = (troopSpawnDelayInterval * troopsSpawnedThisBatch) + spawnTriggerOffsetSeconds;
            troopsSpawnedThisBatch++;
            troopView.SpawnDelayTimeOutro = (totalTroopsInBatch - troopsSpawnedThisBatch) * troopSpawnDelayInterval;

            if (troopsSpawnedThisBatch == totalTroopsInBatch)
            {
                troopsSpawnedThisBatch = 0;
            }
        }

        public void StartAttackAnimation(int targetID)
        {
            // If the target id is unknown, the method logs an error and fires nothing.
            var combatant = State.GetCombatant(targetID);
            if (combatant == null)
            {
                logger.ErrorFormat(
                    "Error on StartAttackAnimation for tower {0}. Target ({1}) not found",
                    TowerId,
                    targetID
                );
                return;
            }

            var targetPosition = combatant.GetWorldPosition();
            Vector3 firingPosition;
            if (FiringBoneLocator != null)
            {
                // Firing from a bone locator position - can be from head, or firing position on model
                firingPosition = FiringBoneLocator.transform.position;
            }
            else if (Tower == null)
            {
                // Firing from center of tower with offset
                firingPosition = transform.position + ProjectileOffset;
            }
            else
            {
                // Firing from closest corner of tower with offset
                Vector3 towerPosition = Tower.GetWorldPosition();
                // The direction is taken from the simulation tower's position. The shot starts at
                // the view position plus ProjectileOffset and is then pushed
                // ProjectileOffsetDistance toward the target.
                Vector3 toTarget = (targetPosition - towerPosition).normalized;
                firingPosition = transform.position + ProjectileOffset + (toTarget * ProjectileOffsetDistance);
            }

            FireProjectile(firingPosition, targetPosition, true);
        }

        /// <summary>
        /// Unlike StartAttackAnimation, this applies no projectile offset when no bone locator
        /// exists.
        /// </summary>
        public Vector3 GetMissileLaunchPosition()
        {
            if (FiringBoneLocator != null)
            {
                return FiringBoneLocator.transform.position;
            }

            return transform.position;
        }
    }
}
