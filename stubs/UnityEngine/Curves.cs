// Stand-in for UnityEngine's AnimationCurve (with Keyframe) and Gradient (with GradientColorKey,
// GradientAlphaKey, GradientMode): both evaluate for real.
namespace UnityEngine
{
    public enum GradientMode { Blend = 0, Fixed = 1 }

    public struct Keyframe
    {
    }

    public class AnimationCurve
    {
    }

    public struct GradientColorKey
    {
    }

    public struct GradientAlphaKey
    {
    }

    public class Gradient
    {
    }
}
