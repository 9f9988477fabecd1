/*
 * Models one build site: its availability, owner, running ConstructionJob and finished occupant,
 * plus a trigger BoxCollider that is enabled only while the player can use the slot. State changes
 * go through SetOwner, SetAvailable, SetJob, Complete, CancelJob and ClearOccupant; each refreshes
 * the collider and raises StateChanged, while SetProgress only forwards a clamped fraction. Most
 * methods first call EnsureRuntimeInitialized, so the slot works even before Awake and takes
 * availableAtStart only once. ConstructionJob records a build's slot, workers, gold, duration,
 * target building or tower, team and optional external economy; only its coroutine handle can
 * change.
 */
using UnityEngine;

namespace TorvoRa.NewGame
{
    public sealed class ConstructionSlot : MonoBehaviour
    {
        [SerializeField] private SlotKind slotKind;
        [SerializeField] private Team owner = Team.Player;
        [SerializeField] private Transform buildAnchor;
        [SerializeField] private GameObject availableVisual;
        [SerializeField] private GameObject lockedVisual;
        /// <summary>
        /// Read once into IsAvailable, on the first EnsureRuntimeInitialized call.
        /// </summary>
        [SerializeField] private bool availableAtStart = true;
        [Header("Interaction")]
        [SerializeField, Min(1f)] private float clickRadius = 2.2f;
        [SerializeField, Min(0.2f)] private float clickHeight = 2f;
        [SerializeField, Min(0f)] private float opportunityVisualHeight = 2.7f;

        private Collider _interactionCollider;
        /// <summary>
        /// Stops later OnEnable or Start calls from overwriting an availability set through
        /// SetAvailable.
        /// </summary>
        private bool _runtimeInitialized;

        public SlotKind SlotKind => slotKind;
        public Team Owner => owner;
        public bool IsAvailable { get; private set; }
        public bool IsBusy => CurrentJob != null;
        public bool IsEmpty => Occupant == null && CurrentJob == null;
        /// <summary>
        /// Drives whether the trigger collider is enabled, so enemy, locked, busy or occupied slots
        /// cannot be clicked.
        /// </summary>
        public bool CanPlayerInteract => owner == Team.Player && IsAvailable && IsEmpty;
        public GameObject Occupant { get; private set; }
        public ConstructionJob CurrentJob { get; private set; }
        public Transform BuildAnchor => buildAnchor != null ? buildAnchor : transform;

        public event System.Action<ConstructionSlot> Clicked;
        public event System.Action<ConstructionSlot, float> ProgressChanged;
        public event System.Action<ConstructionSlot> StateChanged;

        private void Awake()
        {
            EnsureRuntimeInitialized();
        }

        private void OnEnable()
        {
            EnsureRuntimeInitialized();
        }

        /// <summary>
        /// Initialization already happened in Awake; raising StateChanged here pushes the starting
        /// state to listeners that subscribed after Awake.
        /// </summary>
        private void Start()
        {
            EnsureRuntimeInitialized();
            StateChanged?.Invoke(this);
        }

        /// <summary>
        /// The collider check runs on every call, and availability is set only on the first call.
        /// </summary>
        public void EnsureRuntimeInitialized()
        {
            EnsureInteractionCollider();
            if (!_runtimeInitialized)
            {
                IsAvailable = availableAtStart;
                _runtimeInitialized = true;
            }
            RefreshVisuals();
        }

        /// <summary>
        /// Returns false without raising Clicked when the slot is not open to the player.
        /// </summary>
        public bool TryInteract()
        {
            EnsureRuntimeInitialized();
            if (!CanPlayerInteract)
            {
                return false;
            }
            Clicked?.Invoke(this);
            return true;
        }

        /// <summary>
        /// Defers to a ConstructionPointerInput when one exists in the scene; this path does not
        /// consume the click itself.
        /// </summary>
        private void OnMouseDown()
        {
            if (PointerInputUtility.IsWorldClickConsumedThisFrame
                || FindFirstObjectByType<ConstructionPointerInput>() != null)
            {
                return;
            }
            ConstructionInputRouter.TryOpen(this);
        }

        public void SetOwner(Team value)
        {
            EnsureRuntimeInitialized();
            if (owner == value)
            {
                return;
            }
            owner = value;
            RefreshVisuals();
            StateChanged?.Invoke(this);
        }

        /// <summary>
        /// Unlike SetOwner, this raises StateChanged even when the value does not change.
        /// </summary>
        public void SetAvailable(bool value)
        {
            EnsureRuntimeInitialized();
            IsAvailable = value;
            RefreshVisuals();
            StateChanged?.Invoke(this);
        }

        /// <summary>
        /// The kind must match exactly; the owner is not checked here.
        /// </summary>
        public bool CanStart(SlotKind kind)
        {
            EnsureRuntimeInitialized();
            return IsAvailable && !IsBusy && Occupant == null && slotKind == kind;
        }

        /// <summary>
        /// Values are clamped; the marker height floor is 1, and the progress display sits 0.55
        /// above the marker.
        /// </summary>
        public void ConfigureInteraction(float radius, float height, float markerHeight)
        {
            clickRadius = Mathf.Max(1f, radius);
            clickHeight = Mathf.Max(0.2f, height);
            opportunityVisualHeight = Mathf.Max(1f, markerHeight);
            EnsureInteractionCollider(forceResize: true);
            RefreshVisuals();

            var indicator = GetComponent<ConstructionOpportunityIndicator>();
            if (indicator != null)
            {
                indicator.Configure(opportunityVisualHeight, 0.017f);
            }
            var worldProgress = GetComponent<ConstructionSlotWorldProgress>();
            if (worldProgress != null)
            {
                worldProgress.Configure(opportunityVisualHeight + 0.55f, 0.016f);
            }
            StateChanged?.Invoke(this);
        }

        internal void SetJob(ConstructionJob job)
        {
            EnsureRuntimeInitialized();
            CurrentJob = job;
            RefreshVisuals();
            StateChanged?.Invoke(this);
        }

        /// <summary>
        /// Clamps the value, so 1.3 becomes 1 and -0.2 becomes 0; slot state is not changed.
        /// </summary>
        internal void SetProgress(float normalized)
        {
            ProgressChanged?.Invoke(this, Mathf.Clamp01(normalized));
        }

        internal void Complete(GameObject occupant)
        {
            EnsureRuntimeInitialized();
            Occupant = occupant;
            CurrentJob = null;
            SetProgress(1f);
            RefreshVisuals();
            StateChanged?.Invoke(this);
        }

        /// <summary>
        /// Resets the progress display to 0 and leaves any occupant in place.
        /// </summary>
        internal void CancelJob()
        {
            EnsureRuntimeInitialized();
            CurrentJob = null;
            SetProgress(0f);
            RefreshVisuals();
            StateChanged?.Invoke(this);
        }

        /// <summary>
        /// Clears only when the given object is the current occupant, so a stale object cannot
        /// empty a slot that was rebuilt.
        /// </summary>
        internal void ClearOccupant(GameObject occupant)
        {
            EnsureRuntimeInitialized();
            if (Occupant == occupant)
            {
                Occupant = null;
                RefreshVisuals();
                StateChanged?.Invoke(this);
            }
        }

        public void ForceRefreshState()
        {
            EnsureRuntimeInitialized();
            RefreshVisuals();
            StateChanged?.Invoke(this);
        }

        /// <summary>
        /// Both visual objects are always hidden.
        /// </summary>
        private void RefreshVisuals()
        {
            if (availableVisual != null)
            {
                availableVisual.SetActive(false);
            }
            if (lockedVisual != null)
            {
                lockedVisual.SetActive(false);
            }
            if (_interactionCollider != null)
            {
                _interactionCollider.enabled = CanPlayerInteract;
            }
        }

        /// <summary>
        /// Reuses the first trigger BoxCollider and ignores non-trigger ones. It resizes when
        /// forced, when a collider was just added, or when the box is too small. With the defaults,
        /// the height is max(2, 2.7 + 1.6) = 4.3, so the box is 4.4 × 4.3 × 4.4, centred 2.15 up.
        /// The 1.9 and 0.95 factors let a slightly smaller hand-set box stay as it is.
        /// </summary>
        private void EnsureInteractionCollider(bool forceResize = false)
        {
            BoxCollider foundTrigger = null;
            var allColliders = GetComponents<BoxCollider>();
            for (var i = 0; i < allColliders.Length; i++)
            {
                if (allColliders[i] != null && allColliders[i].isTrigger)
                {
                    foundTrigger = allColliders[i];
                    break;
                }
            }
            if (foundTrigger == null)
            {
                foundTrigger = gameObject.AddComponent<BoxCollider>();
                foundTrigger.isTrigger = true;
                forceResize = true;
            }

            _interactionCollider = foundTrigger;
            var expectedHeight = Mathf.Max(clickHeight, opportunityVisualHeight + 1.6f);
            if (forceResize
                || foundTrigger.size.x < clickRadius * 1.9f
                || foundTrigger.size.z < clickRadius * 1.9f
                || foundTrigger.size.y < expectedHeight * 0.95f)
            {
                foundTrigger.center = new Vector3(0f, expectedHeight * 0.5f, 0f);
                foundTrigger.size = new Vector3(clickRadius * 2f, expectedHeight, clickRadius * 2f);
            }
        }

        private void OnDrawGizmos()
        {
            Gizmos.color = slotKind == SlotKind.Mine ? Color.green : Color.cyan;
            Gizmos.DrawWireCube(BuildAnchor.position, new Vector3(clickRadius * 2f, 0.2f, clickRadius * 2f));
        }
    }

    public sealed class ConstructionJob
    {
        public ConstructionSlot Slot { get; }
        public int Workers { get; }
        public int GoldPaid { get; }
        public float Duration { get; }
        public BuildingDefinition Building { get; }
        public TowerDefinition Tower { get; }
        public bool IsTower => Tower != null;
        public Team Team { get; }
        public IConstructionEconomy ExternalEconomy { get; }
        /// <summary>
        /// Set internally once the coroutine that runs the build has started.
        /// </summary>
        public Coroutine Routine { get; internal set; }

        /// <summary>
        /// The team defaults to Player and the external economy to null.
        /// </summary>
        public ConstructionJob(ConstructionSlot slot, int workers, int goldPaid, float duration, BuildingDefinition building, TowerDefinition tower, Team team = Team.Player, IConstructionEconomy externalEconomy = null)
        {
            Slot = slot;
            Workers = workers;
            GoldPaid = goldPaid;
            Duration = duration;
            Building = building;
            Tower = tower;
            Team = team;
            ExternalEconomy = externalEconomy;
        }
    }
}
