/*
 * Drives one construction-menu button that offers either a building or a tower definition, with
 * the building taking precedence when both are set. It shows the icon, name and gold cost, and
 * forwards clicks to the menu controller. It also enables or disables itself based on world state.
 * Availability is recomputed on Awake, on OnEnable, and every 0.25 s of unscaled time while a
 * building is assigned, so polling continues even when Time.timeScale is zero.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvoRa.NewGame
{
    [RequireComponent(typeof(Button))]
    public sealed class BuildOptionButton : MonoBehaviour
    {
        [SerializeField] private ConstructionMenuController menu;
        [SerializeField] private BuildingDefinition building;
        [SerializeField] private TowerDefinition tower;
        [SerializeField] private Image icon;
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text costText;

        private Button _button;
        /// <summary>
        /// Unscaled time at which the next availability poll may run.
        /// </summary>
        private float _nextAvailabilityRefresh;
        private void Awake()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(Build);
            Refresh();
        }

        private void OnEnable()
        {
            Refresh();
        }

        // Build availability depends on world state. Poll at a low frequency
        // so a disabled button becomes clickable again once the world allows it.
        private void Update()
        {
            // Tower buttons never poll, because their availability depends only on the tower field
            // being set.
            if (building == null || Time.unscaledTime < _nextAvailabilityRefresh) return;
            _nextAvailabilityRefresh = Time.unscaledTime + 0.25f;
            RefreshAvailability();
        }

        private void Build()
        {
            if (building != null)
            {
                // With no menu assigned, a click does nothing.
                menu?.BuildBuilding(building);
            }
            else if (tower != null)
            {
                menu?.BuildTower(tower);
            }
        }

        private void Refresh()
        {
            if (building != null)
            {
                if (icon != null) icon.sprite = UiIconLibrary.GetBuildingIcon(building);
                if (titleText != null) titleText.text = building.DisplayName;
                if (costText != null) costText.text = building.GoldCost.ToString();
            }
            else if (tower != null)
            {
                if (icon != null) icon.sprite = UiIconLibrary.GetTowerIcon(tower);
                if (titleText != null) titleText.text = tower.DisplayName;
                if (costText != null) costText.text = tower.GoldCost.ToString();
            }

            RefreshAvailability();
        }

        private void RefreshAvailability()
        {
            // Returns without changes if the Button reference has not been stored yet.
            if (_button == null) return;

            if (building != null)
            {
                // Decorative buildings give requiresConstruction false, so their buttons are
                // always disabled. Other kinds are disabled while a building of the same kind
                // exists or is under construction. For example, a non-decorative kind that is
                // already present gives alreadyExists true, so interactable is false.
                bool requiresConstruction = building.Kind != BuildingKind.Decorative;
                bool alreadyExists = requiresConstruction
                    && BuildService.IsBuildingKindPresentOrUnderConstruction(building.Kind);

                _button.interactable = requiresConstruction && !alreadyExists;
            }
            else
            {
                // A button with neither a building nor a tower is disabled.
                _button.interactable = tower != null;
            }
        }

        private void OnDestroy()
        {
            // Removes the click listener added in Awake.
            if (_button != null) _button.onClick.RemoveListener(Build);
        }
    }
}
