// Part of the Unity stand-in (Unity can't be had here): plain physics on boxes. Every collider is
// its box in world space; rigidbodies fall and slide out of solid boxes one axis at a time; rays
// hit boxes; triggers tell when their box starts or stops overlapping another collider.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SimulationMode { FixedUpdate = 0, Update = 1, Script = 2 }
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2, ContinuousSpeculative = 3 }
    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    [Serializable]
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int mask) => new LayerMask { value = mask };
        public static int NameToLayer(string layerName) => Array.IndexOf(Host.Layers, layerName);
        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Host.Layers[layer] ?? "" : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public sealed class PhysicMaterial : Object { }

    public class Collider : Component
    {
        private bool _enabled = true;
        public bool enabled { get => _enabled; set => _enabled = value; }
        public bool isTrigger { get; set; }
        public PhysicMaterial sharedMaterial { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        /// <summary>The box in world space that stands for this collider.</summary>
        public Bounds bounds => Physics.ToWorld(transform, LocalCenter, LocalSize);
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.one;
        internal bool Live => !_destroyed && _enabled && gameObject.activeInHierarchy;

        internal override void OnAttached() { if (!gameObject._asset) Physics.Colliders.Add(this); }
        internal override void OnRemoved() => Physics.Colliders.Remove(this);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Vector3 LocalCenter => center;
        /// <summary>
        /// A rotated sphere's box grows with the turn, unlike Unity's sphere bounds: radius 0.5
        /// turned 45 degrees about y gives a half-width in x of 0.354 + 0.354 ≈ 0.71 in ToWorld, so
        /// a width of 1.41 instead of 1.
        /// </summary>
        internal override Vector3 LocalSize => Vector3.one * radius * 2f;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        /// <summary>The axis the capsule runs along: 0 x, 1 y, 2 z.</summary>
        public int direction { get; set; } = 1;
        internal override Vector3 LocalCenter => center;

        internal override Vector3 LocalSize
        {
            get
            {
                Vector3 s = Vector3.one * radius * 2f;
                s[direction] = Mathf.Max(height, radius * 2f);
                return s;
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        internal override Vector3 LocalCenter => sharedMesh?.bounds.center ?? Vector3.zero;
        internal override Vector3 LocalSize => sharedMesh?.bounds.size ?? Vector3.zero;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        /// <summary>
        /// Stored only; nothing in this stub's physics reads the mass, while Unity uses it in
        /// collisions and forces.
        /// </summary>
        public float mass { get; set; } = 1f;
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        /// <summary>
        /// Moves the transform at once; in Unity the move lands in the next physics step,
        /// interpolated for kinematic bodies.
        /// </summary>
        public void MovePosition(Vector3 p) => transform.position = p;
        public void MoveRotation(Quaternion rot) => transform.rotation = rot;

        internal override void OnAttached() { if (!gameObject._asset) Physics.Bodies.Add(this); }
        internal override void OnRemoved() => Physics.Bodies.Remove(this);
    }

    public static class Physics
    {
        internal static readonly List<Collider> Colliders = new List<Collider>();
        internal static readonly List<Rigidbody> Bodies = new List<Rigidbody>();
        private static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static SimulationMode simulationMode { get; set; } = SimulationMode.FixedUpdate;

        /// <summary>Boxes are read from the transforms each time, so there is nothing to sync.</summary>
        public static void SyncTransforms() { }

        internal static Bounds ToWorld(Transform t, Vector3 center, Vector3 size)
        {
            // The centre and the three half-axes in the world; the box that holds the corners spans their absolute sums.
            Vector3 h = size * 0.5f, c = t.TransformPoint(center);
            Vector3 x = t.TransformPoint(center + new Vector3(h.x, 0f, 0f)) - c;
            Vector3 y = t.TransformPoint(center + new Vector3(0f, h.y, 0f)) - c;
            Vector3 z = t.TransformPoint(center + new Vector3(0f, 0f, h.z)) - c;
            return new Bounds(c, 2f * new Vector3(Mathf.Abs(x.x) + Mathf.Abs(y.x) + Mathf.Abs(z.x),
                Mathf.Abs(x.y) + Mathf.Abs(y.y) + Mathf.Abs(z.y), Mathf.Abs(x.z) + Mathf.Abs(y.z) + Mathf.Abs(z.z)));
        }

        /// <summary>One step: bodies fall and move, then the triggers are told what they touch.</summary>
        public static void Simulate(float step)
        {
            // Colliders without a body do not move during a step: their boxes are read once per step.
            _still = Colliders.Where(c => c.Live && c.attachedRigidbody == null).ToDictionary(c => c, c => c.bounds);
            foreach (Rigidbody body in Bodies.ToList())
                if (!body._destroyed && !body.isKinematic && body.gameObject.activeInHierarchy) Move(body, step);
            // Only OnTriggerEnter and OnTriggerExit are sent; bodies stopped by solid boxes get no
            // collision messages and OnTriggerStay is never sent, unlike Unity.
            Triggers();
            _still = null;
        }

        private static Dictionary<Collider, Bounds> _still;
        private static Bounds BoundsOf(Collider c) => _still != null && _still.TryGetValue(c, out Bounds b) ? b : c.bounds;

        private static Collider[] Own(Rigidbody body) =>
            body.GetComponentsInChildren<Collider>().Where(c => c.Live && !c.isTrigger && c.attachedRigidbody == body).ToArray();

        private static void Move(Rigidbody body, float step)
        {
            if (body.useGravity) body.velocity += gravity * step;
            Collider[] own = Own(body);
            Vector3 v = body.velocity;
            foreach (int a in new[] { 1, 0, 2 })
            {
                float delta = v[a] * step;
                Vector3 move = Vector3.zero;
                move[a] = delta;
                body.transform.position += move;
                if (own.Length == 0) continue;
                float push = 0f;
                foreach (Collider mine in own)
                {
                    Bounds b = mine.bounds;
                    foreach (Collider other in Colliders)
                    {
                        if (other.isTrigger || !other.Live || own.Contains(other)) continue;
                        Bounds o = BoundsOf(other);
                        if (!Overlap(b, o)) continue;
                        // Out the way it came, or up when it was not moving on this axis.
                        float back = delta > 0f ? o.min[a] - b.max[a] : delta < 0f || a == 1 ? o.max[a] - b.min[a] : 0f;
                        if (Mathf.Abs(back) > Mathf.Abs(push)) push = back;
                    }
                }
                if (push == 0f) continue;
                move = Vector3.zero;
                move[a] = push;
                body.transform.position += move;
                v[a] = 0f;
            }
            body.velocity = v;
        }

        private static bool Overlap(Bounds a, Bounds b) =>
            a.min.x < b.max.x && a.max.x > b.min.x && a.min.y < b.max.y && a.max.y > b.min.y && a.min.z < b.max.z && a.max.z > b.min.z;

        private static void Triggers()
        {
            var now = new HashSet<(Collider, Collider)>();
            List<Collider> moving = Colliders.Where(c => !_still.ContainsKey(c) && c.Live && c.attachedRigidbody != null).ToList();
            foreach (Collider trigger in Colliders.Where(c => c.isTrigger && c.Live).ToList())
            {
                Bounds tb = trigger.bounds;
                foreach (Collider other in trigger.attachedRigidbody != null ? Colliders.Where(c => c.Live) : moving)
                {
                    if (other == trigger || !_still.ContainsKey(other) && other.attachedRigidbody != null && other.attachedRigidbody == trigger.attachedRigidbody) continue;
                    if (other.isTrigger && now.Contains((other, trigger))) continue;
                    if (Overlap(tb, BoundsOf(other))) now.Add((trigger, other));
                }
            }
            HashSet<(Collider, Collider)> before = _touching;
            _touching = now;
            foreach ((Collider t, Collider o) in now)
                if (!before.Contains((t, o))) Tell("OnTriggerEnter", t, o);
            foreach ((Collider t, Collider o) in before)
                if (!now.Contains((t, o)) && !t._destroyed && !o._destroyed) Tell("OnTriggerExit", t, o);
        }

        private static void Tell(string message, Collider trigger, Collider other)
        {
            Send(message, trigger, other);
            Send(message, other, trigger);
        }

        private static void Send(string message, Collider to, Collider about)
        {
            var targets = new List<GameObject> { to.gameObject };
            GameObject bodyObject = to.attachedRigidbody?.gameObject;
            if (bodyObject != null && bodyObject != to.gameObject) targets.Add(bodyObject);
            // Disabled scripts are skipped here, whereas Unity sends trigger messages to disabled
            // MonoBehaviours as well.
            foreach (GameObject go in targets)
                foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>())
                    if (b.isActiveAndEnabled && !about._destroyed) Host.Call(b, message, about);
        }

        // ---- rays ------------------------------------------------------------------------------

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            bool triggers = queryTriggerInteraction == QueryTriggerInteraction.Collide || queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            float best = maxDistance;
            bool hit = false;
            foreach (Collider c in Colliders)
            {
                if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0 || c.isTrigger && !triggers) continue;
                if (!Enter(c.bounds, origin, d, out float distance, out Vector3 normal) || distance > best) continue;
                best = distance;
                hit = true;
                hitInfo = new RaycastHit { collider = c, distance = distance, point = origin + d * distance, normal = normal };
            }
            return hit;
        }

        /// <summary>Where a ray enters a box (slab test); a ray starting inside does not hit it.</summary>
        private static bool Enter(Bounds b, Vector3 o, Vector3 d, out float distance, out Vector3 normal)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = -1;
            distance = 0f;
            normal = Vector3.zero;
            for (int a = 0; a < 3; a++)
            {
                if (Mathf.Abs(d[a]) < 1e-9f)
                {
                    if (o[a] < b.min[a] || o[a] > b.max[a]) return false;
                    continue;
                }
                float t1 = (b.min[a] - o[a]) / d[a], t2 = (b.max[a] - o[a]) / d[a];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; axis = a; }
                far = Mathf.Min(far, t2);
                if (near > far) return false;
            }
            if (near < 0f || axis < 0) return false;
            distance = near;
            normal[axis] = d[axis] > 0f ? -1f : 1f;
            return true;
        }
    }
}
