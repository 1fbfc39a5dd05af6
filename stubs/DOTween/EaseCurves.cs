// Stand-in for DOTween (DG.Tweening): the easing equations of the eases the project uses.
using System;

namespace DG.Tweening
{
    static class EaseCurves
    {
        /// <summary>
        /// Back eases always use this overshoot here; DOTween lets SetEase pass another.
        /// </summary>
        const float Overshoot = 1.70158f;

        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.OutQuint: t -= 1f; return t * t * t * t * t + 1f;
                case Ease.InBack: return t * t * ((Overshoot + 1f) * t - Overshoot);
                case Ease.OutBack: t -= 1f; return t * t * ((Overshoot + 1f) * t + Overshoot) + 1f;
                default: return -t * (t - 2f);
            }
        }
    }
}
