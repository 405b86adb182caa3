// Stand-in for the Unity engine's physics and camera: bodies move by their velocity, overlapping
// boxes send trigger and collision messages, rays hit boxes. Plain, with no collision response.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Vector3 velocity;
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;

        internal abstract (Vector3 min, Vector3 max) Bounds();
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        /// <summary>
        /// The axis-aligned box around the turned, scaled box.
        /// </summary>
        internal override (Vector3 min, Vector3 max) Bounds()
        {
            var corners = new List<Vector3>();
            foreach (var x in new[] { -0.5f, 0.5f })
                foreach (var y in new[] { -0.5f, 0.5f })
                    foreach (var z in new[] { -0.5f, 0.5f })
                        corners.Add(transform.TransformPoint(center + Vector3.Scale(size, new Vector3(x, y, z))));
            return (new Vector3(corners.Min(c => c.x), corners.Min(c => c.y), corners.Min(c => c.z)),
                    new Vector3(corners.Max(c => c.x), corners.Max(c => c.y), corners.Max(c => c.z)));
        }
    }

    public class Collision
    {
        public GameObject gameObject { get; }
        public int contactCount => 1;
        public Vector3 impulse { get; }

        internal Collision(GameObject other, Vector3 impulse)
        {
            gameObject = other;
            this.impulse = impulse;
        }
    }

    public enum QueryTriggerInteraction { Collide }

    public static class LayerMask
    {
        /// <summary>
        /// The project's named layers, by number; the scene names its own.
        /// </summary>
        public static readonly string[] names = new string[32];

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (mask, n) => mask | 1 << NameToLayer(n));
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new();

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask, QueryTriggerInteraction query) =>
            Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask);

        /// <summary>
        /// The nearest active collider on the mask's layers within the distance; a ray that starts
        /// inside a box does not hit it.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = default;
            var dir = direction.normalized;
            float[] o = { origin.x, origin.y, origin.z }, d = { dir.x, dir.y, dir.z };
            foreach (var c in Active().Where(c => (layerMask & 1 << c.gameObject.layer) != 0))
            {
                var (min, max) = c.Bounds();
                float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(d[i]) < 1e-9f)
                    {
                        if (o[i] < lo[i] || o[i] > hi[i])
                            far = float.NegativeInfinity;
                        continue;
                    }
                    float a = (lo[i] - o[i]) / d[i], b = (hi[i] - o[i]) / d[i];
                    near = Math.Max(near, Math.Min(a, b));
                    far = Math.Min(far, Math.Max(a, b));
                }
                if (near <= far && near >= 0 && near <= maxDistance && (!hit.collider || near < hit.distance))
                    hit = new RaycastHit { point = origin + dir * near, distance = near, collider = c };
            }
            return hit.collider;
        }

        /// <summary>
        /// Moves each body by its velocity, then sends OnTriggerEnter or OnTriggerStay, or
        /// OnCollisionEnter once, to both objects of each overlapping pair that holds a body.
        /// </summary>
        internal static void Step()
        {
            foreach (var body in Object.FindObjectsOfType<Rigidbody>())
                body.transform.position += body.velocity * Time.fixedDeltaTime;

            var colliders = Active().Select(c => (c, box: c.Bounds())).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    var (a, boxA) = colliders[i];
                    var (b, boxB) = colliders[j];
                    if (!a.GetComponent<Rigidbody>() && !b.GetComponent<Rigidbody>() || !Overlap(boxA, boxB))
                        continue;
                    now.Add((a, b));
                    bool first = !touching.Contains((a, b));
                    if (a.isTrigger || b.isTrigger)
                    {
                        var message = first ? "OnTriggerEnter" : "OnTriggerStay";
                        a.gameObject.Broadcast(message, b);
                        b.gameObject.Broadcast(message, a);
                    }
                    else if (first)
                    {
                        var line = (boxA.min + boxA.max - boxB.min - boxB.max) / 2;
                        a.gameObject.Broadcast("OnCollisionEnter", new Collision(b.gameObject, line));
                        b.gameObject.Broadcast("OnCollisionEnter", new Collision(a.gameObject, -line));
                    }
                }
            }
            touching = now;
        }

        static IEnumerable<Collider> Active() => Object.FindObjectsOfType<Collider>().Where(c => c.enabled);

        static bool Overlap((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b) =>
            a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y && a.min.z < b.max.z && b.min.z < a.max.z;
    }

    public class Camera : Component
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault();

        /// <summary>
        /// The stand-in's screen is the map seen from straight above, one world unit a pixel:
        /// screen point (x, y) looks straight down onto world (x, 0, y).
        /// </summary>
        public Ray ScreenPointToRay(Vector3 position) => new(new Vector3(position.x, 100, position.y), Vector3.down);
    }
}
