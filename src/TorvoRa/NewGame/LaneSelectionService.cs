using System;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// The lane where unit slots are bought; Mid until the player picks another.
    /// </summary>
    public sealed class LaneSelectionService : MonoBehaviour
    {
        public LaneId SelectedLane { get; private set; } = LaneId.Mid;

        public event Action<LaneId> SelectionChanged;

        public void Select(LaneId lane)
        {
            if (SelectedLane == lane)
            {
                return;
            }

            SelectedLane = lane;
            SelectionChanged?.Invoke(lane);
        }
    }
}
