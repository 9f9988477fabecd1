/*
 * Economy tests covering gold, followers, lane selection, unit slot purchases and waves, driven by
 * clicks, key presses and direct calls on GameContext services. Buying units needs a barracks, so
 * most tests start from LoadWithBarracks, which leaves 80 gold. Unit counts come from
 * WaveDirector.GetUnitCount per lane and unit definition. Waits are chosen against the 35 s wave
 * interval to fall before or after the first wave.
 */
using System.Globalization;
using System.Linq;
using Host;
using TorvoRa.NewGame;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Gold, followers, lane selection, unit slots and waves, with the balance in
    /// Resources: 180 gold, 10 a 5 s tick, 4 a miner; 4/8 followers growing 1 a 20 s tick; 35 s waves.
    /// </summary>
    public class EconomyTests
    {
        /// <summary>
        /// Both definitions are loaded again by Resources path on each access.
        /// </summary>
        private static UnitDefinition Hoplite => Resources.Load<UnitDefinition>("Units/Hoplite");
        private static UnitDefinition Archer => Resources.Load<UnitDefinition>("Units/Archer");

        /// <summary>Starts the game and builds the barracks (tier 1): 11 s later gold is 180 - 120 + 2 ticks = 80.</summary>
        private static void LoadWithBarracks()
        {
            TestGame.Load("Map-Game");
            TestGame.Run("click PlayerBuildingSlot1", "click Build_barracks", "wait 11");
        }

        private static int Count(LaneId lane, UnitDefinition unit) => GameContext.Waves.GetUnitCount(lane, unit);

        [Fact]
        public void FollowerPanelFillsTheSlotsOfBuiltMineAndBarracks()
        {
            TestGame.Load("Map-Game");
            // Adding a miner before any mine exists fills nothing (0/0). Starting the mine takes
            // one of the 4 starting followers as a builder, leaving 3 free.
            string building = TestGame.Run("click AddMinerButton", "click PlayerMineSlot", "click Build_mine", "show");
            Assert.Contains("text MinersText: ШАХТА 0/0", building);
            Assert.Contains("text BuildersText: СТРОЙКА 1", building);
            Assert.Contains("СВОБОДНО 3", building);

            // The mine is done by 9 s and has 2 slots, so the third AddMiner click is refused.
            // Income is 10 + 2 × 4 = 18 per 5 s tick, and 12 ticks a minute make the 216 shown.
            string mining = TestGame.Run("wait 9", "click AddMinerButton", "click AddMinerButton", "click AddMinerButton", "show");
            Assert.Contains("text MinersText: ШАХТА 2/2", mining);
            Assert.Contains("text IncomeText: +216/МИН", mining);
            Assert.Contains("text BuildersText: СТРОЙКА 0", mining);

            // Each trainer shortens the 35 s wave by 5 %.
            TestGame.Run("wait 7", "click PlayerBuildingSlot1", "click Build_barracks", "wait 11", "click AddTrainerButton");
            // 35 × 0.95 = 33.25 s, shown with one decimal as 33.3. The earlier 7 s wait gives the
            // ticks time to bring gold back up for the 120 barracks after the 90 mine.
            Assert.Contains("КАЗАРМА 1/1  (33.3 сек/волна)", TestGame.Line("TrainersText"));
            Assert.Equal(33.25f, GameContext.Waves.CurrentWaveInterval, 2);
        }

        [Fact]
        public void LaneButtonKeyAndClickAreaMoveTheSelection()
        {
            TestGame.Load("Map-Game");
            // A lane's Selected line exists only while that lane is selected. Mid is selected at
            // the start, F3 selects bottom, and the click area works like the button.
            Assert.NotNull(TestGame.Line("LaneMidSelected"));
            TestGame.Run("click LaneTopButton");
            Assert.NotNull(TestGame.Line("LaneTopSelected"));
            Assert.Null(TestGame.Line("LaneMidSelected"));
            TestGame.Run("key F3");
            Assert.NotNull(TestGame.Line("LaneBottomSelected"));
            TestGame.Run("click LaneMidClickArea");
            Assert.NotNull(TestGame.Line("LaneMidSelected"));
            Assert.Null(TestGame.Line("LaneBottomSelected"));
            Assert.Equal(LaneId.Mid, GameContext.LaneSelection.SelectedLane);
        }

        [Fact]
        public void UnitCardAndInfoPanelBuySlotsInTheSelectedLane()
        {
            LoadWithBarracks();
            // The hoplite costs 30, so 80 gold becomes 50; the purchase sound appears in the
            // output.
            string bought = TestGame.Run("click LaneBottomButton", "click Unit_hoplite", "show");
            Assert.Contains("text GoldText: 50", bought);
            Assert.Contains("text Unit_hopliteCount: x1", bought);
            Assert.Contains("unit_purchase", bought);

            // The info panel's buy button buys a second slot for 30 more, in the same bottom lane,
            // while mid gets none. Once mid is selected, no hoplite count line is shown.
            string info = TestGame.Run("click Unit_hopliteInfo", "click UnitInfoBuyButton", "show");
            Assert.Contains("text GoldText: 20", info);
            Assert.Contains("Постоянных слотов: x2", info);
            Assert.Contains("text UnitInfoStats: Здоровье", info);
            Assert.Equal(2, Count(LaneId.Bottom, Hoplite));
            Assert.Equal(0, Count(LaneId.Mid, Hoplite));
            TestGame.Run("click LaneMidButton");
            Assert.Null(TestGame.Line("Unit_hopliteCount"));
        }

        [Fact]
        public void WaveSpawnsTheLaneRosterInRoleOrder()
        {
            LoadWithBarracks();
            // 11 s for the barracks plus 27 s passes the 35 s mark, so the first wave has spawned.
            // The hoplite leads even though it was bought second, since spawning follows role
            // order.
            string shown = TestGame.Run("click LaneTopButton", "click Unit_archer", "click Unit_hoplite", "wait 27", "show");
            string[] units = TestGame.Lines(shown, " Player Unit ");
            Assert.Equal(2, units.Length);
            Assert.StartsWith("entity hoplite Player", units[0]);
            Assert.StartsWith("entity archer Player", units[1]);
            // The top lane lies at z > 0.
            Assert.All(units, l => Assert.True(TestGame.Position(l).z > 1f, l));
            Assert.Contains("wave_start", shown);
        }

        [Fact]
        public void NumberKeysBuyTheConfiguredUnitInTheSelectedLane()
        {
            LoadWithBarracks();
            // F1 selects top, and key 1 buys a hoplite each time: 80 - 2 × 30 = 20.
            TestGame.Run("key F1", "key 1", "key 1");
            Assert.Equal(2, Count(LaneId.Top, Hoplite));
            Assert.Equal(20, TestGame.Gold);
        }

        [Fact]
        public void PurchaseRefusedForTierGoldCapAndSpawnLockChargesNothing()
        {
            TestGame.Load("Map-Game");
            // Before any barracks, key 1 is refused: gold stays at 180 and an error sound plays.
            string tier = TestGame.Run("key 1", "show");
            Assert.Contains("text GoldText: 180", tier);
            Assert.Contains("ui_error", tier);

            // With a barracks, key 2 buys archers at 40 each: 80 - 2 × 40 = 0, so the third press
            // fails.
            TestGame.Run("click PlayerBuildingSlot1", "click Build_barracks", "wait 11", "key 2", "key 2", "key 2");
            Assert.Equal(0, TestGame.Gold);
            Assert.Equal(2, Count(LaneId.Mid, Archer));

            // The cap is 6 slots of a unit per lane; the card stays clickable while gold lasts.
            GameContext.Economy.AddGold(300);
            // Seven clicks buy six hoplites at 30: 300 - 180 = 120. The seventh click is refused
            // at the cap with an error sound.
            string capped = TestGame.Run(Enumerable.Repeat("click Unit_hoplite", 7).Append("show").ToArray());
            Assert.Equal(6, Count(LaneId.Mid, Hoplite));
            Assert.Equal(120, TestGame.Gold);
            Assert.Contains("ui_error", capped);

            // The last 2 s before a wave lock the roster.
            TestGame.Run("wait " + (GameContext.Waves.TimeToNextWave - 1.5f).ToString(CultureInfo.InvariantCulture));
            // Waiting until 1.5 s before the wave puts the clock inside that lock window, so the
            // archer click is refused without charge.
            Assert.True(GameContext.Waves.IsSpawnLocked);
            int gold = TestGame.Gold;
            string locked = TestGame.Run("click Unit_archer", "show");
            Assert.Equal(gold, TestGame.Gold);
            Assert.Equal(2, Count(LaneId.Mid, Archer));
            Assert.Contains("ui_error", locked);
        }

        [Fact]
        public void ContributionsStayBalancedByLevelAndTrimLostSlots()
        {
            TestGame.Load("Map-Game");
            FollowerService followers = GameContext.Followers;
            BuildingDefinition mine = Resources.Load<BuildingDefinition>("Buildings/Mine");
            BuildingDefinition barracks = Resources.Load<BuildingDefinition>("Buildings/Barracks");
            BuildingDefinition house = Resources.Load<BuildingDefinition>("Buildings/FollowersHouse");
            // At level 1 the mine gives 2 miner slots, the barracks 1 trainer slot, and the house
            // raises capacity from 8 to 12. Two miners and one trainer leave 4 - 3 = 1 follower
            // free, and income becomes 10 + 2 × 4 = 18.
            followers.AddBuildingContribution(mine, 1);
            followers.AddBuildingContribution(barracks, 1);
            followers.AddBuildingContribution(house, 1);
            Assert.True(followers.TryAdjustMining(1) && followers.TryAdjustMining(1) && followers.TryAdjustTraining(1));
            Assert.False(followers.TryAdjustMining(1));
            Assert.False(followers.TryAdjustTraining(1));
            Assert.Equal((1, 10 + 2 * 4, 12), (followers.Available, GameContext.Economy.CurrentIncomePerTick, followers.Capacity));
            Assert.Equal(0.95f, followers.WaveIntervalMultiplier, 3);

            // Mine level 3 gives 4 miner slots; house level 2 gives capacity 14 and a growth bonus
            // of 1 a tick.
            followers.ChangeBuildingContribution(mine, 1, 3);
            followers.ChangeBuildingContribution(house, 1, 2);
            Assert.Equal((4, 14, 1), (followers.MinerSlots, followers.Capacity, followers.GrowthBonusPerTick));

            // Removing every contribution trims slots and assignments to 0. Assigned followers
            // return to 4 free, capacity drops back to 8, and income to the base 10.
            followers.RemoveBuildingContribution(mine, 3);
            followers.RemoveBuildingContribution(barracks, 1);
            followers.RemoveBuildingContribution(house, 2);
            Assert.Equal((0, 0, 0, 0, 0), (followers.MinerSlots, followers.Mining, followers.TrainerSlots, followers.Training, followers.GrowthBonusPerTick));
            Assert.Equal((4, 8, 10), (followers.Available, followers.Capacity, GameContext.Economy.CurrentIncomePerTick));
            Assert.Equal(1f, followers.WaveIntervalMultiplier);
        }

        [Fact]
        public void SellAndClearRefundAsWaveDirectorRoundsThem()
        {
            LoadWithBarracks();
            // The refund is set on a separate config, and the WaveDirector is re-initialized with
            // it, so only this director uses 0.25.
            GameBalanceConfig quarter = Object.Instantiate(GameContext.Balance, (Transform)null);
            Scenes.Set(quarter, "permanentSlotSellRefund", 0.25f);
            WaveDirector waves = GameContext.Waves;
            waves.Initialize(quarter);
            GameContext.Economy.AddGold(100);
            // 80 + 100 gold pays for four hoplite slots at 30 each in the top lane, 120 in all.
            for (int i = 0; i < 4; i++)
                Assert.True(waves.TryPurchaseUnitSlot(Hoplite, LaneId.Top));

            int gold = TestGame.Gold;
            Assert.True(waves.TryRemoveUnit(LaneId.Top, 0));
            Assert.Equal(gold + 8, TestGame.Gold); // 30 x 0.25 = 7.5 rounds to 8
            // Clearing with true refunds the remaining three slots at 90 × 0.25. Rounding 7.5 up
            // and 22.5 down both fit rounding half to even.
            waves.ClearQueue(LaneId.Top, true);
            Assert.Equal(gold + 8 + 22, TestGame.Gold); // 90 x 0.25 = 22.5 rounds to 22
            Assert.Equal(0, waves.GetTotalSlots(LaneId.Top));
        }
    }
}
