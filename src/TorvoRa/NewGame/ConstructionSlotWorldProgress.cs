/*
 * Shows a world-space progress ring with a percentage above a construction slot while that slot is
 * busy. Awake and OnEnable create the ring canvas, or reuse an existing child called
 * "ConstructionProgressRing", and move it under the shared world construction UI root. From then
 * on the ring lives outside this object's hierarchy. The slot's ProgressChanged event drives the
 * fill and the text. Visibility is polled every LateUpdate from IsBusy, which also keeps the ring
 * above the slot and turned toward the camera. OnDisable unsubscribes and hides the ring, and
 * OnDestroy destroys it, since the ring is no longer a child of this object.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvoRa.NewGame
{
    [RequireComponent(typeof(ConstructionSlot))]
    public sealed class ConstructionSlotWorldProgress : MonoBehaviour
    {
        /// <summary>
        /// Vertical offset in world units from the slot's pivot to the ring's centre.
        /// </summary>
        [SerializeField, Min(1f)] private float worldHeight = 3.25f;
        /// <summary>
        /// Uniform scale applied to the 160x160 canvas each frame, so 0.012 makes the ring about
        /// 1.92 world units across.
        /// </summary>
        [SerializeField, Min(0.002f)] private float worldScale = 0.012f;

        /// <summary>
        /// Sprites are cached in static fields, so the icon lookup or runtime texture generation
        /// happens once and all slots share the result.
        /// </summary>
        private static Sprite _ringSprite;
        private static Sprite _ringFillSprite;

        private ConstructionSlot _slot;
        private GameObject _root;
        private Canvas _canvas;
        private Image _fill;
        private TMP_Text _text;
        private Camera _camera;

        private void Awake()
        {
            // The slot is initialized before BuildUi because OnEnable, which runs right after
            // Awake, subscribes to the slot's events.
            _slot = GetComponent<ConstructionSlot>();
            _slot.EnsureRuntimeInitialized();
            BuildUi();
            UpdateWorldTransform();
        }

        private void OnEnable()
        {
            // Guards against OnEnable running without Awake having set the slot, so the
            // subscriptions below always have a target.
            if (_slot == null)
            {
                _slot = GetComponent<ConstructionSlot>();
            }

            _slot.EnsureRuntimeInitialized();
            if (_root == null)
            {
                BuildUi();
            }

            // These subscriptions are paired with the removals in OnDisable, so repeated enable
            // and disable cycles never stack handlers.
            _slot.ProgressChanged += OnProgress;
            _slot.StateChanged += OnState;
            // Applies the current busy state at once. The fill and percentage keep their previous
            // values until the next ProgressChanged event.
            OnState(_slot);
        }

        private void OnDisable()
        {
            if (_slot == null)
            {
                return;
            }

            _slot.ProgressChanged -= OnProgress;
            _slot.StateChanged -= OnState;
            if (_root != null)
            {
                // The ring is parented elsewhere, so disabling this component does not hide it; it
                // must be switched off explicitly.
                _root.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            if (_root != null)
            {
                // The ring was reparented to the shared world UI root and would otherwise outlive
                // the slot.
                Object.Destroy(_root);
            }
        }

        private void LateUpdate()
        {
            // Visibility is polled every frame in addition to StateChanged, so the ring follows
            // IsBusy even if no event is raised.
            OnState(_slot);
            UpdateWorldTransform();
        }

        /// <summary>
        /// Height is floored at 1 and scale is clamped to 0.008–0.013. For example, Configure(0.5f,
        /// 0.02f) yields a height of 1 and a scale of 0.013.
        /// </summary>
        public void Configure(float height, float scale)
        {
            worldHeight = Mathf.Max(1f, height);
            worldScale = Mathf.Clamp(scale, 0.008f, 0.013f);
            UpdateWorldTransform();
        }

        private void BuildUi()
        {
            // A ring child already under this object is adopted rather than duplicated. SetParent
            // with worldPositionStays true keeps its current world placement until
            // UpdateWorldTransform repositions it.
            Transform existing = transform.Find("ConstructionProgressRing");
            if (existing != null)
            {
                _root = existing.gameObject;
                _root.transform.SetParent(WorldConstructionUiRoot.Get(), true);
                _canvas = _root.GetComponent<Canvas>();
                _fill = _root.transform.Find("Fill")?.GetComponent<Image>();
                _text = _root.transform.Find("Percent")?.GetComponent<TMP_Text>();
                EnsureCanvas();
                return;
            }

            if (_ringSprite is null)
            {
                // Prefers the library's white ring icon and falls back to a procedurally generated
                // ring texture.
                _ringSprite = UiIconLibrary.GetGlobalIcon(UiGlobalIcon.RingWhite) ?? CreateRingSprite();
            }

            if (_ringFillSprite is null)
            {
                // If no blue fill icon exists, the fill reuses the background ring sprite, which
                // is tinted white, so only the fill amount shows progress.
                _ringFillSprite = UiIconLibrary.GetGlobalIcon(UiGlobalIcon.RingBlue) ?? _ringSprite;
            }

            // The ring is built under the world UI root with worldPositionStays false; its
            // position, rotation and scale are then set by UpdateWorldTransform.
            _root = new GameObject("ConstructionProgressRing", typeof(RectTransform), typeof(Canvas));
            _root.transform.SetParent(WorldConstructionUiRoot.Get(), false);
            _canvas = _root.GetComponent<Canvas>();
            EnsureCanvas();

            RectTransform rootRect = _root.GetComponent<RectTransform>();
            // Canvas size in UI units. The actual world size comes from worldScale.
            rootRect.sizeDelta = new Vector2(160f, 160f);

            GameObject back = new("Back", typeof(RectTransform), typeof(Image));
            back.transform.SetParent(_root.transform, false);
            Stretch(back.GetComponent<RectTransform>());
            Image backImage = back.GetComponent<Image>();
            backImage.sprite = _ringSprite;
            backImage.color = Color.white;
            backImage.preserveAspect = true;
            backImage.raycastTarget = false;

            GameObject fillObject = new("Fill", typeof(RectTransform), typeof(Image));
            fillObject.transform.SetParent(_root.transform, false);
            Stretch(fillObject.GetComponent<RectTransform>());
            _fill = fillObject.GetComponent<Image>();
            _fill.sprite = _ringFillSprite;
            _fill.color = Color.white;
            _fill.preserveAspect = true;
            // A radial 360 fill starting at the top and running clockwise grows like a clock hand
            // as fillAmount goes from 0 to 1.
            _fill.type = Image.Type.Filled;
            _fill.fillMethod = Image.FillMethod.Radial360;
            _fill.fillOrigin = (int)Image.Origin360.Top;
            _fill.fillClockwise = true;
            _fill.fillAmount = 0f;
            _fill.raycastTarget = false;

            GameObject textObject = new("Percent", typeof(RectTransform), typeof(TextMeshProUGUI));
            textObject.transform.SetParent(_root.transform, false);
            Stretch(textObject.GetComponent<RectTransform>());
            _text = textObject.GetComponent<TextMeshProUGUI>();
            _text.text = "0%";
            _text.fontSize = 31f;
            _text.fontStyle = FontStyles.Bold;
            _text.alignment = TextAlignmentOptions.Center;
            _text.color = Color.white;
            _text.raycastTarget = false;
            if (TMP_Settings.defaultFontAsset != null)
            {
                _text.font = TMP_Settings.defaultFontAsset;
            }

            // Starts hidden; OnState shows the ring only while the slot reports IsBusy.
            _root.SetActive(false);
        }

        /// <summary>
        /// Finds or adds the Canvas on the root, then forces world-space rendering with sorting
        /// order 510 so the ring draws above overlapping canvases with lower orders.
        /// </summary>
        private void EnsureCanvas()
        {
            if (_canvas == null && _root != null)
            {
                _canvas = _root.GetComponent<Canvas>();
            }

            if (_canvas == null && _root != null)
            {
                _canvas = _root.AddComponent<Canvas>();
            }

            if (_canvas == null)
            {
                return;
            }

            _canvas.renderMode = RenderMode.WorldSpace;
            _canvas.overrideSorting = true;
            _canvas.sortingOrder = 510;
            if (_camera == null)
            {
                _camera = Camera.main;
            }

            _canvas.worldCamera = _camera;
        }

        private void OnProgress(ConstructionSlot slot, float normalized)
        {
            // Progress is clamped to 0–1 before use. For example, 0.456 gives fillAmount 0.456 and
            // the text "46%", and 1.3 shows "100%".
            float clamped = Mathf.Clamp01(normalized);
            if (_fill != null)
            {
                _fill.fillAmount = clamped;
            }

            if (_text != null)
            {
                _text.text = Mathf.RoundToInt(clamped * 100f) + "%";
            }
        }

        private void OnState(ConstructionSlot slot)
        {
            if (_root != null)
            {
                // A null slot counts as not busy, so the ring is hidden.
                _root.SetActive(slot != null && slot.IsBusy);
            }
        }

        private void UpdateWorldTransform()
        {
            if (_root == null)
            {
                return;
            }

            // The ring sits directly above the slot. Because it is not a child, its position must
            // be recomputed each frame to follow the slot.
            _root.transform.position = transform.position + Vector3.up * worldHeight;
            // Camera.main is looked up again while the cached camera is missing or destroyed.
            if (_camera == null)
            {
                _camera = Camera.main;
            }
            if (_canvas != null && _canvas.worldCamera != _camera)
            {
                _canvas.worldCamera = _camera;
            }
            if (_camera != null)
            {
                Vector3 direction = _root.transform.position - _camera.transform.position;
                // LookRotation is skipped when the camera is practically at the ring's position,
                // where the direction would be zero-length.
                if (direction.sqrMagnitude > 0.0001f)
                {
                    // The ring faces along the camera-to-ring direction with the camera's up
                    // vector, so it is drawn facing the camera regardless of viewing angle.
                    _root.transform.rotation = Quaternion.LookRotation(direction.normalized, _camera.transform.up);
                }
            }
            _root.transform.localScale = Vector3.one * worldScale;
        }

        /// <summary>
        /// Builds a 128x128 white ring with hard edges at runtime. A pixel is opaque only if its
        /// distance from the centre lies between inner and outer.
        /// </summary>
        private static Sprite CreateRingSprite()
        {
            const int size = 128;
            Texture2D texture = new(size, size, TextureFormat.RGBA32, false)
            {
                name = "RuntimeConstructionRing",
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };

            Color32[] pixels = new Color32[size * size];
            // The centre is 63.5 in both axes, the midpoint between pixel indices 0 and 127, so
            // the ring is symmetric.
            Vector2 center = new(size * 0.5f - 0.5f, size * 0.5f - 0.5f);
            // Outer radius is 61.44 and inner radius is 44.8. Pixel (64,10) lies 53.5 from the
            // centre and is opaque, while pixel (63,0) lies about 63.5 away and is transparent.
            const float outer = size * 0.48f;
            const float inner = size * 0.35f;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float distance = Vector2.Distance(new Vector2(x, y), center);
                    byte alpha = distance <= outer && distance >= inner ? (byte)255 : (byte)0;
                    pixels[y * size + x] = new Color32(255, 255, 255, alpha);
                }
            }

            texture.SetPixels32(pixels);
            texture.Apply();
            // The pivot is the sprite's centre, at 100 pixels per unit.
            return Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f), 100f);
        }

        /// <summary>
        /// Makes a child fill its parent exactly: anchors at the corners and zero offsets.
        /// </summary>
        private static void Stretch(RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }
    }
}
