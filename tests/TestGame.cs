using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Host;
using TorvoRa.NewGame;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Runs the game as the host does: its scenes, its commands, its frames. The engine is static, so tests run one at a time.
    /// </summary>
    public static class TestGame
    {
        [ModuleInitializer]
        internal static void KeepPrefsApart()
        {
            // PlayerPrefs live under the user's config folder; tests get their own.
            string folder = Path.Combine(Path.GetTempPath(), "torvora-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
        }

        private static bool _registered;

        /// <summary>Loads a scene afresh (after any earlier test chose Hard, froze time or paused audio) and runs its first frame.</summary>
        public static void Load(string scene)
        {
            if (!_registered)
            {
                Scenes.RegisterAll();
                _registered = true;
            }

            EnemyDifficultyPreference.Current = EnemyDifficulty.Easy;
            Time.timeScale = 1f;
            AudioListener.pause = false;
            EngineHost.QuitRequested = false;
            EngineHost.LoadScene(scene);
            Commands.Wait(0f);
            EngineHost.TakeStartedClips();
        }

        /// <summary>Runs host commands and returns what they printed.</summary>
        public static string Run(params string[] commands)
        {
            var output = new StringWriter();
            foreach (string command in commands)
                Commands.Run(command, output);
            return output.ToString();
        }

        public static string Show() => Run("show");

        /// <summary>The text a `show` prints for one object, e.g. Line("GoldText") gives "text GoldText: 180".</summary>
        public static string Line(string name)
        {
            return Lines(Show(), " " + name).FirstOrDefault(l => l.Contains(" " + name + ":") || l.Contains(" " + name + " ") || l.EndsWith(" " + name));
        }

        /// <summary>The lines of a `show` output that contain the given part, e.g. " Enemy Unit ".</summary>
        public static string[] Lines(string shown, string part) => shown.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Contains(part)).ToArray();

        /// <summary>The "(x, y, z)" that ends an entity line of `show`.</summary>
        public static Vector3 Position(string line)
        {
            float[] v = line.Substring(line.LastIndexOf('(') + 1).TrimEnd(')').Split(',').Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
            return new Vector3(v[0], v[1], v[2]);
        }

        public static int Gold => GameContext.Economy.Gold;

        /// <summary>A unit of the content ("Units/&lt;unit&gt;") spawned for a team at its lane's start, as a wave does.</summary>
        public static UnitActor Spawn(string unit, Team team, LaneId lane = LaneId.Mid)
        {
            UnitActor actor = GameContext.UnitSpawner.Spawn(Resources.Load<UnitDefinition>("Units/" + unit), team, lane);
            Assert.NotNull(actor);
            return actor;
        }

        public static T Find<T>(string objectName) where T : Component
        {
            GameObject go = EngineHost.FindInScene(objectName);
            Assert.True(go != null, "no object " + objectName);
            return go.GetComponent<T>();
        }

        public static T First<T>() where T : UnityEngine.Object => UnityEngine.Object.FindFirstObjectByType<T>();
    }
}
