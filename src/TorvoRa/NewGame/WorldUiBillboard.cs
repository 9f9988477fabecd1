using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Keeps a world-space canvas facing the main camera after everything has moved this frame.
    /// </summary>
    public sealed class WorldUiBillboard : MonoBehaviour
    {
        private Camera _camera;

        private void LateUpdate()
        {
            // The camera is looked up again only while none is cached or the cached one is gone.
            if (_camera == null)
            {
                _camera = Camera.main;
                if (_camera == null) return;
            }

            Vector3 direction = transform.position - _camera.transform.position;
            // Skipped when the camera sits on the object, where LookRotation has no direction.
            if (direction.sqrMagnitude > 0.0001f)
            {
                // Faces away from the camera along the view ray so the canvas front reads correctly.
                transform.rotation = Quaternion.LookRotation(direction.normalized, _camera.transform.up);
            }
        }
    }
}
