/*
 * Builds a world-space upgrade panel for one building in code and keeps it in step with two
 * events. Initialize must run first: it creates the panel, subscribes to the static
 * BuildingSelected event and to the building's LevelChanged, fills the texts and hides the panel.
 * A selection event shows the panel only for the matching building, so selecting any other
 * building hides it. The button calls TryUpgrade. Unbind serves both rebinding and OnDestroy,
 * removing both handlers and the panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// World-space panel above a player building: name, level, effects and an upgrade button.
    /// It is shown while this building is the selected one and lives under the shared world UI
    /// root; every object is named after the building, e.g. "Mine@Slot_Building_1/Upgrade".
    /// </summary>
    public sealed class BuildingWorldControls : MonoBehaviour
    {
        /// <summary>
        /// Offset in world units above the building's position; it is applied only when the panel
        /// is shown.
        /// </summary>
        [SerializeField, Min(1f)] private float worldHeight = 4.2f;
        /// <summary>
        /// Maps canvas units to world units, e.g. the 320 by 260 canvas becomes 3.84 by 3.12 units
        /// at 0.012.
        /// </summary>
        [SerializeField, Min(0.002f)] private float worldScale = 0.012f;

        private BuildingRuntime _building;
        private GameObject _root;
        private TMP_Text _titleText;
        private TMP_Text _effectText;
        private TMP_Text _upgradeText;
        private TMP_Text _reasonText;

        /// <summary>
        /// Rebinding is allowed: the old handlers and panel are removed before the new ones are made.
        /// </summary>
        public void Initialize(BuildingRuntime building)
        {
            // On a first call this only removes a handler that was never added, which a C# event
            // allows.
            Unbind();
            _building = building;
            BuildUi();
            // The static event holds a delegate to this component until Unbind removes it.
            BuildingRuntime.BuildingSelected += OnBuildingSelected;
            _building.LevelChanged += OnLevelChanged;
            Refresh();
            // Stays hidden until a selection event names this building.
            _root.SetActive(false);
        }

        private void OnBuildingSelected(BuildingRuntime selected)
        {
            bool show = selected == _building;
            if (show)
            {
                // The panel sits under the shared root, not under the building, so its position is
                // set on each showing and does not follow the building afterwards.
                _root.transform.position = transform.position + Vector3.up * worldHeight;
                // Clears a refusal left from an earlier showing.
                _reasonText.text = string.Empty;
                Refresh();
            }
            _root.SetActive(show);
        }

        private void OnLevelChanged(BuildingRuntime building)
        {
            Refresh();
        }

        private void Upgrade()
        {
            // A successful upgrade refreshes through LevelChanged.
            _reasonText.text = _building.TryUpgrade(out string reason) ? string.Empty : reason;
        }

        private void Refresh()
        {
            _titleText.text = $"{_building.Definition.DisplayName}\nУровень {_building.Level}";
            _effectText.text = _building.GetEffectSummary();
            // The button stays clickable at the top level too, so a refusal shows its reason.
            _upgradeText.text = _building.CanUpgrade
                ? $"Улучшить: {_building.NextUpgradeCost} золота"
                : "Улучшение недоступно";
        }

        private void BuildUi()
        {
            string prefix = gameObject.name;
            _root = new GameObject(prefix + "/Controls",
                typeof(RectTransform),
                typeof(Canvas),
                typeof(WorldUiBillboard));
            // Passing false keeps the new local values instead of preserving a world placement.
            _root.transform.SetParent(WorldConstructionUiRoot.Get(), false);
            Canvas canvas = _root.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.overrideSorting = true;
            canvas.sortingOrder = 520;
            _root.GetComponent<RectTransform>().sizeDelta = new Vector2(320f, 260f);
            _root.transform.localScale = Vector3.one * worldScale;

            // Anchors 0 to 1 stretch the backdrop over the whole panel. With raycasts off, the
            // backdrop does not take the button's clicks.
            Image backgroundImage = CreateChild(prefix + "/Panel", typeof(Image), Vector2.zero, Vector2.one).GetComponent<Image>();
            backgroundImage.color = new Color(0f, 0f, 0f, 0.6f);
            backgroundImage.raycastTarget = false;

            // Anchors split the height into bands: title 78 to 100 percent, effects 42 to 78,
            // reason 28 to 42, and the button 4 to 26.
            _titleText = CreateText(prefix + "/Title", new Vector2(0f, 0.78f), new Vector2(1f, 1f), 30f);
            _effectText = CreateText(prefix + "/Effects", new Vector2(0f, 0.42f), new Vector2(1f, 0.78f), 20f);
            _reasonText = CreateText(prefix + "/Reason", new Vector2(0f, 0.28f), new Vector2(1f, 0.42f), 20f);
            _reasonText.color = new Color(1f, 0.45f, 0.35f);

            GameObject upgrade = CreateChild(prefix + "/Upgrade", typeof(Image), new Vector2(0.1f, 0.04f), new Vector2(0.9f, 0.26f));
            upgrade.GetComponent<Image>().color = new Color(0.15f, 0.40f, 1.0f);
            upgrade.AddComponent<Button>().onClick.AddListener(Upgrade);
            // The cost text is made under the root and then moved into the button with false, so
            // its 0 to 1 anchors fill the button instead of the panel.
            _upgradeText = CreateText(prefix + "/UpgradeCost", Vector2.zero, Vector2.one, 22f);
            _upgradeText.transform.SetParent(upgrade.transform, false);
        }

        private GameObject CreateChild(string objectName, System.Type component, Vector2 anchorMin, Vector2 anchorMax)
        {
            GameObject child = new GameObject(objectName, typeof(RectTransform), component);
            child.transform.SetParent(_root.transform, false);
            RectTransform rect = child.GetComponent<RectTransform>();
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            // Zero offsets make each rect match its anchor box exactly.
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            return child;
        }

        private TMP_Text CreateText(string objectName, Vector2 anchorMin, Vector2 anchorMax, float fontSize)
        {
            TMP_Text text = CreateChild(objectName, typeof(TextMeshProUGUI), anchorMin, anchorMax).GetComponent<TMP_Text>();
            text.text = string.Empty;
            text.fontSize = fontSize;
            text.alignment = TextAlignmentOptions.Center;
            text.color = Color.white;
            text.raycastTarget = false;
            return text;
        }

        private void Unbind()
        {
            BuildingRuntime.BuildingSelected -= OnBuildingSelected;
            if (_building != null)
            {
                _building.LevelChanged -= OnLevelChanged;
            }

            // The button goes with the panel, and its listener with it.
            if (_root != null)
            {
                // The panel lives under the shared root, so destroying this object would not
                // remove it.
                Destroy(_root);
            }
        }

        private void OnDestroy()
        {
            // Without this, the static event would still call OnBuildingSelected on a destroyed
            // component.
            Unbind();
        }
    }
}
