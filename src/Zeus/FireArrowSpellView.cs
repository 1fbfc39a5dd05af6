/*
 * Plays a fire-arrow spell. After a charge-up, a large arrow follows an arched path from the bow
 * and breaks apart halfway, and several small arrows then fly on their own arcs to points
 * scattered around the destination. Init builds every effect object up front with its particles
 * off, and Update runs a small state machine by looking up the current State in a dictionary of
 * actions. When a stage finishes, it runs the next stage's action in the same frame and bumps
 * currentState, so stages chain without a one-frame gap. The run ends when DoEnd calls
 * NotifyEffectEnded.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using log4net;

using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;


namespace Zeus
{
    public class FireArrowSpellView : TargetedSpellView
    {
        private static readonly ILog logger               = LogManager.GetLogger(typeof(FireArrowSpellView));
        private GameObject           sparkEffect;

        /// <summary>
        /// The values are consecutive, so each stage advances with currentState + 1. eDone has no
        /// action in stateEffect, so Update does nothing once it is reached.
        /// </summary>
        enum State
        {
            eCharging      = 0,
            eInitBigArrow  = 1,
            eBigArrowFly   = 2,
            eBreakUp       = 3,
            eSmallArrowFly = 4,
            eEnd           = 5,
            eDone          = 6
        }

        [SerializeField] public GameObject LargeArrowPrefab;

        [SerializeField] public GameObject BreakEffectPrefab;

        [SerializeField] public GameObject SmallArrowPrefab;

        [SerializeField] public GameObject SparkEffectPrefab;

        [SerializeField] public GameObject LaunchEffectPrefab;

        public GameObject Bow;

        [Header("Effect Configuration")]
        [SerializeField] float                      parabolicMidpointPercentage = 0.5f;
        [SerializeField] float                      parabolicMidpointHeight     = 1f;
        private          SpellViewTarget            largeArrow;
        private          bool                       hasBrokenApart;
        private          float                      ellapsedChargeDuration;
        private          State                      currentState;
        /// <summary>
        /// Init adds one entry per small arrow. StopTrail, DoBreakUp and DoSmallArrows index it
        /// from 0 to totalFireballs - 1, so totalFireballs must not change after Init.
        /// </summary>
        private          IList<SpellViewTarget>     smallArrows = new List<SpellViewTarget>();
        private          bool                       sparksActive = true;
        private          IDictionary<State, Action> stateEffect = new Dictionary<State, Action>();

        /// <summary>
        /// Number of small arrows the large arrow splits into.
        /// </summary>
        [SerializeField] protected int totalFireballs = 1;

        /// <summary>
        /// Quadratic Bezier from start to target whose control point lies
        /// parabolicMidpointPercentage along the line, raised by parabolicMidpointHeight. With
        /// start (0,0,0), target (4,0,0), 0.5 and 1, the control point is (2,1,0), and t = 0.5
        /// gives 0.25·start + 0.5·control + 0.25·target = (2,0.5,0), so the arc peaks at half the
        /// configured height.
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

        /// <summary>
        /// Must run before the first Update, because Update invokes only states found in this
        /// dictionary.
        /// </summary>
        void SetUpStateMachine()
        {
            stateEffect[State.eCharging]      = DoCharging;
            stateEffect[State.eInitBigArrow]  = DoFireArrow;
            stateEffect[State.eBigArrowFly]   = DoLargeArrow;
            stateEffect[State.eBreakUp]       = DoBreakUp;
            stateEffect[State.eSmallArrowFly] = DoSmallArrows;
            stateEffect[State.eEnd]           = DoEnd;
        }

        public override void Init()
        {
            SetUpStateMachine();
            // The spark effect is parented to the bow and keeps playing until DoFireArrow turns
            // its particles off when charging ends.
            sparkEffect = Instantiate(SparkEffectPrefab);
            sparkEffect.transform.SetParent(Bow.transform);
            sparkEffect.transform.position = Bow.transform.position;
            // The large arrow's origin is the bow's position at Init time and is not updated if
            // the bow moves later.
            largeArrow = new SpellViewTarget();
            largeArrow.origin               = Bow.transform.position;
            largeArrow.target               = DestinationPosition;
            var largeArrowEffect = Instantiate(LargeArrowPrefab);
            largeArrowEffect.transform.SetParent(transform);
            largeArrowEffect.transform.position = Bow.transform.position;
            largeArrow.trail    = largeArrowEffect.transform;
            // Trails start with particles off so nothing shows while charging; DoFireArrow and
            // DoBreakUp switch them on.
            ToggleChildParticles(largeArrowEffect, false);
            
            // small arrows
            var angle = 0f;
            for (var i = 0; i < totalFireballs; i++)
            {
                var smallArrow = new SpellViewTarget();
                
                // circle-fy
                var targetOffest = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0f);

                // but not exactly, this is the part that makes it look more chaotic and fun
                targetOffest.x *= UnityEngine.Random.Range(0f, ImpactRadius.x);
                targetOffest.y *= UnityEngine.Random.Range(0f, ImpactRadius.y);

                
                // Every small arrow starts from the bow, but its trail object is first placed on
                // its arc by DoSmallArrows.
                smallArrow.origin = Bow.transform.position;
                // Example: with totalFireballs 4 the angles are 0°, 90°, 180° and 270°, giving
                // unit offsets (0,1), (1,0), (0,-1) and (-1,0). Each axis is then scaled by a
                // random amount from 0 to ImpactRadius on that axis, so the arrows land inside an
                // ellipse around DestinationPosition.
                smallArrow.target = DestinationPosition + targetOffest;

                var smallArrowEffect = Instantiate(SmallArrowPrefab);
                smallArrowEffect.transform.SetParent(transform);
                smallArrow.trail = smallArrowEffect.transform;

                ToggleChildParticles(smallArrowEffect, false);

                smallArrows.Add(smallArrow);

                
                // Steps the angle by an equal share of a full turn, converted to radians for
                // Mathf.Sin and Mathf.Cos.
                angle += (360f / totalFireballs) * Mathf.Deg2Rad;
            }

            Update(); // avoid initiation delay
        }

        // stop the small arrow trails after a delay
        IEnumerator StopTrail(float delay)
        {
            // Waits on scaled game time, then turns off the particles of every small arrow's
            // trail; the trail objects are not destroyed here.
            yield return new WaitForSeconds(delay);
            for (int i = 0; i < totalFireballs; i++)
            {
                ToggleChildParticles(smallArrows[i].trail.gameObject, false);
            }
        }

        public override void TriggerEffect()
        {
            // The coroutine runs on this component, so it stops if the object is disabled or
            // destroyed before the half second passes.
            StartCoroutine(StopTrail(0.5f));
        }

        void DoCharging()
        {
            // Charge time accumulates from Time.deltaTime, and the launch happens in the same
            // frame that ChargeDuration is reached.
            ellapsedChargeDuration += Time.deltaTime;

            if (ellapsedChargeDuration >= ChargeDuration)
            {
                DoFireArrow();
                // DoFireArrow has already advanced currentState once, so this second increment
                // moves from eCharging past eInitBigArrow straight to eBigArrowFly (0 to 2). Later
                // stages that chain inside that call advance it further.
                currentState = currentState + 1;
            }
        }

        void DoFireArrow()
        {
            // initiate the big arrow
            ToggleChildParticles(sparkEffect, false);
            ToggleChildParticles(largeArrow.trail.gameObject, true);
            var launchEffect = Instantiate(LaunchEffectPrefab);
            launchEffect.transform.SetParent(transform);
            launchEffect.transform.position = Bow.transform.position;
            // Places the arrow for this frame right away. If GetLerpValue already reads 0.5 or
            // more, this call also chains into DoBreakUp.
            DoLargeArrow();

            currentState = currentState + 1;
        }

        void DoLargeArrow()
        {
            // The code treats GetLerpValue as the trip's progress: 0.5 triggers the breakup, and
            // DoSmallArrows treats 1 as the end.
            var elapsed = GetLerpValue(largeArrow);

            if (largeArrow.trail != null)
            {
                largeArrow.trail.transform.position =
                    GetPositionAtTimeT(elapsed, largeArrow.origin, largeArrow.target);
            }

            // Example: if progress reads 0.52 this frame, the arrow is drawn at 0.52 along its
            // arc, and DoBreakUp spawns the break effect at that same point.
            if (elapsed >= 0.5f)
            {
                DoBreakUp();
                currentState = currentState + 1;
            }
        }

        /// <summary>
        /// the arrow will break apart once it hits
        /// 50% of its trip ( just aesthetics ) YOLO
        /// </summary>
        void DoBreakUp()
        {
            // Progress is read again so the break effect appears where the large arrow is this
            // frame.
            var elapsed = GetLerpValue(largeArrow);

            // stop the big arrow emission
            ToggleChildParticles(largeArrow.trail.gameObject, false);
            var brokenEffectGO = Instantiate(BreakEffectPrefab);
            brokenEffectGO.transform.SetParent(transform);
            brokenEffectGO.transform.position = GetPositionAtTimeT(elapsed, largeArrow.origin, largeArrow.target);

            // Turns on each small trail that exists; a null trail is skipped here and in
            // DoSmallArrows.
            for (var i = 0; i < totalFireballs; i++)
            {
                if (smallArrows[i].trail != null)
                {
                    ToggleChildParticles(smallArrows[i].trail.gameObject, true);
                }
            }

            DoSmallArrows();
            currentState = currentState + 1;
        }

        /// <summary>
        /// small arrows fly
        /// these are the bit that go towards the enemy
        /// </summary>
        void DoSmallArrows()
        {
            for (var i = 0; i < totalFireballs; i++)
            {
                // Each small arrow's progress comes from its own SpellViewTarget, but the stage
                // ends on the large arrow's progress. The small arrows are therefore positioned
                // only until the large arrow reaches 1.
                var elapsed = GetLerpValue(smallArrows[i]);

                if (smallArrows[i].trail != null)
                {
                    smallArrows[i].trail.transform.position =
                        GetPositionAtTimeT(elapsed, smallArrows[i].origin, smallArrows[i].target);
                }
            }

            if (GetLerpValue(largeArrow) >= 1f)
            {
                currentState = currentState + 1;
            }
        }

        void DoEnd()
        {
            // NotifyEffectEnded runs once, because the next state, eDone, has no action.
            NotifyEffectEnded(this, 5f);
            currentState = currentState + 1;
        }

        void Update()
        {
            // CountDuration runs every frame before the stage action, including the direct call
            // made at the end of Init.
            CountDuration();
            if (stateEffect.ContainsKey(currentState))
            {
                stateEffect[currentState].Invoke();
            }
        }
        

    }
}
