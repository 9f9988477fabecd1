using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Dedicated pointer input for construction slots, placed on a slot (or on a child of it).
    /// While one exists in the scene, ConstructionSlot's own OnMouseDown steps aside and this
    /// component opens the menu and consumes the click.
    /// </summary>
    public sealed class ConstructionPointerInput : MonoBehaviour
    {
        private void OnMouseDown()
        {
            if (PointerInputUtility.IsWorldClickConsumedThisFrame)
            {
                return;
            }

            var slot = GetComponentInParent<ConstructionSlot>();
            if (slot != null && ConstructionInputRouter.TryOpen(slot))
            {
                PointerInputUtility.ConsumeWorldClick();
            }
        }
    }
}
