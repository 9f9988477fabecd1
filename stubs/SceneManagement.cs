// Stand-in for the Unity engine's scene API (UnityEngine.SceneManagement): scenes are built by code the host registers. Unity itself is not rebuilt; just what this project's code calls.
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        /// <summary>Root objects of the scene in creation order, inactive ones included.</summary>
        public GameObject[] GetRootGameObjects()
        {
            return Engine.SceneObjects.Where(g => g.transform.parent is null).ToArray();
        }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene();
        }

        /// <summary>Loads at the end of the current frame, or at once outside a frame.</summary>
        public static void LoadScene(string sceneName)
        {
            Engine.RequestLoad(sceneName);
        }
    }
}
