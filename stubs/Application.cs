// Stand-in for the Unity engine's Application and Debug (UnityEngine): Quit sets a host flag, logs go to standard error. Unity itself is not rebuilt; just what this project's code calls.
using System;

namespace UnityEngine
{
    public static class Application
    {
        public static void Quit()
        {
            EngineHost.QuitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message, Object context = null)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogWarning(object message, Object context = null)
        {
            Console.Error.WriteLine("Warning: " + message);
        }

        /// <summary>The engine's own errors (inactive coroutine owner, unknown scene).</summary>
        internal static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }
}
