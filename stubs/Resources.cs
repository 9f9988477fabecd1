// Stand-in for the Unity engine's Resources.Load (UnityEngine): reads JSON assets from the output's Resources folder onto new objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Resources/&lt;path&gt;.json fills a new T: keys are the serialized field names (public or [SerializeField], base classes
    /// included). A string in an AudioClip, Sprite or GameObject field names a blank placeholder; a string in another asset
    /// field is a Resources path. Loads are cached per path.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Object> Placeholders = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        private static Object Load(string path, Type type)
        {
            if (Loaded.TryGetValue(path, out var cached)) return cached;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string name = Path.GetFileName(path);
            if (File.Exists(file + ".json"))
            {
                var asset = (Object)Activator.CreateInstance(type, true);
                asset.name = name;
                // Cached before filling, so assets that refer to each other get the same instances.
                Loaded[path] = asset;
                using (var json = JsonDocument.Parse(File.ReadAllText(file + ".json")))
                    Fill(asset, json.RootElement);
                return asset;
            }
            if (type == typeof(Sprite) && File.Exists(file + ".png"))
                return Loaded[path] = new Sprite { name = name };
            return null;
        }

        private static object Fill(object target, JsonElement json)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && json.TryGetProperty(field.Name, out var value))
                        field.SetValue(target, Read(field.FieldType, value, field.GetValue(target)));
                }
            }
            return target;
        }

        private static object Read(Type type, JsonElement value, object current)
        {
            if (type == typeof(string)) return value.GetString();
            if (type == typeof(bool)) return value.GetBoolean();
            if (type.IsEnum) return Enum.Parse(type, value.GetString());
            if (type.IsPrimitive) return Convert.ChangeType(value.GetDouble(), type, CultureInfo.InvariantCulture);
            if (type.IsArray)
            {
                var array = Array.CreateInstance(type.GetElementType(), value.GetArrayLength());
                int i = 0;
                foreach (var item in value.EnumerateArray()) array.SetValue(Read(type.GetElementType(), item, null), i++);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in value.EnumerateArray()) list.Add(Read(type.GetGenericArguments()[0], item, null));
                return list;
            }
            if (typeof(Object).IsAssignableFrom(type) && value.ValueKind == JsonValueKind.String)
            {
                string text = value.GetString();
                return type == typeof(AudioClip) || type == typeof(Sprite) || type == typeof(GameObject)
                    ? Placeholder(type, text)
                    : Load(text, type);
            }
            // Structs (Vector3, Color, ...) start from the field's current value; classes and assets are new instances.
            return Fill(type.IsValueType && current != null ? current : Activator.CreateInstance(type, true), value);
        }

        /// <summary>A blank clip (1 s), sprite or prefab of that name, one per type and name.</summary>
        private static Object Placeholder(Type type, string name)
        {
            string key = type.Name + ":" + name;
            if (Placeholders.TryGetValue(key, out var placeholder)) return placeholder;
            if (type == typeof(AudioClip)) placeholder = new AudioClip { name = name };
            else if (type == typeof(Sprite)) placeholder = new Sprite { name = name };
            else
            {
                var prefab = EngineHost.CreatePrefab(name);
                prefab.AddComponent<Renderer>().localBounds = new Bounds(new Vector3(0f, 1f, 0f), new Vector3(1f, 2f, 1f));
                var collider = prefab.AddComponent<BoxCollider>();
                collider.size = new Vector3(1f, 2f, 1f);
                collider.center = new Vector3(0f, 1f, 0f);
                placeholder = prefab;
            }
            return Placeholders[key] = placeholder;
        }
    }
}
