using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Strips behaviour from art prefabs (projectiles, flags) so only their visuals remain and the
    /// game's own components drive them.
    /// </summary>
    public static class VisualPrefabUtility
    {
        private static readonly HashSet<(GameObject, Type)> SeenTypes = new HashSet<(GameObject, Type)>();

        /// <summary>
        /// Disables every script that is not one of the game's own components: scripts shipped with
        /// the art would otherwise move, damage or destroy the object on their own. With
        /// dedupeByType, a second script of the same type on one object is destroyed, so a reused
        /// instance never carries two copies. With removeAudio, audio sources are destroyed, since the
        /// game plays its sounds through GameAudioService.
        /// </summary>
        public static void DisableLegacyMonoBehaviours(GameObject root, bool dedupeByType = false, bool removeAudio = false)
        {
            var behaviours = root.GetComponentsInChildren<MonoBehaviour>(true);
            SeenTypes.Clear();
            for (var i = 0; i < behaviours.Length; i++)
            {
                var behaviour = behaviours[i];
                if (behaviour == null) continue;
                if (dedupeByType && !SeenTypes.Add((behaviour.gameObject, behaviour.GetType())))
                {
                    UnityEngine.Object.Destroy(behaviour);
                    continue;
                }

                if (behaviour.GetType().Namespace != typeof(VisualPrefabUtility).Namespace)
                {
                    behaviour.enabled = false;
                }
            }

            SeenTypes.Clear();
            if (!removeAudio) return;

            var sources = root.GetComponentsInChildren<AudioSource>(true);
            for (var i = 0; i < sources.Length; i++)
            {
                UnityEngine.Object.Destroy(sources[i]);
            }
        }

        /// <summary>
        /// Disables every collider under the root, inactive children included, so a visual never
        /// blocks clicks, overlap queries, splash or the aim point of the entity it is attached to.
        /// </summary>
        public static void DisableVisualPhysics(GameObject root)
        {
            var colliders = root.GetComponentsInChildren<Collider>(true);
            for (var i = 0; i < colliders.Length; i++)
            {
                colliders[i].enabled = false;
            }
        }
    }
}
