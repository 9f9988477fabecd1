using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Shared projectile looks: arrows for ranged units and the watch tower, bolts for siege units
    /// and the Hephaestus ballista. Null from Resolve means "use the definition's own values".
    /// </summary>
    public sealed class ProjectileSettings : ScriptableObject
    {
        [SerializeField] private ProjectileProfile arrow;
        [SerializeField] private ProjectileProfile bolt;

        public ProjectileProfile Resolve(UnitDefinition unit)
        {
            switch (unit.Role)
            {
                case UnitRole.Ranged: return arrow;
                case UnitRole.Siege: return bolt;
                default: return null;
            }
        }

        public ProjectileProfile Resolve(TowerDefinition tower, GameContentCatalog content)
        {
            if (content.HephaestusBallista != null && content.HephaestusBallista.Definition == tower) return bolt;
            if (content.WatchTower != null && content.WatchTower.Definition == tower) return arrow;
            return null;
        }
    }

    [System.Serializable]
    public sealed class ProjectileProfile
    {
        [SerializeField] private GameObject prefab;
        [SerializeField, Min(0.1f)] private float speed = 18f;
        // Rotation that turns the model's forward axis onto the flight direction.
        [SerializeField] private Vector3 axisCorrectionEuler;
        [SerializeField, Min(0.01f)] private float scaleMultiplier = 1f;
        [SerializeField] private float targetHeight = 0.5f;
        [SerializeField, Min(0f)] private float arcHeight = 1f;
        [SerializeField] private Vector3 towerOriginOffset = new Vector3(0f, 4f, 0f);
        [SerializeField] private Vector3 unitOriginOffset = new Vector3(0f, 1.2f, 0.4f);

        public GameObject Prefab => prefab;
        public float Speed => speed;
        public Quaternion AxisCorrection => Quaternion.Euler(axisCorrectionEuler);
        public float ScaleMultiplier => scaleMultiplier;
        public float TargetHeight => targetHeight;
        public float ArcHeight => arcHeight;
        public Vector3 TowerOriginOffset => towerOriginOffset;
        public Vector3 UnitOriginOffset => unitOriginOffset;
    }
}
