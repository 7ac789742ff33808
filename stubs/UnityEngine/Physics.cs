// Stand-in for the Unity engine (headless, not Unity): colliders as axis-aligned boxes, raycasts,
// batched raycast commands, box overlaps and trigger enter/exit.
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Jobs;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        internal readonly HashSet<Collider> touching = new HashSet<Collider>();
        [SerializeField] bool isEnabled = true;
        public bool isTrigger;

        public Collider() { all.Add(this); }
        public bool enabled { get => isEnabled; set => isEnabled = value; }

        // the local box that the collider occupies
        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.one);

        // world axis-aligned bounds of the local box
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBox;
                Vector3 lo = Vector3.one * float.PositiveInfinity, hi = -lo, e = local.extents;
                for (int i = 0; i < 8; i++)
                {
                    var corner = local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    var w = transform.TransformPoint(corner);
                    lo = Vector3.Min(lo, w);
                    hi = Vector3.Max(hi, w);
                }
                return new Bounds((lo + hi) * 0.5f, hi - lo);
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        /// <summary>
        /// Raycasts, overlaps and triggers treat a sphere as its bounding box, unlike Unity, which
        /// tests the actual sphere shape; capsules are likewise boxes here.
        /// </summary>
        internal override Bounds LocalBox => new Bounds(center, Vector3.one * radius * 2);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2;
        public int direction = 1;
        internal override Bounds LocalBox
        {
            get
            {
                float along = Mathf.Max(height, radius * 2), across = radius * 2;
                return new Bounds(center, new Vector3(direction == 0 ? along : across, direction == 1 ? along : across, direction == 2 ? along : across));
            }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 position => transform.position;
        /// <summary>
        /// Sets the transform at once, unlike Unity, where MovePosition and MoveRotation take
        /// effect during the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;
    }

    public struct RaycastHit
    {
        Vector3 hitPoint, hitNormal;
        float hitDistance;
        Collider hitCollider;

        internal RaycastHit(Vector3 point, Vector3 normal, float distance, Collider collider)
        {
            hitPoint = point;
            hitNormal = normal;
            hitDistance = distance;
            hitCollider = collider;
        }
        public Vector3 point => hitPoint;
        public Vector3 normal => hitNormal;
        public float distance => hitDistance;
        public Collider collider => hitCollider;
        public Transform transform => hitCollider == null ? null : hitCollider.transform;
    }

    public struct RaycastCommand
    {
        public Vector3 from;
        public Vector3 direction;
        public float distance;
        public int layerMask;
        public int maxHits;

        public RaycastCommand(Vector3 from, Vector3 direction, float distance = float.MaxValue, int layerMask = Physics.DefaultRaycastLayers, int maxHits = 1)
        {
            this.from = from;
            this.direction = direction;
            this.distance = distance;
            this.layerMask = layerMask;
            this.maxHits = maxHits;
        }

        // casts every command now; a command without a hit leaves a default hit (zero normal)
        public static JobHandle ScheduleBatch(NativeArray<RaycastCommand> commands, NativeArray<RaycastHit> results, int minCommandsPerJob, JobHandle dependsOn = default)
        {
            // Every cast runs at once on the calling thread and a default handle is returned,
            // unlike Unity, which schedules the casts as a job; only the first of each command's
            // maxHits result slots is written.
            var scene = Physics.Snapshot();
            for (int i = 0; i < commands.Length; i++)
            {
                var c = commands[i];
                int slot = i * Mathf.Max(1, c.maxHits);
                if (slot < results.Length)
                    results[slot] = Physics.Cast(scene, new Ray(c.from, c.direction), c.distance, c.layerMask, out var hit) ? hit : default;
            }
            return default;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        internal static (Collider collider, Bounds bounds)[] Snapshot()
        {
            Collider.all.RemoveAll(c => c.destroyed);
            return Collider.all.Where(c => c.enabled && c.gameObject.Live).Select(c => (c, c.bounds)).ToArray();
        }

        // the nearest collider on the masked layers within the distance; one that holds the origin is not hit
        internal static bool Cast((Collider collider, Bounds bounds)[] scene, Ray ray, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = default;
            bool found = false;
            float best = maxDistance;
            foreach (var (col, b) in scene)
            {
                if ((layerMask & (1 << col.gameObject.layer)) == 0) continue;
                if (!b.IntersectRay(ray, out float enter, out Vector3 normal) || enter < 0 || enter > best) continue;
                best = enter;
                hit = new RaycastHit(ray.GetPoint(enter), normal, enter, col);
                found = true;
            }
            return found;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(Snapshot(), ray, maxDistance, layerMask, out hitInfo);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = DefaultRaycastLayers)
        {
            // The orientation is ignored and both sides are tested as world axis-aligned boxes,
            // unlike Unity, which tests the rotated box against the colliders' real shapes.
            var box = new Bounds(center, halfExtents * 2);
            return Snapshot().Where(s => (layerMask & (1 << s.collider.gameObject.layer)) != 0 && box.Intersects(s.bounds)).Select(s => s.collider).ToArray();
        }

        // OnTriggerEnter/Exit between each trigger and the colliders overlapping it
        internal static void Triggers()
        {
            var scene = Snapshot();
            foreach (var t in Collider.all.Where(c => c.isTrigger && !(c.enabled && c.gameObject.Live)))
                t.touching.Clear();
            foreach (var (trigger, tb) in scene.Where(s => s.collider.isTrigger))
            {
                // Any overlapping collider on another game object counts, with no Rigidbody
                // needed, unlike Unity, where trigger messages need a Rigidbody on one of the
                // pair.
                var now = scene.Where(s => s.collider.gameObject != trigger.gameObject && tb.Intersects(s.bounds)).Select(s => s.collider).ToList();
                foreach (var other in now.Where(o => !trigger.touching.Contains(o)))
                    Notify("OnTriggerEnter", trigger, other);
                foreach (var other in trigger.touching.Where(o => !now.Contains(o)).ToList())
                    if (other) Notify("OnTriggerExit", trigger, other);
                trigger.touching.Clear();
                trigger.touching.UnionWith(now);
            }
        }

        static void Notify(string message, Collider trigger, Collider other)
        {
            Engine.SendMessage(trigger.gameObject, message, other);
            Engine.SendMessage(other.gameObject, message, trigger);
        }
    }
}
