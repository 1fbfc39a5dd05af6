/*
 * Plays frame-by-frame sprite clips on a SpriteRenderer, usable both in play mode and in the
 * editor. Play picks a clip by id and Reset shows its first frame. Each Update then adds elapsed
 * time and advances at most one tick once a frame period has passed. At the end of a clip it wraps
 * if looping or holds the last frame, and fires a one-shot end callback. SetTimeData lets outside
 * code overwrite the timing state directly.
 */
using log4net;
using System;
using System.Linq;
using UnityEngine;

namespace Dravetor.Animation2D {
    [ExecuteInEditMode]
    public class SpriteAnimator : MonoBehaviour {

        private static readonly ILog logger = LogManager.GetLogger(typeof(SpriteAnimator));

        [SerializeField]
        public SpriteAnimationClip[] animationClips;
        [SerializeField]
        public SpriteRenderer spriteRenderer;
        [SerializeField]
        public string startClipId;

        private float currentAccumTime;
        /// <summary>
        /// Stays -1 until a clip is started, because Reset sets it to 0.
        /// </summary>
        private int currentTick = -1;
        public float CurrentAccumTime {
            get {
                return currentAccumTime;
            }
        }
        public int CurrentTick {
            get {
                return currentTick;
            }
        }
        private float editorLastTime;
        private SpriteAnimationClip currentAnimationClip;

        public SpriteAnimationClip CurrentClip {
            get {
                return currentAnimationClip;
            }
        }

        /// <summary>
        /// One-shot: Update clears it before invoking it, so the callback may register a new one
        /// without it being lost.
        /// </summary>
        private Action onEndCallback;
        public Action OnEndCallback {
            set {
                onEndCallback = value;
            }
        }

        public bool IsPaused {set;get;}

        private void Start() {
            if (!string.IsNullOrEmpty(startClipId)){
                Play(startClipId);
            }
        }

        /// <summary>
        /// Does a linear search where the first clip with a matching id wins. An unknown id or a
        /// null clip array leaves the current clip and timing untouched. Replaying the current id
        /// restarts it from frame 0.
        /// </summary>
        public void Play(string clipId) {
            if (animationClips == null) {
                return;
            }

            for (int i = 0; i < animationClips.Length; i++) {
                SpriteAnimationClip clip = animationClips[i];
                if (clip.id == clipId) {
                    currentAnimationClip = clip;
                    Reset();
                    return;
                }
            }
        }


        public bool HasClip(string clipId) {
            if (animationClips == null) {
                return false;
            }

            return animationClips.Any(clip => clip.id == clipId);
        }


        private void Update() {
            if (currentAnimationClip == null || IsPaused) {
                return;
            }

            // Edit mode measures real elapsed time against the last recorded realtimeSinceStartup
            // instead of Time.deltaTime.
            if (Application.isPlaying){
                currentAccumTime += Time.deltaTime;
            } else {
                currentAccumTime += Time.realtimeSinceStartup - editorLastTime;
                editorLastTime = Time.realtimeSinceStartup;
            }

            if (currentAnimationClip.clips == null ||
                currentAnimationClip.clips.Length <= 0) {
                logger.ErrorFormat("Broken clip for {0} clipID {1}", name, startClipId);
                return;
            }

            // Seconds per frame; the default frameRate of 15 gives about 0.0667 s. A frameRate of
            // 0 gives an infinite delay, so the tick never advances.
            float delayTime = 1f / currentAnimationClip.frameRate;

            bool hasEnded = false;

            int oldTick = currentTick;

            // Only one tick per Update, and leftover time is dropped rather than carried. For
            // example, 0.1 s accumulated at 0.0667 s per frame yields one tick and 0 s remaining.
            if (currentAccumTime >= delayTime) {
                currentTick++;
                currentAccumTime = 0f;

                // With 4 frames, tick 4 wraps to 0 when looping or is held at 3 otherwise. A
                // non-looping clip reports hasEnded on every later period, but the callback has
                // already been cleared.
                if (currentAnimationClip.isLooping &&
                    currentTick >= currentAnimationClip.clips.Length) {
                    currentTick = 0;
                    hasEnded = true;
                } else if(!currentAnimationClip.isLooping &&
                    currentTick >= currentAnimationClip.clips.Length) {
                    currentTick = currentAnimationClip.clips.Length - 1;
                    hasEnded = true;
                }

                if (hasEnded &&
                    onEndCallback != null) {
                    var c = onEndCallback;
                    onEndCallback = null;
                    c();
                }
            }

            // In play mode the sprite is written only when the tick changed. In the editor it is
            // written every Update.
            if ((oldTick != currentTick &&
                currentAnimationClip != null) ||
                !Application.isPlaying) {

                spriteRenderer.sprite = currentAnimationClip.clips[currentTick];

            }

        }

        /// <summary>
        /// Unity also calls a method named Reset when the component is added or reset in the
        /// editor. With no clip, it only zeroes the timing.
        /// </summary>
        void Reset() {
            currentAccumTime = 0f;
            currentTick = 0;
            if (currentAnimationClip != null 
                && currentTick >= 0 
                && currentTick < currentAnimationClip.clips.Length) {
                spriteRenderer.sprite = currentAnimationClip.clips[currentTick];
            }

        }

        /// <summary>
        /// Does not touch the sprite. In play mode the new frame appears only once a later tick
        /// changes currentTick.
        /// </summary>
        public void SetTimeData(float time, int tick) {
            currentAccumTime = time;
            currentTick = tick;
        }
    }


    /// <summary>
    /// One named clip: id is matched by Play and HasClip, clips holds the frames in display order,
    /// and frameRate is frames per second.
    /// </summary>
    [Serializable]
    public class SpriteAnimationClip {
        [SerializeField]
        public string id;
        [SerializeField]
        public Sprite[] clips;
        [SerializeField]
        public bool isLooping;
        [SerializeField]
        public int frameRate = 15;
    }
}
