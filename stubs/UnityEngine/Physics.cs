// Stand-in for Unity's physics: colliders as world-space bounds, raycasts against those bounds and
// OnTriggerEnter/Stay/Exit from their overlaps, checked once a frame. Nothing is simulated.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        static Collider()
        {
            Engine.OnPhysics += Physics.Step;
            Engine.OnReset += Physics.Forget;
        }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        /// <summary>The collider's box in its own space: centre and half size.</summary>
        internal abstract (Vector3 center, Vector3 half) Local { get; }

        /// <summary>The world-space box around the collider's corners.</summary>
        public Bounds bounds
        {
            get
            {
                (Vector3 c, Vector3 h) = Local;
                Vector3 min = Vector3.one * float.MaxValue, max = Vector3.one * float.MinValue;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 p = transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
                    for (int k = 0; k < 3; k++) { min[k] = Mathf.Min(min[k], p[k]); max[k] = Mathf.Max(max[k], p[k]); }
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        internal bool Live => !_destroyed && enabled && _gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override (Vector3, Vector3) Local => (center, size * 0.5f);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override (Vector3, Vector3) Local => (center, Vector3.one * radius);
    }

    /// <summary>Upright (Y axis) capsule.</summary>
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        internal override (Vector3, Vector3) Local => (center, new Vector3(radius, Mathf.Max(height * 0.5f, radius), radius));
    }

    /// <summary>
    /// The body is empty, with none of Unity's members such as velocity, mass or AddForce, and Step
    /// never checks for it: trigger messages go to any overlapping pair here, while Unity sends
    /// them only when at least one of the two has a Rigidbody.
    /// </summary>
    public class Rigidbody : Component { }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        static HashSet<(Collider, Collider)> _overlaps = new HashSet<(Collider, Collider)>();

        internal static void Forget() => _overlaps.Clear();

        static List<Collider> Colliders() =>
            Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g._components.OfType<Collider>()).Where(c => c.Live).ToList();

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray, maxDistance, DefaultRaycastLayers);
        /// <summary>Hits nearest first; a collider the ray starts strictly inside is not hit, one it starts on the face of is hit at 0.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders())
            {
                Bounds b = c.bounds;
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || StrictlyInside(b, ray.origin)) continue;
                if (b.IntersectRay(ray, out float d) && d <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, point = ray.GetPoint(d), distance = d });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static bool StrictlyInside(Bounds b, Vector3 p) =>
            p.x > b.min.x && p.x < b.max.x && p.y > b.min.y && p.y < b.max.y && p.z > b.min.z && p.z < b.max.z;

        /// <summary>Sends the trigger messages for pairs (one of them a trigger) whose bounds overlap.</summary>
        internal static void Step()
        {
            List<Collider> all = Colliders();
            List<Bounds> b = all.Select(c => c.bounds).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                    if ((all[i].isTrigger || all[j].isTrigger) && all[i].gameObject != all[j].gameObject && b[i].Intersects(b[j]))
                        now.Add(all[i].GetInstanceID() < all[j].GetInstanceID() ? (all[i], all[j]) : (all[j], all[i]));
            // As in Unity, a collider that is disabled, deactivated or destroyed inside a trigger gets no exit.
            foreach (var p in _overlaps.Where(p => !now.Contains(p)).ToList())
                if (p.Item1.Live && p.Item2.Live) Send(p, "OnTriggerExit");
            foreach (var p in now.ToList())
                if (p.Item1.Live && p.Item2.Live) Send(p, _overlaps.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
            _overlaps = now;
        }

        static void Send((Collider a, Collider b) p, string message)
        {
            Engine.Dispatch(p.a.gameObject, message, p.b);
            if (p.b.Live) Engine.Dispatch(p.b.gameObject, message, p.a);
        }
    }
}
