// Stand-in for DOTween (DG.Tweening): the enums and callback delegates the project uses.
namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { OutQuad, InSine, OutSine, InOutSine, OutQuint, InBack, OutBack }

    /// <summary>
    /// DOTween also has Restart, its default, and Incremental.
    /// </summary>
    public enum LoopType { Yoyo }

    public enum RotateMode { Fast, FastBeyond360 }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions { }

    public struct FloatOptions { }

    public struct VectorOptions { }

    public struct ColorOptions { }

    public struct QuaternionOptions { }

    public struct Vector3ArrayOptions { }
}
