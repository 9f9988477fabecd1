/*
 * Keeps the set of registered outposts and recounts Player-owned and Enemy-owned ones after every
 * register, unregister or owner-change notice. Each recount pushes the player's total to the
 * economy and follower services. Because it is a set, registering the same outpost twice is
 * harmless.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Сценовый реестр точек захвата и подсчёт их владельцев.
    /// </summary>
    public sealed class OutpostService : MonoBehaviour
    {
        private readonly HashSet<OutpostController> _outposts = new HashSet<OutpostController>();

        public int PlayerOwnedCount { get; private set; }
        public int EnemyOwnedCount { get; private set; }
        public IEnumerable<OutpostController> AllOutposts => _outposts;

        public void Initialize()
        {
            // Clearing here does not recount, so the economy and followers hear nothing until the
            // next registration or change.
            _outposts.Clear();
            PlayerOwnedCount = 0;
            EnemyOwnedCount = 0;
        }

        public void Register(OutpostController outpost)
        {
            if (outpost == null) return;
            _outposts.Add(outpost);
            Recalculate();
        }

        public void Unregister(OutpostController outpost)
        {
            if (outpost == null) return;
            _outposts.Remove(outpost);
            Recalculate();
        }

        public void NotifyOwnerChanged()
        {
            Recalculate();
        }

        private void Recalculate()
        {
            int player = 0;
            int enemy = 0;
            foreach (var outpost in _outposts)
            {
                // Destroyed outposts still in the set are skipped until they unregister.
                if (outpost == null) continue;
                if (outpost.Owner == Team.Player) player++;
                else if (outpost.Owner == Team.Enemy) enemy++;
            }

            PlayerOwnedCount = player;
            EnemyOwnedCount = enemy;
            // Only the player's count is forwarded; the enemy total stays on this service.
            GameContext.Economy?.SetOwnedOutposts(player);
            GameContext.Followers?.SetOutpostCount(player);
        }
    }
}
