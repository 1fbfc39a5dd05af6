// Stand-in for DOTween (DG.Tweening.Core.TweenerCore): a tweener that moves one value through a getter and setter.
using System;

namespace DG.Tweening.Core
{
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        readonly Func<Func<float, T1>> begin;
        readonly DOSetter<T1> setter;
        Func<float, T1> valueAt;

        /// <param name="begin">Reads the start value and returns the value at a given eased progress.</param>
        internal TweenerCore(float duration, Func<Func<float, T1>> begin, DOSetter<T1> setter) : base(duration)
        {
            this.begin = begin;
            this.setter = setter;
        }

        internal override void Begin()
        {
            valueAt = begin();
        }

        internal override void Apply(float t)
        {
            setter(valueAt(t));
        }
    }
}
