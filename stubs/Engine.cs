// Stand-in for the Unity engine's player loop (UnityEngine): object lists, messages by reflection, frames, destroys and scene loads. Unity itself is not rebuilt; just what this project's code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Component> Components = new List<Component>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        internal static string SceneName;

        private static readonly List<Behaviour> s_behaviours = new List<Behaviour>();
        private static readonly List<Behaviour> s_frame = new List<Behaviour>();
        private static readonly List<Behaviour> s_deferred = new List<Behaviour>();
        private static readonly List<KeyValuePair<Object, double>> s_destroys = new List<KeyValuePair<Object, double>>();
        private static readonly Dictionary<Type, int> s_orders = new Dictionary<Type, int>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();
        private static int s_hold;
        private static bool s_inFrame;
        private static bool s_started;
        private static string s_pendingScene;

        internal static IEnumerable<GameObject> SceneObjects => Objects.Where(g => !g.destroyed && !g.asset);

        internal static IEnumerable<T> ActiveComponents<T>()
        {
            foreach (var component in Components)
            {
                if (component is T match && !component.destroyed && !component.gameObject.asset && component.gameObject.activeInHierarchy)
                {
                    yield return match;
                }
            }
        }

        // Behaviours are kept sorted by [DefaultExecutionOrder], then creation.
        internal static void Register(Component component)
        {
            Components.Add(component);
            if (!(component is Behaviour behaviour))
            {
                return;
            }

            int order = Order(behaviour), i = s_behaviours.Count;
            while (i > 0 && Order(s_behaviours[i - 1]) > order)
            {
                i--;
            }

            s_behaviours.Insert(i, behaviour);
            if (s_hold > 0)
            {
                behaviour.deferred = true;
                s_deferred.Add(behaviour);
            }
            else
            {
                Sync(behaviour);
            }
        }

        /// <summary>While held (bulk scene build, Instantiate), new behaviours get Awake/OnEnable only at the last Release.</summary>
        internal static void Hold() => s_hold++;

        internal static void Release()
        {
            if (--s_hold > 0)
            {
                return;
            }

            var batch = s_deferred.OrderBy(Order).ToArray();
            s_deferred.Clear();
            foreach (var behaviour in batch)
            {
                behaviour.deferred = false;
            }

            foreach (var behaviour in batch)
            {
                Sync(behaviour);
            }
        }

        // Brings a behaviour's messages in line with its state: Awake once when first active, then OnEnable/OnDisable.
        internal static void Sync(Behaviour behaviour)
        {
            var go = behaviour.gameObject;
            if (behaviour.deferred || go.asset)
            {
                return;
            }

            if (!behaviour.awoken && !behaviour.dying && go.activeInHierarchy)
            {
                behaviour.awoken = true;
                Call(behaviour, "Awake");
            }

            bool on = behaviour._enabled && !behaviour.dying && go.activeInHierarchy;
            if (on != behaviour.live)
            {
                behaviour.live = on;
                Call(behaviour, on ? "OnEnable" : "OnDisable");
            }
        }

        internal static void SyncTree(GameObject root)
        {
            var tree = new List<Behaviour>();
            root.Collect(tree, true, false);
            foreach (var behaviour in tree)
            {
                Sync(behaviour);
            }

            if (!root.activeInHierarchy)
            {
                foreach (var coroutine in Coroutines)
                {
                    coroutine.done |= !coroutine.owner.gameObject.activeInHierarchy;
                }
            }
        }

        internal static void Call(Behaviour behaviour, string message)
        {
            var key = (behaviour.GetType(), message);
            if (!s_methods.TryGetValue(key, out var method))
            {
                for (var type = key.Item1; method == null && type != typeof(Behaviour); type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                }

                s_methods[key] = method;
            }

            if (method == null)
            {
                return;
            }

            try
            {
                // A message that returns IEnumerator is started as a coroutine whatever its name,
                // so Awake, OnEnable or Update would run as one here; Unity treats Start that way
                // but not those messages.
                if (method.Invoke(behaviour, null) is IEnumerator routine && behaviour is MonoBehaviour mono)
                {
                    mono.StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
            }
        }

        /// <summary>Exceptions in messages and coroutines are logged and the frame goes on, as in Unity.</summary>
        internal static void Report(Exception e)
        {
            Console.Error.WriteLine(e);
        }

        internal static void Step(float dt)
        {
            Boot();
            s_inFrame = true;
            Time.Advance(dt);
            // Behaviours added during the frame have not started, so they get no Update or LateUpdate until the next one.
            s_frame.Clear();
            s_frame.AddRange(s_behaviours);
            foreach (var behaviour in s_frame)
            {
                if (behaviour.live && !behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }

            // Unlike Unity's loop, this frame sends no FixedUpdate: only Start, Update, the
            // coroutine pass and LateUpdate run before due destroys are carried out.
            Broadcast("Update");
            Coroutine.StepAll();
            Broadcast("LateUpdate");
            for (int i = 0; i < s_destroys.Count;)
            {
                var entry = s_destroys[i];
                if (entry.Value > Time.timeAsDouble)
                {
                    i++;
                    continue;
                }

                s_destroys.RemoveAt(i);
                DestroyNow(entry.Key);
            }

            Compact();
            s_inFrame = false;
            if (s_pendingScene != null)
            {
                string scene = s_pendingScene;
                s_pendingScene = null;
                LoadScene(scene);
            }

            Input.EndFrame();
        }

        private static void Broadcast(string message)
        {
            foreach (var behaviour in s_frame)
            {
                if (behaviour.live && behaviour.started)
                {
                    Call(behaviour, message);
                }
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            s_destroys.Add(new KeyValuePair<Object, double>(obj, Time.timeAsDouble + delay));
        }

        // OnDisable then OnDestroy for the subtree (or the one component); then it is null and detached.
        private static void DestroyNow(Object obj)
        {
            if (obj == null)
            {
                return;
            }

            var component = obj as Component;
            var go = obj as GameObject;
            var parts = new List<Component>();
            if (go is null)
            {
                parts.Add(component);
            }
            else
            {
                go.Collect(parts, true, false);
            }

            parts.ForEach(c => c.dying = true);
            foreach (var behaviour in parts.OfType<Behaviour>())
            {
                Sync(behaviour);
            }

            foreach (var behaviour in parts.OfType<Behaviour>())
            {
                if (behaviour.awoken)
                {
                    Call(behaviour, "OnDestroy");
                }
            }

            if (go is null)
            {
                component.gameObject.components.Remove(component);
            }
            else
            {
                go.transform._parent?.children.Remove(go.transform);
                go.transform._parent = null;
                foreach (var part in parts.OfType<Transform>())
                {
                    part.gameObject.destroyed = true;
                }
            }

            parts.ForEach(c => c.destroyed = true);
        }

        private static void Compact()
        {
            Objects.RemoveAll(g => g.destroyed);
            Components.RemoveAll(c => c.destroyed);
            s_behaviours.RemoveAll(b => b.destroyed);
            Coroutines.RemoveAll(c => c.done);
        }

        internal static void RequestLoad(string name)
        {
            if (s_inFrame)
            {
                s_pendingScene = name;
            }
            else
            {
                LoadScene(name);
            }
        }

        // Destroys every scene object, then builds the scene held (Awake/OnEnable after the build); Starts come next frame.
        internal static void LoadScene(string name)
        {
            Boot();
            if (!Scenes.TryGetValue(name, out var build))
            {
                Debug.LogError("Scene '" + name + "' is not registered.");
                return;
            }

            foreach (var root in SceneObjects.Where(g => g.transform.parent is null).ToArray())
            {
                DestroyNow(root);
            }

            Compact();
            SceneName = name;
            Hold();
            build();
            Release();
        }

        // Once: the [RuntimeInitializeOnLoadMethod] statics of every loaded assembly that uses the engine (and of those they reference).
        private static void Boot()
        {
            if (s_started)
            {
                return;
            }

            s_started = true;
            string engine = typeof(Object).Assembly.GetName().Name;
            Func<Assembly, bool> usesEngine = a => a.GetReferencedAssemblies().Any(r => r.Name == engine);
            foreach (var reference in AppDomain.CurrentDomain.GetAssemblies().Where(usesEngine).SelectMany(a => a.GetReferencedAssemblies()).ToArray())
            {
                Assembly.Load(reference);
            }

            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(usesEngine).ToArray())
            {
                foreach (var type in assembly.GetTypes())
                {
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // The RuntimeInitializeLoadType given to the attribute is not read; every
                        // marked static method runs here once, before the first frame or scene
                        // build, in the order reflection lists them rather than at Unity's timing
                        // for that load type.
                        if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
                        {
                            method.Invoke(null, null);
                        }
                    }
                }
            }
        }

        private static int Order(Behaviour behaviour)
        {
            var type = behaviour.GetType();
            if (!s_orders.TryGetValue(type, out int order))
            {
                var attribute = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder), true);
                s_orders[type] = order = attribute?.order ?? 0;
            }

            return order;
        }
    }
}
