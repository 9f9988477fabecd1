// Stand-in for the Unity engine's legacy Input manager, Touch, KeyCode and TouchPhase (UnityEngine). Unity itself is not rebuilt; just what this project's code calls.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Static input state that the host sets through EngineHost for each frame.</summary>
    public static class Input
    {
        internal static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> PreviousKeys = new HashSet<KeyCode>();
        internal static readonly bool[] HeldButtons = new bool[3];
        private static readonly bool[] PreviousButtons = new bool[3];
        internal static Touch[] Touches = new Touch[0];

        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; internal set; }
        public static int touchCount => Touches.Length;

        public static Touch GetTouch(int index) => Touches[index];

        public static bool GetKey(KeyCode key) => HeldKeys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => HeldKeys.Contains(key) && !PreviousKeys.Contains(key);

        public static bool GetMouseButton(int button) => HeldButtons[button];
        public static bool GetMouseButtonDown(int button) => HeldButtons[button] && !PreviousButtons[button];

        /// <summary>Called by the frame loop at the end of each frame: remembers what is held and clears the wheel.</summary>
        internal static void EndFrame()
        {
            PreviousKeys.Clear();
            PreviousKeys.UnionWith(HeldKeys);
            HeldButtons.CopyTo(PreviousButtons, 0);
            mouseScrollDelta = Vector2.zero;
        }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began,
        Moved
    }

    /// <summary>The keys the game reads, with Unity's numeric values.</summary>
    public enum KeyCode
    {
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        A = 97,
        D = 100,
        E = 101,
        Q = 113,
        S = 115,
        W = 119,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        F1 = 282,
        F2 = 283,
        F3 = 284
    }
}
