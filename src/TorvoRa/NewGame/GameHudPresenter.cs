/*
 * Top HUD presenter for gold, income, followers, match and wave timers, and the health of both
 * cores. Binding happens once GameContext is ready: immediately in Start, or later via the Ready
 * event. Each subscription is followed by an immediate call with the current value, so the HUD is
 * correct without waiting for the first change. Core health handlers are lambdas; removal actions
 * for them are collected into a single delegate that OnDestroy invokes along with the other
 * unsubscriptions.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvoRa.NewGame
{
    public sealed class GameHudPresenter : MonoBehaviour
    {
        [Header("Top HUD")]
        [SerializeField] private TMP_Text goldText;
        [SerializeField] private TMP_Text incomeText;
        [SerializeField] private TMP_Text followersText;
        [SerializeField] private TMP_Text followerGrowthText;
        [SerializeField] private TMP_Text matchTimerText;
        [SerializeField] private TMP_Text waveTimerText;

        [Header("Core Health")]
        [SerializeField] private CoreStructure playerBase;
        [SerializeField] private CoreStructure enemyAltar;
        [SerializeField] private Image playerHealthFill;
        [SerializeField] private Image enemyHealthFill;
        [SerializeField] private TMP_Text playerHealthText;
        [SerializeField] private TMP_Text enemyHealthText;

        /// <summary>
        /// Accumulates one removal action per bound core, so OnDestroy can detach the lambdas it
        /// otherwise has no reference to.
        /// </summary>
        private System.Action _unbindCoreHealth;

        private void Start()
        {
            if (!GameContext.IsReady)
            {
                // If the context is not ready yet, binding waits for the Ready event.
                GameContext.Ready += Bind;
                return;
            }

            Bind();
        }

        private void Bind()
        {
            // Bind unsubscribes itself first, so a later Ready event does not bind a second time
            // and double every handler.
            GameContext.Ready -= Bind;

            if (GameContext.Economy != null)
            {
                GameContext.Economy.GoldChanged += OnGoldChanged;
                GameContext.Economy.IncomeChanged += OnIncomeChanged;
                OnGoldChanged(GameContext.Economy.Gold);
                OnIncomeChanged(GameContext.Economy.CurrentIncomePerTick);
            }

            if (GameContext.Followers != null)
            {
                GameContext.Followers.Changed += OnFollowersChanged;
                OnFollowersChanged();
            }

            if (GameContext.Match != null)
            {
                GameContext.Match.TimeChanged += OnMatchTimeChanged;
                OnMatchTimeChanged(GameContext.Match.RemainingSeconds);
            }

            if (GameContext.Waves != null)
            {
                GameContext.Waves.WaveTimerChanged += OnWaveTimeChanged;
                OnWaveTimeChanged(GameContext.Waves.TimeToNextWave);
            }

            // Cores left unassigned in the inspector are taken from the match service.
            if (playerBase == null && GameContext.Match != null)
            {
                playerBase = GameContext.Match.PlayerBase;
            }

            if (enemyAltar == null && GameContext.Match != null)
            {
                enemyAltar = GameContext.Match.EnemyAltar;
            }

            BindCoreHealth(playerBase, playerHealthFill, playerHealthText);
            BindCoreHealth(enemyAltar, enemyHealthFill, enemyHealthText);
        }

        private void OnGoldChanged(int gold)
        {
            if (goldText != null)
            {
                // "N0" adds group separators for the current culture, for example 12,500.
                goldText.text = gold.ToString("N0");
            }
        }

        private void OnIncomeChanged(int amountPerTick)
        {
            if (incomeText != null)
            {
                float tickInterval = GameContext.Balance != null ? GameContext.Balance.IncomeTickSeconds : 5f;
                // Converts per-tick income to per minute. For example, 4 per tick every 5 seconds
                // gives 48, shown as "+48/МИН".
                float incomePerMinute = amountPerTick * 60f / Mathf.Max(0.1f, tickInterval);
                incomeText.text = $"+{Mathf.RoundToInt(incomePerMinute)}/МИН";
            }
        }

        private void OnFollowersChanged()
        {
            if (GameContext.Followers == null)
            {
                return;
            }

            FollowerService followers = GameContext.Followers;
            if (followersText != null)
            {
                followersText.text = $"{followers.Total}/{followers.Capacity}";
            }

            if (followerGrowthText != null)
            {
                // Growth per tick is the base growth from balance (0 if balance is missing) plus
                // the service's bonus. For example, 2 per tick every 20 seconds gives "+6/МИН".
                int growthPerTick = (GameContext.Balance != null ? GameContext.Balance.BaseFollowerGrowthPerTick : 0)
                    + followers.GrowthBonusPerTick;
                float interval = GameContext.Balance != null
                    ? GameContext.Balance.FollowerGrowthIntervalSeconds
                    : 20f;
                float growthPerMinute = growthPerTick * 60f / Mathf.Max(0.1f, interval);
                followerGrowthText.text = $"+{growthPerMinute:0.#}/МИН";
            }
        }

        private void OnMatchTimeChanged(float seconds)
        {
            if (matchTimerText != null)
            {
                matchTimerText.text = "КОНЕЦ " + FormatTime(seconds);
            }
        }

        private void OnWaveTimeChanged(float seconds)
        {
            if (waveTimerText != null)
            {
                waveTimerText.text = "СЛЕД. ВОЛНА " + FormatTime(seconds);
            }
        }

        private void BindCoreHealth(CoreStructure core, Image fill, TMP_Text text)
        {
            // A missing core or entity leaves that bar and text untouched, and nothing is
            // registered for unbinding.
            if (core == null || core.Entity == null)
            {
                return;
            }

            // The handler is removed in OnDestroy, so a core that outlives the HUD keeps no
            // reference to this presenter's fill and text.
            CombatEntity entity = core.Entity;
            System.Action<CombatEntity, float, float> handler = (_, current, max) => UpdateHealth(fill, text, current, max);
            entity.HealthChanged += handler;
            _unbindCoreHealth += () => entity.HealthChanged -= handler;
            UpdateHealth(fill, text, core.Entity.CurrentHealth, core.Entity.MaxHealth);
        }

        private static void UpdateHealth(Image fill, TMP_Text text, float current, float max)
        {
            if (fill != null)
            {
                // A max of 0 shows an empty bar instead of dividing by zero.
                fill.fillAmount = max > 0f ? current / max : 0f;
            }

            if (text != null)
            {
                // Values are rounded up, so a core at 0.2 health still reads 1 rather than 0.
                text.text = Mathf.CeilToInt(current) + "/" + Mathf.CeilToInt(max);
            }
        }

        private static string FormatTime(float seconds)
        {
            // Rounds up and floors at zero before splitting into minutes and seconds. For example,
            // 125.2 gives "02:06", and a negative value gives "00:00".
            int totalSeconds = Mathf.Max(0, Mathf.CeilToInt(seconds));
            return $"{totalSeconds / 60:00}:{totalSeconds % 60:00}";
        }

        private void OnDestroy()
        {
            // Covers the case where the HUD is destroyed before Ready ever fired.
            GameContext.Ready -= Bind;
            if (GameContext.Economy != null)
            {
                GameContext.Economy.GoldChanged -= OnGoldChanged;
                GameContext.Economy.IncomeChanged -= OnIncomeChanged;
            }

            if (GameContext.Followers != null)
            {
                GameContext.Followers.Changed -= OnFollowersChanged;
            }

            if (GameContext.Match != null)
            {
                GameContext.Match.TimeChanged -= OnMatchTimeChanged;
            }

            if (GameContext.Waves != null)
            {
                GameContext.Waves.WaveTimerChanged -= OnWaveTimeChanged;
            }

            _unbindCoreHealth?.Invoke();
        }
    }
}
