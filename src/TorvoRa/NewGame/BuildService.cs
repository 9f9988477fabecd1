using System.Collections;
using UnityEngine;

namespace TorvoRa.NewGame
{
    /// <summary>
    /// Starts and finishes construction jobs for both teams. The player pays from the economy and
    /// locks one builder follower; the AI pays and locks workers through its own economy. A job
    /// reports progress to its slot and completes into the catalog prefab on the slot's anchor.
    /// </summary>
    public sealed class BuildService : MonoBehaviour
    {
        [Header("Slot interaction")]
        [SerializeField] private float slotClickRadius = 2.2f;
        [SerializeField] private float slotClickHeight = 2f;
        [SerializeField] private float slotMarkerHeight = 2.7f;

        private static readonly IConstructionEconomy PlayerEconomy = new PlayerConstructionEconomy();

        private ConstructionSlot[] _slots;

        /// <summary>
        /// The scene's slots, found once, so the kind queries polled by the build buttons and the AI
        /// need no scene search (BuildingRuntime's registry does the same for built ones).
        /// </summary>
        private ConstructionSlot[] Slots => _slots ??= FindObjectsByType<ConstructionSlot>(FindObjectsSortMode.None);

        /// <summary>
        /// Sizes every scene slot's click box and places its build marker and progress ring, once.
        /// </summary>
        private void Start()
        {
            for (int i = 0; i < Slots.Length; i++)
            {
                Slots[i].ConfigureInteraction(slotClickRadius, slotClickHeight, slotMarkerHeight);
            }
        }

        /// <summary>
        /// One building of each kind per team: a built one or a running job both count.
        /// </summary>
        public static bool IsBuildingKindPresentOrUnderConstruction(BuildingKind kind)
        {
            return IsBuildingKindPresentOrUnderConstruction(kind, Team.Player);
        }

        public static bool IsBuildingKindPresentOrUnderConstruction(BuildingKind kind, Team team)
        {
            if (BuildingRuntime.IsBuilt(kind, team))
            {
                return true;
            }
            if (GameContext.Build == null)
            {
                return false;
            }

            ConstructionSlot[] slots = GameContext.Build.Slots;
            for (int i = 0; i < slots.Length; i++)
            {
                ConstructionJob job = slots[i].CurrentJob;
                if (job != null && job.Team == team && job.Building != null && job.Building.Kind == kind)
                {
                    return true;
                }
            }

            return false;
        }

        public bool TryBuildPlayer(ConstructionSlot slot, BuildingDefinition building, TowerDefinition tower, out string reason)
        {
            return TryStart(slot, building, tower, 1, Team.Player, null, out reason);
        }

        public bool TryBuildEnemy(ConstructionSlot slot, BuildingDefinition building, int workers, IConstructionEconomy economy, out string reason)
        {
            return TryStart(slot, building, null, workers, Team.Enemy, economy, out reason);
        }

        public bool TryBuildEnemy(ConstructionSlot slot, TowerDefinition tower, int workers, IConstructionEconomy economy, out string reason)
        {
            return TryStart(slot, null, tower, workers, Team.Enemy, economy, out reason);
        }

        /// <summary>
        /// Checks run before anything is paid; gold is refunded if the builders cannot be locked.
        /// </summary>
        private bool TryStart(ConstructionSlot slot, BuildingDefinition building, TowerDefinition tower, int workers, Team team, IConstructionEconomy economy, out string reason)
        {
            reason = string.Empty;
            if (slot.Owner != team || !CanStart(slot, building))
            {
                reason = "Место недоступно для этой постройки";
                return false;
            }
            if (building != null && IsBuildingKindPresentOrUnderConstruction(building.Kind, team))
            {
                reason = "Такое здание уже есть";
                return false;
            }

            GameObject prefab = FindPrefab(building, tower);
            if (prefab == null)
            {
                reason = "Постройка недоступна";
                return false;
            }

            int cost = building != null ? building.GoldCost : tower.GoldCost;
            // The AI always locks at least one worker, so its job counts at least one too.
            workers = Mathf.Max(1, workers);
            IConstructionEconomy payer = economy ?? PlayerEconomy;
            if (!payer.TrySpendConstructionGold(cost))
            {
                reason = "Не хватает золота";
                return false;
            }
            if (!payer.TryLockConstructionWorkers(workers))
            {
                payer.RefundConstructionGold(cost);
                reason = "Нет свободного последователя для стройки";
                return false;
            }

            // Build time is divided among the workers, e.g. 20 s with 2 workers takes 10 s.
            float seconds = building != null ? building.BuildSeconds : tower.BuildSeconds;
            var job = new ConstructionJob(slot, workers, cost, seconds / workers, building, tower, team, economy);
            slot.SetJob(job);
            slot.SetProgress(0f);
            job.Routine = StartCoroutine(RunJob(job, prefab));
            return true;
        }

        /// <summary>
        /// A mine may also go on a Mine slot; every other building needs a Building slot and a
        /// tower a Tower slot.
        /// </summary>
        private static bool CanStart(ConstructionSlot slot, BuildingDefinition building)
        {
            if (building == null)
            {
                return slot.CanStart(SlotKind.Tower);
            }

            return slot.CanStart(SlotKind.Building)
                || (building.Kind == BuildingKind.Mine && slot.CanStart(SlotKind.Mine));
        }

        private static GameObject FindPrefab(BuildingDefinition building, TowerDefinition tower)
        {
            GameContentCatalog content = GameContext.Content;
            if (content == null)
            {
                return null;
            }

            if (building != null)
            {
                GameContentCatalog.BuildingContentEntry entry = content.FindBuilding(building);
                return entry != null ? entry.Prefab : null;
            }

            GameContentCatalog.TowerContentEntry towerEntry = content.FindTower(tower);
            return towerEntry != null ? towerEntry.Prefab : null;
        }

        private IEnumerator RunJob(ConstructionJob job, GameObject prefab)
        {
            float elapsed = 0f;
            while (elapsed < job.Duration)
            {
                yield return null;
                // A slot that dropped or replaced this job (or was destroyed) gets everything back.
                if (job.Slot == null || job.Slot.CurrentJob != job)
                {
                    Refund(job);
                    yield break;
                }

                elapsed += Time.deltaTime;
                job.Slot.SetProgress(elapsed / job.Duration);
            }

            Complete(job, prefab);
        }

        private void Complete(ConstructionJob job, GameObject prefab)
        {
            ConstructionSlot slot = job.Slot;
            GameObject instance = Instantiate(prefab, slot.BuildAnchor);
            string id = job.IsTower ? job.Tower.Id : job.Building.Id;
            instance.name = id + "@" + slot.name;
            GameContentCatalog content = GameContext.Content;
            if (job.IsTower)
            {
                // TowerActor requires a CombatEntity, so adding the actor adds the entity too.
                TowerActor tower = instance.GetComponent<TowerActor>();
                if (tower == null)
                {
                    tower = instance.AddComponent<TowerActor>();
                }

                tower.Initialize(
                    job.Tower,
                    content != null ? content.FindTower(job.Tower) : null,
                    job.Team,
                    slot,
                    instance.GetComponentInChildren<Animator>(true),
                    instance.transform.Find("ProjectileAnchor"),
                    instance.transform.Find("VfxAnchor"));
            }
            else
            {
                // BuildingRuntime only initialises an entity that is already there.
                if (instance.GetComponent<CombatEntity>() == null)
                {
                    instance.AddComponent<CombatEntity>();
                }

                BuildingRuntime building = instance.GetComponent<BuildingRuntime>();
                if (building == null)
                {
                    building = instance.AddComponent<BuildingRuntime>();
                }

                building.Initialize(job.Building, content != null ? content.FindBuilding(job.Building) : null, job.Team, slot);
            }

            slot.Complete(instance);
            IConstructionEconomy payer = job.ExternalEconomy ?? PlayerEconomy;
            payer.ReleaseConstructionWorkers(job.Workers);
            payer.NotifyConstructionCompleted(job.Building, job.Tower);
        }

        private static void Refund(ConstructionJob job)
        {
            IConstructionEconomy payer = job.ExternalEconomy ?? PlayerEconomy;
            payer.RefundConstructionGold(job.GoldPaid);
            payer.ReleaseConstructionWorkers(job.Workers);
        }

        /// <summary>
        /// The player's gold and builder followers behind the AI's construction-economy interface,
        /// so both teams take one path; player jobs still carry no external economy.
        /// </summary>
        private sealed class PlayerConstructionEconomy : IConstructionEconomy
        {
            public bool TrySpendConstructionGold(int amount) => GameContext.Economy != null && GameContext.Economy.TrySpend(amount);

            public void RefundConstructionGold(int amount) => GameContext.Economy?.AddGold(amount);

            public bool TryLockConstructionWorkers(int workers) => GameContext.Followers != null && GameContext.Followers.TryLockBuilders(workers);

            public void ReleaseConstructionWorkers(int workers) => GameContext.Followers?.ReleaseBuilders(workers);

            public void NotifyConstructionCompleted(BuildingDefinition building, TowerDefinition tower)
            {
            }
        }
    }
}
