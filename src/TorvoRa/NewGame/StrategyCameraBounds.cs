/*
 * Supplies a world-space box for a strategy camera, taken from the collider if set, otherwise the
 * renderer, otherwise a manual box placed relative to this transform.
 */
using UnityEngine;

namespace TorvoRa.NewGame
{
    public sealed class StrategyCameraBounds : MonoBehaviour
    {
        [SerializeField] private Collider sourceCollider;
        [SerializeField] private Renderer sourceRenderer;
        [SerializeField] private Vector3 manualCenter;
        [SerializeField] private Vector3 manualSize = new Vector3(60f, 10f, 45f);
        [SerializeField, Min(0f)] private float insidePadding = 1f;

        public Bounds WorldBounds
        {
            get
            {
                Bounds bounds;
                if (sourceCollider != null)
                {
                    bounds = sourceCollider.bounds;
                }
                else if (sourceRenderer != null)
                {
                    bounds = sourceRenderer.bounds;
                }
                else
                {
                    // The centre is transformed to world space, but the size is used as-is,
                    // without the transform's scale.
                    bounds = new Bounds(transform.TransformPoint(manualCenter), manualSize);
                }

                // Shrinks x and z by the padding on each side, leaving y alone: a width of 60 with
                // padding 1 becomes 58, and 1.5 drops to the 0.1 floor.
                var padding = insidePadding * 2f;
                var size = bounds.size;
                size.x = Mathf.Max(0.1f, size.x - padding);
                size.z = Mathf.Max(0.1f, size.z - padding);
                bounds.size = size;
                return bounds;
            }
        }

        private void Reset()
        {
            sourceCollider = GetComponent<Collider>();
            sourceRenderer = GetComponent<Renderer>();
        }

        private void OnDrawGizmosSelected()
        {
            var bounds = WorldBounds;
            Gizmos.color = new Color(0.1f, 0.8f, 1f, 0.8f);
            Gizmos.DrawWireCube(bounds.center, bounds.size);
        }
    }
}
