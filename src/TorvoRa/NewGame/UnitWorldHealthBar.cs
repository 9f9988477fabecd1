/*
 * Builds a small world-space canvas health bar above a CombatEntity and keeps its fill width in
 * step with the entity's health events. Initialize first detaches from any previous entity, then
 * rebuilds the visual (destroying an older one), subscribes to HealthChanged and Died, and draws
 * the current HealthNormalized. The fill's anchorMax.x holds the health fraction inside an inset
 * area. Death hides the bar, and OnDestroy detaches from the entity.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TorvoRa.NewGame
{
    [DisallowMultipleComponent]
    public sealed class UnitWorldHealthBar : MonoBehaviour
    {
        private CombatEntity _entity;
        /// <summary>
        /// Set by BuildVisual. Refresh does nothing until it exists.
        /// </summary>
        private RectTransform _fillRect;
        private GameObject _root;

        public void Initialize(CombatEntity entity, Team team, float localHeight, float worldWidth, float worldHeight)
        {
            Unbind();

            _entity = entity;
            BuildVisual(team, localHeight, worldWidth, worldHeight);

            if (_entity != null)
            {
                _entity.HealthChanged += OnHealthChanged;
                _entity.Died += OnDied;
                Refresh(_entity.HealthNormalized);
            }
        }

        private void BuildVisual(Team team, float localHeight, float worldWidth, float worldHeight)
        {
            if (_root != null)
            {
                Destroy(_root);
            }

            _root = new GameObject("WorldHealthBar", typeof(RectTransform), typeof(Canvas), typeof(WorldUiBillboard));
            _root.transform.SetParent(transform, false);
            // A negative height is clamped to 0, so the bar never sits below the pivot.
            _root.transform.localPosition = new Vector3(0f, Mathf.Max(0f, localHeight), 0f);

            Canvas canvas = _root.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            // overrideSorting lets this nested canvas use its own sorting order instead of
            // inheriting its parent's.
            canvas.overrideSorting = true;
            canvas.sortingOrder = 120;

            RectTransform rootRect = _root.GetComponent<RectTransform>();
            // The canvas is laid out in a fixed 100 by 10 unit space and scaled to world size.
            // Example: width 1.2 and height 0.15 give scale (0.012, 0.015). The 0.001 floor keeps
            // the scale from reaching zero or going negative.
            rootRect.sizeDelta = new Vector2(100f, 10f);
            rootRect.localScale = new Vector3(
                Mathf.Max(0.001f, worldWidth / 100f),
                Mathf.Max(0.001f, worldHeight / 10f),
                1f);

            GameObject backRoot = new GameObject("Back", typeof(RectTransform), typeof(Image));
            backRoot.transform.SetParent(_root.transform, false);
            RectTransform backRect = backRoot.GetComponent<RectTransform>();
            Stretch(backRect);

            Image back = backRoot.GetComponent<Image>();
            back.color = new Color(0.020f, 0.020f, 0.020f, 0.82f);
            back.raycastTarget = false;

            GameObject innerRoot = new GameObject("Inner", typeof(RectTransform));
            innerRoot.transform.SetParent(_root.transform, false);
            RectTransform innerRect = innerRoot.GetComponent<RectTransform>();
            innerRect.anchorMin = Vector2.zero;
            innerRect.anchorMax = Vector2.one;
            // Insets the fill by 4 units on each side and 2 on top and bottom, leaving a dark
            // border of the back image visible.
            innerRect.offsetMin = new Vector2(4f, 2f);
            innerRect.offsetMax = new Vector2(-4f, -2f);

            GameObject fillRoot = new GameObject("Fill", typeof(RectTransform), typeof(Image));
            fillRoot.transform.SetParent(innerRoot.transform, false);
            _fillRect = fillRoot.GetComponent<RectTransform>();
            _fillRect.anchorMin = Vector2.zero;
            _fillRect.anchorMax = Vector2.one;
            _fillRect.offsetMin = Vector2.zero;
            _fillRect.offsetMax = Vector2.zero;

            Image fill = fillRoot.GetComponent<Image>();
            fill.color = team == Team.Enemy
                ? new Color(0.82f, 0.080f, 0.060f, 1f)
                : new Color(0.050f, 0.380f, 0.950f, 1f);
            fill.raycastTarget = false;
        }


        private void OnHealthChanged(CombatEntity entity, float current, float maximum)
        {
            // A maximum of zero or less is drawn as an empty bar instead of dividing by it.
            Refresh(maximum <= 0f ? 0f : current / maximum);
        }

        private void OnDied(CombatEntity entity)
        {
            Refresh(0f);
            if (_root != null)
            {
                // Hides the whole bar on death. A later Initialize builds a fresh, active root.
                _root.SetActive(false);
            }
        }

        private void Refresh(float normalized)
        {
            if (_fillRect == null)
                return;

            float clamped = Mathf.Clamp01(normalized);
            // Only the right anchor moves. Example: 30 of 120 health gives 0.25, so the fill
            // covers the left quarter of the inner area. Resetting offsetMax keeps the width tied
            // to the anchors alone.
            _fillRect.anchorMax = new Vector2(clamped, 1f);
            _fillRect.offsetMax = Vector2.zero;
        }

        private void Unbind()
        {
            if (_entity != null)
            {
                _entity.HealthChanged -= OnHealthChanged;
                _entity.Died -= OnDied;
                _entity = null;
            }
        }

        private void OnDestroy()
        {
            Unbind();
        }

        private static void Stretch(RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }
    }
}
