/*
 * Draws an animated lightning bolt as a chain of sprites between two points. Build splits the path
 * into steps segments, places a control point at each joint with random sideways noise, and
 * creates one pooled sprite per segment. Update then advances livedTime and, every freezeTime
 * seconds, moves the inner control points toward new random targets, restretches the sprites and
 * reveals more of them from the origin at moveSpeed. When livedTime reaches config.duration, the
 * sprites are handed to the pool manager's Destroy, and in play mode the bolt's own object is too.
 * The component also runs in the editor, where frame time comes from real time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using log4net;

namespace Zeus
{
    /// <summary>
    /// Tuning values for one bolt. Build changes partsLength and noise in place when a bolt is
    /// short, so later Builds start from the adjusted values.
    /// </summary>
    [Serializable]
    public class LightningEffectConfiguration
    {
        // just go with everything as float
        public Vector3            origin;
        public Vector3            destination;
        public LightningEffectType type;
        public float              volatility;
        public float              noise;
        public float              partsLength;
        public float              duration;
        public float              freezeTime;
        public float              moveSpeed;
        public float              scale = 0.5f;
    }

    [ExecuteInEditMode]
    public class LightningView : MonoBehaviour
    {
        /// <summary>
        /// A point on the bolt that drifts from its position toward a destination. Progress is
        /// tracked as squared distance.
        /// </summary>
        public class ControlPoint
        {
            public Vector3 position;
            public Vector3 movement;
            public Vector3 destination;
            public float   movedDistSq;
            public float   totalDistSq;

            public ControlPoint(Vector3 origin, Vector3 destination)
            {
                Set(origin, destination);
            }

            /// <summary>
            /// movement is the whole vector to the destination. UpdateControlPointsAndSprites moves
            /// the point by movement times a step factor, so a factor of 1 would cover the full
            /// distance at once.
            /// </summary>
            public void Set(Vector3 origin, Vector3 dest)
            {
                position    = origin;
                destination = dest;
                movedDistSq = 0;

                movement = destination - position;
                totalDistSq = movement.sqrMagnitude;
            }
        }

        [SerializeField] LightningEffectConfiguration config;

        [SerializeField]             GameObject             animatedSpritePrefab;
        [SerializeField] private     float                  spriteWidth          = 1.3f;
        private                      List<ControlPoint>     controlPoints        = new List<ControlPoint>();
        private                      List<SpriteRenderer>   spriteRenderers      = new List<SpriteRenderer>();
        /// <summary>
        /// Number of segments. controlPoints holds steps + 1 points, and only indices 1 to steps -
        /// 1 ever move.
        /// </summary>
        private                      int                    steps;
        /// <summary>
        /// Time since the control points last moved, compared with config.freezeTime in Update.
        /// </summary>
        private                      float                  freezeTimeWaited;
        private                      float                  livedTime;
        /// <summary>
        /// Cosine and sine of the bolt's direction in the x-y plane, used to aim the random noise.
        /// </summary>
        private                      float                  azimuthCos, azimuthSin;
        private                      float                  stepX, stepY, stepZ;
        /// <summary>
        /// Last realtimeSinceStartup seen outside play mode, used there to compute frame time.
        /// </summary>
        private                      float                  editorTime;

        protected float SpriteWidth
        {
            get { return spriteWidth * config.scale; }
        }

        public void TriggerLighting(Vector2 origin, Vector2 destination)
        {
            // Only x and y come from the arguments. The z values already in config are kept, and
            // the parabolic path uses them for its height.
            config.origin = new Vector3(origin.x, origin.y, config.origin.z);
            config.destination = new Vector3(destination.x, destination.y, config.destination.z);
            Build();
        }

        [ContextMenu("Fire the Laser")]
        void Build()
        {
            var dest = config.destination - config.origin;
            var distance = dest.magnitude;

            // Rounds the segment count so that a remainder of exactly half a part rounds down.
            // Distance 10 with partsLength 3 gives ceil(2.83) = 3 steps; distance 5 gives
            // ceil(1.17) = 2, which enters the branch below.
            steps = (int) Mathf.Ceil((distance / config.partsLength) - 0.5f);
            if (steps < 3)
            {
                // adjust the noise so that 2 sub divisions still looks ok
                var oldPartsLength = config.partsLength;
                // With distance 5 and partsLength 3, partsLength becomes 1.67 and noise is scaled
                // by 1.67 / 3, about 0.56, so the jitter stays in proportion to the shorter parts.
                // steps itself is not recomputed.
                config.partsLength = distance / 3;
                config.noise *= config.partsLength / oldPartsLength;
            }

            // Starts the freeze counter between freezeTime and twice freezeTime. The first running
            // Update therefore already meets the threshold and moves the points, and later moves
            // keep this random phase.
            freezeTimeWaited = config.freezeTime + (UnityEngine.Random.value * config.freezeTime);
            livedTime = 0;


            // Angle of the origin-to-destination line in the x-y plane; only its cosine and sine
            // are kept.
            var azimuth = Mathf.Atan2(config.destination.y - config.origin.y, config.destination.x - config.origin.x);
            azimuthCos = Mathf.Cos(azimuth);
            azimuthSin = Mathf.Sin(azimuth);

            // Only the linear type needs per-step offsets worked out in advance; parabolic
            // positions are computed for each index on request.
            switch (config.type)
            {
                case LightningEffectType.Linear:
                    CalculateLinearParams();
                    break;
                case LightningEffectType.Parabolic:
                    // no optimizations, yet
                    break;
            }

            // Order matters: the sprite count comes from the control points, and CreateSprites
            // ends by laying the sprites along those points.
            CreateControlPoints();
            CreateSprites();
            // Resets every sprite to white at full opacity.
            SetSpriteRendererOpacity(1.0f);
        }

        private void SetSpriteRendererOpacity(float opacity)
        {
            for(int i = 0; i < spriteRenderers.Count; ++i)
            {
                spriteRenderers[i].color = new Color(1, 1, 1, opacity);
            }
        }

        void CalculateLinearParams()
        {
            // The step values are read only for inner points, and with steps at 0 there are none,
            // so skipping the division is harmless.
            if (steps > 0)
            {  
                // stepping in equal steps from origin to destination
                stepX = (config.destination.x - config.origin.x) / steps;
                stepY = (config.destination.y - config.origin.y) / steps;
                stepZ = (config.destination.z - config.origin.z) / steps;
            }
        }

        void CreateControlPoints()
        {
            // The list is rebuilt from scratch. Both endpoints use the same point as origin and
            // destination, so they have zero movement, while each inner point starts at one random
            // spot and drifts toward a second.
            controlPoints.Clear();

            // create origin ctrl point
            controlPoints.Add(new ControlPoint(config.origin, config.origin));

            // create intermediate ctrl points
            for (var i = 1; i < steps; ++i)
            {
                var p1 = GetRandomPositionForControlPoint(i);
                var p2 = GetRandomPositionForControlPoint(i);
                controlPoints.Add(new ControlPoint(p1, p2));
            }

            // create destination ctrl point
            controlPoints.Add(new ControlPoint(config.destination, config.destination));
        }

        /// <summary>
        /// Evenly spaced point on the straight line: index 0 is the origin and index steps is the
        /// destination.
        /// </summary>
        Vector3 GetPerfectPositionForControlPointLinear(int index)
        {
            return new Vector3(config.origin.x + index * stepX,
                               config.origin.y + index * stepY,
                               config.origin.z + index * stepZ);
        }

        Vector3 GetPerfectPositionForControlPointParabolic(int index)
        {
            // stepR is the index's fraction of the whole path, used as the t of a quadratic
            // Bezier.
            var stepR = (float)index / (float)steps;

            // The control point is the bolt's midpoint raised in y by the larger endpoint z. For
            // origin (0,0,0) and destination (4,0,2), the midpoint (2,0,1) becomes (2,2,1), and
            // stepR 0.5 gives 0.25·origin + 0.5·control + 0.25·destination = (2,1,1).
            var origin = (config.destination - config.origin) * 0.5f + config.origin;
            origin.y += Mathf.Max(config.destination.z, config.origin.z);

            Vector3 y0 = (1 - stepR) * (1 - stepR) * config.origin;
            Vector3 y1 = 2 * stepR * (1 - stepR) * origin;
            Vector3 y2 = stepR * stepR * config.destination;

            return y0 + y1 + y2;
        }

        Vector3 GetPerfectPositionForControlPoint(int index)
        {
            switch (config.type)
            {
                case LightningEffectType.Parabolic:
                    return GetPerfectPositionForControlPointParabolic(index);
                case LightningEffectType.Linear:
                // Any type other than Parabolic falls back to the linear layout.
                default:
                    return GetPerfectPositionForControlPointLinear(index);
            }
        }

        Vector3 GetRandomPositionForControlPoint(int index)
        {
            var result = GetPerfectPositionForControlPoint(index);
            // The noise is weighted across the bolt. For a horizontal bolt the sine is 0, so x
            // gets no jitter and y varies by up to half of config.noise either way; a vertical
            // bolt is the reverse.
            var noiseX = Mathf.Abs(0.5f * config.noise * azimuthSin);
            var noiseY = Mathf.Abs(0.5f * config.noise * azimuthCos);

            // Random.value in 0..1 maps to a uniform offset from -noiseX to +noiseX, and likewise
            // for y. z stays on the ideal path.
            result.x += -(noiseX) + (2 * UnityEngine.Random.value * noiseX);
            result.y += -(noiseY) + (2 * UnityEngine.Random.value * noiseY);

            return result;
        }

        void CleanupSprites()
        {
            for (int i = 0; i < spriteRenderers.Count; i++)
            {
                // The null checks skip renderers whose objects are already gone; the rest are
                // handed to the pool manager, and the list is then emptied.
                if (spriteRenderers[i] != null && spriteRenderers[i].gameObject != null)
                {
                    Dravetor.Patterns.UnitySingleton<Dravetor.Patterns.LazyAssetPoolManager>.Instance.Destroy(spriteRenderers[i].gameObject);
                }
            }
            spriteRenderers.Clear();
        }

        void CreateSprites()
        {
            CleanupSprites();

            // One sprite per gap between consecutive control points, so steps + 1 points give
            // steps sprites.
            for (var i = 0; i < controlPoints.Count - 1; ++i)
            {
                var newChild = Dravetor.Patterns.UnitySingleton<Dravetor.Patterns.LazyAssetPoolManager>.Instance.Instantiate(animatedSpritePrefab);
                spriteRenderers.Add(newChild.GetComponent<SpriteRenderer>());
            }
            UpdateSprites();
        }

        void UpdateSprites()
        {
            // Reveals the bolt from the origin end by enabling only sprites whose index is below
            // showableSprites. moveSpeed 20, livedTime 0.1 and partsLength 1 give 2 visible
            // sprites; right after Build livedTime is 0, so none show.
            var displayedDistance = config.moveSpeed * livedTime;
            int showableSprites = Mathf.CeilToInt(displayedDistance / config.partsLength);

            if (controlPoints.Count > 1)
            {
                var p1 = controlPoints[0].position;
                var j = 0;
                for (var i = 1; i < controlPoints.Count; ++i)
                {
                    var cp = controlPoints[i];
                    var p0 = p1;
                    p1 = cp.position;
                    // Each sprite spans from the previous point to the current one.
                    // spriteRenderers must hold at least controlPoints.Count - 1 entries, which
                    // CreateSprites ensures.
                    UpdateSprite(spriteRenderers[j], p0, p1);

                    // remove/add renderer exposure according to the speed
                    spriteRenderers[j].enabled = j < showableSprites;
                    j++;
                }
            }
        }

        void UpdateSprite(SpriteRenderer spriteRenderer, Vector3 p1, Vector3 p2)
        {
            // Drops z so the angle and length are measured in the x-y plane. The sprite is
            // anchored at the segment start, turned to the segment's angle and stretched in x to
            // match its length; a segment 2.6 long with spriteWidth 1.3 gives an x scale of 2.
            p1.z = p2.z = 0;
            var dir = p2 - p1;

            var angle = Mathf.Atan2(p2.y - p1.y, p2.x - p1.x) * Mathf.Rad2Deg;
            spriteRenderer.transform.position = p1;
            spriteRenderer.transform.localEulerAngles = new Vector3(0, 0, angle);
            spriteRenderer.transform.localScale = new Vector3(dir.magnitude / spriteWidth, config.scale, config.scale);
        }

        void UpdateControlPointsAndSprites(float dt)
        {
            // Only inner points move; the endpoints at index 0 and index steps stay fixed.
            for (var i = 1; i < steps; ++i)
            {
                var cp = controlPoints[i];

                // expand movement by speed.
                float mx = cp.movement.x * dt;
                float my = cp.movement.y * dt;
                float mz = cp.movement.z * dt;

                // dt here is the step factor passed from Update, so each call moves the point by
                // that fraction of its movement vector.
                var movedDistSq = (mx * mx) + (my * my) + (mz * mz);

                // Tracks squared distance without taking the root of the total, using (a + b)² =
                // a² + b² + 2ab for steps in the same direction. A squared distance of 1 already
                // moved plus a squared step of 4 gives 1 + 4 + 2·√4 = 9, which is 3².
                cp.movedDistSq += movedDistSq + (2 * Mathf.Sqrt(cp.movedDistSq * movedDistSq));
                cp.position.x += mx;
                cp.position.y += my;
                cp.position.z += mz;

                // Any overshoot is kept: position is not clamped, and the new leg starts from the
                // old destination.
                if (cp.movedDistSq > cp.totalDistSq)
                {
                    // this cp reached its destination
                    // pick a new one and set is as the new destination
                    // mantaining the old as an anchor
                    cp.Set(cp.destination, GetRandomPositionForControlPoint(i));
                }
            }

            // UpdateSprites is called only from here and from CreateSprites, so the number of
            // revealed sprites also grows only when the points move.
            UpdateSprites();
        }

        bool IsRunning()
        {
            // Before any Build, livedTime is 0, so the bolt counts as running whenever duration is
            // above 0.
            return livedTime < config.duration;
        }

        public void Update()
        {
            var dt = Time.deltaTime;
            // Outside play mode, frame time is the change in realtimeSinceStartup since the last
            // call.
            if (!Application.isPlaying)
            {
                dt = Time.realtimeSinceStartup - editorTime;
                editorTime = Time.realtimeSinceStartup;
            }

            if (!IsRunning())
            {
                return;
            }

            livedTime += dt;
            freezeTimeWaited += dt;

            if (freezeTimeWaited >= config.freezeTime)
            {
                // The step factor grows with the time waited: volatility 5 after 0.1 s gives 0.5,
                // moving each inner point half of its movement vector. Subtracting freezeTime
                // afterwards keeps any remainder for the next move.
                var vol = config.volatility * freezeTimeWaited;
                UpdateControlPointsAndSprites(vol);

                // clear the freeze counter
                freezeTimeWaited -= config.freezeTime;
            }

            // Checked again after advancing, so the frame that crosses duration also tears down
            // the bolt.
            if (!IsRunning())
            {
                controlPoints.Clear();
                CleanupSprites();
                // Outside play mode only the sprites are cleared, and the object itself is kept.
                if (Application.isPlaying)
                {
                    Dravetor.Patterns.UnitySingleton<Dravetor.Patterns.LazyAssetPoolManager>.Instance.Destroy(gameObject);
                }
            }
        }
    }
}
