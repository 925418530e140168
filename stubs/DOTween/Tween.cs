// Stand-in for DOTween (DG.Tweening): the tween classes, their callbacks and the enums the scripts name.
namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic,
        InQuart, OutQuart,
        InQuint,
        InBack, OutBack,
        OutElastic,
        OutBounce,
        OutFlash
    }

    public enum LoopType { Restart, Yoyo }

    public enum RotateMode { Fast, FastBeyond360, LocalAxisAdd }

    public enum PathType { CatmullRom }

    public enum PathMode { Full }

    public enum ShakeRandomnessMode { Full }

    public enum LinkBehaviour { KillOnDisable }

    public abstract class Tween
    {
    }

    public abstract class Tweener : Tween
    {
    }

    public sealed class Sequence : Tween
    {
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : DG.Tweening.Tweener where TPlugOptions : struct
    {
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct FloatOptions
    {
    }
}
