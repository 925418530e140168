// Stand-in for UnityEngine's Animator (and AnimatorStateInfo, AnimatorControllerParameter) and the
// legacy Animation component. They hold parameters, speed and the controller; no clip is played.
namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public class AnimatorControllerParameter
    {
    }

    public struct AnimatorStateInfo
    {
    }

    public class Animator : Behaviour
    {
    }

    public class Animation : Behaviour
    {
    }
}
