// Stand-in host hook (not Unity API): lets the console host and the tests drive the engine stand-in (scenes, frames, prefab assets, messages).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested { get; set; }

        public static string ActiveSceneName => Engine.SceneName;

        /// <summary>All scene objects, active or not, in creation order.</summary>
        public static IEnumerable<GameObject> SceneObjects => Engine.SceneObjects;

        public static void RegisterScene(string name, Action build)
        {
            Engine.Scenes[name] = build;
        }

        /// <summary>Loads now: destroys the scene's objects, runs build, then Awake/OnEnable in execution order.</summary>
        public static void LoadScene(string name)
        {
            Engine.LoadScene(name);
        }

        /// <summary>One frame of dt seconds (unscaled).</summary>
        public static void Step(float dt)
        {
            Engine.Step(dt);
        }

        /// <summary>A prefab asset outside the scene: no messages, not found, survives loads; Instantiate makes scene copies.</summary>
        public static GameObject CreatePrefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.asset = true;
            return prefab;
        }

        /// <summary>Calls the parameterless method of that name on every enabled MonoBehaviour of go.</summary>
        public static void SendMessage(GameObject go, string methodName)
        {
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToArray())
            {
                if (behaviour.enabled)
                {
                    Engine.Call(behaviour, methodName);
                }
            }
        }

        /// <summary>First scene object with that name, active or not, else null.</summary>
        public static GameObject FindInScene(string name)
        {
            return Engine.SceneObjects.FirstOrDefault(g => g._name == name);
        }
    }
}
