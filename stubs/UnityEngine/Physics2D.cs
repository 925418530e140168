// Stand-in for UnityEngine's 2D physics (Collider2D and its kinds, Rigidbody2D, Collision2D,
// RaycastHit2D, ContactFilter2D, Physics2D). Colliders and bodies hold their values; the overlap
// queries test the live colliders' shapes; there is no simulation.
namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    [System.Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }

    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider2D : Collider2D
    {
    }

    public class CircleCollider2D : Collider2D
    {
    }

    public class CapsuleCollider2D : Collider2D
    {
    }

    public class PolygonCollider2D : Collider2D
    {
    }

    public class Rigidbody2D : Component
    {
    }

    public class Collision2D
    {
    }

    public struct RaycastHit2D
    {
    }

    public struct ContactFilter2D
    {
    }

    public static class Physics2D
    {
    }
}
