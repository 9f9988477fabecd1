using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Fits its RectTransform to Screen.safeArea through anchors, refitting when the safe area or
    /// the screen size changes.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class SafeAreaFitter : MonoBehaviour
    {
        private Rect _appliedArea;
        private int _appliedWidth;
        private int _appliedHeight;

        private void Awake()
        {
            Apply();
        }

        private void Update()
        {
            if (!Screen.safeArea.Equals(_appliedArea) || Screen.width != _appliedWidth || Screen.height != _appliedHeight)
            {
                Apply();
            }
        }

        private void Apply()
        {
            _appliedArea = Screen.safeArea;
            _appliedWidth = Screen.width;
            _appliedHeight = Screen.height;
            if (_appliedWidth <= 0 || _appliedHeight <= 0)
            {
                return;
            }

            // Anchors are the safe area in screen fractions, e.g. a 44-pixel notch on a 2436-wide
            // screen gives anchorMin.x of about 0.018.
            RectTransform rect = (RectTransform)transform;
            rect.anchorMin = new Vector2(_appliedArea.x / _appliedWidth, _appliedArea.y / _appliedHeight);
            rect.anchorMax = new Vector2((_appliedArea.x + _appliedArea.width) / _appliedWidth, (_appliedArea.y + _appliedArea.height) / _appliedHeight);
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }
    }
}
