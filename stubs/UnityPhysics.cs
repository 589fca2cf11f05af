// Stand-in for Unity's physics: layers, sphere and box colliders, ray and sphere casts, rigidbodies, spring joints, collision messages and a plain fixed step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        // Unity's built-in layers plus the user layers of the project's settings.
        static readonly string[] layerNames = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", "Player", "Weapon", "grappleLayer" };

        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => layerName == null ? -1 : Array.IndexOf(layerNames, layerName);

        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (string n in names) { int layer = NameToLayer(n); if (layer >= 0) mask |= 1 << layer; }
            return mask;
        }
    }

    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        internal Collider hitCollider;
        public Collider collider => hitCollider;
        public Rigidbody rigidbody => hitCollider != null ? hitCollider.attachedRigidbody : null;
        // As in Unity: the transform of the rigidbody that was hit, else of the collider.
        public Transform transform { get { Rigidbody rb = rigidbody; return rb != null ? rb.transform : hitCollider != null ? hitCollider.transform : null; } }
    }

    /// <summary>
    /// This stub's Collision carries only the other collider, its body and its object. Unity's
    /// Collision also gives contact points, relative velocity and impulse.
    /// </summary>
    public class Collision
    {
        internal Collision(Collider other)
        {
            collider = other; rigidbody = other.attachedRigidbody;
            gameObject = rigidbody != null ? rigidbody.gameObject : other.gameObject;
        }
        public Collider collider { get; }
        public Rigidbody rigidbody { get; }
        public GameObject gameObject { get; }
        public Transform transform => gameObject != null ? gameObject.transform : null;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public Vector3 center;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal Vector3 WorldScale() { Vector3 s = transform.lossyScale; return new Vector3(MathF.Abs(s.x), MathF.Abs(s.y), MathF.Abs(s.z)); }

        // Sweeps a sphere of radius r (0: a ray) from o along unit d. False on a miss or when the start already overlaps.
        internal abstract bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 point, out Vector3 normal);
        // Distance from a sphere (c, r) to this shape (negative: overlap depth); n points from the shape toward the sphere.
        internal abstract float Separation(Vector3 c, float r, out Vector3 n);
        // The sphere that stands for this collider when it moves with a dynamic body.
        internal abstract float BodyRadius();
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal float WorldRadius() { Vector3 s = WorldScale(); return radius * MathF.Max(s.x, MathF.Max(s.y, s.z)); }
        internal override float BodyRadius() => WorldRadius();

        internal override bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 point, out Vector3 normal)
        {
            t = 0; point = normal = Vector3.zero;
            Vector3 c = WorldCenter, m = o - c;
            float R = WorldRadius(), reach = R + r;
            float b = Vector3.Dot(m, d), k = m.sqrMagnitude - reach * reach;
            if (k < 0 || b > 0) return false;
            float disc = b * b - k;
            if (disc < 0) return false;
            t = -b - MathF.Sqrt(disc);
            Vector3 at = o + d * t;
            normal = (at - c).normalized;
            point = c + normal * R;
            return true;
        }

        internal override float Separation(Vector3 c, float r, out Vector3 n)
        {
            Vector3 d = c - WorldCenter;
            float dist = d.magnitude;
            n = dist > 1e-6f ? d / dist : Vector3.up;
            return dist - r - WorldRadius();
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal Vector3 HalfExtents() => Vector3.Scale(size, WorldScale()) * 0.5f;
        internal override float BodyRadius() { Vector3 h = HalfExtents(); return MathF.Max(h.x, MathF.Max(h.y, h.z)); }

        static float Get(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
        static Vector3 Axis(int i, float s) => i == 0 ? new Vector3(s, 0, 0) : i == 1 ? new Vector3(0, s, 0) : new Vector3(0, 0, s);
        static Vector3 Clamp(Vector3 p, Vector3 h) =>
            new Vector3(Math.Clamp(p.x, -h.x, h.x), Math.Clamp(p.y, -h.y, h.y), Math.Clamp(p.z, -h.z, h.z));

        // Sphere casts use the box grown by the radius (corners included), as a ray; the point lies on the box itself.
        internal override bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 point, out Vector3 normal)
        {
            t = 0; point = normal = Vector3.zero;
            Quaternion rot = transform.rotation, inv = Quaternion.Inverse(rot);
            Vector3 c = WorldCenter, h = HalfExtents();
            Vector3 lo = inv * (o - c), ld = inv * d;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity, sign = 0;
            int axis = -1;
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                float oi = Get(lo, i), di = Get(ld, i), hi = Get(h, i) + r;
                if (MathF.Abs(oi) >= hi) inside = false;
                if (MathF.Abs(di) < 1e-9f) { if (MathF.Abs(oi) > hi) return false; continue; }
                float t1 = (-hi - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; axis = i; sign = di > 0 ? -1 : 1; }
                if (t2 < tmax) tmax = t2;
            }
            if (inside || axis < 0 || tmin > tmax || tmin < 0) return false;
            t = tmin;
            point = c + rot * Clamp(lo + ld * tmin, h);
            normal = rot * Axis(axis, sign);
            return true;
        }

        internal override float Separation(Vector3 c, float r, out Vector3 n)
        {
            Quaternion rot = transform.rotation;
            Vector3 h = HalfExtents();
            Vector3 lp = Quaternion.Inverse(rot) * (c - WorldCenter);
            Vector3 d = lp - Clamp(lp, h);
            float dist = d.magnitude;
            if (dist > 1e-6f) { n = rot * (d / dist); return dist - r; }
            int axis = 0; float best = float.MaxValue;
            for (int i = 0; i < 3; i++) { float depth = Get(h, i) - MathF.Abs(Get(lp, i)); if (depth < best) { best = depth; axis = i; } }
            n = rot * Axis(axis, Get(lp, axis) >= 0 ? 1 : -1);
            return -best - r;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 linearVelocity;
        /// <summary>
        /// Bodies here never rotate, so freezeRotation and angularDamping have no effect. In Unity
        /// they control the body's angular motion.
        /// </summary>
        public bool isKinematic, useGravity = true, freezeRotation;
        public float linearDamping, angularDamping = 0.05f, mass = 1f;

        internal Vector3 acceleration, velocityChange, moveTarget;
        internal bool moveRequested;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        internal float InverseMass => 1f / MathF.Max(mass, 1e-7f);

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: acceleration += force * InverseMass; break;
                case ForceMode.Acceleration: acceleration += force; break;
                case ForceMode.Impulse: velocityChange += force * InverseMass; break;
                case ForceMode.VelocityChange: velocityChange += force; break;
            }
        }

        public void MovePosition(Vector3 position) { moveTarget = position; moveRequested = true; }
    }

    public class SpringJoint : Component
    {
        /// <summary>
        /// autoConfigureConnectedAnchor is never read in this stub, so connectedAnchor stays
        /// exactly as set. In Unity, a true value makes the joint work out the connected anchor
        /// from where the bodies are.
        /// </summary>
        public bool autoConfigureConnectedAnchor = true;
        public Vector3 anchor, connectedAnchor;
        public float spring = 10f, damper = 0.2f, minDistance, maxDistance, massScale = 1f;

        // Pulls the body back toward the connected anchor outside [minDistance, maxDistance]; the rope holds, it doesn't push.
        internal void Pull(Rigidbody rb, float dt)
        {
            Vector3 a = transform.TransformPoint(anchor);
            Vector3 d = connectedAnchor - a;
            float dist = d.magnitude;
            if (dist < 1e-6f) return;
            Vector3 dir = d / dist, v = rb.linearVelocity;
            float toward = Vector3.Dot(v, dir), k = massScale * rb.InverseMass * dt;
            if (dist > maxDistance)
            {
                v += dir * (MathF.Max(0f, spring * (dist - maxDistance) - damper * toward) * k);
                toward = Vector3.Dot(v, dir);
                if (toward < 0) v -= dir * toward;
            }
            else if (dist < minDistance)
            {
                v -= dir * (MathF.Max(0f, spring * (minDistance - dist) + damper * toward) * k);
                toward = Vector3.Dot(v, dir);
                if (toward > 0) v -= dir * toward;
            }
            rb.linearVelocity = v;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2, DefaultRaycastLayers = ~IgnoreRaycastLayer, AllLayers = -1;
        static readonly Vector3 defaultGravity = new Vector3(0, -9.81f, 0);
        public static Vector3 gravity = defaultGravity;
        const float Skin = 0.05f;
        static readonly List<(Collider a, Collider b)> contacts = new List<(Collider, Collider)>();

        static Physics() { Engine.reset += () => { gravity = defaultGravity; contacts.Clear(); }; }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Cast(origin, 0f, direction, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Cast(origin, 0f, direction, out _, maxDistance, layerMask);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Cast(origin, MathF.Max(radius, 0f), direction, out hitInfo, maxDistance, layerMask);

        static bool Cast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            if (direction.sqrMagnitude < 1e-12f) return false;
            Vector3 d = direction.normalized;
            bool found = false;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                int layer = c.gameObject.layer;
                if (!c.enabled || layer < 0 || layer > 31 || (layerMask & (1 << layer)) == 0) continue;
                if (c.Cast(origin, d, radius, out float t, out Vector3 p, out Vector3 n) && t <= maxDistance && (!found || t < hit.distance))
                {
                    hit = new RaycastHit { point = p, normal = n, distance = t, hitCollider = c };
                    found = true;
                }
            }
            return found;
        }

        // The physics step, called by Engine.Frame after FixedUpdate.
        internal static void Simulate(float dt)
        {
            var colliders = new List<Collider>();
            var owner = new Dictionary<Collider, Rigidbody>(ReferenceEqualityComparer.Instance);   // dynamic body of a collider
            var bodies = new List<Rigidbody>();
            var shapes = new Dictionary<Rigidbody, List<Collider>>(ReferenceEqualityComparer.Instance);
            var index = new Dictionary<Rigidbody, int>(ReferenceEqualityComparer.Instance);

            foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>())
            {
                if (rb.moveRequested) { rb.position = rb.moveTarget; rb.moveRequested = false; }   // kinematic bodies too
                if (rb.isKinematic) { rb.acceleration = rb.velocityChange = Vector3.zero; continue; }
                index[rb] = bodies.Count; bodies.Add(rb); shapes[rb] = new List<Collider>();
            }
            // MovePosition targets were applied above, before the velocity moves the body.
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled) continue;
                colliders.Add(c);
                Rigidbody rb = c.attachedRigidbody;
                if (rb != null && shapes.TryGetValue(rb, out var list)) { owner[c] = rb; list.Add(c); }
            }

            // Each body is moved and then pushed out of overlaps on its own, with no friction,
            // bounce or rotation. Its colliders also collide as spheres of BodyRadius, so a box
            // acts as a ball of its largest half extent. Unity's solver uses the real shapes and
            // handles friction and restitution.
            foreach (Rigidbody rb in bodies)
            {
                Vector3 v = rb.linearVelocity + rb.velocityChange + rb.acceleration * dt;
                if (rb.useGravity) v += gravity * dt;
                v *= 1f / (1f + dt * MathF.Max(rb.linearDamping, 0f));
                rb.acceleration = rb.velocityChange = Vector3.zero;
                rb.linearVelocity = v;
                foreach (SpringJoint joint in rb.GetComponents<SpringJoint>()) joint.Pull(rb, dt);
                rb.position += rb.linearVelocity * dt;

                foreach (Collider ca in shapes[rb])
                    foreach (Collider cb in colliders)
                    {
                        if (owner.TryGetValue(cb, out Rigidbody other) && ReferenceEquals(other, rb)) continue;
                        float sep = Separation(ca, cb, other, out Vector3 n);
                        if (sep >= 0) continue;
                        if (other != null)
                        {
                            rb.position += n * (-sep * 0.5f); other.position -= n * (-sep * 0.5f);
                            RemoveInto(rb, n); RemoveInto(other, -n);
                        }
                        else { rb.position += n * -sep; RemoveInto(rb, n); }
                    }
            }

            // Contacts: pairs touching now (overlap or within the skin) against last step's.
            var now = new List<(Collider a, Collider b)>();
            foreach (Rigidbody rb in bodies)
                foreach (Collider ca in shapes[rb])
                    foreach (Collider cb in colliders)
                    {
                        if (owner.TryGetValue(cb, out Rigidbody other) && index[other] <= index[rb]) continue;
                        if (Separation(ca, cb, other, out _) <= Skin) now.Add((ca, cb));
                    }

            var began = now.FindAll(p => IndexOf(contacts, p) < 0);
            var ended = contacts.FindAll(p => IndexOf(now, p) < 0 && Alive(p.a) && Alive(p.b));
            contacts.Clear(); contacts.AddRange(now);
            // Only OnCollisionEnter and OnCollisionExit are sent. Unity also sends OnCollisionStay
            // on every physics step while a pair stays in contact.
            foreach (var p in began) { Notify("OnCollisionEnter", p.a, p.b); Notify("OnCollisionEnter", p.b, p.a); }
            foreach (var p in ended) { Notify("OnCollisionExit", p.a, p.b); Notify("OnCollisionExit", p.b, p.a); }
        }

        // Separation of body collider a (as a sphere) from b: a sphere too when b moves with another dynamic body.
        static float Separation(Collider a, Collider b, Rigidbody bBody, out Vector3 n)
        {
            Vector3 c = a.WorldCenter;
            float r = a.BodyRadius();
            if (bBody == null) return b.Separation(c, r, out n);
            Vector3 d = c - b.WorldCenter;
            float dist = d.magnitude;
            n = dist > 1e-6f ? d / dist : Vector3.up;
            return dist - r - b.BodyRadius();
        }

        static void RemoveInto(Rigidbody rb, Vector3 n)
        {
            float into = Vector3.Dot(rb.linearVelocity, n);
            if (into < 0) rb.linearVelocity -= n * into;
        }

        static int IndexOf(List<(Collider a, Collider b)> list, (Collider a, Collider b) p) =>
            list.FindIndex(q => (ReferenceEquals(q.a, p.a) && ReferenceEquals(q.b, p.b)) || (ReferenceEquals(q.a, p.b) && ReferenceEquals(q.b, p.a)));

        static bool Alive(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        // The Collision handed to `self` describes `other`; the message goes to the collider's object and to its body's, if that differs.
        static void Notify(string message, Collider self, Collider other)
        {
            if (self == null || other == null) return;
            var collision = new Collision(other);
            Engine.Send(self.gameObject, message, collision);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) Engine.Send(body.gameObject, message, collision);
        }
    }
}
