// Stand-in for the Unity engine's Object (UnityEngine): Unity null, Destroy, Instantiate and the Find helpers. Unity itself is not rebuilt; just what this project's code calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static readonly Type[] s_engineBases =
        {
            typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform),
            typeof(ScriptableObject)
        };

        internal bool destroyed;
        internal string _name = "";

        public string name
        {
            get { return this is Component c ? c.gameObject._name : _name; }
            set
            {
                if (this is Component c)
                {
                    c.gameObject._name = value;
                }
                else
                {
                    _name = value;
                }
            }
        }

        /// <summary>Unity null: a destroyed object equals null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Destroyed at the end of the frame.</summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj, 0f);

        /// <summary>Destroyed at the end of the frame once t seconds of scaled time have passed.</summary>
        public static void Destroy(Object obj, float t) => Engine.Destroy(obj, t);

        /// <summary>Clone as a child of parent, keeping the original's local pose.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Clone(original, t => t.SetParent(parent, false));
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Clone(original, t =>
            {
                t.localPosition = position;
                t.localRotation = rotation;
            });
        }

        public static T FindFirstObjectByType<T>() where T : Object
        {
            return Engine.ActiveComponents<T>().FirstOrDefault();
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return Engine.ActiveComponents<T>().ToArray();
        }

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            // Both findObjectsInactive and sortMode are ignored here. In Unity,
            // FindObjectsInactive.Include also returns components on inactive objects, and
            // FindObjectsSortMode.InstanceID orders the result.
            return Engine.ActiveComponents<T>().ToArray();
        }

        // Clones a GameObject hierarchy with its components (messages wait until the copy is complete), or an asset.
        private static Object Clone(Object original, Action<Transform> place)
        {
            var map = new Dictionary<Object, Object>();
            var source = original as GameObject;
            if (source is null)
            {
                // Anything other than a GameObject is copied on its own, with no GameObject. In
                // Unity, instantiating a component clones its whole GameObject and returns the
                // matching component of the copy.
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Engine.Hold();
            var root = CloneTree(source, map);
            foreach (var pair in map)
            {
                if (!(pair.Key is GameObject))
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }

            root.name = source.name + "(Clone)";
            place(root.transform);
            Engine.Release();
            return root;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var from = source.transform;
            var go = new GameObject(source._name, from is RectTransform);
            var to = go.transform;
            go.activeSelf = source.activeSelf;
            map[source] = go;
            map[from] = to;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;

            foreach (var component in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                go.Attach(copy);
                map[component] = copy;
            }

            foreach (var child in from.children)
            {
                var copy = CloneTree(child.gameObject, map).transform;
                copy._parent = to;
                to.children.Add(copy);
            }

            return go;
        }

        // Engine stand-in types copy every field; game types copy public and [SerializeField] ones, as Unity serializes them.
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour behaviour)
            {
                ((Behaviour)to)._enabled = behaviour._enabled;
            }

            for (var type = from.GetType(); Array.IndexOf(s_engineBases, type) < 0; type = type.BaseType)
            {
                bool engine = type.Assembly == typeof(Object).Assembly;
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                                     BindingFlags.DeclaredOnly))
                {
                    bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField), false) ||
                                      field.IsDefined(typeof(SerializeReference), false);
                    if (!engine && (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || !serialized))
                    {
                        continue;
                    }

                    if (TryCopy(field.GetValue(from), map, out var value))
                    {
                        field.SetValue(to, value);
                    }
                }
            }
        }

        private static bool TryCopy(object value, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            if (value == null || value is string)
            {
                return true;
            }

            if (value is Object obj)
            {
                if (map.TryGetValue(obj, out var mapped))
                {
                    copy = mapped;
                }

                return true;
            }

            var type = value.GetType();
            if (type.IsValueType)
            {
                // Every struct value is copied, marked [Serializable] or not. Unity copies only
                // fields of serializable struct types, so there an unmarked custom struct field
                // keeps its initial value in the clone.
                return true;
            }

            if (value is Array array)
            {
                var result = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    TryCopy(array.GetValue(i), map, out var element);
                    result.SetValue(element, i);
                }

                copy = result;
                return true;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                {
                    TryCopy(item, map, out var element);
                    list.Add(element);
                }

                copy = list;
                return true;
            }

            if (value is Delegate || !type.IsDefined(typeof(SerializableAttribute), false) || type.Assembly == typeof(object).Assembly)
            {
                return false;
            }

            copy = Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return true;
        }
    }
}
