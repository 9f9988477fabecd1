/*
 * Sets up the canvas scaler in Awake to scale with screen size against a reference resolution.
 * Optionally it adds a full-screen "SafeArea" child with a SafeAreaFitter when no such fitter
 * exists anywhere below the canvas.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TorvoRa.NewGame
{
    [RequireComponent(typeof(Canvas), typeof(CanvasScaler))]
    public sealed class HudCanvasConfigurator : MonoBehaviour
    {
        [SerializeField] private Vector2 referenceResolution = new(1920f, 1080f);
        /// <summary>
        /// 0 matches width, 1 matches height, and 0.5 blends the two.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float matchWidthOrHeight = 0.5f;
        [SerializeField] private bool createSafeAreaChild;

        private void Awake()
        {
            CanvasScaler scaler = GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = referenceResolution;
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = matchWidthOrHeight;

            // The search includes inactive children, so a disabled fitter already placed under the
            // canvas prevents creating a second one.
            if (createSafeAreaChild && GetComponentInChildren<SafeAreaFitter>(true) == null)
            {
                GameObject child = new("SafeArea", typeof(RectTransform), typeof(SafeAreaFitter));
                child.transform.SetParent(transform, false);
                RectTransform rect = (RectTransform)child.transform;
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.offsetMin = Vector2.zero;
                rect.offsetMax = Vector2.zero;
            }
        }
    }
}
