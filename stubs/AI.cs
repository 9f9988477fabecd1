// Stand-in for the Unity engine's navigation (UnityEngine.AI): the ground plane y = 0 is all walkable and agents walk straight. Unity itself is not rebuilt; just what this project's code calls.
using System;

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
    }

    public struct NavMeshQueryFilter
    {
        public int agentTypeID { get; set; }
        public int areaMask { get; set; }
    }

    public static class NavMesh
    {
        /// <summary>Always finds the point straight below or above on the ground plane.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, NavMeshQueryFilter filter)
        {
            hit = new NavMeshHit { position = new Vector3(sourcePosition.x, 0f, sourcePosition.z) };
            return true;
        }
    }

    /// <summary>
    /// Walks its transform straight toward the destination at speed each frame (the frame loop calls Update) until within
    /// stoppingDistance, turning toward the motion at angularSpeed. No path is pending; remainingDistance is infinite without a path.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        private Vector3 _destination;
        private bool _hasPath;

        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public bool autoBraking { get; set; } = true;
        public bool isStopped { get; set; }
        public int agentTypeID { get; set; }
        public int areaMask { get; set; } = -1;
        public Vector3 velocity { get; set; }
        public Vector3 desiredVelocity { get; private set; }
        public bool pathPending => false;
        public bool isOnNavMesh => isActiveAndEnabled;

        public float remainingDistance => _hasPath ? Flat(_destination - transform.position).magnitude : float.PositiveInfinity;

        public Vector3 nextPosition
        {
            get => transform.position;
            set => transform.position = value;
        }

        public bool SetDestination(Vector3 target)
        {
            _destination = target;
            _hasPath = true;
            return true;
        }

        public void ResetPath()
        {
            _hasPath = false;
            velocity = Vector3.zero;
            desiredVelocity = Vector3.zero;
        }

        private static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);

        private void Update()
        {
            if (!_hasPath || isStopped || remainingDistance <= stoppingDistance || Time.deltaTime <= 0f)
            {
                velocity = Vector3.zero;
                desiredVelocity = Vector3.zero;
                return;
            }
            var toTarget = _destination - transform.position;
            float step = Math.Min(speed * Time.deltaTime, toTarget.magnitude);
            var direction = toTarget.normalized;
            transform.position += direction * step;
            desiredVelocity = direction * speed;
            velocity = direction * (step / Time.deltaTime);
            var flat = Flat(direction);
            if (flat.sqrMagnitude > 1e-6f)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat, Vector3.up), angularSpeed * Time.deltaTime);
            }
        }
    }
}
