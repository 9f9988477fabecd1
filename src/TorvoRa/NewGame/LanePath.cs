using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Waypoints of one lane. A logical index is read per team: the player walks the waypoints in
    /// order and the enemy walks them in reverse, so each team's last point lies at the other's
    /// core.
    /// </summary>
    public sealed class LanePath : MonoBehaviour
    {
        [SerializeField] private LaneId laneId;
        [SerializeField] private Transform[] waypoints = new Transform[0];

        public LaneId LaneId => laneId;
        public int Count => waypoints != null ? waypoints.Length : 0;

        /// <summary>
        /// Indices outside the list are clamped to its ends; an empty lane or a missing waypoint
        /// gives the lane object's own position.
        /// </summary>
        public Vector3 GetPoint(int logicalIndex, Team team)
        {
            if (Count == 0)
            {
                return transform.position;
            }

            int index = Mathf.Clamp(logicalIndex, 0, Count - 1);
            if (team == Team.Enemy)
            {
                index = Count - 1 - index;
            }

            Transform point = waypoints[index];
            return point != null ? point.position : transform.position;
        }

        public bool IsLastLogicalIndex(int logicalIndex)
        {
            return logicalIndex >= Count - 1;
        }
    }
}
