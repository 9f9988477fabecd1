/*
 * Shop button for one UpgradeDefinition that buys its next level through GameContext.Upgrades.
 * Refresh shows the title, description, current level out of the maximum, and either the price or
 * a max label. The button can be clicked only below the max level, with a Forge built and enough
 * gold. The button refreshes after a click, after a purchase of this same upgrade, after a gold
 * change and after a building change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvoRa.NewGame
{
    [RequireComponent(typeof(Button))]
    public sealed class UpgradeButton : MonoBehaviour
    {
        [SerializeField] private UpgradeDefinition definition;
        [SerializeField] private Image icon;
        [SerializeField] private TMP_Text titleText;
        [SerializeField] private TMP_Text descriptionText;
        [SerializeField] private TMP_Text levelText;
        [SerializeField] private TMP_Text costText;

        private Button _button;

        private void Awake()
        {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(Buy);
        }

        private void Start()
        {
            if (GameContext.Upgrades != null)
            {
                GameContext.Upgrades.UpgradePurchased += OnPurchased;
            }

            if (GameContext.Economy != null)
            {
                GameContext.Economy.GoldChanged += OnGoldChanged;
            }

            BuildingRuntime.BuildingRosterChanged += Refresh;

            Refresh();
        }

        private void Buy()
        {
            // With no upgrade service nothing is bought, but the display is still refreshed.
            GameContext.Upgrades?.TryPurchase(definition);
            Refresh();
        }

        private void OnPurchased(UpgradeDefinition purchased, int level)
        {
            // Purchases of other upgrades are ignored here.
            if (purchased == definition)
            {
                Refresh();
            }
        }

        private void OnGoldChanged(int value)
        {
            Refresh();
        }

        private void Refresh()
        {
            if (definition == null)
                return;

            if (icon != null)
            {
                icon.sprite = definition.Icon;
                icon.enabled = definition.Icon != null;
            }

            if (titleText != null)
                titleText.text = definition.DisplayName;

            if (descriptionText != null)
                descriptionText.text = definition.Description;

            int currentLevel = GameContext.Upgrades != null
                ? GameContext.Upgrades.GetLevel(definition)
                : 0;

            // The price is looked up with the current level, so it changes as levels are bought.
            int price = definition.GetCost(currentLevel);
            bool atMaxLevel = currentLevel >= definition.MaxLevel;
            // Subscribing to BuildingRosterChanged lets the button enable itself once a Forge is
            // built.
            bool forgeBuilt = BuildingRuntime.IsBuilt(BuildingKind.Forge);
            bool canAfford = GameContext.Economy != null && GameContext.Economy.CanAfford(price);

            if (levelText != null)
                levelText.text = $"{currentLevel}/{definition.MaxLevel}";

            if (costText != null)
                costText.text = atMaxLevel ? "MAX" : price.ToString();

            // All three conditions must hold. A missing Economy makes canAfford false and keeps
            // the button disabled.
            if (_button != null)
                _button.interactable = !atMaxLevel && forgeBuilt && canAfford;
        }

        private void OnDestroy()
        {
            if (_button != null)
            {
                _button.onClick.RemoveListener(Buy);
            }

            if (GameContext.Upgrades != null)
            {
                GameContext.Upgrades.UpgradePurchased -= OnPurchased;
            }

            if (GameContext.Economy != null)
            {
                GameContext.Economy.GoldChanged -= OnGoldChanged;
            }

            BuildingRuntime.BuildingRosterChanged -= Refresh;
        }
    }
}
