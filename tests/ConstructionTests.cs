/*
 * Construction tests driven the way a player would. Clicking a slot opens the construction menu,
 * and "Build_<id>" buttons start work. A selected building shows a "<building>@<slot>/..." panel
 * with Title, Effects, UpgradeCost, Upgrade and Reason lines. Results are read from show lines,
 * gold, and components found by name. Load adds extra gold on top of the starting balance so
 * costlier builds and upgrades can be paid. Refusals are checked both by the Reason text shown and
 * by gold and follower counts staying unchanged.
 */
using System.Linq;
using TorvoRa.NewGame;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Construction, buildings, forge research and towers, through the host's Map-Game.</summary>
    public class ConstructionTests
    {
        private static void Load(int extraGold)
        {
            TestGame.Load("Map-Game");
            GameContext.Economy.AddGold(extraGold);
        }

        /// <summary>
        /// Takes the third space-separated word of the "Percent" line and drops the '%', so "text
        /// Percent: 40%" gives 40. With no such line, Line gives null and Split throws.
        /// </summary>
        private static int Percent() => int.Parse(TestGame.Line("Percent").Split(' ')[2].TrimEnd('%'));

        private static UnitActor Enemy(Vector3 position)
        {
            // The unit is spawned with no lane and then moved, so it starts wherever the tower
            // test needs it.
            UnitActor unit = TestGame.Spawn("Hoplite", Team.Enemy);
            unit.transform.position = position;
            return unit;
        }

        [Fact]
        public void AMineBuiltFromTheMenuIsPaidShowsItsRingAndAddsMinerSlots()
        {
            Load(0);
            // Clicking the empty slot opens the menu. The mine then costs 90, takes one builder,
            // and hides the slot's Opportunity marker while it is under way.
            TestGame.Run("click PlayerBuildingSlot1");
            Assert.Contains("image ConstructionMenuRoot", TestGame.Show());
            int gold = TestGame.Gold;
            TestGame.Run("click Build_mine", "wait 2");
            Assert.Equal(gold - 90, TestGame.Gold);
            Assert.Contains("СТРОЙКА 1", TestGame.Line("BuildersText"));
            Assert.DoesNotContain("PlayerBuildingSlot1/Opportunity", TestGame.Show());
            // Progress must climb at least 10 points in 2 s yet stay below 100, so construction is
            // still running at 4 s.
            int first = Percent();
            TestGame.Run("wait 2");
            Assert.InRange(Percent(), first + 10, 99);

            // After 9 s in all the mine stands. The slot's occupant is the building's own object,
            // it has 450 health, it adds two miner slots, and the builder is freed.
            TestGame.Run("wait 5");
            Assert.Same(TestGame.Find<ConstructionSlot>("PlayerBuildingSlot1").Occupant, TestGame.Find<BuildingRuntime>("mine@PlayerBuildingSlot1").gameObject);
            Assert.Contains("entity mine@PlayerBuildingSlot1 Player Building 450/450", TestGame.Show());
            Assert.Contains("ШАХТА 0/2", TestGame.Line("MinersText"));
            Assert.Contains("СТРОЙКА 0", TestGame.Line("BuildersText"));
        }

        [Fact]
        public void ASelectedBarracksShowsItsEffectsAndUpgradesForGold()
        {
            Load(400);
            // The barracks takes 11 s; clicking the finished building selects it and shows its
            // panel.
            TestGame.Run("click PlayerBuildingSlot1", "click Build_barracks", "wait 11", "click barracks@PlayerBuildingSlot1");
            Assert.Equal("text barracks@PlayerBuildingSlot1/Title: Казарма / Уровень 1", TestGame.Line("barracks@PlayerBuildingSlot1/Title"));
            Assert.Contains("Мест жрецов: 1", TestGame.Line("barracks@PlayerBuildingSlot1/Effects"));
            Assert.Contains("Улучшить: 150 золота", TestGame.Line("barracks@PlayerBuildingSlot1/UpgradeCost"));

            // One upgrade costs 150 and raises the level and the priest slots from 1 to 2. The
            // next upgrade costs 250, and the follower panel then shows 2 trainer slots.
            int gold = TestGame.Gold;
            TestGame.Run("click barracks@PlayerBuildingSlot1/Upgrade");
            Assert.Equal(gold - 150, TestGame.Gold);
            Assert.Contains("Уровень 2", TestGame.Line("barracks@PlayerBuildingSlot1/Title"));
            Assert.Contains("Мест жрецов: 2", TestGame.Line("barracks@PlayerBuildingSlot1/Effects"));
            Assert.Contains("Улучшить: 250 золота", TestGame.Line("barracks@PlayerBuildingSlot1/UpgradeCost"));
            Assert.Contains("КАЗАРМА 0/2", TestGame.Line("TrainersText"));
        }

        [Fact]
        public void BuildingUpgradesAreRefusedForGoldMaxLevelTheForgeAndEnemyBuildings()
        {
            Load(270);
            // The mine and the forge go up together within 13 s. The first mine upgrade is paid,
            // the second is refused for lack of gold, and the level stays at 2.
            TestGame.Run("click PlayerBuildingSlot1", "click Build_mine", "click PlayerBuildingSlot2", "click Build_forge", "wait 13");
            TestGame.Run("click mine@PlayerBuildingSlot1", "click mine@PlayerBuildingSlot1/Upgrade", "click mine@PlayerBuildingSlot1/Upgrade");
            Assert.Equal("text mine@PlayerBuildingSlot1/Reason: Не хватает золота", TestGame.Line("mine@PlayerBuildingSlot1/Reason"));
            Assert.Contains("Уровень 2", TestGame.Line("mine@PlayerBuildingSlot1/Title"));

            // With 200 more gold the mine reaches level 3, the highest. The cost line then reads
            // unavailable, and a further click is refused without charge.
            GameContext.Economy.AddGold(200);
            TestGame.Run("click mine@PlayerBuildingSlot1/Upgrade");
            Assert.Contains("Уровень 3", TestGame.Line("mine@PlayerBuildingSlot1/Title"));
            Assert.Contains("Улучшение недоступно", TestGame.Line("mine@PlayerBuildingSlot1/UpgradeCost"));
            int gold = TestGame.Gold;
            TestGame.Run("click mine@PlayerBuildingSlot1/Upgrade");
            Assert.Contains("Максимальный уровень", TestGame.Line("mine@PlayerBuildingSlot1/Reason"));
            Assert.Equal(gold, TestGame.Gold);

            // The forge refuses upgrades with a reason of its own, and selecting it replaces the
            // mine's panel.
            TestGame.Run("click forge@PlayerBuildingSlot2", "click forge@PlayerBuildingSlot2/Upgrade");
            Assert.Contains("Кузница улучшает армию", TestGame.Line("forge@PlayerBuildingSlot2/Reason"));
            Assert.DoesNotContain("mine@PlayerBuildingSlot1/Title", TestGame.Show());

            // The enemy mine's refusal is checked by calling TryUpgrade on it directly, with the
            // reason returned through the out parameter.
            Assert.False(TestGame.Find<BuildingRuntime>("mine@EnemyBuildingSlot1").TryUpgrade(out string reason));
            Assert.Equal("Здание недоступно", reason);
        }

        [Fact]
        public void ForgeResearchNeedsTheForgePaysItsRisingCostAndRaisesUnitDamage()
        {
            Load(200);
            UpgradeDefinition weapons = Resources.Load<UpgradeDefinition>("Upgrades/Weapons");
            // Without a forge, the research button is not interactable and TryPurchase on the
            // service fails as well.
            Assert.Contains("click Upgrade_weapons: not interactable", TestGame.Run("click Upgrade_weapons"));
            Assert.False(GameContext.Upgrades.TryPurchase(weapons));
            // Opening the hoplite's info panel before the purchase lets the test watch its damage
            // line change afterwards.
            TestGame.Run("click PlayerBuildingSlot2", "click Build_forge", "wait 13", "click Unit_hopliteInfo");
            Assert.Contains("Урон: 12", TestGame.Line("UnitInfoStats"));
            Assert.Equal(1f, GameContext.Upgrades.GetUnitDamageMultiplier(UnitRole.Front));

            // Level 1 costs 100 and the next level 160. The multiplier rises to 1.1 for the Front
            // role only, and the hoplite's info shows damage 12 going to 13, with a +1 badge.
            int gold = TestGame.Gold;
            TestGame.Run("click Upgrade_weapons");
            Assert.Equal(gold - 100, TestGame.Gold);
            Assert.Equal("text Upgrade_weaponsLevel: 1/3", TestGame.Line("Upgrade_weaponsLevel"));
            Assert.Equal("text Upgrade_weaponsCost: 160", TestGame.Line("Upgrade_weaponsCost"));
            Assert.Equal(1.1f, GameContext.Upgrades.GetUnitDamageMultiplier(UnitRole.Front), 3);
            Assert.Equal(1f, GameContext.Upgrades.GetUnitDamageMultiplier(UnitRole.Support));
            Assert.Contains("Урон: 12 → <color=#238B45>13", TestGame.Line("UnitInfoStats"));
            Assert.Contains("+1", TestGame.Line("Unit_hopliteUpgradeBadge"));
            // Gold is brought to exactly 159, one below the 160 cost, by adding 200 and spending
            // all but 159. The button must then be off, and no gold is taken.
            GameContext.Economy.AddGold(200);
            GameContext.Economy.TrySpend(TestGame.Gold - 159);
            Assert.Contains("button Upgrade_weapons off", TestGame.Run("click Upgrade_weapons", "show"));
            Assert.Equal(159, TestGame.Gold);

            // Two more purchases reach level 3 of 3. After that the cost shows MAX, and both the
            // button and TryPurchase refuse.
            GameContext.Economy.AddGold(1000);
            TestGame.Run("click Upgrade_weapons", "click Upgrade_weapons");
            Assert.Equal("text Upgrade_weaponsCost: MAX", TestGame.Line("Upgrade_weaponsCost"));
            Assert.Contains("button Upgrade_weapons off", TestGame.Show());
            Assert.False(GameContext.Upgrades.TryPurchase(weapons));
        }

        [Fact]
        public void TowersShootAndSlowEnemyUnitsInRangeAndADestroyedTowerFreesItsSlot()
        {
            Load(200);
            // An archer tower in the mid tower slot and an obelisk in the top one are both built
            // within the 11 s wait.
            TestGame.Run("click PlayerTowerSlotMid", "click Build_archer_watch_tower", "click PlayerTowerSlotTop", "click Build_athena_obelisk", "wait 11");
            // The two enemies stand at different spots. Within one second one must be damaged and
            // the other slowed to a move speed multiplier of 0.6.
            UnitActor shot = Enemy(new Vector3(-27f, 0f, 4f));
            UnitActor slowed = Enemy(new Vector3(-30f, 0f, 14f));
            TestGame.Run("wait 1");
            Assert.True(shot.Entity.CurrentHealth < shot.Entity.MaxHealth);
            Assert.Equal(0.6f, slowed.GetComponent<UnitStatusController>().MoveSpeedMultiplier);

            // A selected tower's bar shows, and goes with the tower's death.
            TowerActor tower = TestGame.Find<TowerActor>("archer_watch_tower@PlayerTowerSlotMid");
            TestGame.Run("click archer_watch_tower@PlayerTowerSlotMid");
            // Several towers can own a bar with this name, so the one at this tower's z is taken;
            // Single throws if none or more than one match.
            GameObject bar = EngineHost.SceneObjects.Single(g => g.name == "TowerWorldHealthBar" && g.transform.position.z == tower.transform.position.z);
            Assert.True(bar.activeSelf);
            // 100000 Siege damage from the enemy team kills the tower. The bar must be hidden
            // within 0.02 s, and after 0.2 s more the tower is gone and the slot shows its
            // Opportunity marker again.
            tower.Entity.TakeDamage(new DamageInfo(100000f, DamageType.Siege, Team.Enemy, null));
            TestGame.Run("wait 0.02");
            Assert.False(bar.activeSelf);
            TestGame.Run("wait 0.2");
            string show = TestGame.Show();
            Assert.DoesNotContain("archer_watch_tower@PlayerTowerSlotMid", show);
            Assert.Contains("image PlayerTowerSlotMid/Opportunity", show);
            // Building again in the freed slot must be accepted, which leaves the slot busy.
            TestGame.Run("click PlayerTowerSlotMid", "click Build_archer_watch_tower");
            Assert.True(TestGame.Find<ConstructionSlot>("PlayerTowerSlotMid").IsBusy);
        }

        [Fact]
        public void ABuildingOptionIsOffWhileOurOwnOneOfItsKindIsBuiltOrUnderWay()
        {
            Load(0);
            // After one second the enemy already has a mine present or under way, yet our
            // Build_mine stays on, so the check is made per team.
            TestGame.Run("wait 1", "click PlayerBuildingSlot1");
            Assert.True(BuildService.IsBuildingKindPresentOrUnderConstruction(BuildingKind.Mine, Team.Enemy));
            string show = TestGame.Show();
            Assert.Contains("button Build_mine on", show);
            Assert.Contains("button Build_statue off", show);

            // Choosing barracks for slot 1 and then opening slot 2 shows the barracks option off
            // while ours is under way. It stays off once the barracks is built 11 s later.
            TestGame.Run("click Build_barracks", "click PlayerBuildingSlot2");
            Assert.Contains("button Build_barracks off", TestGame.Show());
            TestGame.Run("wait 11");
            Assert.NotNull(EngineHost.FindInScene("barracks@PlayerBuildingSlot1"));
            Assert.Contains("button Build_barracks off", TestGame.Show());
        }

        [Fact]
        public void RefusedStartsChargeNothingAndKeepNoBuilder()
        {
            Load(0);
            int gold = TestGame.Gold;
            // A tower on a building slot and barracks on the mine slot are both refused with the
            // same place reason.
            TestGame.Run("click PlayerBuildingSlot1", "click Build_archer_watch_tower");
            Assert.Equal("text ConstructionReason: Место недоступно для этой постройки", TestGame.Line("ConstructionReason"));
            TestGame.Run("click PlayerMineSlot", "click Build_barracks");
            Assert.Equal("text ConstructionReason: Место недоступно для этой постройки", TestGame.Line("ConstructionReason"));

            // Every free follower is locked as a builder. Starting a mine on the still-selected
            // mine slot is then refused, charges nothing, and locks no further builder.
            int free = GameContext.Followers.Available;
            GameContext.Followers.TryLockBuilders(free);
            TestGame.Run("click Build_mine");
            Assert.Equal("text ConstructionReason: Нет свободного последователя для стройки", TestGame.Line("ConstructionReason"));
            Assert.Equal(gold, TestGame.Gold);
            Assert.Equal(free, GameContext.Followers.BuildingLocked);

            // Once the builders are released, the same click starts the mine.
            GameContext.Followers.ReleaseBuilders(free);
            TestGame.Run("click Build_mine");
            Assert.True(TestGame.Find<ConstructionSlot>("PlayerMineSlot").IsBusy);
        }
    }
}
