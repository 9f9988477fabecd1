using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Spawns one-shot effects. A cue without a prefab spawns nothing; a spawned effect keeps only
    /// its visuals and is destroyed after the cue's lifetime (scaled time).
    /// </summary>
    public sealed class VfxService : MonoBehaviour
    {
        public void Spawn(VfxCue cue, Vector3 position, Quaternion rotation, Transform parent)
        {
            if (cue.Prefab == null) return;

            var instance = Instantiate(cue.Prefab, position, rotation);
            // World pose is kept, so the effect starts where asked and then follows the parent.
            if (parent != null) instance.transform.SetParent(parent, true);
            VisualPrefabUtility.DisableVisualPhysics(instance);
            Destroy(instance, cue.Lifetime);
        }
    }
}
