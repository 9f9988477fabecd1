using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Remembers the frame in which a world click was handled, so one click never reaches both a
    /// UI element and the world, or two world objects.
    /// </summary>
    public static class PointerInputUtility
    {
        private static int _consumedFrame = -1;

        public static bool IsWorldClickConsumedThisFrame => _consumedFrame == Time.frameCount;

        public static void ConsumeWorldClick()
        {
            _consumedFrame = Time.frameCount;
        }
    }
}
