/*
 * Debug keyboard shortcuts: F1–F3 select the top, middle and bottom lanes, and the number keys 1–5
 * queue the unit in the matching slot of the serialized array.
 */
using UnityEngine;

namespace TorvoRa.NewGame
{
    public sealed class DebugHotkeys : MonoBehaviour
    {
        /// <summary>
        /// Slot i is queued by number key i+1; empty slots are ignored.
        /// </summary>
        [SerializeField] private UnitDefinition[] units = new UnitDefinition[5];

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.F1)) GameContext.LaneSelection?.Select(LaneId.Top);
            if (Input.GetKeyDown(KeyCode.F2)) GameContext.LaneSelection?.Select(LaneId.Mid);
            if (Input.GetKeyDown(KeyCode.F3)) GameContext.LaneSelection?.Select(LaneId.Bottom);

            if (Input.GetKeyDown(KeyCode.Alpha1)) Queue(0);
            if (Input.GetKeyDown(KeyCode.Alpha2)) Queue(1);
            if (Input.GetKeyDown(KeyCode.Alpha3)) Queue(2);
            if (Input.GetKeyDown(KeyCode.Alpha4)) Queue(3);
            if (Input.GetKeyDown(KeyCode.Alpha5)) Queue(4);
        }

        private void Queue(int index)
        {
            // Bounds and null checks let the array be shorter than five or contain gaps without
            // errors.
            if (index >= 0 && index < units.Length && units[index] != null)
            {
                GameContext.Waves?.TryQueueUnit(units[index]);
            }
        }
    }
}
