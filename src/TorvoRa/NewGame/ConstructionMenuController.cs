/*
 * Keeps one construction slot as the menu's target while its root is shown, and passes build
 * requests from UI buttons to GameContext.Build. Open stores the slot and clears the reason text.
 * A build that succeeds closes the menu and forgets the slot, while a refusal leaves it open and
 * shows the reason. Awake calls Close, so the menu starts hidden even if its root was left active.
 */
using TMPro;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Build menu for one slot at a time. It must sit on an active object so the input router can
    /// find it; only the menu root is shown and hidden.
    /// </summary>
    public sealed class ConstructionMenuController : MonoBehaviour
    {
        [SerializeField] private GameObject menuRoot;
        [SerializeField] private TMP_Text reasonText;

        /// <summary>
        /// Null whenever the menu is closed; TryBuild returns early then, so a button press after
        /// Close builds nothing.
        /// </summary>
        private ConstructionSlot _slot;

        private void Awake()
        {
            Close();
        }

        public void Open(ConstructionSlot slot)
        {
            _slot = slot;
            SetReason(string.Empty);
            if (menuRoot != null)
            {
                menuRoot.SetActive(true);
            }
        }

        public void Close()
        {
            _slot = null;
            if (menuRoot != null)
            {
                menuRoot.SetActive(false);
            }
        }

        /// <summary>
        /// BuildBuilding and BuildTower each pass null for the other kind, so one call asks for
        /// exactly one definition.
        /// </summary>
        public void BuildBuilding(BuildingDefinition building)
        {
            TryBuild(building, null);
        }

        public void BuildTower(TowerDefinition tower)
        {
            TryBuild(null, tower);
        }

        private void TryBuild(BuildingDefinition building, TowerDefinition tower)
        {
            if (_slot == null)
            {
                return;
            }

            // This fallback stays as the reason only when no build service exists; otherwise
            // TryBuildPlayer writes its own reason through the out parameter.
            string reason = "Строительство недоступно";
            if (GameContext.Build != null && GameContext.Build.TryBuildPlayer(_slot, building, tower, out reason))
            {
                Close();
                return;
            }

            SetReason(reason);
        }

        private void SetReason(string reason)
        {
            if (reasonText != null)
            {
                reasonText.text = reason;
            }
        }
    }
}
