/*
 * Draws a tower's health bar as a small world-space canvas that is parented to one shared scene
 * object, so it is not a child of the tower. Initialize builds the canvas and subscribes to the
 * entity's health, damage and death events, which set the fill width and when the bar shows. Each
 * Update moves the bar above the highest enabled renderer, or else collider, of the tower. The bar
 * shows while it is selected and for a timed window after each hit. The static _selected lets at
 * most one bar at a time be selected through Select.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// World-space health bar kept above the tower's highest renderer or collider.
    /// It lives under a shared world root instead of the tower's own children,
    /// so the tower's scale does not affect it.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class TowerWorldHealthBar : MonoBehaviour
    {
        private const string WorldRootName = "TorvoRa_WorldHealthUI";

        /// <summary>
        /// OnDamaged adds this many seconds to unscaled time, so the countdown keeps running when
        /// Time.timeScale is zero.
        /// </summary>
        [SerializeField, Min(0.5f)] private float showAfterDamageSeconds = 4f;
        /// <summary>
        /// World-space size of the bar; BuildVisual turns it into a localScale over a 100 by 10
        /// canvas rect.
        /// </summary>
        [SerializeField, Min(0.5f)] private float worldWidth = 2.15f;
        [SerializeField, Min(0.05f)] private float worldHeight = 0.14f;
        /// <summary>
        /// Height added above the highest bound that CalculateWorldPosition finds.
        /// </summary>
        [SerializeField, Min(0f)] private float heightPadding = 0.45f;

        /// <summary>
        /// Shared by every instance; Select clears the previous holder and OnDied and OnDestroy
        /// release it.
        /// </summary>
        private static TowerWorldHealthBar _selected;
        /// <summary>
        /// Cached parent for every bar; EnsureWorldRoot finds or creates it.
        /// </summary>
        private static Transform _worldRoot;
        private CombatEntity _entity;
        private RectTransform _fillRect;
        private GameObject _root;
        /// <summary>
        /// Unscaled time until which a damage hit keeps the bar visible; zero until the first hit.
        /// </summary>
        private float _showUntil;
        private bool _isSelected;

        public void Initialize(CombatEntity entity, Team team)
        {
            // Detaching first means a second Initialize call leaves no handlers on the previous
            // entity; BuildVisual likewise destroys any earlier bar.
            Unbind();
            _entity = entity;
            BuildVisual(team);
            if (_entity != null)
            {
                _entity.HealthChanged += OnHealthChanged;
                _entity.Damaged += OnDamaged;
                _entity.Died += OnDied;
                // Sets the starting fill so the bar matches current health before any
                // HealthChanged event arrives.
                Refresh(_entity.HealthNormalized);
            }
            SetVisible(false);
        }

        public void Select()
        {
            // The previous bar is only deselected; it stays visible if its own damage window has
            // not yet run out.
            if (_selected != null && _selected != this)
            {
                _selected.SetSelected(false);
            }

            _selected = this;
            SetSelected(true);
        }

        public void SetSelected(bool selected)
        {
            _isSelected = selected;
            if (selected)
            {
                SetVisible(true);
            }
            else if (Time.unscaledTime >= _showUntil)
            {
                SetVisible(false);
            }
        }

        private void Update()
        {
            if (_root != null)
            {
                // The bar is not a tower child, so it must be moved every frame to follow the
                // tower and any change in its bounds.
                _root.transform.position = CalculateWorldPosition();
            }

            if (_isSelected)
            {
                SetVisible(true);
            }
            else if (_root != null && _root.activeSelf && Time.unscaledTime >= _showUntil)
            {
                SetVisible(false);
            }
        }

        private void BuildVisual(Team team)
        {
            if (_root != null)
            {
                Destroy(_root);
            }

            EnsureWorldRoot();
            _root = new GameObject("TowerWorldHealthBar",
                typeof(RectTransform),
                typeof(Canvas),
                typeof(WorldUiBillboard));
            // The world root has an identity transform, so world and local positions of the bar
            // are the same.
            _root.transform.SetParent(_worldRoot, true);
            _root.transform.position = CalculateWorldPosition();

            Canvas canvas = _root.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.overrideSorting = true;
            canvas.sortingOrder = 525;

            RectTransform rootRect = _root.GetComponent<RectTransform>();
            // Example: worldWidth 2.15 gives x scale 0.0215, so the 100-unit rect spans 2.15 world
            // units; worldHeight 0.14 gives 0.014, so 10 units become 0.14. The Max keeps each
            // scale above zero.
            rootRect.sizeDelta = new Vector2(100f, 10f);
            rootRect.localScale = new Vector3(
                Mathf.Max(0.001f, worldWidth / 100f),
                Mathf.Max(0.001f, worldHeight / 10f),
                1f);

            GameObject shadow = new GameObject("Shadow", typeof(RectTransform), typeof(Image));
            shadow.transform.SetParent(_root.transform, false);
            RectTransform shadowRect = shadow.GetComponent<RectTransform>();
            Stretch(shadowRect);
            // The shadow reaches 2 canvas units past every edge of the bar and shows as a dark
            // border.
            shadowRect.offsetMin = new Vector2(-2f, -2f);
            shadowRect.offsetMax = new Vector2(2f, 2f);
            Image shadowImage = shadow.GetComponent<Image>();
            shadowImage.color = new Color(0f, 0f, 0f, 0.48f);
            shadowImage.raycastTarget = false;

            GameObject back = new GameObject("Back", typeof(RectTransform), typeof(Image));
            back.transform.SetParent(_root.transform, false);
            Stretch(back.GetComponent<RectTransform>());
            Image backImage = back.GetComponent<Image>();
            backImage.color = new Color(0.03f, 0.03f, 0.04f, 0.95f);
            backImage.raycastTarget = false;

            GameObject inner = new GameObject("Inner", typeof(RectTransform));
            inner.transform.SetParent(_root.transform, false);
            RectTransform innerRect = inner.GetComponent<RectTransform>();
            innerRect.anchorMin = Vector2.zero;
            innerRect.anchorMax = Vector2.one;
            // Insets of 3 units horizontally and 2 vertically leave a margin of the dark back
            // around the fill.
            innerRect.offsetMin = new Vector2(3f, 2f);
            innerRect.offsetMax = new Vector2(-3f, -2f);

            GameObject fill = new GameObject("Fill", typeof(RectTransform), typeof(Image));
            fill.transform.SetParent(inner.transform, false);
            _fillRect = fill.GetComponent<RectTransform>();
            Stretch(_fillRect);
            Image fillImage = fill.GetComponent<Image>();
            // Enemy towers get a red fill; every other team gets blue.
            fillImage.color = team == Team.Enemy
                ? new Color(0.88f, 0.08f, 0.05f, 1f)
                : new Color(0.04f, 0.42f, 1f, 1f);
            fillImage.raycastTarget = false;
        }

        private Vector3 CalculateWorldPosition()
        {
            // Fallback top of 3 units above the pivot, used only when no renderer or collider
            // qualifies.
            float top = transform.position.y + 3f;
            bool hasBounds = false;
            // Inactive children are included, but disabled renderers and any renderer under a
            // Canvas are skipped.
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (renderer == null || !renderer.enabled || renderer.GetComponentInParent<Canvas>() != null)
                {
                    continue;
                }

                // The first bound replaces the fallback instead of being compared with it.
                // Example: pivot y 0 and one renderer topping out at 1.5 give top 1.5, not 3.
                top = !hasBounds ? renderer.bounds.max.y : Mathf.Max(top, renderer.bounds.max.y);
                hasBounds = true;
            }

            // Colliders are checked only when no renderer counted; trigger colliders are ignored.
            if (!hasBounds)
            {
                Collider[] colliders = GetComponentsInChildren<Collider>(true);
                for (int i = 0; i < colliders.Length; i++)
                {
                    Collider collider = colliders[i];
                    if (collider == null || !collider.enabled || collider.isTrigger)
                    {
                        continue;
                    }

                    top = !hasBounds ? collider.bounds.max.y : Mathf.Max(top, collider.bounds.max.y);
                    hasBounds = true;
                }
            }

            // X and z come from the tower's pivot, not from the centre of the bounds.
            return new Vector3(transform.position.x, top + heightPadding, transform.position.z);
        }

        private static void EnsureWorldRoot()
        {
            if (_worldRoot != null)
            {
                return;
            }

            GameObject rootObject = GameObject.Find(WorldRootName);
            if (rootObject == null)
            {
                rootObject = new GameObject(WorldRootName);
            }

            // The transform is reset to identity so the positions given to the bars need no
            // conversion.
            rootObject.transform.position = Vector3.zero;
            rootObject.transform.rotation = Quaternion.identity;
            rootObject.transform.localScale = Vector3.one;
            _worldRoot = rootObject.transform;
        }

        private void OnHealthChanged(CombatEntity entity, float current, float maximum)
        {
            // A maximum of zero or less gives an empty bar instead of dividing by it.
            Refresh(maximum <= 0f ? 0f : current / maximum);
        }

        private void OnDamaged(CombatEntity entity, DamageInfo info, float amount)
        {
            // Every hit restarts the window. Example: a hit at unscaled time 10 with the default 4
            // seconds keeps the bar shown until 14.
            _showUntil = Time.unscaledTime + showAfterDamageSeconds;
            SetVisible(true);
        }

        private void OnDied(CombatEntity entity)
        {
            // Death clears the selection and hides the bar at once, even within a damage window.
            _isSelected = false;
            Refresh(0f);
            SetVisible(false);
            if (_selected == this)
            {
                _selected = null;
            }
        }

        private void Refresh(float normalized)
        {
            // Nothing can be sized before BuildVisual has created the fill.
            if (_fillRect == null)
            {
                return;
            }

            float clamped = Mathf.Clamp01(normalized);
            // Only the right anchor moves, so the fill stays pinned to the left. Example: 0.25
            // fills a quarter of Inner. Offsets are zeroed so the width is exactly that fraction.
            _fillRect.anchorMax = new Vector2(clamped, 1f);
            _fillRect.offsetMin = Vector2.zero;
            _fillRect.offsetMax = Vector2.zero;
        }

        private void SetVisible(bool visible)
        {
            if (_root != null && _root.activeSelf != visible)
            {
                _root.SetActive(visible);
            }
        }

        private void Unbind()
        {
            if (_entity != null)
            {
                _entity.HealthChanged -= OnHealthChanged;
                _entity.Damaged -= OnDamaged;
                _entity.Died -= OnDied;
                _entity = null;
            }
        }

        /// <summary>
        /// The bar lives under the shared root, not under the tower, so it has to be destroyed here
        /// explicitly.
        /// </summary>
        private void OnDestroy()
        {
            if (_selected == this)
            {
                _selected = null;
            }
            Unbind();
            if (_root != null)
            {
                Destroy(_root);
                _root = null;
            }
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
