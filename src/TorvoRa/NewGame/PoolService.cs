using System.Collections.Generic;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Reuses projectile instances. Released instances are deactivated and kept per prefab; Spawn
    /// takes one of those before instantiating a new copy.
    /// </summary>
    public sealed class PoolService : MonoBehaviour
    {
        private readonly Dictionary<GameObject, GameObject> _prefabByInstance = new Dictionary<GameObject, GameObject>();
        private readonly Dictionary<GameObject, Stack<GameObject>> _released = new Dictionary<GameObject, Stack<GameObject>>();

        public GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            if (_released.TryGetValue(prefab, out var released) && released.Count > 0)
            {
                var instance = released.Pop();
                instance.transform.SetParent(parent, true);
                instance.transform.SetPositionAndRotation(position, rotation);
                instance.SetActive(true);
                return instance;
            }

            var created = Instantiate(prefab, position, rotation);
            if (parent != null) created.transform.SetParent(parent, true);
            _prefabByInstance[created] = prefab;
            return created;
        }

        /// <summary>
        /// Returns an instance to the pool by deactivating it under the pool; an object this pool
        /// did not create is destroyed instead.
        /// </summary>
        public void Release(GameObject instance)
        {
            if (!_prefabByInstance.TryGetValue(instance, out var prefab))
            {
                Destroy(instance);
                return;
            }

            instance.SetActive(false);
            instance.transform.SetParent(transform, true);
            if (!_released.TryGetValue(prefab, out var released))
            {
                released = new Stack<GameObject>();
                _released.Add(prefab, released);
            }

            released.Push(instance);
        }
    }
}
