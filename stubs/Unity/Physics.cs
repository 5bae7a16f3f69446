// Stand-in for Unity (physics queries and layers): colliders are boxes (or the terrain), and the
// capsule and ray queries test them directly.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new(transform.position, Vector3.zero);

        internal virtual float SqrDistance(Vector3 p) => bounds.SqrDistance(p);
    }

    /// <summary>
    /// A box given by a centre and size local to its transform; its bounds are the world box
    /// around it after the transform's rotation.
    /// </summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                var rot = transform.rotation;
                var e = size * 0.5f;
                var ax = rot * new Vector3(e.x, 0, 0);
                var ay = rot * new Vector3(0, e.y, 0);
                var az = rot * new Vector3(0, 0, e.z);
                var extents = new Vector3(
                    Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                    Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                    Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                return new Bounds(transform.position + rot * center, extents * 2f);
            }
        }
    }

    /// <summary>
    /// The ground: everything below heightAt(x, z) is solid.
    /// </summary>
    public class TerrainCollider : Collider
    {
        public Func<float, float, float> heightAt;

        internal override float SqrDistance(Vector3 p)
        {
            float depth = p.y - heightAt(p.x, p.z);
            return depth <= 0 ? 0 : depth * depth;
        }
    }

    public static class Physics
    {
        private static readonly HashSet<(Collider, Collider)> Touching = new();

        /// <summary>
        /// Called once a frame by the engine: a collider entering a trigger's box sends
        /// OnTriggerEnter(other) to the trigger's behaviours.
        /// </summary>
        internal static void UpdateTriggers()
        {
            var all = Object.FindObjectsByType<Collider>(FindObjectsSortMode.None)
                .Where(c => c.enabled && c is not TerrainCollider).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var trigger in all.Where(c => c.isTrigger))
            foreach (var other in all.Where(c => !c.isTrigger && c.transform.root != trigger.transform.root))
            {
                if (!Overlaps(trigger.bounds, other.bounds)) continue;
                now.Add((trigger, other));
                if (Touching.Contains((trigger, other))) continue;
                foreach (var b in trigger.GetComponents<MonoBehaviour>())
                    Engine.Invoke(b, "OnTriggerEnter", other);
            }
            Touching.Clear();
            Touching.UnionWith(now);
        }

        private static bool Overlaps(Bounds a, Bounds b) =>
            a.min.x <= b.max.x && a.max.x >= b.min.x && a.min.y <= b.max.y && a.max.y >= b.min.y &&
            a.min.z <= b.max.z && a.max.z >= b.min.z;

        private static IEnumerable<Collider> Colliders(int layerMask) =>
            Object.FindObjectsByType<Collider>(FindObjectsSortMode.None)
                .Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);

        /// <summary>
        /// True when a collider on the masked layers comes within radius of the segment a-b. The
        /// segment is sampled at steps of half the radius.
        /// </summary>
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask)
        {
            int steps = Math.Min(400, Mathf.CeilToInt(Vector3.Distance(start, end) / Math.Max(radius * 0.5f, 0.05f)) + 1);
            var samples = Enumerable.Range(0, steps + 1).Select(i => start + (end - start) * ((float)i / steps)).ToArray();
            return Colliders(layerMask).Any(c => samples.Any(p => Touches(c, p, radius)));
        }

        private static bool Touches(Collider c, Vector3 p, float radius)
        {
            if (c is not TerrainCollider) return c.SqrDistance(p) <= radius * radius;
            // The ground is within reach when it rises above the lowest point of the sphere
            // anywhere under its footprint.
            for (int i = 0; i <= 8; i++)
            {
                float r = i == 0 ? 0 : radius;
                var q = new Vector3(p.x + r * Mathf.Cos(i * Mathf.PI / 4), p.y - radius, p.z + r * Mathf.Sin(i * Mathf.PI / 4));
                if (c.SqrDistance(q) <= 0) return true;
            }
            return false;
        }

        /// <summary>
        /// Marches along the ray in steps of 0.25 and reports whether it enters a collider.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            var dir = direction.normalized;
            var colliders = Colliders(layerMask).ToArray();
            for (float d = 0; d <= maxDistance; d += 0.25f)
            {
                var p = origin + dir * d;
                if (colliders.Any(c => c.SqrDistance(p) <= 0)) return true;
            }
            return false;
        }
    }

    public struct LayerMask
    {
        private static readonly Dictionary<string, int> Layers = new()
        {
            ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5,
            ["effect"] = 8, ["character"] = 9, ["piece"] = 10, ["terrain"] = 11, ["item"] = 12,
            ["ghost"] = 13, ["static_solid"] = 15, ["Default_small"] = 16, ["piece_nonsolid"] = 20,
            ["vehicle"] = 28, ["water"] = 29,
        };

        public static int NameToLayer(string layerName) => Layers.TryGetValue(layerName, out var l) ? l : -1;

        public static int GetMask(params string[] layerNames) =>
            layerNames.Select(NameToLayer).Where(l => l >= 0).Aggregate(0, (mask, l) => mask | (1 << l));
    }
}
