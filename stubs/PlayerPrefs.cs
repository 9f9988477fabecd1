// Stand-in for the Unity engine's PlayerPrefs (UnityEngine): values kept in a small JSON file in the user's config folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, double> _values;

        private static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify), "torvora-prefs.json");

        /// <summary>Loaded on first use from the file, if there is one.</summary>
        private static Dictionary<string, double> Values
        {
            get
            {
                if (_values == null)
                {
                    _values = File.Exists(FilePath)
                        ? JsonSerializer.Deserialize<Dictionary<string, double>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, double>();
                }
                return _values;
            }
        }

        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out double value) ? (float)value : defaultValue;

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out double value) ? (int)value : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value;

        /// <summary>
        /// Only this call writes the file, whereas Unity also writes preferences to disk by itself
        /// when the application quits.
        /// </summary>
        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }
    }
}
