/*
 * Clicking this object selects its lane; OnMouseDown requires a collider on it.
 */
using UnityEngine;

namespace TorvoRa.NewGame
{
    public sealed class LaneClickArea : MonoBehaviour
    {
        [SerializeField] private LaneId lane;

        private void OnMouseDown()
        {
            GameContext.LaneSelection?.Select(lane);
        }
    }
}
