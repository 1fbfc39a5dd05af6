using System;
using log4net;
using UnityEngine;
using UnityEngine.Events;
using Zeus.Gameplay;
using Zeus.Particles;
using Fabric;
using Zeus.Simulation;

/// <summary>
/// Description:
/// 
/// Notes:
/// 
/// General Effect Anatomy:
/// 
/// MissileArt - the missile art (Very generic. Change to your needs). Root transform rotates to point toward target. MissileArt will Flip around y-axis.
/// 
/// 
/// Particle Effects (All optional)
/// 
/// OnHitTowerPrefab - Particle Effect for when the missile hits a tower, this is the ParticleEffect root.
/// 
/// OnHitUnitPrefab - Particle Effect for when the missile hits a unit, this is the ParticleEffect root.
/// 
/// ParticleSystemTrailPrefab - This is the visual effect that moves away with the missile.
/// ParticleSystemTrailParentTo - This is the gameObject the missile will attach to and move away with. If none specified the missile will be the parent. Be aware that this means that,
///  if the gameobject is destroyed for some reason so will the missile.
/// If no ParticleSystemTrailParentTo is set the ParticleSystemTrailPrefab will play as a child of the root (This works)
/// 
/// </summary>
public class SimMissileView : MonoBehaviour {

    private static readonly ILog logger = LogManager.GetLogger(typeof(SimMissileView));

    public enum MissileArc
    {
        Linear,
        Parabolic,
        ParabolicDynamic
    }

    #region Missile settings
    [SerializeField]
    private MissileArc missileMovementArc;

    [Header("Parabolic Arc Settings")]
    [SerializeField, Range(0f, 1f)]
    private float parabolicMidpointPercentage = .5f;

    [SerializeField]
    private float parabolicMidpointHeight = 1f;

    [SerializeField]
    private float linearFalloffDistance = 2;

    [SerializeField, Space(10)]
    private Transform missileArt;
    #endregion //Missile settings

    #region Effects
    [Space(10f)]
    [Header("Sound Effects")]
    [SerializeField]
    private string onLaunchedSoundEffect;
    [SerializeField]
    private string onHitTowerSoundEffect;
    [SerializeField]
    private string onHitUnitSoundEffect;

    [Space(10f)]
    [Header("Visual Effects")]
    [SerializeField]
    private GameObject onHitTowerPrefab;
    [SerializeField]
    private float onHitTowerEffectScale = 1f;

    [SerializeField]
    private GameObject onHitUnitPrefab;
    [SerializeField]
    private float onHitUnitEffectScale = 1f;

    [SerializeField]
    private GameObject particleSystemTrailPrefab;
    [SerializeField]
    private Transform particleSystemTrailParentTo;
    [SerializeField]
    private float particleSystemTrailScale = 1f;
    [SerializeField]
    private Vector3 particleSystemTrailOffset = Vector3.zero;

    [SerializeField]
    private float trailEndLifespan = 1f;

    private ParticleSystemGroup particleSystemTrail;

    #endregion //Effects

    private bool targetIsTower;
    private bool hasHitTarget;

    private Vector3 origin;
    private Func<Vector3> targetPosition;

    private float impactMillis;

    private float travelMillisPassed;

    /// <summary>
    /// Trail stops emitting but keeps existing particles; the art is hidden, and the object lives
    /// on for trailEndLifespan seconds.
    /// </summary>
    private void HitTarget()
    {
        // Stop trail effect, if it exists.
        if (particleSystemTrail != null)
        {
            particleSystemTrail.Stop(true, ParticleSystemStopBehavior.StopEmitting, true);
        }

        // Hit target effect
        PlayHitEffect();

        if (missileArt != null)
        {
            missileArt.gameObject.SetActive(false);
        }
        hasHitTarget = true;
    }

    private void Update()
    {
        if (hasHitTarget)
        {
            // trailEndLifespan is consumed in place, so a missile cannot be reused after a hit.
            trailEndLifespan -= Time.deltaTime;
            if (trailEndLifespan <= 0)
            {
                // Note: We do this because we are destroying the missile and we need the trail to continue on its own, to prevent a clip.
                if (particleSystemTrail != null)
                {
                    // Detach the trail before destroying so its remaining particles are not
                    // destroyed with the missile.
                    particleSystemTrail.transform.SetParent(null);
                }
                Destroy(gameObject);
            }
            return;
        }

        // Progress is kept in milliseconds to match impactMillis. The hit fires on the first frame
        // past impact, so the last position drawn is just short of the target.
        travelMillisPassed += Time.deltaTime * 1000f;
        if (travelMillisPassed > impactMillis)
        {
            HitTarget();
        }
        else
        {
            switch (missileMovementArc)
            {
                case MissileArc.Linear: LinearMovement(); break;
                case MissileArc.Parabolic: ParabolicMovement(); break;
                case MissileArc.ParabolicDynamic: ParabolicDynamicMovement(); break;
            }
        }
    }

    private void LinearMovement()
    {
        transform.position = CalcActualPosition();
    }

    private Vector3 CalcActualPosition()
    {
        Vector3 position = CalculateWorldPosition();

        // Calculate Z-Spin angle (ie: where is this projectile pointed?)
        Vector3 pos = targetPosition();
        Vector2 dirVector = new Vector2((pos.x - position.x), (pos.y - position.y));
        float angle = Mathf.Atan2(dirVector.y, dirVector.x) * Mathf.Rad2Deg;

        // Rotate
        if (missileArt != null)
        {
            missileArt.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            // Flips the art vertically when heading left so it is not drawn upside down. The scale
            // is never reset to positive.
            if (pos.x < position.x)
            {
                missileArt.localScale = new Vector3(1, -1, 1);
            }
        }

        return position;
    }

    /// <summary>
    /// Quadratic Bezier from origin to the current target. The control point sits
    /// parabolicMidpointPercentage along the line, raised by height times strength. At t=0.5 with
    /// the midpoint at 0.5 and height 1, the path peaks 0.5 above the straight line.
    /// </summary>
    private Vector3 GetPositionAtTime(float t, float strength = 1)
    {
        Vector3 p0, p1, p2, pos;
        p0 = origin;
        p2 = targetPosition();
        p1 = Vector3.Lerp(p0, p2, parabolicMidpointPercentage); // Build our control point.
        p1.y = p1.y + parabolicMidpointHeight * strength; // Add dimensional height.

        // Quadratic Bezier: calculate final position.
        Vector3 term0 = (((1 - t) * (1 - t)) * p0);
        Vector3 term1 = ((2 * t) * (1 - t) * p1);
        Vector3 term2 = ((t * t) * p2);
        pos = term0 + term1 + term2;
        return pos;
    }

    private void ParabolicDynamicMovement()
    {
        // Determine our height/magnitude.
        Vector3 position = origin;
        Vector3 targetPos = targetPosition();
        // Depth is ignored so only the screen-plane distance decides the arc height.
        position.z = targetPos.z = 0;
        Vector3 magVector = targetPos - position;
        float mag = magVector.magnitude;
        // Short shots flatten: at 1 unit with falloff 2 the strength is 0.5; at 2 or more it is
        // full height. A falloff of zero divides by zero.
        float strength = Mathf.Clamp01(mag / linearFalloffDistance);
        float normalized = getTravelTimeNormalized();
        Vector3 pos = GetPositionAtTime(normalized, strength);
        // The lookahead may exceed t=1 and extrapolate past the target; it only sets the facing.
        Vector3 nextPos = GetPositionAtTime(normalized + .1f, strength); // get position missile will be in soon, used for direction

        // Calculate Z-Spin angle (ie: where is this projectile pointed?)
        Vector2 dirVector = new Vector2((nextPos.x - pos.x), (nextPos.y - pos.y));
        float angle = Mathf.Atan2(dirVector.y, dirVector.x) * Mathf.Rad2Deg;

        // Rotate
        if (missileArt != null)
        {
            missileArt.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            if (nextPos.x < pos.x)
            {
                missileArt.localScale = new Vector3(1, -1, 1);
            }
        }

        // Apply.
        transform.position = pos;
    }

    private void ParabolicMovement()
    {
        float normalized = getTravelTimeNormalized();
        Vector3 pos = GetPositionAtTime(normalized);
        Vector3 nextPos = GetPositionAtTime(normalized + .1f); // get position missile will be in soon, used for direction

        // Calculate Z-Spin angle (ie: where is this projectile pointed?)
        Vector2 dirVector = new Vector2((nextPos.x - pos.x), (nextPos.y - pos.y));
        float angle = Mathf.Atan2(dirVector.y, dirVector.x) * Mathf.Rad2Deg;

        // Rotate
        if (missileArt != null)
        {
            missileArt.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            if (nextPos.x < pos.x)
            {
                missileArt.localScale = new Vector3(1, -1, 1);
            }
        }

        // Apply
        transform.position = pos;
    }

    public void Init(Vector3 origin, bool targetIsTower, Func<Vector3> targetPosition, float impactMillis)
    {
        this.origin = origin;
        this.targetIsTower = targetIsTower;
        this.targetPosition = targetPosition;
        this.impactMillis = impactMillis;

		if ( !string.IsNullOrEmpty( onLaunchedSoundEffect ) ) {
			EventManager.Instance.PostEvent( onLaunchedSoundEffect );
		}

        CreateParticleEffects();

        // The first Update places the missile at origin before it is rendered.
        Update();
    }

    private void CreateParticleEffects()
    {
        if (particleSystemTrailPrefab != null)
        {
            particleSystemTrail = ParticleManager.Instance.Instantiate(particleSystemTrailPrefab, particleSystemTrailParentTo == null ? transform : particleSystemTrailParentTo, particleSystemTrailOffset, Vector3.one * particleSystemTrailScale);

            // modify the SortingOrder to be in front of the world object on the y axis
            ParticleManager.Instance.UpdateSortingOrder(particleSystemTrail, MapHelper.GetSortOrderForHeight(targetPosition().y) + 2);
            particleSystemTrail.SetLoop(true);
        }
    }

    private Vector3 CalculateWorldPosition()
    {
        float normalized = getTravelTimeNormalized();

        Vector3 source = origin;
        Vector3 target = targetPosition();
        return Vector3.Lerp(source, target, normalized);
    }

    private void PlayHitEffect()
    {
        if (targetIsTower)
        {
            if (onHitTowerPrefab != null)
            {
                ParticleManager.Instance.Instantiate(onHitTowerPrefab, null, targetPosition(), Vector3.one * onHitTowerEffectScale);
            }
            if (!string.IsNullOrEmpty(onHitTowerSoundEffect))
            {
                EventManager.Instance.PostEvent( onHitTowerSoundEffect );
            }
        }
        else
        {
            if (onHitUnitPrefab != null)
            {
                ParticleManager.Instance.Instantiate(onHitUnitPrefab, null, targetPosition(), Vector3.one * onHitUnitEffectScale);
            }
            if ( !string.IsNullOrEmpty( onHitUnitSoundEffect ) )
            {
                EventManager.Instance.PostEvent( onHitUnitSoundEffect );
            }
        }
    }

    private float getTravelTimeNormalized()
    {
        // A zero impactMillis gives NaN or infinity here; Clamp then bounds the result.
        return Mathf.Clamp(travelMillisPassed / impactMillis, 0, 1);
    }
}
