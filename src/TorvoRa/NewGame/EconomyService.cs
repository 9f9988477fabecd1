using System;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// The player's gold. Income is paid every IncomeTickSeconds while the match runs, from the
    /// same formula as the AI's mirror: base + miners + owned outposts.
    /// </summary>
    public sealed class EconomyService : MonoBehaviour
    {
        private GameBalanceConfig _balance;
        private FollowerService _followers;
        private int _ownedOutposts;
        private float _incomeTimer;

        public int Gold { get; private set; }
        public int CurrentIncomePerTick { get; private set; }

        public event Action<int> GoldChanged;
        public event Action<int> IncomeChanged;

        /// <summary>
        /// Miners come from the follower service, so income is recalculated whenever it changes.
        /// </summary>
        public void Initialize(GameBalanceConfig balance, FollowerService followers)
        {
            _balance = balance;
            _followers = followers;
            if (_followers != null)
            {
                _followers.Changed += RefreshIncome;
            }

            // The same fallbacks as the AI when no balance is set: 180 gold, a tick every 5 s.
            _incomeTimer = balance != null ? balance.IncomeTickSeconds : 5f;
            Gold = balance != null ? balance.StartGold : 180;
            GoldChanged?.Invoke(Gold);
            RefreshIncome();
        }

        private void Update()
        {
            if (_balance == null || GameContext.Match == null || !GameContext.Match.IsRunning)
            {
                return;
            }

            _incomeTimer -= Time.deltaTime;
            if (_incomeTimer > 0f)
            {
                return;
            }

            // Adding the interval back keeps the tick rate steady when a frame overshoots.
            _incomeTimer += _balance.IncomeTickSeconds;
            AddGold(CurrentIncomePerTick);
        }

        public bool CanAfford(int cost)
        {
            return cost >= 0 && Gold >= cost;
        }

        /// <summary>
        /// Refuses, and charges nothing, when gold is short or the cost is negative.
        /// </summary>
        public bool TrySpend(int cost)
        {
            if (!CanAfford(cost))
            {
                return false;
            }

            Gold -= cost;
            GoldChanged?.Invoke(Gold);
            return true;
        }

        /// <summary>
        /// A negative amount is ignored and never reduces gold.
        /// </summary>
        public void AddGold(int amount)
        {
            Gold += Mathf.Max(0, amount);
            GoldChanged?.Invoke(Gold);
        }

        /// <summary>
        /// Fed the player's outpost count by OutpostService.
        /// </summary>
        public void SetOwnedOutposts(int count)
        {
            _ownedOutposts = Mathf.Max(0, count);
            RefreshIncome();
        }

        private void RefreshIncome()
        {
            if (_balance == null)
            {
                return;
            }

            int miners = _followers != null ? _followers.Mining : 0;
            int income = _balance.BaseGoldPerTick + miners * _balance.MinerGoldPerTick + _ownedOutposts * _balance.OutpostGoldPerTick;
            // Raised only on a change; the HUD reads CurrentIncomePerTick when it binds.
            if (income == CurrentIncomePerTick)
            {
                return;
            }

            CurrentIncomePerTick = income;
            IncomeChanged?.Invoke(income);
        }

        private void OnDestroy()
        {
            if (_followers != null)
            {
                _followers.Changed -= RefreshIncome;
            }
        }
    }
}
