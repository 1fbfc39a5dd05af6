/*
 * Drives the on-screen presentation of one simulated troop, following the troop's world position
 * every physics tick and turning its state into sprite or 3D animations. Init resets all per-use
 * state and binds the troop, then AttachView supplies a 2D sprite or UpdateView builds a 3D model.
 * FixedUpdate then runs the spawn arc, the animation pause, facing, move particles, position
 * smoothing and sort order, in that order. Gameplay code calls Move, Attack, Cast,
 * StartAttackAnimation, Hit and Die to pick what plays. Views go back to LazyAssetPoolManager on
 * death or removal, which is why ResetState and OnEnable clear every field for the next use.
 */
using System.Collections;
using DG.Tweening;
using log4net;
using Dravetor.Animation2D;
using Dravetor.Patterns;
using UnityEngine;
using Zeus.Gameplay;
using Zeus.Particles;
using Zeus.Simulation;
using Zeus.Views;

namespace Zeus
{
  public class SimTroopView : SimEmitterView
  {
    /// <summary>
    /// Selects the render path. Any value other than CastleCreeps2D goes down the 3D path in
    /// FixedUpdate, while the switches in Move, Attack, Cast and PlayCustomAnimation only act on
    /// the two CastleCreeps values.
    /// </summary>
    public enum ModelSet
    {
      Unused,
      CastleCreeps,
      CastleCreeps2D
    }

    /// <summary>
    /// Five facings that cover 0 to 180 degrees of the absolute look angle in 36 degree sectors;
    /// left-facing sprites reuse these and are mirrored through flipX in UpdateCC2DDirection.
    /// </summary>
    private enum Direction2D
    {
      Up,
      RightUp,
      Right,
      RightDown,
      Down
    }

    /// <summary>
    /// World distance the troop must move after an attack before the move animation resumes; Hit
    /// also reuses it as a 0.1 second delay before the flash fades.
    /// </summary>
    private const float ATTACK_TO_MOVEMENT_THRESHOLD = 0.1f;
    private static readonly ILog logger = LogManager.GetLogger(typeof(SimTroopView));
    public bool towerAltersPitchWithAim = true;

    /// <summary>
    /// Pitch in degrees put on container3D so 3D models tilt toward the camera.
    /// </summary>
    public const float CAMERA_ANGLE = -36.8f;

    // General
    [HideInInspector]
    public SimTroopLite troop { get; set; }

    [Header("General")]
    public Transform healthBarLocator;

    [Header("Animation")]
    public ModelSet set;

    [Header("CastleCreeps2D")]
    private SpriteAnimator spriteAnimator;
    private SpriteRenderer spriteRenderer;
    [SerializeField]
    private SpriteRenderer shadowSpriteRenderer;
    [SerializeField]
    private ParticleSystemGroup[] particleSystemGroups;

    public bool useFirefightAngle;
    /// <summary>
    /// Hysteresis in degrees that UpdateCC2D adds to or takes from sector boundaries next to the
    /// current facing, so small angle jitter does not flip between sprites.
    /// </summary>
    private static readonly float directionChangeThreshold = 5.0f;

    [Header("CastleCreeps3D")]
    public Transform container3D;
    public Transform flipGeometryWithAngle;
    [SerializeField]
    private string dieAnimationId = "Die";
    [SerializeField]
    private GameObject blue3DPrefab;
    [SerializeField]
    private GameObject red3DPrefab;
    /// <summary>
    /// Uniform local scale and local offset given to the 2D view passed to AttachView.
    /// </summary>
    public float scale = 1.0f;
    public Vector3 offset = Vector3.zero;

    [HideInInspector]
    public Transform CurrentMissileOffsetBone { get; private set; }

    [Header("Movement")]
    public float turnFactor = 30.0f;

    [Header("VFX")]
    [SerializeField]
    private GameObject vfxOnDeathPrefab;

    [Header("Spawning")]
    [SerializeField]
    private AnimationCurve spawnAnimationCurve;

    [SerializeField]
    private float spawnSpinFactor;

    [SerializeField]
    private string spawnAnimationName;

    [SerializeField]
    private float alphaOnSpawn = 1.0f;

    private bool isDying = false;

    private bool isMoving = false;

    /// <summary>
    /// Smoothed yaw in degrees for the 3D model, eased toward the target angle in UpdateCC3D.
    /// </summary>
    private float yRotation;

    private CombatantData data;

    private int level;

    private Direction2D previousDirection = Direction2D.Down;

    private float currentAlpha = 1.0f;

    // USED FOR ANIMATION FREEZING!
    public float PausedForSeconds { get; set; }

    public bool IsOwnedByPlayer { get; set; }

    /// <summary>
    /// World position the spawn arc starts from; it must be set before BeginSpawnAnimation, which
    /// moves the view there.
    /// </summary>
    public Vector3 SpawnSource { get; set; }
    public float SpawnDelayTimeIntro { get; set; }
    public float SpawnDelayTimeOutro { get; set; }

    /// <summary>
    /// Returns every field to its default so a view reused from the pool keeps nothing from its
    /// last troop. Init calls it first, so a field added to this class must also be cleared here or
    /// it will leak between uses.
    /// </summary>
    private void ResetState()
    {
      isDying = false;
      isMoving = false;
      previousDirection = Direction2D.Down;
      yRotation = 0.0f;
      data = null;
      level = 0;
      fadeOutAlpha = false;
      beingSpawnedByOtherCombatant = false;
      spawnTarget = Vector3.zero;
      spawnLerpValue = 0.0f;
      spawnTime = 0.0f;
      initialOffsetFromBase = 0.0f;
      initialOrientation = 0.0f;
      spawnDuration = 0.0f;
      attackRoutineRunning = false;
      moveEffectInstance = null;
      currentAlpha = 1;
      worldPositionOnAttack = Vector3.zero;
      spriteRenderers = null;
      alpha = 1.0f;
      attachedView = null;
      realTimeAttachView = null;
      isGameOver = false;
      hitTween = null;
      meshRenderer = null;
      animator = null;
      PausedForSeconds = 0.0f;
      IsOwnedByPlayer = false;
      SpawnSource = Vector3.zero; 
      SpawnDelayTimeIntro = 0;
      SpawnDelayTimeOutro = 0;
    }

    /// <summary>
    /// Per physics tick: spawn arc first, then, while alive, pause, 2D facing, move particles,
    /// following the troop and the model update. While dying with the fade flag set, it fades and
    /// finally returns the view to the pool. GameOver stops all of it.
    /// </summary>
    private void FixedUpdate()
    {
      if(isGameOver)
        return;
      
      UpdateSpawningAnimation();
      
      if (!isDying)
      {
        UpdateAnimationPause();

        // We only rotate the directional sprites on CC2D
        if (set == ModelSet.CastleCreeps2D)
        {
          UpdateCC2DDirection();
        }

        // Move particles stop while the troop is attacking.
        if (troop.IsAttacking)
        {
          if (moveEffectInstance != null)
          {
            ParticleSystem[] pss = moveEffectInstance.GetComponentsInChildren<ParticleSystem>();
            for(int i = 0; i < pss.Length; i++)
            {
              pss[i].Stop();
            }
          }
        }
        else
        {
          // After an attack ends, the move animation only resumes once the troop is at least 0.1
          // away from where the attack started. Until then the return skips the rest of this tick,
          // including following the troop.
          if (troop.DidAttackLastTick)
          {
            if((troop.GetWorldPosition() - worldPositionOnAttack).magnitude < ATTACK_TO_MOVEMENT_THRESHOLD)
              return;

            troop.DidAttackLastTick = false;
            Move();
          }
        }

        if (moveEffectInstance != null)
        {
          ParticleSystem[] pss = moveEffectInstance.GetComponentsInChildren<ParticleSystem>();
          for(int i = 0; i < pss.Length; i++)
          {
            if(!pss[i].isPlaying)
              pss[i].Play();
          }
        }

        Vector3 targetPosition = troop.GetWorldPosition();
        Vector3 posDiff = targetPosition - transform.position;
        // Depth is dropped so only x and y drive the snap or ease decision.
        posDiff.z = 0;

        // Large jumps over 3 units and tiny gaps under 0.01 snap straight to the troop; anything
        // between eases in. For example a gap of 1.0 with a 0.02 second step closes 0.06 this
        // tick, which is 6 percent of the gap.
        if(posDiff.magnitude > 3.0F || posDiff.magnitude < 0.01F)
        {
          transform.position = targetPosition;
        }
        else
        {
          posDiff.Scale(new Vector3(Time.deltaTime * 3.0f, Time.deltaTime * 3.0f, 0.0f));
          transform.position = transform.position + posDiff;
        }

        if (set == ModelSet.CastleCreeps2D)
        {
          UpdateSortOrder();
          UpdateCC2D();
        }
        else
        {
          UpdateCC3D();
        }
      }
      else if(isDying && fadeOutAlpha)
      {
        if(moveEffectInstance != null)
        {
          ParticleSystem[] pss = moveEffectInstance.GetComponentsInChildren<ParticleSystem>();
          for(int i = 0; i < pss.Length; i++)
          {
            pss[i].Stop();
          }
        }

        if (Alpha > 0)
        {
          Alpha -= Time.deltaTime;
        }
        else
        {
          // Alpha is restored to 1 before the object goes back to the pool so the next user starts
          // opaque.
          Alpha = 1.0f;

          UnitySingleton<LazyAssetPoolManager>.Instance.Destroy(gameObject);
          if (onDeathSequenceComplete != null)
          {
            onDeathSequenceComplete();
            onDeathSequenceComplete = null;
          }
        }
      }
    }

    /// <summary>
    /// Moves the view from SpawnSource to spawnTarget over spawnDuration, holding still for the
    /// intro and outro delays. Example: duration 2, intro 0.5, outro 0.5 gives lerp = (t - 0.5) /
    /// 1, so 0.5 at t = 1.0 and 1 from t = 1.5 until EndSpawnAnimation at t = 2. It needs
    /// spriteAnimator from AttachView.
    /// </summary>
    private void UpdateSpawningAnimation()
    {
      if (beingSpawnedByOtherCombatant)
      {
        spawnTime += Time.deltaTime;

        if (spawnTime >= spawnDuration)
        {
          EndSpawnAnimation();
        }
        else
        {
          // With no time left between the delays, the unit is shown straight at the target instead
          // of dividing by zero or a negative window.
          if (spawnDuration - SpawnDelayTimeIntro - SpawnDelayTimeOutro <= 0)
          {
            spawnLerpValue = 1;
            spriteAnimator.gameObject.SetActive(true);
          }
          else
          {
            float oldLerpValue = spawnLerpValue;
            spawnLerpValue = (spawnTime - SpawnDelayTimeIntro) / (spawnDuration - SpawnDelayTimeIntro - SpawnDelayTimeOutro);
            spawnLerpValue = Mathf.Clamp01(spawnLerpValue);

            // Spawn delay delay elapsed - show the unit and start spawning
            if (oldLerpValue <= 0 && spawnLerpValue > 0)
            {
              spriteAnimator.Play(spawnAnimationName);
              spriteAnimator.gameObject.SetActive(true);
            }
          }
        }
        
        Vector3 pos = Vector3.Lerp( SpawnSource, spawnTarget, spawnLerpValue);

        transform.position = pos;
        
        Transform spriteAnimatorTransform = spriteAnimator.gameObject.transform;

        if (spawnAnimationCurve != null)
        {
          Vector3 localPosition;
          localPosition = spriteAnimatorTransform.localPosition;
          // The curve value is a height added on top of the sprite's original local y, sampled by
          // arc progress rather than by time.
          localPosition.y = initialOffsetFromBase + spawnAnimationCurve.Evaluate(spawnLerpValue);
          spriteAnimatorTransform.localPosition = localPosition;  
        }
        
        // Spin speed is in degrees per second around the view's forward axis.
        spriteAnimatorTransform.Rotate(Vector3.forward, spawnSpinFactor* Time.deltaTime);
      }
    }
    
    /// <summary>
    /// Pins the arc at its end so the next tick's lerp leaves the view on the target, stops the arc
    /// and fires the spawn effect.
    /// </summary>
    private void EndSpawnAnimation()
    {
      spawnLerpValue = 1.0f;
      beingSpawnedByOtherCombatant = false;
      
      PlaySpawnEffect();
    }

    /// <summary>
    /// Sprites lower on screen get a sort order from MapHelper based on height; the shadow always
    /// uses the shared shadow layer.
    /// </summary>
    private void UpdateSortOrder()
    {
      float height = transform.position.y;
      int sortOrder = MapHelper.GetSortOrderForHeight(height);

      if (spriteRenderer != null)
      {
        spriteRenderer.sortingOrder = sortOrder;
      }

      if (shadowSpriteRenderer != null)
      {
        shadowSpriteRenderer.sortingOrder = MapHelper.SHADOW_LAYER_SORTING_ORDER;
      }
    }

    /// <summary>
    /// Once spawning is over and the troop is not frozen, this resets rotation, re-tilts the
    /// container and eases the yaw toward the target. Atan2 of x then y gives 0 for a target
    /// straight up and 90 for one directly to the right; with turnFactor 30 and a 0.02 second step,
    /// 60 percent of the remaining angle is covered each tick.
    /// </summary>
    private void UpdateCC3D()
    {
      if(!troop.IsStillBeingSpawned && troop.Frozen <= 0)
      {
        transform.localRotation = Quaternion.identity;
        container3D.localEulerAngles = new Vector3(CAMERA_ANGLE, 0.0f, 0.0f);
        
        Vector3 targetPosition = troop.GetTargetPosition();
        
        float lookAtAngle = Mathf.Atan2(targetPosition.x - transform.position.x, targetPosition.y - transform.position.y) * Mathf.Rad2Deg;
        yRotation = Mathf.Lerp(yRotation, lookAtAngle, turnFactor * Time.deltaTime);
        
        flipGeometryWithAngle.localEulerAngles = new Vector3(0.0f, yRotation, 0.0f);
      }

      meshRenderer.sortingOrder = MapHelper.GetSortOrderForHeight(transform.position.y);
      // Z is set equal to y so depth follows screen height for the 3D model.
      transform.position = new Vector3( transform.position.x, transform.position.y, transform.position.y);
    }
    
    /// <summary>
    /// Turns the view to face the camera as a billboard, then mirrors the sprite when the target
    /// lies to the left, since the facing sprites only cover the right half.
    /// </summary>
    private void UpdateCC2DDirection()
    {
      Transform camTransform = Camera.main.transform;
      transform.LookAt(transform.position + camTransform.rotation * Vector3.forward, camTransform.rotation * Vector3.up);
      
      bool isLookingLeft = transform.position.x > troop.GetTargetPosition().x;
      if (spriteRenderer != null)
      {
        spriteRenderer.flipX = isLookingLeft;
      }
    }

    /// <summary>
    /// Only while moving, this picks a facing from the look angle and replays the move clip with
    /// its timing kept when the facing changes. Example: if the previous facing is RightUp, the Up
    /// boundary drops to 31, so an angle of 33 stays RightUp; from Down it would be Up, at 33 &lt;=
    /// 36.
    /// </summary>
    private void UpdateCC2D()
    {
      if (isMoving)
      {
        float upThreshold = previousDirection == Direction2D.RightUp ? -directionChangeThreshold : 0.0f;
        float rightUpThreshold = previousDirection == Direction2D.Up ? directionChangeThreshold : (previousDirection == Direction2D.Right ? -directionChangeThreshold : 0.0f);
        float rightThreshold = previousDirection == Direction2D.RightUp ? directionChangeThreshold : (previousDirection == Direction2D.RightDown ? -directionChangeThreshold : 0.0f);
        float rightDownThreshold = previousDirection == Direction2D.Right ? directionChangeThreshold : (previousDirection == Direction2D.Down ? -directionChangeThreshold : 0.0f);

        float lookAtAngle = GetLookAtAngle();

        Direction2D direction = Direction2D.Down;
        if (lookAtAngle <= 36.0f + upThreshold)
        {
          direction = Direction2D.Up;
        }
        else if (lookAtAngle <= 72.0f + rightUpThreshold)
        {
          direction = Direction2D.RightUp;
        }
        else if (lookAtAngle <= 108.0f + rightThreshold)
        {
          direction = Direction2D.Right;
        }
        else if (lookAtAngle <= 144.0f + rightDownThreshold)
        {
          direction = Direction2D.RightDown;
        }

        if (direction != previousDirection)
        {
          Move(true);
          previousDirection = direction;
        }
      }
    }

    /// <summary>
    /// Holds animation frozen while the simulated troop is still spawning, except for a spawn arc
    /// run by this view, a custom intro or a flyer. Otherwise it runs the PausedForSeconds
    /// countdown, freezing both the sprite and the Animator until it expires.
    /// </summary>
    private void UpdateAnimationPause()
    {
      if (!beingSpawnedByOtherCombatant && troop.IsStillBeingSpawned && !troop.HasCustomIntroAnimation && !troop.IsFlyer())
      {
        if (spriteAnimator != null)
        {
          spriteAnimator.IsPaused = true;
        }

        if (animator != null)
        {
          animator.enabled = false;
        }
        
        return;
      }

      if (PausedForSeconds > 0.0f)
      {
        PausedForSeconds -= Time.deltaTime;
        if (animator != null)
        {
          animator.enabled = false;
        }
        if (spriteAnimator != null)
        {
          spriteAnimator.IsPaused = true;
        }
      }
      else
      {
        if (animator != null)
        {
          animator.enabled = true;
        }
        if (spriteAnimator != null)
        {
          spriteAnimator.IsPaused = false;
        }
      }
    }

    /// <summary>
    /// Requires shadowSpriteRenderer to be assigned on the prefab.
    /// </summary>
    public Transform GetShadowPosition()
    {
      return shadowSpriteRenderer.transform;
    }

    /// <summary>
    /// Prepares a pooled view for a new troop. ResetState must come first and the troop must be
    /// bound before GetLookAtAngle, which reads it. The move particles are created stopped;
    /// FixedUpdate starts them once the troop is not attacking.
    /// </summary>
    public void Init(CombatantData data, SimTroopLite troop, int level, Vector3 worldPosition, bool isOwnedByPlayer)
    {
      ResetState();

      this.data = data;
      this.level = level;
      this.troop = troop;
      transform.position = worldPosition;
      IsOwnedByPlayer = isOwnedByPlayer;

      yRotation = GetLookAtAngle();
      // particles
      if (MoveEffectPrefab != null)
      {
        moveEffectInstance = UnitySingleton<ParticleManager>.Instance.Instantiate(MoveEffectPrefab, this.transform, Vector3.zero, Vector3.one * MoveEffectScale, true, true, 1, false, true);
        ParticleSystem[] pss = moveEffectInstance.GetComponentsInChildren<ParticleSystem>();
        for(int i = 0; i < pss.Length; i++)
        {
          pss[i].Stop();
        }
      }

      SpawnDelayTimeIntro = 0f;

      CurrentMissileOffsetBone = transform;
    }

    /// <summary>
    /// Tints the renderer with the side's flash colour, keeping its current alpha, then tweens back
    /// to black over 0.2 seconds after a 0.1 second delay. Any running flash is killed first so
    /// repeated hits restart the tween rather than stacking; dying views ignore hits.
    /// </summary>
    public void Hit()
    {
      if (isDying)
        return;

      if(hitTween != null)
      {
        hitTween.Kill();
        hitTween = null;
      }

      if (spriteRenderer != null)
      {
        if(IsOwnedByPlayer)
        {
          spriteRenderer.color = new Color(BLUE_HIT_FLASH.r, BLUE_HIT_FLASH.g, BLUE_HIT_FLASH.b, spriteRenderer.color.a);
        }
        else
        {
          spriteRenderer.color = new Color(RED_HIT_FLASH.r, RED_HIT_FLASH.g, RED_HIT_FLASH.b, spriteRenderer.color.a);
        }
        // Black is the resting tint that OnEnable, AttachView and Die also apply, so the tween
        // ends in the normal look.
        hitTween = DOTween.To(() => spriteRenderer.color, x => spriteRenderer.color = x, Color.black, 0.2f)
            .SetDelay(ATTACK_TO_MOVEMENT_THRESHOLD);
        
      }
      if(meshRenderer != null)
      {
        if(IsOwnedByPlayer)
        {
          meshRenderer.material.color = new Color(BLUE_HIT_FLASH.r, BLUE_HIT_FLASH.g, BLUE_HIT_FLASH.b, meshRenderer.material.color.a);
        }
        else
        {
          meshRenderer.material.color = new Color(RED_HIT_FLASH.r, RED_HIT_FLASH.g, RED_HIT_FLASH.b, meshRenderer.material.color.a);
        }
        hitTween = DOTween.To(() => meshRenderer.material.color, x => meshRenderer.material.color = x, Color.black, 0.2f)
            .SetDelay(ATTACK_TO_MOVEMENT_THRESHOLD);
      }
    }
    
    /// <summary>
    /// Takes a 2D view instance, grabs its SpriteAnimator and SpriteRenderer, parents it under this
    /// view at offset and scale, and records it so OnDisable can return it to the pool. A custom
    /// material also resets the tint to black.
    /// </summary>
    public void AttachView(Transform instance, Material customMaterial)
    {
      spriteAnimator = instance.GetComponent<SpriteAnimator>();
      spriteRenderer = instance.GetComponent<SpriteRenderer>();
      if(customMaterial != null)
      {
        spriteRenderer.material = customMaterial;
        spriteRenderer.color = Color.black;
      }
      Transform parent = transform;
      instance.SetParent(parent);
      Vector3 tempOffset = offset;
      tempOffset.y += 1.0f;
      instance.localRotation = Quaternion.identity;
      instance.localPosition = offset;
      instance.localScale = new Vector3(scale, scale, scale);
      attachedView = instance.gameObject;

      SetAlpha(alphaOnSpawn);
    }

    /// <summary>
    /// Changes only the alpha of the sprite and its shadow, keeping their colours, and stores the
    /// value in currentAlpha.
    /// </summary>
    public void SetAlpha(float alpha)
    {
      if (spriteRenderer != null)
      {
        Color col = spriteRenderer.color;
        spriteRenderer.color = new Color(col.r, col.g, col.b, alpha);
      }

      if (shadowSpriteRenderer != null)
      {
        Color col = shadowSpriteRenderer.color;
        shadowSpriteRenderer.color = new Color(col.r, col.g, col.b, alpha);
      }

      currentAlpha = alpha;
    }

    /// <summary>
    /// Builds the 3D model for the given side under flipGeometryWithAngle, so yaw changes turn it,
    /// and caches its Animator and Renderer for later calls. A missing prefab leaves the view
    /// without a model.
    /// </summary>
    public void UpdateView(bool isRedSecondPlayer)
    {
      GameObject targetPrefab = isRedSecondPlayer ? red3DPrefab : blue3DPrefab;

      if (targetPrefab == null)
      {
        return;
      }

      realTimeAttachView = UnitySingleton<LazyAssetPoolManager>.Instance.Instantiate(targetPrefab);
      realTimeAttachView.transform.SetParent(flipGeometryWithAngle);
      realTimeAttachView.transform.localPosition = Vector3.zero;
      realTimeAttachView.transform.localScale = Vector3.one;
      realTimeAttachView.transform.localRotation = Quaternion.identity;

      animator = realTimeAttachView.GetComponentInChildren<Animator>();
      meshRenderer = realTimeAttachView.GetComponentInChildren<Renderer>();

      if (set == ModelSet.CastleCreeps)
      {
        container3D.localEulerAngles = new Vector3(CAMERA_ANGLE, 0.0f, 0.0f);
        transform.localRotation = Quaternion.identity;
        container3D.localEulerAngles = new Vector3(CAMERA_ANGLE, 0.0f, 0.0f);

        // For CastleCreeps the yaw is set at once, not eased, so the model does not first swing
        // round from zero.
        Vector3 targetPosition = troop.GetTargetPosition();

        yRotation = Mathf.Atan2(targetPosition.x - transform.position.x, targetPosition.y - transform.position.y) * Mathf.Rad2Deg;
        flipGeometryWithAngle.localEulerAngles = new Vector3(0.0F, yRotation, 0.0F);
      }
      
      else
      {
        yRotation = GetLookAtAngle();
      }
    }

    /// <summary>
    /// Freezes all animation and stops particle emission; FixedUpdate then returns early until
    /// OnEnable clears the flag.
    /// </summary>
    public void GameOver()
    {
      isGameOver = true;
      if (spriteAnimator != null)
      {
        spriteAnimator.IsPaused = true;
      }

      if (animator != null)
      {
        animator.enabled = false;
      }

      if (particleSystemGroups != null)
      {
        for (int i = 0; i < particleSystemGroups.Length; ++i)
        {
          particleSystemGroups[i].Stop(true, ParticleSystemStopBehavior.StopEmitting, true);
        }
      }
    }

    /// <summary>
    /// Returns health as a fraction of the level's maximum, taken from HitpointsData first and
    /// otherwise from HitpointsDecayingData. Example: 50 of 200 gives 0.25; no hitpoints data or a
    /// zero maximum gives 0.
    /// </summary>
    public float UpdateHealth(int health)
    {
      var max = 0;
      if (data[level].HitpointsData != null)
      {
        max = data[level].HitpointsData.Hitpoints;
      }
      else if (data[level].HitpointsDecayingData != null)
      {
        max = data[level].HitpointsDecayingData.Hitpoints;
      }
      else
      {
        return 0.0f;
      }

      if (max == 0)
        return 0.0f;
      return (float) health / max;
    }

    void OnDrawGizmos()
    {
    }

    /// <summary>
    /// Resets the game-over and dying flags and base tints each time a pooled view is enabled, and
    /// sets particle groups looping again.
    /// </summary>
    private void OnEnable()
    {
      isGameOver = false;
      isDying = false;
      if (spriteRenderer != null)
      {
        spriteRenderer.color = Color.black;
      }
      if (shadowSpriteRenderer != null)
      {
        shadowSpriteRenderer.color = Color.white;
      }
      if (particleSystemGroups != null)
      {
        for (int i = 0; i < particleSystemGroups.Length; ++i)
        {
          particleSystemGroups[i].SetLoop(true);
        }
      }
    }

    /// <summary>
    /// Hands the attached 2D view and the 3D model back to the pool, skipping this when no pool
    /// manager instance exists.
    /// </summary>
    void OnDisable()
    {
      if(attachedView != null && UnitySingleton<LazyAssetPoolManager>.Instance != null)
      {
        UnitySingleton<LazyAssetPoolManager>.Instance.Destroy(attachedView);
        attachedView = null;
      }
      
      if(realTimeAttachView != null && UnitySingleton<LazyAssetPoolManager>.Instance != null)
      {
        UnitySingleton<LazyAssetPoolManager>.Instance.Destroy(realTimeAttachView);
        realTimeAttachView = null;
      }
    }

    public void RemoveFromPlay()
    {
      UnitySingleton<LazyAssetPoolManager>.Instance.Destroy(gameObject);
    }

    #region DEATH
    /// <summary>
    /// Callback for the fade-out path; FixedUpdate invokes it once and then clears it.
    /// </summary>
    System.Action onDeathSequenceComplete;
    GameObject attachedView;
    GameObject realTimeAttachView;
    bool isGameOver;
    Tween hitTween;
    Renderer meshRenderer;
    Animator animator;

    float alpha = 1f;
    /// <summary>
    /// Setting Alpha repaints every cached child sprite renderer with colorOnDeath and the new
    /// alpha. The cache is only filled by StartDeathFadeOut, so before that a set only stores the
    /// value.
    /// </summary>
    public float Alpha {
      get {
        return alpha;
      }
      set {
        alpha = value;
        if (spriteRenderers != null) {
          for (int i = 0; i < spriteRenderers.Length; i++) {
            if (spriteRenderers[i] != null) {
              spriteRenderers[i].color = new Color(colorOnDeath.r, colorOnDeath.g, colorOnDeath.b, alpha);
            }
          }
        }
      }
    }

    private bool fadeOutAlpha;
    private bool beingSpawnedByOtherCombatant;
    private Vector3 spawnTarget;
    private float spawnLerpValue;
    private float spawnTime;
    private float initialOffsetFromBase;
    private float initialOrientation;
    
    private float spawnDuration;

    private bool attackRoutineRunning;

    [SerializeField]
    private Color colorOnDeath = Color.black;

    private ParticleSystemGroup moveEffectInstance;

    private Vector3 worldPositionOnAttack;

    /// <summary>
    /// Starts a spawn arc that ends where the view sits now and starts from SpawnSource. The sprite
    /// is hidden until the intro delay ends, and Move is ignored until the arc finishes. It needs
    /// spriteAnimator, so AttachView must run first.
    /// </summary>
    public void BeginSpawnAnimation(float spawnDuration)
    {
      this.spawnDuration = spawnDuration;

      beingSpawnedByOtherCombatant = true;
      
      spawnTarget = transform.position;

      spawnLerpValue = 0;
      spawnTime = 0;

      initialOffsetFromBase = spriteAnimator.gameObject.transform.localPosition.y;
      transform.position = SpawnSource;
            
      spriteAnimator.IsPaused = false;
      initialOrientation = spriteAnimator.gameObject.transform.localEulerAngles.z;
      spriteAnimator.gameObject.SetActive(false);
    }

    SpriteRenderer[] spriteRenderers;
    /// <summary>
    /// Stops particles, freezes the sprite, sets the 3D model to Idle, drops any hit flash and
    /// restores the black tint before marking the view dying. The view then goes back to the pool
    /// and the callback runs at once in the same call.
    /// </summary>
    public void Die(System.Action onDeathComplete)
    {
      Alpha = 1f;

      if (particleSystemGroups != null)
      {
        for (int i = 0; i < particleSystemGroups.Length; ++i)
        {
          particleSystemGroups[i].Stop(true, ParticleSystemStopBehavior.StopEmitting, true);
        }
      }

      if (spriteAnimator != null)
      {
        spriteAnimator.IsPaused = true;
      }
      
      if (animator != null)
      {
        animator.enabled = true;
        animator.Play("Idle");
      }

      if (hitTween != null)
      {
        hitTween.Kill();
        hitTween = null;
      }

      if (spriteRenderer != null)
      {
        spriteRenderer.color = Color.black;
      }
      else if (meshRenderer != null)
      {
        meshRenderer.material.color = Color.black;
      }

      isMoving = false;
      fadeOutAlpha = false;
      isDying = true;

      UnitySingleton<LazyAssetPoolManager>.Instance.Destroy(gameObject);
      if (onDeathComplete != null)
        onDeathComplete();
    }

    /// <summary>
    /// Arms the fade path in FixedUpdate and caches every child sprite renderer that Alpha will
    /// repaint.
    /// </summary>
    void StartDeathFadeOut()
    {
      fadeOutAlpha = true;
      spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
      Alpha = 1.0f;
    }

    #endregion

    public bool IsMoving()
    {
      return isMoving;
    }

    /// <summary>
    /// Marks the view as moving and plays the move clip, directional on 2D, where a speed boost
    /// uses the Charge clips instead. keepTimeOfPrevious carries frame timing across a facing
    /// change; randomTimeOffset picks a random starting frame.
    /// </summary>
    public void Move(bool keepTimeOfPrevious = false, bool randomTimeOffset = false)
    {
      if(beingSpawnedByOtherCombatant)
        return;

      isMoving = true;

      switch (set)
      {
        case ModelSet.CastleCreeps:
          if (animator != null)
          {
            if (isSpeedBoosted)
            {
              animator.Play("Move");
            }
            else
            {
              animator.Play("Move");
            }
          }
          break;
        case ModelSet.CastleCreeps2D:
          if (isSpeedBoosted)
          {
            PlayAnimation2DBasedOnLookVector("Charge", keepTimeOfPrevious, randomTimeOffset);
          }
          else
          {
            PlayAnimation2DBasedOnLookVector("Move", keepTimeOfPrevious, randomTimeOffset);
          }
          break;
      }
    }

    /// <summary>
    /// Waits on Animator layer 0 until the named state is entered and then until it is left, then
    /// runs the callback. attackRoutineRunning lets Cast avoid starting a second waiter.
    /// </summary>
    IEnumerator WaitForAnimator(string animationId, System.Action onEndAnimationCallback)
    {
      attackRoutineRunning = true;

      while (!animator.GetCurrentAnimatorStateInfo(0).IsName(animationId))
        yield return 0;

      while (animator.GetCurrentAnimatorStateInfo(0).IsName(animationId))
        yield return 0;

      attackRoutineRunning = false;

      if (onEndAnimationCallback != null)
        onEndAnimationCallback();
    }

    /// <summary>
    /// Plays a named clip and stops the view counting as moving. On 2D the end callback replaces
    /// any earlier one on the sprite animator, and a null clears it.
    /// </summary>
    public void PlayCustomAnimation(string animationId, System.Action onEndAnimation = null)
    {
      isMoving = false;
      switch (set)
      {
        case ModelSet.CastleCreeps:
          if (animator != null)
          {
            animator.Play(animationId);
            StartCoroutine(WaitForAnimator(animationId, onEndAnimation));
          }
          break;
        case ModelSet.CastleCreeps2D:
          if (spriteAnimator != null)
          {
            spriteAnimator.Play(animationId);
          }
          else if (animator != null)
          {
            animator.Play(animationId);
          }

          if (spriteAnimator != null)
          {
            spriteAnimator.OnEndCallback = onEndAnimation;
          }
          break;
      }
    }

    /// <summary>
    /// Maps the look angle onto the 36 degree sectors and appends the facing name. Example: 100
    /// degrees with prefix "Move" gives "MoveRight"; anything above 144 gives the Down suffix.
    /// </summary>
    string GetAnimationId(string animationPrefix)
    {
      float lookAtAngle = GetLookAtAngle();
      string animationId = string.Empty;
      if (lookAtAngle <= 36.0f)
      {
        animationId = animationPrefix + "Up";
      }
      else if (lookAtAngle <= 72.0f)
      {
        animationId = animationPrefix + "RightUp";
      }
      else if (lookAtAngle <= 108.0f)
      {
        animationId = animationPrefix + "Right";
      }
      else if (lookAtAngle <= 144.0f)
      {
        animationId = animationPrefix + "RightDown";
      }
      else
      {
        animationId = animationPrefix + "Down";
      }

      return animationId;
    }

    /// <summary>
    /// Requires spriteAnimator; checks for a directional ChargeAttack clip at the current facing.
    /// </summary>
    bool HasChargeAnimation()
    {
      return spriteAnimator.HasClip(GetAnimationId("ChargeAttack"));
    }

    /// <summary>
    /// Records where the attack began so FixedUpdate can tell when movement resumes. On 2D with a
    /// damage boost and firefight angles, the directional ChargeAttack clip is used when it exists,
    /// otherwise the directional Firefight clip.
    /// </summary>
    public void Attack(System.Action onEndAnimation = null, string animationId = "Attack")
    {
      isMoving = false;

      worldPositionOnAttack = troop.GetWorldPosition();

      switch (set)
      {
        case ModelSet.CastleCreeps:
          if (animator != null)
          {
            animator.Play(animationId);
            StartCoroutine(WaitForAnimator(animationId, onEndAnimation));
          }
          break;
        case ModelSet.CastleCreeps2D:
          if (isDamageBoosted)
          {
            if (useFirefightAngle)
            {
              if (HasChargeAnimation())
              {
                PlayAnimation2DBasedOnLookVector("ChargeAttack", false, false);
              }
              else
              {
                PlayAnimation2DBasedOnLookVector("Firefight", false, false);
              }
            }
            else
            {
              spriteAnimator.Play("ChargeAttack");
            }
          }
          else
          {
            if (useFirefightAngle)
            {
              PlayAnimation2DBasedOnLookVector("Firefight", false, false);
            }
            else if (spriteAnimator != null)
            {
              spriteAnimator.Play("Firefight");
            }
            else if (animator != null)
            {
              animator.Play("Firefight");
            }
          }

          if (spriteAnimator != null)
          {
            spriteAnimator.OnEndCallback = onEndAnimation;
          }
          break;
      }
    }

    /// <summary>
    /// Absolute angle in degrees between straight up and the direction to the target, in 0 to 180.
    /// A target at (+1, -1) and one at (-1, -1) from the view both give 135, so left and right
    /// share a value and flipX tells them apart.
    /// </summary>
    float GetLookAtAngle()
    {
      if (troop == null)
      {
        logger.Error("FIX ME: Rendering but no troop attached yet");
        return 0;
      }

      var targetPosition = troop.GetTargetPosition();
      return Mathf.Abs(Mathf.Atan2(targetPosition.x - transform.position.x,
          targetPosition.y - transform.position.y) * Mathf.Rad2Deg);
    }

    /// <summary>
    /// Plays the directional clip and sets its time. Without keepTimeOfPrevious the clip starts at
    /// time 0 and tick 0; with randomTickOffset the tick is replaced by one drawn from zero up to,
    /// but not including, the clip's frame count.
    /// </summary>
    void PlayAnimation2DBasedOnLookVector(string animationPrefix, bool keepTimeOfPrevious, bool randomTickOffset)
    {
      string animationId = GetAnimationId(animationPrefix);

      if (spriteAnimator != null)
      {
        float previousTime = 0;
        int previousTick = 0;
        if (keepTimeOfPrevious)
        {
          previousTime = spriteAnimator.CurrentAccumTime;
          previousTick = spriteAnimator.CurrentTick;
        }
        spriteAnimator.Play(animationId);

        if (randomTickOffset && spriteAnimator.CurrentClip != null)
        {
          previousTick = UnityEngine.Random.Range(0,spriteAnimator.CurrentClip.clips.Length);
        }

        spriteAnimator.SetTimeData(previousTime, previousTick);
      }
      else if (animator != null)
      {
        animator.Play(animationId);
      }
    }

    /// <summary>
    /// Plays the Cast clip. On 3D, while a waiter coroutine is already running, no new one starts,
    /// so the end callback passed here is not registered.
    /// </summary>
    public void Cast(System.Action onEndAnimation = null)
    {
      isMoving = false;
      switch (set)
      {
        case ModelSet.CastleCreeps:
          if (animator != null)
          {
            animator.Play("Cast");
            if (!attackRoutineRunning)
            {
              StartCoroutine(WaitForAnimator("Cast", onEndAnimation));
            }
          }
          break;
        case ModelSet.CastleCreeps2D:
          if (useFirefightAngle)
          {
            PlayAnimation2DBasedOnLookVector("Cast", false, false);
          }
          else if (spriteAnimator != null)
          {
            spriteAnimator.Play("Cast");
          }
          else if (animator != null)
          {
            animator.Play("Cast");
          }

          if (spriteAnimator != null)
          {
            spriteAnimator.OnEndCallback = onEndAnimation;
          }
          break;
      }
    }

    /// <summary>
    /// Builds the attack clip name from the shot count when the missile data has ammo. Example:
    /// ammo 3 with MissilesFired 1 plays "Attack_1" and launches from the bone whose LocatorId is
    /// "1". The end callback counts the shot and, on reaching 3, resets to 0 and plays the reload
    /// clip.
    /// </summary>
    public void StartAttackAnimation()
    {
      int level = troop.level;
      MissileData missileData = troop.unitData[level].CombatMissileData;
      string animationId = "Attack";
      if (missileData != null && missileData.Ammo > 0)
      {
        animationId += "_" + troop.MissilesFired;
        
        BoneLocatorView[] boneLocatorViews = GetComponentsInChildren<BoneLocatorView>();

        if (boneLocatorViews != null)
        {
          string target = troop.MissilesFired.ToString();

          for (int i = 0; i < boneLocatorViews.Length; ++i)
          {
            if (boneLocatorViews[i].LocatorId == target)
            {
              CurrentMissileOffsetBone = boneLocatorViews[i].transform;
            }
          }
        }
      }

      if (missileData != null && !string.IsNullOrEmpty(missileData.ReloadAnimation))
      {
        // Reset to idle so the reload can play in the same state
        PlayCustomAnimation("Idle");
      }

      // IsAttacking stops the move particles, and DidAttackLastTick, set again in the end
      // callback, lets FixedUpdate resume the move animation once the troop has moved on.
      troop.IsAttacking = true;
      troop.DidAttackLastTick = false;
      Attack(delegate
      {
        troop.DidAttackLastTick = true;

        if (missileData != null && missileData.Ammo > 0)
        {
          troop.MissilesFired++;
          if (troop.MissilesFired >= missileData.Ammo)
          {
            troop.MissilesFired = 0;
            if (!string.IsNullOrEmpty(missileData.ReloadAnimation))
            {
              PlayCustomAnimation(missileData.ReloadAnimation);
            }
          }
        }
      }, animationId);
    }
  }
}
