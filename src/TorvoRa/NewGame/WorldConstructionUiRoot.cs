using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Shared parent of the world-space construction UI (progress rings, build markers, building
    /// controls), so a slot's or building's scale never stretches them.
    /// </summary>
    public static class WorldConstructionUiRoot
    {
        private const string RootName = "TorvoRa_WorldConstructionUI";

        private static Transform _root;

        /// <summary>
        /// Reuses a root found by name; a root destroyed with its scene is found or created again.
        /// </summary>
        public static Transform Get()
        {
            if (_root != null)
            {
                return _root;
            }

            GameObject rootObject = GameObject.Find(RootName);
            if (rootObject == null)
            {
                rootObject = new GameObject(RootName);
            }

            rootObject.transform.position = Vector3.zero;
            rootObject.transform.rotation = Quaternion.identity;
            rootObject.transform.localScale = Vector3.one;
            _root = rootObject.transform;
            return _root;
        }
    }
}
