// Stand-in for UnityEngine's 2D physics (Collider2D and its kinds, Rigidbody2D, Collision2D,
// RaycastHit2D, ContactFilter2D, Physics2D). Colliders and bodies hold their values; the
// queries (OverlapCircle, OverlapPoint, Raycast) test the shapes of the enabled colliders on
// active objects for real (boxes and capsules by their axis-aligned bounds). The frame loop runs
// a simple step after each FixedUpdate (Physics2D.Step): simulated bodies that are not Static move
// by their velocity, Dynamic ones after gravity × gravityScale is added to it (no damping); a
// Dynamic body's solid collider that then meets a solid collider of no body or of a Static or
// Kinematic one (layer matrix and excludeLayers honoured) is put on top of it and stops falling
// (no other pushing apart, nor between Dynamic bodies), then every
// pair of overlapping colliders that Unity would let meet (a non-Static body on one side for a
// trigger, a Dynamic one for a collision; layer matrix and excludeLayers honoured) gets
// OnTriggerEnter2D/Stay2D/Exit2D or OnCollisionEnter2D/Stay2D/Exit2D on the scripts of both
// objects (and of a body's object above them), disabled scripts too; a collider that is disabled
// or destroyed ends its contacts at once.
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

        // The corners of the shape, world space (the bounds' corners but for polygons).
        internal virtual Vector2[] Outline()
        {
            Bounds b = bounds;
            return new[] { new Vector2(b.min.x, b.min.y), new Vector2(b.max.x, b.min.y), new Vector2(b.max.x, b.max.y), new Vector2(b.min.x, b.max.y) };
        }

        // The body the collider moves with: a Rigidbody2D on its object or the nearest one above.
        internal Rigidbody2D Body => gameObject == null ? null : gameObject.GetComponentInParent<Rigidbody2D>(true);

        // Called by the frame loop when the collider is disabled, its object deactivated or destroyed.
        private void OnDisable() { Physics2D.EndContacts(this); }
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

        internal float WorldRadius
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

        internal override Vector2[] Outline() => WorldPoints();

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

        /// <summary>
        /// This stub sets the transform at once. Unity moves the body during the next physics step,
        /// so the new position appears only after that step.
        /// </summary>
        public void MovePosition(Vector2 position) { this.position = position; }

        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic || mass <= 0f) return;
            // With ForceMode2D.Force, this stub changes the velocity at the call. Unity gathers
            // the force and applies it in the next physics step, so a linearVelocity read straight
            // after the call differs.
            linearVelocity += mode == ForceMode2D.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
        }

        /// <summary>
        /// This stub does nothing here because no body in it ever sleeps. In Unity, the call wakes
        /// a sleeping body.
        /// </summary>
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

    /// <summary>
    /// This stub holds no settings. Unity's ContactFilter2D carries layer-mask, depth, normal-angle
    /// and trigger options, which the queries that take it apply.
    /// </summary>
    public struct ContactFilter2D
    {
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        private static readonly bool[,] ignored = new bool[32, 32];

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);

        public static void IgnoreLayerCollision(int layer1, int layer2) => IgnoreLayerCollision(layer1, layer2, true);

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) throw new ArgumentOutOfRangeException("layer numbers must be between 0 and 31");
            ignored[layer1, layer2] = ignore;
            ignored[layer2, layer1] = ignore;
        }

        internal static void Reset()
        {
            Array.Clear(ignored, 0, ignored.Length);
            contacts.Clear();
        }

        // ---- the step: bodies move by their velocity, then contacts begin, last and end ----

        private sealed class Contact
        {
            public Collider2D a, b;
            public bool trigger, seen;
        }

        // Keyed by the two colliders' creation order, the lower first.
        private static readonly Dictionary<(long, long), Contact> contacts = new Dictionary<(long, long), Contact>();

        private static (long, long) Key(Collider2D a, Collider2D b) => a.m_Order < b.m_Order ? (a.m_Order, b.m_Order) : (b.m_Order, a.m_Order);

        internal static void Step(float dt)
        {
            foreach (Object o in Object.FindAll(typeof(Rigidbody2D), false))
            {
                var rb = (Rigidbody2D)o;
                if (!rb.simulated || rb.bodyType == RigidbodyType2D.Static) continue;
                if (rb.bodyType == RigidbodyType2D.Dynamic) rb.linearVelocity += gravity * rb.gravityScale * dt;
                Vector2 v = rb.linearVelocity;
                if ((rb.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0f;
                if ((rb.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0f;
                if (v.x != 0f || v.y != 0f) rb.position += v * dt;
            }

            var live = new List<Collider2D>();
            var bodies = new List<Rigidbody2D>();
            foreach (Object o in Object.FindAll(typeof(Collider2D), false))
            {
                var c = (Collider2D)o;
                if (!c.enabled) continue;
                Rigidbody2D rb = c.Body;
                if (rb != null && !rb.simulated) continue;
                live.Add(c);
                bodies.Add(rb);
            }
            // A Dynamic body that meets a solid collider of no body, a Static or a Kinematic one lands on it.
            for (int i = 0; i < live.Count; i++)
            {
                Collider2D a = live[i];
                Rigidbody2D ra = bodies[i];
                if (ra == null || ra.bodyType != RigidbodyType2D.Dynamic || a.isTrigger) continue;
                for (int j = 0; j < live.Count; j++)
                {
                    Collider2D b = live[j];
                    Rigidbody2D rbb = bodies[j];
                    if (b.isTrigger || (rbb != null && rbb.bodyType == RigidbodyType2D.Dynamic)) continue;
                    int la = a.gameObject.layer, lb = b.gameObject.layer;
                    if (ignored[la, lb] || Excludes(a, ra, lb) || Excludes(b, rbb, la) || !Touch(a, b)) continue;
                    ra.position += new Vector2(0f, b.bounds.max.y - a.bounds.min.y);
                    if (ra.linearVelocity.y < 0f) ra.linearVelocity = new Vector2(ra.linearVelocity.x, 0f);
                }
            }

            var events = new List<KeyValuePair<Contact, string>>();
            foreach (Contact k in contacts.Values) k.seen = false;
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    Rigidbody2D ra = bodies[i], rbb = bodies[j];
                    if (ra != null && ReferenceEquals(ra, rbb)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    RigidbodyType2D ta = ra == null ? RigidbodyType2D.Static : ra.bodyType, tb = rbb == null ? RigidbodyType2D.Static : rbb.bodyType;
                    if (trigger ? ta == RigidbodyType2D.Static && tb == RigidbodyType2D.Static : ta != RigidbodyType2D.Dynamic && tb != RigidbodyType2D.Dynamic) continue;
                    int la = a.gameObject.layer, lb = b.gameObject.layer;
                    if (ignored[la, lb] || Excludes(a, ra, lb) || Excludes(b, rbb, la) || !Touch(a, b)) continue;
                    (long, long) key = Key(a, b);
                    if (contacts.TryGetValue(key, out Contact k) && k.trigger == trigger)
                    {
                        k.seen = true;
                        events.Add(new KeyValuePair<Contact, string>(k, "Stay2D"));
                        continue;
                    }
                    if (k != null) events.Add(new KeyValuePair<Contact, string>(k, "Exit2D"));
                    k = new Contact { a = a, b = b, trigger = trigger, seen = true };
                    contacts[key] = k;
                    events.Add(new KeyValuePair<Contact, string>(k, "Enter2D"));
                }
            }
            var ended = new List<(long, long)>();
            foreach (KeyValuePair<(long, long), Contact> e in contacts)
                if (!e.Value.seen) { ended.Add(e.Key); events.Add(new KeyValuePair<Contact, string>(e.Value, "Exit2D")); }
            foreach ((long, long) key in ended) contacts.Remove(key);

            foreach (KeyValuePair<Contact, string> e in events)
            {
                Contact k = e.Key;
                // A script earlier in the list may have ended the contact (disabled or destroyed a side).
                if (e.Value != "Exit2D" && (!contacts.TryGetValue(Key(k.a, k.b), out Contact now) || now != k)) continue;
                Send(k, e.Value);
            }
        }

        private static bool Excludes(Collider2D c, Rigidbody2D rb, int otherLayer) =>
            (c.excludeLayers & (1 << otherLayer)) != 0 || (rb != null && (rb.excludeLayers & (1 << otherLayer)) != 0);

        // Whether two shapes overlap: circles exactly, polygons by their corners and edges, boxes
        // and capsules by their bounds.
        internal static bool Touch(Collider2D a, Collider2D b)
        {
            Bounds ba = a.bounds, bb = b.bounds;
            if (ba.min.x > bb.max.x || bb.min.x > ba.max.x || ba.min.y > bb.max.y || bb.min.y > ba.max.y) return false;
            if (a is CircleCollider2D ca) return b.OverlapCircle(ca.Center, ca.WorldRadius);
            if (b is CircleCollider2D cb) return a.OverlapCircle(cb.Center, cb.WorldRadius);
            if (!(a is PolygonCollider2D) && !(b is PolygonCollider2D)) return true;
            Vector2[] pa = a.Outline(), pb = b.Outline();
            foreach (Vector2 p in pa) if (b.OverlapPoint(p)) return true;
            foreach (Vector2 p in pb) if (a.OverlapPoint(p)) return true;
            for (int i = 0, i0 = pa.Length - 1; i < pa.Length; i0 = i++)
                for (int j = 0, j0 = pb.Length - 1; j < pb.Length; j0 = j++)
                    if (Cross(pa[i0], pa[i], pb[j0], pb[j])) return true;
            return false;
        }

        private static float Side(Vector2 o, Vector2 a, Vector2 b) => (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);

        private static bool Cross(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2) =>
            Side(p1, p2, q1) * Side(p1, p2, q2) <= 0f && Side(q1, q2, p1) * Side(q1, q2, p2) <= 0f;

        // Ends the contacts of a collider that is disabled, deactivated or destroyed.
        internal static void EndContacts(Collider2D c)
        {
            if (contacts.Count == 0) return;
            var ended = new List<KeyValuePair<(long, long), Contact>>();
            foreach (KeyValuePair<(long, long), Contact> e in contacts)
                if (ReferenceEquals(e.Value.a, c) || ReferenceEquals(e.Value.b, c)) ended.Add(e);
            foreach (KeyValuePair<(long, long), Contact> e in ended)
            {
                contacts.Remove(e.Key);
                Send(e.Value, "Exit2D");
            }
        }

        // The message to the scripts of each side about the other side.
        private static void Send(Contact k, string phase)
        {
            string message = (k.trigger ? "OnTrigger" : "OnCollision") + phase;
            SendTo(k.a, k.b, message, k.trigger);
            SendTo(k.b, k.a, message, k.trigger);
        }

        private static void SendTo(Collider2D self, Collider2D other, string message, bool trigger)
        {
            if (self.m_Destroyed || self.gameObject == null) return;
            object arg = trigger ? (object)other : new Collision2D { collider = other };
            Engine.SendContactMessage(self.gameObject, message, arg);
            Rigidbody2D rb = self.Body;
            if (rb != null && rb.gameObject != self.gameObject) Engine.SendContactMessage(rb.gameObject, message, arg);
        }

        private static List<Collider2D> Live(int layerMask)
        {
            var list = new List<Collider2D>();
            foreach (Object o in Object.FindAll(typeof(Collider2D), false))
            {
                var c = (Collider2D)o;
                // This stub does not skip colliders whose body has simulated set to false, though
                // Step does. Unity's queries do not find such colliders.
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0) list.Add(c);
            }
            return list;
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
            // This stub returns the first overlapping collider in find order. When several
            // overlap, Unity returns the one with the lowest z coordinate.
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>
        /// The filter is ignored in this stub, so every enabled collider on any layer counts. Unity
        /// applies the filter's settings.
        /// </summary>
        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results) =>
            Fill(Live(AllLayers).FindAll(c => c.OverlapCircle(point, radius)), results);

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results) => OverlapCircleNonAlloc(point, radius, results, DefaultRaycastLayers);

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask) =>
            Fill(Live(layerMask).FindAll(c => c.OverlapCircle(point, radius)), results);

        public static Collider2D OverlapPoint(Vector2 point) => OverlapPoint(point, DefaultRaycastLayers);

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            Collider2D[] all = OverlapPointAll(point, layerMask);
            // This stub returns the first overlapping collider in find order. When several
            // overlap, Unity returns the one with the lowest z coordinate.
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
