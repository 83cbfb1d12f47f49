// Stand-in of the engine's physics, only what the scripts ask: box colliders, ray and box casts,
// ignored pairs, trigger messages each frame, and rigidbody motion with gravity, drag and impulses.
// There is no collision response: falls end through the scripts' own ground rays.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Impulse
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    /// <summary>
    /// Collision carries no data in this stub and no collision messages are sent, unlike Unity,
    /// whose Collision holds the other collider, the contact points and the relative velocity.
    /// </summary>
    public class Collision { }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }

        /// <summary>The rigidbody's transform when the collider has one, else the collider's.</summary>
        public Transform transform
        {
            get
            {
                if (collider == null) return null;
                Rigidbody rb = collider.attachedRigidbody;
                return rb != null ? rb.transform : collider.transform;
            }
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        /// <summary>The box in world space: centre, half extents along its own axes, and its rotation.</summary>
        internal virtual bool Box(out Vector3 center, out Vector3 half, out Quaternion rotation)
        {
            center = transform.position;
            half = Vector3.Scale(transform.lossyScale, Vector3.one) * 0.5f;
            rotation = transform.rotation;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool Box(out Vector3 c, out Vector3 half, out Quaternion rotation)
        {
            c = transform.TransformPoint(center);
            Vector3 s = transform.lossyScale;
            half = new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)) * 0.5f;
            rotation = transform.rotation;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        /// <summary>
        /// Simulate never applies angularVelocity, so bodies here never turn by it; Unity rotates a
        /// body by its angular velocity each physics step.
        /// </summary>
        public Vector3 angularVelocity;
        public float drag;
        internal float mass = 1f;
        public bool isKinematic;
        public bool useGravity = true;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // This stub changes velocity at once, even on a kinematic body. Unity adds the force
            // during the next physics step, and the force has no effect on a kinematic body.
            velocity += mode == ForceMode.Impulse ? force / mass : force / mass * EngineHost.step;
        }
    }

    public static class Physics
    {
        internal const int DefaultRaycastLayers = ~(1 << 2);
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore)
            {
                ignored.Add((a, b));
                ignored.Add((b, a));
            }
            else
            {
                ignored.Remove((a, b));
                ignored.Remove((b, a));
            }
        }

        static IEnumerable<Collider> Colliders(int mask, QueryTriggerInteraction q)
        {
            foreach (GameObject go in World.objects.ToArray())
            {
                if (!go.activeInHierarchy || (mask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.components)
                {
                    if (c is Collider col && col.enabled && !col.destroyed && !(col.isTrigger && q == QueryTriggerInteraction.Ignore)) yield return col;
                }
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, q);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, q);

        /// <summary>The nearest box hit within the distance; a ray that starts inside a box, or on its surface, does not hit it.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return false;
            float best = maxDistance;
            bool found = false;
            foreach (Collider col in Colliders(layerMask, q))
            {
                col.Box(out Vector3 center, out Vector3 half, out Quaternion rot);
                Quaternion inv = Quaternion.Inverse(rot);
                if (RayBox(inv * (origin - center), inv * dir, half, out float dist, out Vector3 localNormal) && dist <= best)
                {
                    best = dist;
                    found = true;
                    hitInfo = new RaycastHit { point = origin + dir * dist, normal = rot * localNormal, distance = dist, collider = col };
                }
            }
            return found;
        }

        /// <summary>Sweeps an upright box; boxes it starts in or touches are not hit.</summary>
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 dir = direction.normalized;
            float best = maxDistance;
            bool found = false;
            foreach (Collider col in Colliders(layerMask, QueryTriggerInteraction.UseGlobal))
            {
                // The orientation argument is ignored, and each collider is widened to its
                // world-axis bounding box. A rotated box is therefore hit at the same distance or
                // earlier than in Unity, which sweeps the exact oriented shapes.
                Bounds(col, out Vector3 c, out Vector3 half);
                if (RayBox(center - c, dir, half + halfExtents, out float dist, out Vector3 normal) && dist <= best)
                {
                    best = dist;
                    found = true;
                    hitInfo = new RaycastHit { point = center + dir * dist, normal = normal, distance = dist, collider = col };
                }
            }
            return found;
        }

        static void Bounds(Collider col, out Vector3 center, out Vector3 half)
        {
            col.Box(out center, out Vector3 h, out Quaternion rot);
            Vector3 ax = rot * new Vector3(h.x, 0, 0), ay = rot * new Vector3(0, h.y, 0), az = rot * new Vector3(0, 0, h.z);
            half = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
        }

        static bool RayBox(Vector3 o, Vector3 d, Vector3 half, out float dist, out Vector3 normal)
        {
            dist = 0;
            normal = Vector3.zero;
            if (Math.Abs(o.x) <= half.x && Math.Abs(o.y) <= half.y && Math.Abs(o.z) <= half.z) return false;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z, hi = i == 0 ? half.x : i == 1 ? half.y : half.z;
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < -hi || oi > hi) return false;
                    continue;
                }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                Vector3 n = new Vector3(i == 0 ? 1 : 0, i == 1 ? 1 : 0, i == 2 ? 1 : 0) * (di > 0 ? -1 : 1);
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tMin)
                {
                    tMin = t1;
                    normal = n;
                }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (tMin < 0) return false;
            dist = tMin;
            return true;
        }

        /// <summary>Separating axis test of two boxes; touching faces do not overlap.</summary>
        static bool Overlap(Collider a, Collider b)
        {
            a.Box(out Vector3 ca, out Vector3 ha, out Quaternion ra);
            b.Box(out Vector3 cb, out Vector3 hb, out Quaternion rb);
            Vector3[] axA = { ra * Vector3.right, ra * Vector3.up, ra * Vector3.forward };
            Vector3[] axB = { rb * Vector3.right, rb * Vector3.up, rb * Vector3.forward };
            var axes = new List<Vector3>(axA.Concat(axB));
            foreach (Vector3 u in axA)
            {
                foreach (Vector3 v in axB)
                {
                    Vector3 c = Vector3.Cross(u, v);
                    if (c.sqrMagnitude > 1e-6f) axes.Add(c.normalized);
                }
            }
            Vector3 d = cb - ca;
            foreach (Vector3 axis in axes)
            {
                float pa = ha.x * Math.Abs(Vector3.Dot(axA[0], axis)) + ha.y * Math.Abs(Vector3.Dot(axA[1], axis)) + ha.z * Math.Abs(Vector3.Dot(axA[2], axis));
                float pb = hb.x * Math.Abs(Vector3.Dot(axB[0], axis)) + hb.y * Math.Abs(Vector3.Dot(axB[1], axis)) + hb.z * Math.Abs(Vector3.Dot(axB[2], axis));
                if (Math.Abs(Vector3.Dot(d, axis)) >= pa + pb - 1e-4f) return false;
            }
            return true;
        }

        /// <summary>One physics step: rigidbodies move, then trigger messages are sent.</summary>
        internal static void Simulate(float dt)
        {
            foreach (GameObject go in World.objects.ToArray())
            {
                Rigidbody rb = go.activeInHierarchy ? go.GetComponent<Rigidbody>() : null;
                if (rb == null || rb.isKinematic) continue;
                if (rb.useGravity) rb.velocity += new Vector3(0, -9.81f, 0) * dt;
                rb.velocity *= Math.Max(0f, 1f - rb.drag * dt);
                go.transform.position += rb.velocity * dt;
            }

            Collider[] all = Colliders(~0, QueryTriggerInteraction.Collide).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
            {
                for (int j = i + 1; j < all.Length; j++)
                {
                    Collider a = all[i], b = all[j];
                    // A pair gets trigger messages here even when neither collider has a
                    // Rigidbody. Unity sends trigger messages only when at least one of the two
                    // colliders has a Rigidbody attached.
                    if ((a.isTrigger || b.isTrigger) && !ignored.Contains((a, b)) && a.go != b.go && Overlap(a, b))
                    {
                        now.Add(touching.Contains((b, a)) ? (b, a) : (a, b));
                    }
                }
            }
            foreach (var pair in now) Message(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in touching)
            {
                if (!now.Contains(pair)) Message(pair, "OnTriggerExit");
            }
            touching = now;
        }

        static void Message((Collider, Collider) pair, string message)
        {
            Send(pair.Item1, pair.Item2, message);
            Send(pair.Item2, pair.Item1, message);
        }

        static void Send(Collider self, Collider other, string message)
        {
            if (self.destroyed || other.destroyed) return;
            var targets = new List<GameObject> { self.gameObject };
            Rigidbody rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (GameObject go in targets)
            {
                foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (!mb.destroyed && mb.awoken) World.Send(mb, message, other);
                }
            }
        }

        internal static void Reset()
        {
            ignored.Clear();
            touching.Clear();
        }
    }
}
