// Stand-in host hook (not Unity API) that sets the Unity engine's Input state for the next frames.
namespace UnityEngine
{
    public static partial class EngineHost
    {
        public static void SetKey(KeyCode key, bool held)
        {
            if (held) Input.HeldKeys.Add(key);
            else Input.HeldKeys.Remove(key);
        }

        /// <summary>Button 0 left, 1 right, 2 middle.</summary>
        public static void SetMouseButton(int button, bool held) => Input.HeldButtons[button] = held;

        public static void SetMousePosition(Vector3 p) => Input.mousePosition = p;

        /// <summary>Wheel delta for the next frame; cleared at that frame's end.</summary>
        public static void SetMouseScroll(Vector2 d) => Input.mouseScrollDelta = d;

        /// <summary>The touches reported until the next call (none to clear them).</summary>
        public static void SetTouches(params Touch[] touches) => Input.Touches = touches;
    }
}
