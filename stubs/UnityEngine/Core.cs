// Stand-in for UnityEngine's object model (Object, Component, Behaviour, MonoBehaviour,
// GameObject, Transform, ScriptableObject): no engine here, these hold the scene graph in memory.
namespace UnityEngine
{
    public class Object
    {
    }

    public class Component : Object
    {
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
    }

    public class RectTransform : Transform
    {
    }

    public sealed class GameObject : Object
    {
    }

    public class ScriptableObject : Object
    {
    }
}
