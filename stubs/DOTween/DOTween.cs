// Stand-in for DOTween (DG.Tweening.DOTween): creates tweens and runs them once a frame from a hidden runner object.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent runner;

        internal static void Add(Tween tween)
        {
            if (runner == null)
            {
                // A new runner means a new world: tweens of the old one are dropped.
                tweens.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenComponent>();
            }
            tweens.Add(tween);
        }

        internal static void Update()
        {
            foreach (var tween in tweens.ToArray())
            {
                if (!tween.active)
                    continue;
                try
                {
                    // Every tween advances by the scaled Time.deltaTime here; DOTween also has a
                    // global DOTween.timeScale and SetUpdate for tweens that ignore Unity's time
                    // scale, and this stub has neither.
                    tween.Step(Time.deltaTime);
                }
                catch (Exception e)
                {
                    // Safe mode: a tween whose target or callback fails is killed, not the frame.
                    tween.active = false;
                    Debug.LogWarning("DOTween: a tween was killed after an error: " + e.Message);
                }
            }
            tweens.RemoveAll(t => !t.active);
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return new TweenerCore<float, float, FloatOptions>(duration, () =>
            {
                float start = getter();
                return t => start + (endValue - start) * t;
            }, setter);
        }

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return new TweenerCore<int, int, NoOptions>(duration, () =>
            {
                int start = getter();
                return t => (int)Math.Round(start + (endValue - start) * (double)t);
            }, setter);
        }

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return new TweenerCore<Vector2, Vector2, VectorOptions>(duration, () =>
            {
                Vector2 start = getter();
                return t => start + (endValue - start) * t;
            }, setter);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            return new TweenerCore<Vector3, Vector3, VectorOptions>(duration, () =>
            {
                Vector3 start = getter();
                return t => start + (endValue - start) * t;
            }, setter);
        }

        public static TweenerCore<Color, Color, ColorOptions> To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            return new TweenerCore<Color, Color, ColorOptions>(duration, () =>
            {
                Color s = getter();
                return t => new Color(s.r + (endValue.r - s.r) * t, s.g + (endValue.g - s.g) * t,
                    s.b + (endValue.b - s.b) * t, s.a + (endValue.a - s.a) * t);
            }, setter);
        }

        /// <summary>Shakes the value along direction, vibrato half-swings dying away, and ends where it began.
        /// Elasticity scales the swings back past the start.</summary>
        public static TweenerCore<Vector3, Vector3[], Vector3ArrayOptions> Punch(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 direction, float duration, int vibrato = 10, float elasticity = 1f)
        {
            return new TweenerCore<Vector3, Vector3[], Vector3ArrayOptions>(duration, () =>
            {
                Vector3 start = getter();
                return t =>
                {
                    float swing = (float)Math.Sin(t * vibrato * Math.PI);
                    if (swing < 0f)
                        swing *= elasticity;
                    return start + direction * (swing * (1f - t));
                };
            }, setter);
        }
    }
}

namespace DG.Tweening.Core
{
    /// <summary>The hidden object that runs the tweens each frame.</summary>
    public class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.Update();
        }
    }
}
