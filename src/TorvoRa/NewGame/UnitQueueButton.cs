/*
 * Shop button for one UnitDefinition assigned in the inspector. Clicking it buys a permanent slot
 * through GameContext.Waves, and a separate info button toggles the shared UnitInfoPanel for the
 * same unit. Awake caches the Button and fills the icon, name and cost, which do not change. Start
 * subscribes to gold, lane, roster, building and upgrade events, and each of them calls Refresh to
 * update the count, the lock and gold visuals, the upgrade badge and whether the button can be
 * clicked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvoRa.NewGame
{
    [RequireComponent(typeof(Button))]
    public sealed class UnitQueueButton : MonoBehaviour
    {
        [SerializeField] private UnitDefinition definition;
        [SerializeField] private Image icon;
        [SerializeField] private TMP_Text nameText;
        [SerializeField] private TMP_Text costText;
        [SerializeField] private TMP_Text countText;
        [SerializeField] private TMP_Text upgradeBadgeText;
        [SerializeField] private TMP_Text unlockText;
        [SerializeField] private GameObject insufficientGoldVisual;
        [SerializeField] private GameObject lockedVisual;
        [SerializeField] private Button infoButton;
        [SerializeField] private UnitInfoPanel infoPanel;

        /// <summary>
        /// Cached in Awake. RequireComponent guarantees this GameObject has a Button.
        /// </summary>
        private Button _purchaseButton;

        private void Awake()
        {
            _purchaseButton = GetComponent<Button>();
            _purchaseButton.onClick.AddListener(PurchasePermanentSlot);

            if (infoButton != null)
            {
                infoButton.onClick.AddListener(ToggleInfo);
            }

            // Icon, name and cost depend only on the definition, so they are set once here rather
            // than in every Refresh.
            RefreshStatic();
        }

        private void Start()
        {
            if (GameContext.Economy != null)
            {
                GameContext.Economy.GoldChanged += OnGoldChanged;
            }

            if (GameContext.LaneSelection != null)
            {
                GameContext.LaneSelection.SelectionChanged += OnLaneChanged;
            }

            if (GameContext.Waves != null)
            {
                GameContext.Waves.RosterChanged += OnRosterChanged;
            }
            BuildingRuntime.BuildingRosterChanged += Refresh;

            if (GameContext.Upgrades != null)
            {
                GameContext.Upgrades.UpgradePurchased += OnUpgradePurchased;
            }

            Refresh();
        }

        private void RefreshStatic()
        {
            if (definition == null)
                return;

            if (icon != null)
            {
                icon.sprite = UiIconLibrary.GetUnitIcon(definition);
            }

            if (nameText != null)
            {
                nameText.text = definition.DisplayName;
            }

            if (costText != null)
            {
                costText.text = definition.GoldCost.ToString();
            }
        }

        /// <summary>
        /// A missing definition, a missing Waves service or a refused purchase all play the error
        /// sound. A successful purchase closes the info panel if it is showing this unit.
        /// </summary>
        private void PurchasePermanentSlot()
        {
            if (definition == null || GameContext.Waves == null)
            {
                PlayError();
                return;
            }

            bool purchased = GameContext.Waves.TryPurchaseUnitSlot(definition);

            if (!purchased)
            {
                PlayError();
            }
            else if (infoPanel != null && infoPanel.IsOpenFor(definition))
            {
                infoPanel.Close();
            }

            Refresh();
        }

        private void ToggleInfo()
        {
            if (infoPanel != null)
                infoPanel.Toggle(definition);
        }

        private void PlayError()
        {
            // Prefers the audio service from GameContext and falls back to
            // GameAudioService.Active. It stays silent when neither exists or the service has no
            // library.
            GameAudioService audio = GameContext.Audio != null ? GameContext.Audio : GameAudioService.Active;
            if (audio != null && audio.Library != null)
            {
                audio.PlayUi(audio.Library.UiError, 0.85f);
            }
        }

        private void Refresh()
        {
            if (definition == null)
                return;

            // Compares gold directly instead of calling CanAfford. With no Economy, gold reads as
            // 0, so a unit costing 0 still counts as affordable.
            int gold = GameContext.Economy != null ? GameContext.Economy.Gold : 0;
            bool canAfford = gold >= definition.GoldCost;
            bool isUnlocked = GameContext.Waves == null || GameContext.Waves.IsUnitUnlocked(definition);
            bool spawnLocked = GameContext.Waves != null && GameContext.Waves.IsSpawnLocked;

            LaneId selected = GameContext.LaneSelection != null
                ? GameContext.LaneSelection.SelectedLane
                : LaneId.Mid;

            int count = GameContext.Waves != null
                ? GameContext.Waves.GetUnitCount(selected, definition)
                : 0;

            if (countText != null)
            {
                // The count text stays empty when no slots are bought on the selected lane.
                countText.text = count > 0 ? $"x{count}" : string.Empty;
            }

            if (insufficientGoldVisual != null)
            {
                // The gold warning is hidden for locked units, so only the lock visual shows.
                insufficientGoldVisual.SetActive(!canAfford && isUnlocked);
            }

            if (lockedVisual != null)
            {
                lockedVisual.SetActive(!isUnlocked);
            }

            if (unlockText != null)
            {
                // Shows the required tier only for a locked unit while Waves exists.
                unlockText.text = isUnlocked || GameContext.Waves == null ? string.Empty : $"КАЗАРМА {definition.UnlockTier}";
            }

            if (upgradeBadgeText != null)
            {
                int roleLevel = GameContext.Upgrades != null ? GameContext.Upgrades.GetRoleUpgradeLevel(definition.Role) : 0;
                // If the text sits under a parent named "UpgradeBadgeBack", that parent is toggled
                // so its background hides too. Otherwise the text object itself is toggled.
                GameObject badge = upgradeBadgeText.transform.parent != null && upgradeBadgeText.transform.parent.name == "UpgradeBadgeBack"
                    ? upgradeBadgeText.transform.parent.gameObject
                    : upgradeBadgeText.gameObject;
                badge.SetActive(roleLevel > 0);
                upgradeBadgeText.text = roleLevel > 0 ? $"+{roleLevel}" : string.Empty;
            }

            if (_purchaseButton != null)
            {
                _purchaseButton.interactable = isUnlocked && canAfford && !spawnLocked;
            }

            if (infoButton != null)
            {
                // The info button stays clickable so the player can inspect locked or unaffordable
                // units.
                infoButton.interactable = true;
            }
        }

        private void OnGoldChanged(int gold)
        {
            Refresh();
        }

        private void OnLaneChanged(LaneId lane)
        {
            Refresh();
        }

        private void OnRosterChanged(LaneId lane)
        {
            Refresh();
        }

        private void OnUpgradePurchased(UpgradeDefinition purchased, int level)
        {
            Refresh();
        }

        private void OnDestroy()
        {
            if (_purchaseButton != null)
            {
                _purchaseButton.onClick.RemoveListener(PurchasePermanentSlot);
            }

            if (infoButton != null)
            {
                infoButton.onClick.RemoveListener(ToggleInfo);
            }

            if (GameContext.Economy != null)
            {
                GameContext.Economy.GoldChanged -= OnGoldChanged;
            }

            if (GameContext.LaneSelection != null)
            {
                GameContext.LaneSelection.SelectionChanged -= OnLaneChanged;
            }

            if (GameContext.Waves != null)
            {
                GameContext.Waves.RosterChanged -= OnRosterChanged;
            }
            BuildingRuntime.BuildingRosterChanged -= Refresh;

            if (GameContext.Upgrades != null)
            {
                GameContext.Upgrades.UpgradePurchased -= OnUpgradePurchased;
            }
        }
    }
}
