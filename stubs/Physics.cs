// Stand-in for the Unity engine's Physics queries and box colliders (UnityEngine). Unity itself is not rebuilt; just what this project's code calls.
namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        Ignore = 1
    }

    public static class Physics
    {
        public const int AllLayers = ~0;

        /// <summary>
        /// Enabled colliders of active scene objects whose world box touches the sphere, in creation order, up to the
        /// buffer's length (the rest are dropped silently). Triggers are skipped with Ignore. Layers are not modelled.
        /// </summary>
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            int count = 0;
            foreach (var collider in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (count >= results.Length) break;
                if (!collider.enabled || (collider.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore)) continue;
                if ((collider.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) results[count++] = collider;
            }
            return count;
        }
    }

    /// <summary>A box in world space (BoxCollider is the only kind).</summary>
    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Bounds bounds => WorldBounds();

        internal abstract Bounds WorldBounds();

        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

        /// <summary>World AABB of a local box: its eight corners through the transform's full chain.</summary>
        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            var result = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                result.Encapsulate(t.TransformPoint(center + Vector3.Scale(corner, size)));
            }
            return result;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds WorldBounds() => WorldBox(transform, center, size);
    }
}
