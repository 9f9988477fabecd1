using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Turns a ballista tower's rotating part toward its target around the vertical axis. Only
    /// tower prefabs that have both the rotating part and the projectile point, as named children
    /// anywhere under the root, are ballistas.
    /// </summary>
    public sealed class BallistaTowerAimer : MonoBehaviour
    {
        [SerializeField] private string yawPartName = "BallistaYaw";
        [SerializeField] private string projectilePointName = "ProjectilePoint";
        [SerializeField] private float turnSpeed = 240f;

        private Transform _yawPart;
        private CombatEntity _target;

        public Transform ProjectilePoint { get; private set; }

        /// <summary>
        /// The projectile point found here replaces the tower's projectile anchor, so the given
        /// anchor is not used.
        /// </summary>
        public bool TryInitialize(Transform towerRoot, Transform projectileAnchor)
        {
            _yawPart = FindDeep(towerRoot, yawPartName);
            ProjectilePoint = FindDeep(towerRoot, projectilePointName);
            _target = null;
            return _yawPart != null && ProjectilePoint != null;
        }

        public void SetTarget(CombatEntity target)
        {
            _target = target;
        }

        public void ClearTarget()
        {
            _target = null;
        }

        public void AimImmediately(CombatEntity target)
        {
            _target = target;
            if (TryGetAimRotation(target, out var rotation))
            {
                _yawPart.rotation = rotation;
            }
        }

        /// <summary>
        /// Compares headings on the XZ plane; a target straight above or below counts as aimed.
        /// </summary>
        public bool IsAimedAt(CombatEntity target, float toleranceDegrees)
        {
            Vector3 direction = target.transform.position - _yawPart.position;
            Vector3 forward = _yawPart.forward;
            if (direction.x * direction.x + direction.z * direction.z < 0.0001f) return true;
            float targetYaw = Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
            float currentYaw = Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
            return Mathf.Abs(Mathf.DeltaAngle(currentYaw, targetYaw)) <= toleranceDegrees;
        }

        private void Update()
        {
            if (_target == null || !_target.IsAlive) return;
            if (TryGetAimRotation(_target, out var rotation))
            {
                _yawPart.rotation = Quaternion.RotateTowards(_yawPart.rotation, rotation, turnSpeed * Time.deltaTime);
            }
        }

        private bool TryGetAimRotation(CombatEntity target, out Quaternion rotation)
        {
            rotation = Quaternion.identity;
            Vector3 direction = target.transform.position - _yawPart.position;
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.0001f) return false;
            rotation = Quaternion.LookRotation(direction.normalized, Vector3.up);
            return true;
        }

        private static Transform FindDeep(Transform parent, string childName)
        {
            if (parent == null) return null;
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.name == childName) return child;
                Transform found = FindDeep(child, childName);
                if (found != null) return found;
            }

            return null;
        }
    }
}
