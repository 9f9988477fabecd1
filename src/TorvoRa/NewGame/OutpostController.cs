/*
 * Lets teams capture a point by standing on it. On each scan during a running match, it
 * sphere-queries colliders, counts the living Player and Enemy UnitActors, and raises
 * CaptureProgress for a lone non-owning team. Progress falls when the zone is empty, contested or
 * held only by the owner. At 1, SetOwner updates the single tower slot, the tint and the flag,
 * plays capture audio and VFX, raises events and has OutpostService recount. Awake applies the
 * balance values and disables extra tower slots. Start builds the flag, sets the initial owner and
 * registers, and OnDestroy unregisters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Тактическая точка захвата: захват по присутствию юнитов в радиусе, один слот башни на точку.
    /// </summary>
    public sealed class OutpostController : MonoBehaviour
    {
        /// <summary>
        /// All outposts share this static buffer and each query overwrites it; a query returns at
        /// most 128 colliders, and any more are not counted.
        /// </summary>
        private static readonly Collider[] CaptureBuffer = new Collider[128];

        [Header("Capture")]
        [SerializeField] private Team initialOwner = Team.Neutral;
        [SerializeField, Min(0.5f)] private float captureRadius = 5.5f;
        [SerializeField, Min(0.2f)] private float captureSeconds = 2.5f;
        [SerializeField] private ConstructionSlot towerSlot;
        /// <summary>
        /// Drain rate as a fraction of the normal capture speed when nobody stands in the zone; the
        /// contested rate below applies when both teams are present.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float emptyDecayMultiplier = 0.2f;
        [SerializeField, Range(0f, 1f)] private float contestedDecayMultiplier = 0.05f;

        [Header("Flag")]
        [SerializeField] private Transform flagAnchor;
        [SerializeField] private CaptureFlagPresenter flagPresenter;

        [Header("Optional Visuals")]
        [SerializeField] private Renderer ownershipRenderer;
        [SerializeField] private Color neutralColor = Color.gray;
        [SerializeField] private Color playerColor = new Color(0.15f, 0.40f, 1.0f);
        [SerializeField] private Color enemyColor = new Color(0.85f, 0.15f, 0.10f);

        /// <summary>
        /// Cleared on every scan; it lets a unit with several colliders be counted once.
        /// </summary>
        private readonly HashSet<UnitActor> _unitsInZone = new HashSet<UnitActor>();
        private float _nextScanTime;
        /// <summary>
        /// The team whose progress CaptureProgress measures; it becomes Neutral once progress
        /// drains to zero.
        /// </summary>
        private Team _capturingTeam;
        private MaterialPropertyBlock _ownershipBlock;

        public Team Owner { get; private set; } = Team.Neutral;
        public Team CapturingTeam => _capturingTeam;
        public float CaptureProgress { get; private set; }
        public float CaptureRadius => captureRadius;
        public ConstructionSlot TowerSlot => towerSlot;

        public event Action<OutpostController, Team> OwnerChanged;
        public event Action<OutpostController, float> ProgressChanged;

        private void Awake()
        {
            EnsureSingleTowerSlot();
            var balance = GameContext.Balance;
            if (balance != null)
            {
                // Balance values replace the inspector fields, clamped to the same minimums and
                // ranges as their attributes.
                captureRadius = Mathf.Max(0.5f, balance.OutpostCaptureRadius);
                captureSeconds = Mathf.Max(0.2f, balance.OutpostCaptureSeconds);
                emptyDecayMultiplier = Mathf.Clamp01(balance.OutpostEmptyDecayMultiplier);
                contestedDecayMultiplier = Mathf.Clamp01(balance.OutpostContestedDecayMultiplier);
            }
            else
            {
                // Миграция старых сцен: неизменённые SerializeField-значения 4 и 4.
                if (Mathf.Approximately(captureRadius, 4f)) captureRadius = 5.5f;
                if (Mathf.Approximately(captureSeconds, 4f)) captureSeconds = 2.5f;
            }
        }

        private void EnsureSingleTowerSlot()
        {
            // The true argument includes inactive children, so hidden slots are found too.
            var slots = GetComponentsInChildren<ConstructionSlot>(true);
            if (towerSlot == null)
            {
                // Without an assigned slot, the first Tower-kind child in hierarchy order becomes
                // the slot.
                for (int i = 0; i < slots.Length; i++)
                {
                    if (slots[i] != null && slots[i].SlotKind == SlotKind.Tower)
                    {
                        towerSlot = slots[i];
                        break;
                    }
                }
            }

            // Every other Tower-kind slot is made unavailable and deactivated, leaving one
            // buildable tower per outpost.
            for (int i = 0; i < slots.Length; i++)
            {
                var slot = slots[i];
                if (slot == null || slot == towerSlot) continue;
                if (slot.SlotKind != SlotKind.Tower) continue;
                slot.SetAvailable(false);
                slot.gameObject.SetActive(false);
            }

            // Префаб может содержать включённую combat-физику — выключаем её сразу.
            var bodies = GetComponentsInChildren<CombatEntity>(true);
            for (int i = 0; i < bodies.Length; i++)
            {
                if (bodies[i] != null) bodies[i].SetCombatFlags(false, false);
            }
        }

        private void Start()
        {
            CreateFlagIfNeeded();
            // Owner is set here, not at field initialisation. ApplyOwnerState(false) syncs the
            // slot, tint and flag without the capture sound and VFX.
            Owner = initialOwner;
            CaptureProgress = 0f;
            ApplyOwnerState(false);
            DisableLegacyWorldIndicator();
            // Registering after Owner is set lets the service's first count include the initial
            // owner.
            GameContext.Outposts?.Register(this);
        }

        private void Update()
        {
            if (GameContext.Match == null || !GameContext.Match.IsRunning) return;
            // Scaled Time.time is used, so capture stops while the time scale is zero. The
            // interval is re-read from balance on every scan, with 0.25 s as the default.
            if (Time.time < _nextScanTime) return;
            float scanInterval = GameContext.Balance != null ? GameContext.Balance.OutpostScanInterval : 0.25f;
            _nextScanTime = Time.time + scanInterval;
            // The scan interval is passed as the elapsed time, so progress per scan is fixed
            // however long the frame gaps were.
            EvaluateCapture(scanInterval);
        }

        private void EvaluateCapture(float delta)
        {
            // Trigger colliders are ignored, and every layer is searched.
            int hitCount = Physics.OverlapSphereNonAlloc(
                transform.position,
                captureRadius,
                CaptureBuffer,
                Physics.AllLayers,
                QueryTriggerInteraction.Ignore);

            _unitsInZone.Clear();
            int playerCount = 0;
            int enemyCount = 0;

            for (int i = 0; i < hitCount; i++)
            {
                var hit = CaptureBuffer[i];
                if (hit == null) continue;
                var unit = hit.GetComponentInParent<UnitActor>();
                // Dead units and units without an Entity do not affect capture.
                if (unit == null || unit.Entity == null || !unit.Entity.IsAlive) continue;
                // Add returns false for a unit already counted through another collider.
                if (!_unitsInZone.Add(unit)) continue;

                // Units of any other team are kept in the set but count for neither side.
                if (unit.Team == Team.Player) playerCount++;
                else if (unit.Team == Team.Enemy) enemyCount++;
            }

            // A contested point drains slowly and keeps its capturing team until progress reaches
            // zero.
            if (playerCount > 0 && enemyCount > 0)
            {
                DecayProgress(delta, contestedDecayMultiplier);
                return;
            }
            if (playerCount == 0 && enemyCount == 0)
            {
                DecayProgress(delta, emptyDecayMultiplier);
                return;
            }

            // Only one team is present at this point, so whichever count is non-zero names it.
            Team leadingTeam = playerCount > 0 ? Team.Player : Team.Enemy;
            int squadSize = playerCount > 0 ? playerCount : enemyCount;
            // The owner alone on its point drains an attacker's progress at the full rate.
            if (leadingTeam == Owner)
            {
                DecayProgress(delta, 1f);
                return;
            }

            // A new team starting a capture resets progress to zero; it never inherits another
            // team's progress.
            if (_capturingTeam != leadingTeam)
            {
                _capturingTeam = leadingTeam;
                CaptureProgress = 0f;
            }

            // The bonus is 0.2 per extra unit, capped at three extra. So 1 unit gives 1.0, 2 give
            // 1.2, and 4 or more give 1.6. With the defaults (0.25 s scans, 2.5 s), 4 units add
            // 0.25 × 1.6 / 2.5 = 0.16 per scan, and capture completes on the 7th scan.
            float multiplier = 1f + 0.2f * Mathf.Clamp(squadSize - 1, 0, 3);
            CaptureProgress = Mathf.Clamp01(CaptureProgress + delta * multiplier / captureSeconds);
            ProgressChanged?.Invoke(this, CaptureProgress);

            if (CaptureProgress >= 1f) SetOwner(leadingTeam);
        }

        private void DecayProgress(float delta, float multiplier)
        {
            // At zero, only the capturing team resets, and no event is raised.
            if (CaptureProgress <= 0f)
            {
                _capturingTeam = Team.Neutral;
                return;
            }
            // For example, an empty zone at multiplier 0.2 with 0.25 s scans and 2.5 s loses 0.25
            // × 0.2 / 2.5 = 0.02 per scan.
            CaptureProgress = Mathf.Max(0f, CaptureProgress - delta * Mathf.Clamp01(multiplier) / captureSeconds);
            if (CaptureProgress <= 0f) _capturingTeam = Team.Neutral;
            ProgressChanged?.Invoke(this, CaptureProgress);
        }

        public void SetOwner(Team team)
        {
            // Setting the current owner again does nothing, and raises no events or presentation.
            if (Owner == team) return;
            Owner = team;
            CaptureProgress = 0f;
            _capturingTeam = Team.Neutral;
            ApplyOwnerState(true);
            // Listeners get the progress reset first, then the owner change, and then the service
            // recounts totals.
            ProgressChanged?.Invoke(this, 0f);
            OwnerChanged?.Invoke(this, team);
            GameContext.Outposts?.NotifyOwnerChanged();
        }

        private void DisableLegacyWorldIndicator()
        {
            var legacy = GetComponent<OutpostWorldIndicator>();
            if (legacy != null)
            {
                legacy.HideAllTextUi();
                legacy.enabled = false;
            }

            // Any child named OutpostWorldUI is hidden as well, even without the component.
            var oldUi = transform.Find("OutpostWorldUI");
            if (oldUi != null) oldUi.gameObject.SetActive(false);
        }

        /// <summary>
        /// Создаёт визуал флага из контента, если presenter не назначен в сцене.
        /// Уже назначенный presenter переиспользуется.
        /// </summary>
        private void CreateFlagIfNeeded()
        {
            var capture = GameContext.Content != null ? GameContext.Content.CaptureFlag : null;
            // An assigned presenter, or missing content or prefab, leaves the flag as it is.
            if (flagPresenter != null || capture == null || capture.FlagPrefab == null) return;

            Transform parent = flagAnchor != null ? flagAnchor : transform;
            var flag = Instantiate(capture.FlagPrefab, parent);
            flag.name = "CaptureFlag_Visual";
            flag.transform.localPosition = capture.FlagLocalPosition;
            flag.transform.localRotation = Quaternion.Euler(capture.FlagLocalEuler);
            // A zero scale in content counts as unset and falls back to one.
            flag.transform.localScale = capture.FlagLocalScale == Vector3.zero ? Vector3.one : capture.FlagLocalScale;
            VisualPrefabUtility.DisableLegacyMonoBehaviours(flag, removeAudio: true);
            VisualPrefabUtility.DisableVisualPhysics(flag);
            flagPresenter = flag.GetComponent<CaptureFlagPresenter>();
            // The prefab's own presenter is reused when present; otherwise one is added.
            if (flagPresenter == null) flagPresenter = flag.AddComponent<CaptureFlagPresenter>();
            flagPresenter.Initialize(capture);
        }

        private void ApplyOwnerState(bool playPresentation)
        {
            if (towerSlot != null)
            {
                towerSlot.SetOwner(Owner);
                // The tower slot can be built on only while Player or Enemy owns the point, so a
                // neutral outpost offers no tower.
                towerSlot.SetAvailable(Owner == Team.Player || Owner == Team.Enemy);
            }

            if (ownershipRenderer != null)
            {
                Color color = Owner switch
                {
                    Team.Player => playerColor,
                    Team.Enemy => enemyColor,
                    _ => neutralColor
                };
                if (_ownershipBlock == null) _ownershipBlock = new MaterialPropertyBlock();
                ownershipRenderer.GetPropertyBlock(_ownershipBlock);
                // Both colour property names are set, so the tint applies whether the shader reads
                // _BaseColor or _Color.
                _ownershipBlock.SetColor(Shader.PropertyToID("_BaseColor"), color);
                _ownershipBlock.SetColor(Shader.PropertyToID("_Color"), color);
                ownershipRenderer.SetPropertyBlock(_ownershipBlock);
            }

            flagPresenter?.SetOwner(Owner);

            // Sound and VFX play only on an actual capture, not on the initial state set in Start.
            if (!playPresentation || GameContext.Content == null || GameContext.Content.CaptureFlag == null)
                return;

            var capture = GameContext.Content.CaptureFlag;
            if (Owner == Team.Player)
            {
                GameContext.Audio?.Play(capture.CapturedByPlayerAudio, transform.position);
                GameContext.Vfx?.Spawn(capture.CapturedByPlayerVfx, transform.position,
                    transform.rotation, flagAnchor != null ? flagAnchor : transform);
            }
            else if (Owner == Team.Enemy)
            {
                GameContext.Audio?.Play(capture.CapturedByEnemyAudio, transform.position);
                GameContext.Vfx?.Spawn(capture.CapturedByEnemyVfx, transform.position,
                    transform.rotation, flagAnchor != null ? flagAnchor : transform);
            }
        }

        private void OnDestroy()
        {
            GameContext.Outposts?.Unregister(this);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, captureRadius);
        }
    }
}
