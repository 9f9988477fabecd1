using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Dedicated pointer input for buildings, placed on a building (or on a child of it). While
    /// one exists in the scene, BuildingRuntime's own OnMouseDown steps aside and this component
    /// requests the selection and consumes the click.
    /// </summary>
    public sealed class BuildingPointerInput : MonoBehaviour
    {
        private void OnMouseDown()
        {
            if (PointerInputUtility.IsWorldClickConsumedThisFrame)
            {
                return;
            }

            var building = GetComponentInParent<BuildingRuntime>();
            if (building != null)
            {
                building.RequestSelection();
                PointerInputUtility.ConsumeWorldClick();
            }
        }
    }
}
