using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// An effect prefab spawned by VfxService; default (no prefab) spawns nothing.
    /// </summary>
    [System.Serializable]
    public struct VfxCue
    {
        [SerializeField] private GameObject prefab;
        [SerializeField] private float lifetime;

        public GameObject Prefab => prefab;
        /// <summary>
        /// Seconds until the spawned effect is removed; 2 when unset.
        /// </summary>
        public float Lifetime => lifetime > 0f ? lifetime : 2f;
    }
}
