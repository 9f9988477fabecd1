/*
 * Shows a detail panel for one UnitDefinition at a time and lets the player buy a permanent slot
 * for it on the selected lane. Open stores the definition, shows the root object, clears the last
 * message and calls Refresh, which rebuilds every text and the buy button from GameContext
 * services. Start hides the root and subscribes to gold, lane, roster, wave-timer, building and
 * upgrade events, and each of them leads to Refresh. OnDestroy removes those same handlers. Close
 * only hides the root and keeps the definition, so events keep updating the hidden texts.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvoRa.NewGame
{
    public sealed class UnitInfoPanel : MonoBehaviour
    {
        [SerializeField] private GameObject root;
        [SerializeField] private Image portrait;
        [SerializeField] private TMP_Text nameText;
        [SerializeField] private TMP_Text roleText;
        [SerializeField] private TMP_Text descriptionText;
        [SerializeField] private TMP_Text statsText;
        [SerializeField] private TMP_Text countersText;
        [SerializeField] private TMP_Text laneAndCountText;
        [SerializeField] private TMP_Text errorText;
        [SerializeField] private Button buyButton;
        [SerializeField] private TMP_Text buyButtonText;

        private UnitDefinition _definition;
        /// <summary>
        /// Spawn-lock state seen at the last wave-timer tick, so OnWaveTimer refreshes only when
        /// that state flips. It starts false.
        /// </summary>
        private bool _lastSpawnLocked;

        private void Awake()
        {
            if (buyButton != null)
            {
                buyButton.onClick.AddListener(BuyPermanentSlot);
            }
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
                GameContext.Waves.WaveTimerChanged += OnWaveTimer;
            }
            // Reached through the type rather than through GameContext, so there is no null check;
            // this lets the buy state react when buildings change.
            BuildingRuntime.BuildingRosterChanged += Refresh;

            if (GameContext.Upgrades != null)
            {
                GameContext.Upgrades.UpgradePurchased += OnUpgradePurchased;
            }

            if (root != null)
            {
                // The panel starts hidden until Open or Toggle shows it.
                root.SetActive(false);
            }
        }

        /// <summary>
        /// Uses activeSelf, so the panel counts as open whenever its root is switched on, even if a
        /// parent is inactive. It compares the definition by reference.
        /// </summary>
        public bool IsOpenFor(UnitDefinition definition)
        {
            return root != null && root.activeSelf && _definition == definition;
        }

        /// <summary>
        /// Clicking the same unit twice closes the panel. Clicking a different unit switches the
        /// content without closing first.
        /// </summary>
        public void Toggle(UnitDefinition definition)
        {
            if (IsOpenFor(definition))
                Close();
            else
                Open(definition);
        }

        public void Open(UnitDefinition definition)
        {
            _definition = definition;
            if (root != null) root.SetActive(true);
            // Clears any purchase message left over from a unit that was shown earlier.
            if (errorText != null) errorText.text = string.Empty;
            Refresh();
        }

        public void Close()
        {
            if (root != null) root.SetActive(false);
        }

        /// <summary>
        /// Tries the purchase through Waves. On failure it picks one reason in order: the unit is
        /// still locked (Waves supplies the requirement text), the roster is locked before the wave
        /// leaves, or a combined gold-or-slot-limit message, because TryPurchaseUnitSlot returns
        /// only a bool.
        /// </summary>
        public void BuyPermanentSlot()
        {
            if (_definition == null || GameContext.Waves == null)
                return;

            if (!GameContext.Waves.TryPurchaseUnitSlot(_definition))
            {
                if (errorText != null)
                {
                    if (!GameContext.Waves.IsUnitUnlocked(_definition))
                        errorText.text = GameContext.Waves.GetUnlockRequirement(_definition);
                    else if (GameContext.Waves.IsSpawnLocked)
                        errorText.text = "Состав заблокирован перед выходом волны";
                    else
                        errorText.text = "Не хватает золота или достигнут максимум слотов";
                }
            }
            else if (errorText != null)
            {
                errorText.text = "+1 постоянный слот";
            }

            // Runs after both success and failure, so the slot count and the button state match
            // the new roster and gold.
            Refresh();
        }

        private void Refresh()
        {
            if (_definition == null)
                return;

            if (portrait != null)
            {
                portrait.sprite = UiIconLibrary.GetUnitIcon(_definition);
                // Disables the Image when there is no icon, so no blank sprite is drawn.
                portrait.enabled = portrait.sprite != null;
            }

            if (nameText != null)
                nameText.text = _definition.DisplayName;

            if (roleText != null)
                roleText.text = $"Роль: {GetRoleName(_definition.Role)}";

            // A blank or whitespace description falls back to a fixed text for the unit's role.
            if (descriptionText != null)
                descriptionText.text = string.IsNullOrWhiteSpace(_definition.Description)
                    ? GetFallbackDescription(_definition.Role)
                    : _definition.Description;

            if (statsText != null)
            {
                // Each multiplier falls back to 1 when there is no upgrade service, so the stats
                // show plain base values. Armor, damage type, cooldown and move speed are shown
                // without any upgrade applied.
                UpgradeService upgrades = GameContext.Upgrades;
                float healthMultiplier = upgrades != null ? upgrades.GetUnitHealthMultiplier(_definition.Role) : 1f;
                float damageMultiplier = upgrades != null ? upgrades.GetUnitDamageMultiplier(_definition.Role) : 1f;
                float rangeMultiplier = upgrades != null ? upgrades.GetUnitRangeMultiplier(_definition.Role) : 1f;
                float healMultiplier = upgrades != null ? upgrades.GetUnitHealMultiplier(_definition.Role) : 1f;

                string text =
                    $"{FormatUpgradedStat("Здоровье", _definition.MaxHealth, _definition.MaxHealth * healthMultiplier, "0")}\n" +
                    $"{FormatUpgradedStat("Урон", _definition.Damage, _definition.Damage * damageMultiplier, "0.#")}\n" +
                    $"Броня: {_definition.ArmorType} / {_definition.Armor:0.#}\n" +
                    $"Тип урона: {_definition.DamageType}\n" +
                    $"{FormatUpgradedStat("Дальность", _definition.AttackRange, _definition.AttackRange * rangeMultiplier, "0.#")}\n" +
                    $"Скорость атаки: {_definition.AttackCooldown:0.##} сек\n" +
                    $"Скорость: {_definition.MoveSpeed:0.#}";

                // The heal line appears only for units with a positive HealAmount.
                if (_definition.HealAmount > 0f)
                    text += $"\n{FormatUpgradedStat("Лечение", _definition.HealAmount, _definition.HealAmount * healMultiplier, "0.#")}";

                statsText.text = text;
            }

            if (countersText != null)
            {
                // Placeholder texts stand in when the definition leaves either counter field
                // blank.
                string strong = string.IsNullOrWhiteSpace(_definition.StrongAgainst)
                    ? "зависит от состава"
                    : _definition.StrongAgainst;
                string weak = string.IsNullOrWhiteSpace(_definition.WeakAgainst)
                    ? "контр-юнитов"
                    : _definition.WeakAgainst;

                countersText.text =
                    $"<color=#238B45>Силен против:</color> {strong}\n" +
                    $"<color=#B52B2B>Слаб против:</color> {weak}";
            }

            // Without a lane selection service, the count is read for Mid.
            LaneId selected = GameContext.LaneSelection != null
                ? GameContext.LaneSelection.SelectedLane
                : LaneId.Mid;

            int count = GameContext.Waves != null
                ? GameContext.Waves.GetUnitCount(selected, _definition)
                : 0;

            if (laneAndCountText != null)
            {
                laneAndCountText.text =
                    $"Линия: {GetLaneName(selected)}   Постоянных слотов: x{count}";
            }

            // A missing Waves service counts as unlocked and not spawn-locked. A missing Economy
            // makes canAfford false, which disables the button.
            bool isUnlocked = GameContext.Waves == null || GameContext.Waves.IsUnitUnlocked(_definition);
            bool canAfford = GameContext.Economy != null && GameContext.Economy.CanAfford(_definition.GoldCost);
            bool spawnLocked = GameContext.Waves != null && GameContext.Waves.IsSpawnLocked;

            if (buyButton != null)
            {
                // Uses the same three conditions as UnitQueueButton, so both controls enable and
                // disable together.
                buyButton.interactable = isUnlocked && canAfford && !spawnLocked;
            }

            if (buyButtonText != null)
            {
                buyButtonText.text = isUnlocked
                    ? $"КУПИТЬ ПОСТОЯННЫЙ СЛОТ — {_definition.GoldCost}"
                    : GameContext.Waves != null ? GameContext.Waves.GetUnlockRequirement(_definition) : "ЗАКРЫТО";
            }
        }

        private void OnGoldChanged(int value)
        {
            Refresh();
        }

        private void OnLaneChanged(LaneId lane)
        {
            Refresh();
        }

        /// <summary>
        /// The timer event fires repeatedly, so this handler compares the spawn-lock flag with the
        /// cached value and rebuilds only when it changes.
        /// </summary>
        private void OnWaveTimer(float value)
        {
            bool spawnLocked = GameContext.Waves != null && GameContext.Waves.IsSpawnLocked;
            if (spawnLocked == _lastSpawnLocked)
                return;

            _lastSpawnLocked = spawnLocked;
            Refresh();
        }

        private void OnRosterChanged(LaneId lane)
        {
            Refresh();
        }

        private void OnUpgradePurchased(UpgradeDefinition definition, int level)
        {
            Refresh();
        }

        /// <summary>
        /// Shows the plain value when the upgrade leaves it unchanged, and otherwise shows base, an
        /// arrow and the upgraded value with a rounded percentage. Example: base 100, multiplier
        /// 1.25, format "0" gives "100 → 125 (+25%)" with the second part colored. A base near zero
        /// gives 0% so there is no division by zero.
        /// </summary>
        private static string FormatUpgradedStat(string label, float baseValue, float finalValue, string format)
        {
            if (Mathf.Approximately(baseValue, finalValue))
                return $"{label}: {baseValue.ToString(format)}";

            float percent = baseValue > 0.0001f ? ((finalValue / baseValue) - 1f) * 100f : 0f;
            return $"{label}: {baseValue.ToString(format)} → " +
                   $"<color=#238B45>{finalValue.ToString(format)} (+{percent:0}%)</color>";
        }

        /// <summary>
        /// Roles without a case here show their enum name.
        /// </summary>
        private static string GetRoleName(UnitRole role)
        {
            return role switch
            {
                UnitRole.Front => "фронтлайн",
                UnitRole.HeavyFront => "тяжёлый фронт",
                UnitRole.Support => "поддержка",
                UnitRole.Ranged => "дальний урон",
                UnitRole.Siege => "осада",
                _ => role.ToString()
            };
        }

        /// <summary>
        /// Lanes without a case here show their enum name in upper case.
        /// </summary>
        private static string GetLaneName(LaneId lane)
        {
            return lane switch
            {
                LaneId.Top => "ВЕРХ",
                LaneId.Mid => "ЦЕНТР",
                LaneId.Bottom => "НИЗ",
                _ => lane.ToString().ToUpperInvariant()
            };
        }

        /// <summary>
        /// Roles without a case here get an empty description.
        /// </summary>
        private static string GetFallbackDescription(UnitRole role)
        {
            return role switch
            {
                UnitRole.Front => "Дешёвый пехотинец, принимает первый удар и закрывает союзников.",
                UnitRole.HeavyFront => "Дорогой тяжёлый воин для поздней игры и затяжных боёв.",
                UnitRole.Support => "Лечит союзников и продлевает жизнь сильного фронта.",
                UnitRole.Ranged => "Наносит дальний урон из-за спины фронта.",
                UnitRole.Siege => "Ломает башни, укрепления и вражеский Алтарь.",
                _ => string.Empty
            };
        }

        /// <summary>
        /// Removes the same handlers Start added, so the shared services stop calling into a
        /// destroyed panel.
        /// </summary>
        private void OnDestroy()
        {
            if (buyButton != null)
            {
                buyButton.onClick.RemoveListener(BuyPermanentSlot);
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
                GameContext.Waves.WaveTimerChanged -= OnWaveTimer;
            }
            BuildingRuntime.BuildingRosterChanged -= Refresh;

            if (GameContext.Upgrades != null)
            {
                GameContext.Upgrades.UpgradePurchased -= OnUpgradePurchased;
            }
        }
    }
}
