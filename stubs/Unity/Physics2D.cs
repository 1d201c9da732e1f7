// Stand-in for the engine's (Unity's) 2D physics: rigidbodies with velocity and gravity, box and circle colliders as
// axis-aligned bounds, overlap raising OnTrigger*2D / OnCollision*2D messages, pushing bodies out of solid colliders,
// and raycasts against the bounds.
using System;
using System.Collections.Generic;
using System.Linq;
using StubEngine;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    [Flags] public enum RigidbodyConstraints2D { None = 0, FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4, FreezePosition = 3, FreezeAll = 7 }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public RigidbodyType2D bodyType { get; set; }
        public bool simulated { get; set; } = true;
        public bool fixedAngle { get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation; }
        public RigidbodyConstraints2D constraints { get; set; }
        /// <summary>
        /// An empty body: this stub has no sleeping bodies to wake, while Unity's WakeUp wakes a
        /// sleeping Rigidbody2D.
        /// </summary>
        public void WakeUp() { }
        public void AddForce(Vector2 f) => AddForce(f, ForceMode2D.Force);
        public void AddForce(Vector2 f, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            velocity += mode == ForceMode2D.Impulse ? f / mass : f / mass * Time.fixedDeltaTime;
        }
        /// <summary>
        /// The point is ignored, so no torque results. Unity's AddForceAtPosition also spins the
        /// body when the point lies off its centre of mass.
        /// </summary>
        public void AddForceAtPosition(Vector2 f, Vector2 p) => AddForce(f);
        public void AddTorque(float t) => AddTorque(t, ForceMode2D.Force);
        /// <summary>
        /// Divides by mass, where Unity divides by the body's rotational inertia. The result is
        /// then turned into degrees per second, the unit angularVelocity has in Unity.
        /// </summary>
        public void AddTorque(float t, ForceMode2D mode) { if (bodyType == RigidbodyType2D.Dynamic) angularVelocity += (mode == ForceMode2D.Impulse ? t : t * Time.fixedDeltaTime) / mass * Mathf.Rad2Deg; }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal virtual Vector2 LocalSize => Vector2.one;
        public Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                Vector2 size = LocalSize;
                Vector3 c = transform.TransformPoint(offset);
                // The size ignores the transform's rotation, so a rotated collider keeps its
                // unrotated extents. Unity's bounds grow to enclose the rotated shape.
                return new Bounds(c, new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0));
            }
        }
    }
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector2 LocalSize => size;
    }
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// The circle counts as a square with side 2 × radius for overlap, separation and raycasts,
        /// so corners touch where Unity's round collider would not. The default radius 0.5 gives a
        /// 1 × 1 box.
        /// </summary>
        internal override Vector2 LocalSize => new Vector2(radius * 2, radius * 2);
    }

    public struct ContactPoint2D
    {
        public Vector2 normal;
        public Collider2D collider;
    }
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public ContactPoint2D[] contacts { get; internal set; } = new ContactPoint2D[0];
    }
    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point, normal;
        public float distance;
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D h) => h.collider != null;
    }

    public static class Physics2D
    {
        public static Vector2 gravity { get; set; } = new Vector2(0, -9.81f);
        public static bool queriesHitTriggers { get; set; } = true;
        public const int DefaultRaycastLayers = -5;
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();
        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        public static void IgnoreLayerCollision(int a, int b) => IgnoreLayerCollision(a, b, true);
        public static void IgnoreLayerCollision(int a, int b, bool ignore)
        {
            if (ignore) { ignoredLayers.Add((a, b)); ignoredLayers.Add((b, a)); } else { ignoredLayers.Remove((a, b)); ignoredLayers.Remove((b, a)); }
        }

        static List<Collider2D> Colliders() => Engine.AllGameObjects(false).SelectMany(g => g.GetComponents<Collider2D>()).Where(c => c.enabled).ToList();

        /// <summary>One physics step: move the bodies, then find the pairs that touch and send their messages.</summary>
        internal static void Simulate(float dt)
        {
            foreach (var rb in Engine.AllGameObjects(false).SelectMany(g => g.GetComponents<Rigidbody2D>()).ToList())
            {
                if (!rb.simulated || rb.bodyType == RigidbodyType2D.Static) continue;
                if (rb.bodyType == RigidbodyType2D.Dynamic)
                {
                    rb.velocity += gravity * rb.gravityScale * dt;
                    if (rb.drag > 0) rb.velocity *= Math.Max(0f, 1f - rb.drag * dt);
                }
                Vector2 v = rb.velocity;
                if ((rb.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0;
                if ((rb.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0;
                rb.transform.position += (Vector3)(v * dt);
                if (!rb.fixedAngle && rb.angularVelocity != 0) rb.transform.Rotate(0, 0, rb.angularVelocity * dt);
            }
            var cols = Colliders();
            var now = new HashSet<(Collider2D, Collider2D)>();
            var events = new List<(string msg, Collider2D a, Collider2D b, Vector2 normal)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    // A pair keeps its order from step to step (objects move in the hierarchy when they are re-parented).
                    Collider2D a = cols[i], b = cols[j];
                    if (a.instanceId > b.instanceId) { a = cols[j]; b = cols[i]; }
                    Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    // A kinematic body touching a static collider or another kinematic body still
                    // gets OnCollision messages here. Unity sends those only when full kinematic
                    // contacts are turned on.
                    if (ra == null && rb == null) continue;
                    if (ra != null && ra == rb) continue;
                    if (ignoredLayers.Contains((a.gameObject.layer, b.gameObject.layer))) continue;
                    Bounds ba = a.bounds, bb = b.bounds;
                    if (!ba.Intersects(bb)) continue;
                    var key = (a, b);
                    now.Add(key);
                    bool trigger = a.isTrigger || b.isTrigger;
                    bool first = !touching.Contains(key);
                    Vector2 normal = Vector2.zero;
                    if (!trigger) normal = Separate(a, ra, b, rb, ba, bb);
                    events.Add(((trigger ? "OnTrigger" : "OnCollision") + (first ? "Enter2D" : "Stay2D"), a, b, normal));
                }
            foreach (var old in touching)
                if (!now.Contains(old) && old.Item1 && old.Item2)
                    events.Add(((old.Item1.isTrigger || old.Item2.isTrigger ? "OnTrigger" : "OnCollision") + "Exit2D", old.Item1, old.Item2, Vector2.zero));
            touching = now;
            foreach (var e in events)
            {
                if (e.msg.StartsWith("OnTrigger")) { Send(e.a, e.msg, e.b); Send(e.b, e.msg, e.a); }
                else { Send(e.a, e.msg, MakeCollision(e.b, e.normal)); Send(e.b, e.msg, MakeCollision(e.a, -e.normal)); }
            }
        }
        static Collision2D MakeCollision(Collider2D other, Vector2 normal) => new Collision2D
        {
            collider = other,
            contacts = new[] { new ContactPoint2D { collider = other, normal = normal } }
        };
        static void Send(Collider2D target, string msg, object arg)
        {
            if (!target || !target.gameObject.activeInHierarchy) return;
            Engine.SendMessageTo(target.gameObject, msg, arg, true);
            var rb = target.attachedRigidbody;
            if (rb != null && rb.gameObject != target.gameObject) Engine.SendMessageTo(rb.gameObject, msg, arg, true);
        }
        /// <summary>Pushes the moving body out of the other along the shallower axis; returns the normal for a.</summary>
        static Vector2 Separate(Collider2D a, Rigidbody2D ra, Collider2D b, Rigidbody2D rb, Bounds ba, Bounds bb)
        {
            float dx = Math.Min(ba.max.x - bb.min.x, bb.max.x - ba.min.x);
            float dy = Math.Min(ba.max.y - bb.min.y, bb.max.y - ba.min.y);
            Vector2 n = dx < dy ? new Vector2(ba.center.x < bb.center.x ? -1 : 1, 0) : new Vector2(0, ba.center.y < bb.center.y ? -1 : 1);
            float depth = dx < dy ? dx : dy;
            bool movA = ra != null && ra.bodyType == RigidbodyType2D.Dynamic, movB = rb != null && rb.bodyType == RigidbodyType2D.Dynamic;
            if (movA && !movB) Push(ra, n, depth);
            else if (movB && !movA) Push(rb, -n, depth);
            else if (movA && movB) { Push(ra, n, depth / 2); Push(rb, -n, depth / 2); }
            return n;
        }
        static void Push(Rigidbody2D r, Vector2 n, float depth)
        {
            r.transform.position += (Vector3)(n * depth);
            float into = Vector2.Dot(r.velocity, n);
            if (into < 0) r.velocity -= n * into;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 dir, float distance, int layerMask) => RaycastAll(origin, dir, distance, layerMask).FirstOrDefault();
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 dir, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            dir = dir.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && !queriesHitTriggers) continue;
                Bounds b = c.bounds;
                if (SlabHit(origin, dir, b, out float t, out Vector2 n) && t <= distance)
                    hits.Add(new RaycastHit2D { collider = c, distance = t, point = origin + dir * t, normal = n });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
        static bool SlabHit(Vector2 o, Vector2 d, Bounds b, out float t, out Vector2 n)
        {
            float tmin = 0, tmax = float.PositiveInfinity; n = Vector2.zero; t = 0;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float mn = axis == 0 ? b.min.x : b.min.y, mx = axis == 0 ? b.max.x : b.max.y;
                if (Math.Abs(da) < 1e-8f) { if (oa < mn || oa > mx) return false; continue; }
                float t1 = (mn - oa) / da, t2 = (mx - oa) / da;
                if (t1 > t2) { var s = t1; t1 = t2; t2 = s; }
                if (t1 > tmin) { tmin = t1; n = axis == 0 ? new Vector2(-Math.Sign(da), 0) : new Vector2(0, -Math.Sign(da)); }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            t = tmin; return true;
        }
        internal static void Reset() { touching.Clear(); ignoredLayers.Clear(); }
    }
}
