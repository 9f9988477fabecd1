/*
 * Shows a world-space ring icon above a construction slot while the slot reports that the player
 * can interact with it. Awake creates the marker under the shared world UI root and hides it.
 * OnEnable subscribes to the slot's StateChanged and applies the current state at once; OnDisable
 * unsubscribes and hides the marker. OnDestroy destroys the marker, which is parented to the
 * shared root rather than under this object. Position and scale are recomputed on every state
 * change and on Configure.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// "Can build here" marker above a slot, shown only while the player can interact with it.
    /// The marker lives under the shared world UI root, named after the slot.
    /// </summary>
    [RequireComponent(typeof(ConstructionSlot))]
    public sealed class ConstructionOpportunityIndicator : MonoBehaviour
    {
        [SerializeField, Min(1f)] private float worldHeight = 2.7f;
        [SerializeField, Min(0.002f)] private float worldScale = 0.017f;

        private ConstructionSlot _slot;
        private GameObject _marker;

        private void Awake()
        {
            _slot = GetComponent<ConstructionSlot>();
            // Runs before BuildMarker and before OnEnable, which follows Awake and reads
            // CanPlayerInteract.
            _slot.EnsureRuntimeInitialized();
            BuildMarker();
        }

        private void OnEnable()
        {
            if (_slot == null)
            {
                _slot = GetComponent<ConstructionSlot>();
            }

            // A destroyed marker compares equal to null in Unity, so it is rebuilt here before the
            // first state update.
            if (_marker == null)
            {
                BuildMarker();
            }

            _slot.StateChanged += OnState;
            // Applies the current state right away, so the marker matches the slot without waiting
            // for a change.
            OnState(_slot);
        }

        private void OnDisable()
        {
            if (_slot != null)
            {
                _slot.StateChanged -= OnState;
            }

            if (_marker != null)
            {
                _marker.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            if (_marker != null)
            {
                Destroy(_marker);
            }
        }

        public void Configure(float height, float scale)
        {
            // Clamped to the same minimums as the Min attributes, which bound only inspector
            // input; Configure(0.5, 0) gives height 1 and scale 0.002.
            worldHeight = Mathf.Max(1f, height);
            worldScale = Mathf.Max(0.002f, scale);
            UpdateWorldTransform();
        }

        private void BuildMarker()
        {
            _marker = new GameObject(gameObject.name + "/Opportunity",
                typeof(RectTransform),
                typeof(Canvas),
                typeof(Image),
                typeof(WorldUiBillboard));
            _marker.transform.SetParent(WorldConstructionUiRoot.Get(), false);
            Canvas canvas = _marker.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.overrideSorting = true;
            // Overriding sorting lets the marker draw with its own order rather than inheriting a
            // parent canvas's.
            canvas.sortingOrder = 505;
            // A 100-unit square, about 1.7 world units wide at the default scale.
            _marker.GetComponent<RectTransform>().sizeDelta = new Vector2(100f, 100f);
            Image image = _marker.GetComponent<Image>();
            image.sprite = UiIconLibrary.GetGlobalIcon(UiGlobalIcon.RingWhite);
            image.preserveAspect = true;
            // Takes no UI pointer hits, so the marker never catches clicks meant for the world
            // below it.
            image.raycastTarget = false;
            UpdateWorldTransform();
            _marker.SetActive(false);
        }

        private void OnState(ConstructionSlot slot)
        {
            if (_marker != null)
            {
                UpdateWorldTransform();
                // Shown only for a non-null slot whose CanPlayerInteract is true; any other state
                // hides it.
                _marker.SetActive(slot != null && slot.CanPlayerInteract);
            }
        }

        private void UpdateWorldTransform()
        {
            if (_marker == null)
            {
                return;
            }

            // A world position, not a child offset, so the marker moves with the slot only when
            // this runs; with the default height it sits 2.7 units above the slot's pivot.
            _marker.transform.position = transform.position + Vector3.up * worldHeight;
            _marker.transform.localScale = Vector3.one * worldScale;
        }
    }
}
