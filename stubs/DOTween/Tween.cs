// Stand-in for DOTween (DG.Tweening): a tween's timing (delay, ease, loops), its callbacks and Kill.
namespace DG.Tweening
{
    public abstract class Tween
    {
        internal float duration;
        internal float delay;
        internal Ease ease = Ease.OutQuad;
        internal int loops = 1;
        /// <summary>
        /// Left unset, this is Yoyo, the enum's only member, whereas DOTween defaults to Restart;
        /// with one loop both end at 1.
        /// </summary>
        internal LoopType loopType;
        internal TweenCallback onStart;
        internal TweenCallback onComplete;
        internal bool active = true;
        float elapsed;
        bool started;

        internal Tween(float duration)
        {
            this.duration = duration;
            DOTween.Add(this);
        }

        /// <summary>Reads the start value; called once the delay has passed.</summary>
        internal abstract void Begin();

        /// <summary>Sets the value at the eased progress t through one loop.</summary>
        internal abstract void Apply(float t);

        internal void Step(float deltaTime)
        {
            elapsed += deltaTime;
            if (elapsed < delay)
                return;
            StartOnce();
            float time = elapsed - delay;
            if (loops >= 0 && time >= duration * loops)
            {
                Complete();
                return;
            }
            int loop = duration > 0f ? (int)(time / duration) : 0;
            float progress = duration > 0f ? (time - loop * duration) / duration : 1f;
            if (loopType == LoopType.Yoyo && loop % 2 == 1)
                progress = 1f - progress;
            Apply(EaseCurves.Evaluate(ease, progress));
        }

        internal void Complete()
        {
            StartOnce();
            Apply(loopType == LoopType.Yoyo && loops % 2 == 0 ? 0f : 1f);
            active = false;
            if (onComplete != null)
                onComplete();
        }

        void StartOnce()
        {
            if (started)
                return;
            started = true;
            Begin();
            if (onStart != null)
                onStart();
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener(float duration) : base(duration) { }
    }
}
