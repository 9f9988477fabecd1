/*
 * Displays follower allocation (miners, trainers, builders, free and total) and exposes methods
 * that move one follower in or out of mining or training. The text is redrawn only when the
 * follower service raises Changed. It subscribes in Start only if the service already exists.
 * Derived rates use balance data, with fixed fallbacks when balance is absent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TorvoRa.NewGame
{
    public sealed class FollowerPanel : MonoBehaviour
    {
        [SerializeField] private TMP_Text minersText;
        [SerializeField] private TMP_Text trainersText;
        [SerializeField] private TMP_Text availableText;
        [SerializeField] private TMP_Text buildersText;

        private void Start()
        {
            if (GameContext.Followers != null)
            {
                GameContext.Followers.Changed += Refresh;
                Refresh();
            }
        }

        public void AddMiner()
        {
            // Requests a change of one. Whether it is allowed and when the display updates is up
            // to the service and its Changed event.
            GameContext.Followers?.TryAdjustMining(1);
        }

        public void RemoveMiner()
        {
            GameContext.Followers?.TryAdjustMining(-1);
        }

        public void AddTrainer()
        {
            GameContext.Followers?.TryAdjustTraining(1);
        }

        public void RemoveTrainer()
        {
            GameContext.Followers?.TryAdjustTraining(-1);
        }

        private void Refresh()
        {
            FollowerService followers = GameContext.Followers;
            if (followers == null)
            {
                return;
            }

            // Per-miner gold per second is gold per tick divided by the tick interval, floored at
            // 0.1 seconds. For example, 4 gold every 5 seconds gives 0.8, so 3 miners show
            // "+2.4/сек".
            float tickInterval = GameContext.Balance != null ? GameContext.Balance.IncomeTickSeconds : 5f;
            float minerGoldPerSecond = GameContext.Balance != null
                ? GameContext.Balance.MinerGoldPerTick / Mathf.Max(0.1f, tickInterval)
                : 0.8f;
            float baseInterval = GameContext.Balance != null
                ? GameContext.Balance.WaveIntervalSeconds
                : 35f;
            // Shows the wave service's current interval when it exists and otherwise the base
            // value from balance, or 35 seconds.
            float waveInterval = GameContext.Waves != null ? GameContext.Waves.CurrentWaveInterval : baseInterval;

            if (minersText != null)
            {
                minersText.text = $"ШАХТА {followers.Mining}/{followers.MinerSlots}  (+{followers.Mining * minerGoldPerSecond:0.##}/сек)";
            }

            if (trainersText != null)
            {
                trainersText.text = $"КАЗАРМА {followers.Training}/{followers.TrainerSlots}  ({waveInterval:0.0} сек/волна)";
            }

            if (buildersText != null)
            {
                buildersText.text = $"СТРОЙКА {followers.BuildingLocked}";
            }

            if (availableText != null)
            {
                availableText.text = $"СВОБОДНО {followers.Available}   •   ВСЕГО {followers.Total}/{followers.Capacity}";
            }
        }

        private void OnDestroy()
        {
            if (GameContext.Followers != null)
            {
                // Removes the handler subscribed in Start so the service does not keep calling
                // into a destroyed panel.
                GameContext.Followers.Changed -= Refresh;
            }
        }
    }
}
