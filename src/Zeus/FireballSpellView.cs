/*
 * Plays a fireball spell. A trail follows an arched path from OriginWorldPosition to
 * DestinationPosition, and impact and ground-impact effects then play at the destination. Init
 * instantiates and scales the trail and both impact effects with their particles stopped, then
 * calls Update once. Update either moves the trail along the arc using GetLerpValue or, after
 * TriggerEffect, counts down blastLifespan and reports the end through NotifyEffectEnded.
 */
using log4net;

using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Zeus.Gameplay;

namespace Zeus
{
    public class FireballSpellView : TargetedSpellView
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(FireballSpellView));

        [Header("Visual Effects (Unity Particles)")]
        [SerializeField] private GameObject trailPrefab;
        [SerializeField] private GameObject impactPrefab;
        [SerializeField] private GameObject impactGroundPrefab;
        [SerializeField] private GameObject launchEffectPrefab;

        /// <summary>
        /// Holds the arc endpoints and the trail transform. It is created in Init, so Update and
        /// TriggerEffect need Init to have run first.
        /// </summary>
        private SpellViewTarget fireball;

        private GameObject impact;
        private GameObject impactGround;

        [Header("Effect Configuration")]
        [SerializeField] float parabolicMidpointPercentage = 0.5f;
        [SerializeField] float parabolicMidpointHeight     = 1f;
        [SerializeField] float blastLifespan               = 5f;
        [SerializeField] float trailEffectScale            = 1f;
        [SerializeField] float impactEffectScale           = 1f;

        /// <summary>
        /// allow us to finish the rest of the trip
        /// before ending
        /// </summary>
        private bool isPlayingEffect;

        /// <summary>
        /// Set on the first frame the fireball's progress is above 0, so the trail particles and
        /// the launch effect start only once.
        /// </summary>
        private bool trailOn;

        /// <summary>
        /// Quadratic Bezier whose control point lies parabolicMidpointPercentage along the line,
        /// raised by parabolicMidpointHeight. At t = 0.5 the raise contributes half of
        /// parabolicMidpointHeight.
        /// </summary>
        private Vector3 GetPositionAtTimeT(float t, Vector3 start, Vector3 target)
        {
            var midPos = Vector3.Lerp(start, target, parabolicMidpointPercentage);
            midPos.y += parabolicMidpointHeight;
            var pos0 = (1 - t) * (1 - t) * start;
            var pos1 = 2 * t * (1 - t) * midPos;
            var pos2 = t * t * target; 
            
            return pos0 + pos1 + pos2;
        }

        private void Update()
        {
            CountDuration();

            if (isPlayingEffect) // animate impact
            {
                // blastLifespan is the serialized field itself, so the countdown uses it up and is
                // not reset within an instance.
                blastLifespan -= Time.deltaTime;

                if (blastLifespan < 0f)
                {
                    // Clearing the flag stops the countdown, so NotifyEffectEnded fires once.
                    // Later frames return to the flight branch.
                    isPlayingEffect = false;
                    NotifyEffectEnded(this, 5f);
                }
            }
            else
            {
                // Progress decides both when the trail turns on and where it sits on the arc.
                var elapsed = GetLerpValue(fireball);

                if (fireball.trail != null)
                {
                    // While progress reads 0, the trail stays stopped at the start of the arc. On
                    // the first frame it reads above 0, the particles start, the optional launch
                    // effect spawns at the origin, and trailOn prevents a repeat.
                    if (elapsed > 0f && !trailOn)
                    {
                        ToggleChildParticles(fireball.trail.gameObject, true);
                        if(launchEffectPrefab != null)
                        {
                            var launchEffectGO = Instantiate(launchEffectPrefab);
                            launchEffectGO.transform.SetParent(transform);
                            launchEffectGO.transform.position = fireball.origin;
                        }
                        trailOn = true;
                    }
                    fireball.trail.transform.position = 
                        GetPositionAtTimeT(elapsed, fireball.origin, fireball.target);
                }
            }
        }

        public override void TriggerEffect()
        {
            // From the next Update the impact countdown runs instead of the flight branch, and the
            // trail's particles are swapped for the two impact effects.
            isPlayingEffect = true;
            ToggleChildParticles(impact, true);
            ToggleChildParticles(impactGround, true);
            ToggleChildParticles(fireball.trail.gameObject, false);
        }

        public override void Init()
        {
            fireball        = new SpellViewTarget();
            // The arc starts at OriginWorldPosition rather than at a bow.
            fireball.origin = OriginWorldPosition;
            fireball.target = DestinationPosition;

            var trailGO = Instantiate(trailPrefab);
            trailGO.transform.SetParent(transform);
            fireball.trail  = trailGO.transform;

            // update the trail scale
            ParticleSystem[] trailParticles = trailGO.GetComponentsInChildren<ParticleSystem>();
            // Each trail particle system has its local scale multiplied by trailEffectScale and is
            // stopped, so nothing plays until Update turns the trail on.
            foreach (ParticleSystem particle in trailParticles)
            {
                Vector3 pScale = particle.transform.localScale;
                particle.transform.localScale = new Vector3(pScale.x * trailEffectScale, pScale.y * trailEffectScale, pScale.z * trailEffectScale);
                particle.Stop();
            }


            impact     = Instantiate(impactPrefab);
            impact.transform.SetParent(transform);
            // The impact effects are placed once at the destination and stay stopped until
            // TriggerEffect.
            impact.transform.position = DestinationPosition;

            // update the impact scale
            ParticleSystem[] impactParticles = impact.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem particle in impactParticles)
            {
                Vector3 pScale = particle.transform.localScale;
                particle.transform.localScale = new Vector3(pScale.x * impactEffectScale, pScale.y * impactEffectScale, pScale.z * impactEffectScale);
                particle.Stop();
            }

            impactGround = Instantiate(impactGroundPrefab);
            impactGround.transform.SetParent(transform);
            impactGround.transform.position = DestinationPosition;

            // update the impact ground scale
            impactParticles = impactGround.GetComponentsInChildren<ParticleSystem>();
            foreach (ParticleSystem particle in impactParticles)
            {
                Vector3 pScale = particle.transform.localScale;
                // The ground effect is also stretched by ImpactRadius divided by fixed numbers on
                // x and y. For example, ImpactRadius.x = 4.2 with impactEffectScale 1 doubles the
                // x scale, while z uses impactEffectScale alone.
                particle.transform.localScale = new Vector3(pScale.x * (ImpactRadius.x / 2.1f) * impactEffectScale,
                                                            pScale.y * (ImpactRadius.y / 1.7f) * impactEffectScale,
                                                            pScale.z * impactEffectScale);
                particle.Stop();
            }

            // ground effect is partially covered by other stuff,
            // leave it behind 
            Renderer[] renderers = impactGround.GetComponentsInChildren<Renderer>();
            foreach (var render in renderers)
            {
                // Every ground-effect renderer gets MapHelper.GROUND_FX_SORTING_ORDER as its
                // sorting order.
                render.sortingOrder = MapHelper.GROUND_FX_SORTING_ORDER;
            }
            // Update reads fireball, so this call must stay after the fireball setup above.
            Update(); // avoid initiation delay
        }
    }
}
