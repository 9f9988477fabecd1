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
        public int Count => waypoints.Length;

        public Vector3 GetPoint(int logicalIndex, Team team)
        {
            return waypoints[team == Team.Enemy ? Count - 1 - logicalIndex : logicalIndex].position;
        }

        public bool IsLastLogicalIndex(int logicalIndex)
        {
            return logicalIndex >= Count - 1;
        }
    }
}
