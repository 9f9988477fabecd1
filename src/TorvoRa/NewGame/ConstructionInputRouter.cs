using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Opens the construction menu for a slot the player may build on; the slot raises Clicked
    /// first through TryInteract.
    /// </summary>
    public static class ConstructionInputRouter
    {
        public static bool TryOpen(ConstructionSlot slot)
        {
            if (!slot.TryInteract())
            {
                return false;
            }

            // The menu controller must sit on an active object; its menu root is what it hides.
            var menu = Object.FindFirstObjectByType<ConstructionMenuController>();
            if (menu == null)
            {
                return false;
            }

            menu.Open(slot);
            return true;
        }
    }
}
