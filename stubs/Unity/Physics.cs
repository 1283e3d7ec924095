// Stand-in for UnityEngine (Unity engine): box physics. Every collider is an axis-aligned box in world space.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // The box of a local-space box (center, size) through the transform (rotation makes it grow to the enclosing AABB).
        internal Bounds BoxThrough(Vector3 center, Vector3 size)
        {
            Transform t = transform;
            Vector3 s = Vector3.Scale(size, t.lossyScale) * 0.5f;
            Quaternion r = t.rotation;
            Vector3 ax = r * new Vector3(s.x, 0, 0), ay = r * new Vector3(0, s.y, 0), az = r * new Vector3(0, 0, s.z);
            var ext = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(t.TransformPoint(center), ext * 2f);
        }
        internal virtual Bounds WorldBox() => BoxThrough(Vector3.zero, Vector3.one);
        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        internal override Bounds WorldBox() => BoxThrough(center, size);
    }

    /// <summary>
    /// sharedMesh is never read. A MeshCollider collides as the unit box through its transform, not
    /// in the shape of its mesh as in Unity.
    /// </summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
    }

    /// <summary>
    /// Does nothing here: no body is simulated and gravity is never applied, unlike Unity's
    /// Rigidbody.
    /// </summary>
    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider?.gameObject;
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class CharacterController : Collider
    {
        public Vector3 center = Vector3.zero;
        public float height = 2f;
        public float radius = 0.5f;
        public bool detectCollisions { get; set; } = true;
        public Vector3 velocity { get; private set; }
        HashSet<Collider> triggersInside = new HashSet<Collider>();

        /// <summary>
        /// An axis-aligned box of width 2r and height at least 2r stands in for the capsule that
        /// Unity's CharacterController uses. Its corners and edges block where a capsule would
        /// slide off.
        /// </summary>
        internal override Bounds WorldBox()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            float hh = Math.Max(height * Math.Abs(s.y) * 0.5f, r);
            return new Bounds(transform.TransformPoint(center), new Vector3(r, hh, r) * 2f);
        }

        /// <summary>
        /// Unlike Unity, there is no step offset, slope limit or skin width. Motion is resolved one
        /// axis at a time, y then x then z, against boxes.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            var solids = Physics.Candidates(gameObject.layer, ~0).Where(c => c != this && !c.isTrigger && !(c is CharacterController cc && !cc.detectCollisions)).Select(c => (c, box: c.WorldBox())).ToList();
            var hits = new List<(ControllerColliderHit h, Bounds box, int axis)>();
            CollisionFlags flags = CollisionFlags.None;
            Bounds me = WorldBox();
            foreach (int axis in new[] { 1, 0, 2 })
            {
                float d = motion[axis];
                if (d == 0f) continue;
                Bounds swept = me; Vector3 off = Vector3.zero; off[axis] = d; swept.Encapsulate(me.min + off); swept.Encapsulate(me.max + off);
                Collider hitCol = null; Bounds hitBox = default;
                foreach (var (c, box) in solids)
                {
                    if (Physics.Overlap(me, box) || !Physics.Overlap(swept, box)) continue;
                    float allowed = d > 0 ? Math.Max(0f, box.min[axis] - me.max[axis]) : Math.Min(0f, box.max[axis] - me.min[axis]);
                    if (Math.Abs(allowed) <= Math.Abs(d)) { d = allowed; hitCol = c; hitBox = box; }
                }
                if (hitCol != null)
                {
                    flags |= axis != 1 ? CollisionFlags.Sides : motion.y > 0 ? CollisionFlags.Above : CollisionFlags.Below;
                    Vector3 n = Vector3.zero; n[axis] = -Math.Sign(motion[axis]);
                    hits.Add((new ControllerColliderHit { collider = hitCol, normal = n }, hitBox, axis));
                }
                off = Vector3.zero; off[axis] = d; me.center += off;
            }
            transform.position = start + (me.center - WorldBox().center);
            velocity = Time.deltaTime > 0f ? (transform.position - start) / Time.deltaTime : Vector3.zero;
            foreach (var (h, box, axis) in hits)
            {
                // The contact point is taken from the final position, after every axis has moved.
                Vector3 p = box.ClosestPoint(me.center); p[axis] = h.normal[axis] < 0 ? box.min[axis] : box.max[axis]; h.point = p;
                if (!destroyed) gameObject.SendMessage("OnControllerColliderHit", h, SendMessageOptions.DontRequireReceiver);
            }
            if (!destroyed) UpdateTriggers();
            return flags;
        }

        void UpdateTriggers()
        {
            Bounds me = WorldBox();
            var now = new HashSet<Collider>(Physics.Candidates(gameObject.layer, ~0).Where(c => c != this && c.isTrigger && Physics.Overlap(me, c.WorldBox())));
            foreach (var t in now.Where(t => !triggersInside.Contains(t)).ToList())
            {
                t.gameObject.SendMessage("OnTriggerEnter", this, SendMessageOptions.DontRequireReceiver);
                if (!destroyed && t) gameObject.SendMessage("OnTriggerEnter", t, SendMessageOptions.DontRequireReceiver);
            }
            foreach (var t in triggersInside.Where(t => t && !now.Contains(t)).ToList())
            {
                t.gameObject.SendMessage("OnTriggerExit", this, SendMessageOptions.DontRequireReceiver);
                if (!destroyed && t) gameObject.SendMessage("OnTriggerExit", t, SendMessageOptions.DontRequireReceiver);
            }
            triggersInside = now;
        }

        internal override void ResetForClone(GameObject g) { base.ResetForClone(g); triggersInside = new HashSet<Collider>(); }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        static readonly HashSet<(int, int)> ignoredPairs = new HashSet<(int, int)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            var key = (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
            if (ignore) ignoredPairs.Add(key); else ignoredPairs.Remove(key);
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignoredPairs.Contains((Math.Min(layer1, layer2), Math.Max(layer1, layer2)));

        // Live colliders in layerMask whose layer collides with `layer` (pass -1 for no layer filter).
        internal static IEnumerable<Collider> Candidates(int layer, int layerMask) =>
            Engine.components.OfType<Collider>().Where(c => c.Live && (layerMask & (1 << c.gameObject.layer)) != 0
                && (layer < 0 || !GetIgnoreLayerCollision(layer, c.gameObject.layer))).ToList();

        // Boxes that touch only on a face do not overlap.
        internal static bool Overlap(Bounds a, Bounds b)
        {
            const float eps = 1e-4f;
            Vector3 amin = a.min, amax = a.max, bmin = b.min, bmax = b.max;
            return amin.x < bmax.x - eps && amax.x > bmin.x + eps && amin.y < bmax.y - eps && amax.y > bmin.y + eps && amin.z < bmax.z - eps && amax.z > bmin.z + eps;
        }

        // Slab test: entry distance (negative when the origin is inside).
        static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float tEnter, out int enterAxis)
        {
            tEnter = float.NegativeInfinity; enterAxis = -1;
            float tExit = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tEnter) { tEnter = t1; enterAxis = i; }
                if (t2 < tExit) tExit = t2;
            }
            return tEnter <= tExit && tExit >= 0;
        }

        static bool Cast(Vector3 origin, Vector3 direction, float radius, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return false;
            bool found = false;
            // SphereCast grows each box by the radius on every axis, so near box edges and corners
            // it hits sooner than Unity's true sphere would.
            Vector3 grow = Vector3.one * radius;
            foreach (var c in Candidates(-1, layerMask))
            {
                Bounds b = c.WorldBox();
                if (!RayBox(origin, dir, b.min - grow, b.max + grow, out float t, out int axis) || t < 0 || t > maxDistance) continue;
                if (found && t >= hit.distance) continue;
                found = true;
                Vector3 n = Vector3.zero; if (axis >= 0) n[axis] = -Math.Sign(dir[axis]);
                hit = new RaycastHit { collider = c, distance = t, point = origin + dir * t - n * radius };
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction, 0f, out _, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction, 0f, out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(ray.origin, ray.direction, 0f, out hitInfo, maxDistance, layerMask);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers) =>
            Cast(start, end - start, 0f, out _, (end - start).magnitude, layerMask);
        public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Cast(ray.origin, ray.direction, radius, out _, maxDistance, layerMask);
    }
}
