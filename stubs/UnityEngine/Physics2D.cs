// Stand-in for UnityEngine's 2D physics (Collider2D and its kinds, Rigidbody2D, Collision2D,
// RaycastHit2D, ContactFilter2D, Physics2D). Colliders and bodies hold their values; the
// queries (OverlapCircle, OverlapPoint, Raycast) test the shapes of the enabled colliders on
// active objects for real (boxes and capsules by their axis-aligned bounds). There is no
// simulation step: bodies do not move by themselves and no collision messages are sent; after each
// FixedUpdate, a trigger that overlaps another collider sends the trigger messages (SendTriggers).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    [Flags]
    public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezePosition = 3, FreezeRotation = 4, FreezeAll = 7 }

    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }

    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public enum RigidbodyInterpolation2D { None = 0, Interpolate = 1, Extrapolate = 2 }

    public enum RigidbodySleepMode2D { NeverSleep = 0, StartAwake = 1, StartAsleep = 2 }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public LayerMask excludeLayers { get; set; }

        internal Vector2 Center => transform == null ? offset : (Vector2)transform.TransformPoint(offset);

        internal Vector2 AbsScale
        {
            get
            {
                Vector3 s = transform == null ? Vector3.one : transform.lossyScale;
                return new Vector2(Math.Abs(s.x), Math.Abs(s.y));
            }
        }

        // World-space box around the shape.
        public abstract Bounds bounds { get; }

        public virtual bool OverlapPoint(Vector2 point)
        {
            Bounds b = bounds;
            return point.x >= b.min.x && point.x <= b.max.x && point.y >= b.min.y && point.y <= b.max.y;
        }

        // The point of the shape nearest to `position` (the point itself when inside).
        public virtual Vector2 ClosestPoint(Vector2 position)
        {
            Bounds b = bounds;
            return new Vector2(Mathf.Clamp(position.x, b.min.x, b.max.x), Mathf.Clamp(position.y, b.min.y, b.max.y));
        }

        internal virtual bool OverlapCircle(Vector2 center, float radius) => (ClosestPoint(center) - center).sqrMagnitude <= radius * radius;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                Vector2 s = Vector2.Scale(size, AbsScale);
                return new Bounds(Center, new Vector3(s.x, s.y, 0f));
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        private float WorldRadius
        {
            get
            {
                Vector2 s = AbsScale;
                return radius * Math.Max(s.x, s.y);
            }
        }

        public override Bounds bounds
        {
            get
            {
                float r = WorldRadius;
                return new Bounds(Center, new Vector3(2f * r, 2f * r, 0f));
            }
        }

        public override bool OverlapPoint(Vector2 point) => (point - Center).sqrMagnitude <= WorldRadius * WorldRadius;

        public override Vector2 ClosestPoint(Vector2 position)
        {
            Vector2 d = position - Center;
            float r = WorldRadius;
            return d.sqrMagnitude <= r * r ? position : Center + d.normalized * r;
        }
    }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        public override Bounds bounds
        {
            get
            {
                Vector2 s = Vector2.Scale(size, AbsScale);
                return new Bounds(Center, new Vector3(s.x, s.y, 0f));
            }
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        // Unity's default polygon for a collider added without a sprite.
        private Vector2[] m_Points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

        private Vector2[] WorldPoints()
        {
            var w = new Vector2[m_Points.Length];
            for (int i = 0; i < w.Length; i++) w[i] = transform == null ? m_Points[i] + offset : (Vector2)transform.TransformPoint(m_Points[i] + offset);
            return w;
        }

        public override Bounds bounds
        {
            get
            {
                Vector2[] w = WorldPoints();
                if (w.Length == 0) return new Bounds(Center, Vector3.zero);
                var b = new Bounds(w[0], Vector3.zero);
                foreach (Vector2 p in w) b.Encapsulate(p);
                return b;
            }
        }

        public override bool OverlapPoint(Vector2 point)
        {
            Vector2[] w = WorldPoints();
            bool inside = false;
            for (int i = 0, j = w.Length - 1; i < w.Length; j = i++)
            {
                if ((w[i].y > point.y) != (w[j].y > point.y) &&
                    point.x < (w[j].x - w[i].x) * (point.y - w[i].y) / (w[j].y - w[i].y) + w[i].x)
                    inside = !inside;
            }
            return inside;
        }

        public override Vector2 ClosestPoint(Vector2 position)
        {
            if (OverlapPoint(position)) return position;
            Vector2[] w = WorldPoints();
            Vector2 best = position;
            float bestD = float.PositiveInfinity;
            for (int i = 0, j = w.Length - 1; i < w.Length; j = i++)
            {
                Vector2 a = w[j], b = w[i], ab = b - a;
                float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(position - a, ab) / ab.sqrMagnitude) : 0f;
                Vector2 p = a + ab * t;
                float d = (p - position).sqrMagnitude;
                if (d < bestD) { bestD = d; best = p; }
            }
            return best;
        }
    }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }
        public bool simulated { get; set; } = true;
        public float mass { get; set; } = 1f;
        public float gravityScale { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public Vector2 linearVelocity { get; set; }
        public float angularVelocity { get; set; }
        public RigidbodyConstraints2D constraints { get; set; }
        public CollisionDetectionMode2D collisionDetectionMode { get; set; }
        public RigidbodyInterpolation2D interpolation { get; set; }
        public RigidbodySleepMode2D sleepMode { get; set; } = RigidbodySleepMode2D.StartAwake;
        public LayerMask excludeLayers { get; set; }

        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0;
            set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation;
        }

        public Vector2 position
        {
            get => transform == null ? Vector2.zero : (Vector2)transform.position;
            set { if (transform != null) transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        public void MovePosition(Vector2 position) { this.position = position; }

        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic || mass <= 0f) return;
            linearVelocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
        }

        public void WakeUp() { }
    }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct ContactFilter2D
    {
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        private static readonly bool[,] ignored = new bool[32, 32];

        public static void IgnoreLayerCollision(int layer1, int layer2) => IgnoreLayerCollision(layer1, layer2, true);

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) throw new ArgumentOutOfRangeException("layer numbers must be between 0 and 31");
            ignored[layer1, layer2] = ignore;
            ignored[layer2, layer1] = ignore;
        }

        private static List<Collider2D> Live(int layerMask)
        {
            var list = new List<Collider2D>();
            foreach (Object o in Object.FindAll(typeof(Collider2D), false))
            {
                var c = (Collider2D)o;
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0) list.Add(c);
            }
            return list;
        }

        private static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        // Pairs where one collider is a trigger, one of the two has a Rigidbody2D, the layers are
        // not ignored and the bounds overlap: OnTriggerEnter2D once to the scripts of both objects,
        // OnTriggerStay2D while they keep overlapping, OnTriggerExit2D when they part.
        internal static void SendTriggers()
        {
            List<Collider2D> live = Live(AllLayers);
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    if (!a.isTrigger && !b.isTrigger || a.gameObject == b.gameObject) continue;
                    if (a.GetComponentInParent<Rigidbody2D>() == null && b.GetComponentInParent<Rigidbody2D>() == null) continue;
                    if (ignored[a.gameObject.layer, b.gameObject.layer]) continue;
                    Bounds p = a.bounds, q = b.bounds;
                    if (p.min.x > q.max.x || q.min.x > p.max.x || p.min.y > q.max.y || q.min.y > p.max.y) continue;
                    now.Add(touching.Contains((b, a)) ? (b, a) : (a, b));
                }
            var before = touching;
            touching = now;
            foreach (var pair in now) SendTrigger(pair, before.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            foreach (var pair in before) if (!now.Contains(pair)) SendTrigger(pair, "OnTriggerExit2D");
        }

        private static void SendTrigger((Collider2D a, Collider2D b) pair, string message)
        {
            if (Object.IsAlive(pair.a) && Object.IsAlive(pair.b)) Engine.SendPhysicsMessage(pair.a.gameObject, message, pair.b);
            if (Object.IsAlive(pair.a) && Object.IsAlive(pair.b)) Engine.SendPhysicsMessage(pair.b.gameObject, message, pair.a);
        }

        private static int Fill(List<Collider2D> found, Collider2D[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius) => OverlapCircleAll(point, radius, DefaultRaycastLayers);

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) =>
            Live(layerMask).FindAll(c => c.OverlapCircle(point, radius)).ToArray();

        public static Collider2D OverlapCircle(Vector2 point, float radius) => OverlapCircle(point, radius, DefaultRaycastLayers);

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask)
        {
            Collider2D[] all = OverlapCircleAll(point, radius, layerMask);
            return all.Length > 0 ? all[0] : null;
        }

        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results) =>
            Fill(Live(AllLayers).FindAll(c => c.OverlapCircle(point, radius)), results);

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results) => OverlapCircleNonAlloc(point, radius, results, DefaultRaycastLayers);

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask) =>
            Fill(Live(layerMask).FindAll(c => c.OverlapCircle(point, radius)), results);

        public static Collider2D OverlapPoint(Vector2 point) => OverlapPoint(point, DefaultRaycastLayers);

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            Collider2D[] all = OverlapPointAll(point, layerMask);
            return all.Length > 0 ? all[0] : null;
        }

        public static Collider2D[] OverlapPointAll(Vector2 point) => OverlapPointAll(point, DefaultRaycastLayers);

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask) => Live(layerMask).FindAll(c => c.OverlapPoint(point)).ToArray();

        // Hits sorted by distance along the ray; circles exactly, other shapes by their bounds.
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Live(layerMask))
            {
                float t;
                Vector2 normal;
                if (c is CircleCollider2D circle)
                {
                    Bounds b = circle.bounds;
                    float r = b.extents.x;
                    Vector2 oc = origin - (Vector2)b.center;
                    float bq = Vector2.Dot(oc, dir), cq = oc.sqrMagnitude - r * r;
                    if (cq <= 0f) { t = 0f; normal = -dir; }
                    else
                    {
                        float disc = bq * bq - cq;
                        if (disc < 0f || bq > 0f) continue;
                        t = -bq - (float)Math.Sqrt(disc);
                        normal = (origin + dir * t - (Vector2)b.center).normalized;
                    }
                }
                else if (!RayBox(origin, dir, c.bounds, out t, out normal)) continue;
                if (t < 0f || t > distance) continue;
                hits.Add(new RaycastHit2D { collider = c, distance = t, point = origin + dir * t, normal = normal });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        private static bool RayBox(Vector2 o, Vector2 d, Bounds b, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = -d;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector2 nmin = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = o[axis], da = d[axis], lo = b.min[axis], hi = b.max[axis];
                if (Math.Abs(da) < 1e-8f)
                {
                    if (oa < lo || oa > hi) return false;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                Vector2 n1 = Vector2.zero; n1[axis] = -1f;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; n1[axis] = 1f; }
                if (t1 > tmin) { tmin = t1; nmin = n1; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (tmax < 0f) return false;
            t = Math.Max(0f, tmin);
            if (tmin > 0f) normal = nmin;
            return true;
        }
    }
}
