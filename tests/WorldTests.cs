/*
 * Plays whole matches and staged scenes to check the enemy director, outpost capture, the strategy
 * camera, battle ambience and the HUD canvas. Matches started through StartMatch go through the
 * menu so the difficulty choice travels as in play, while the other tests load the game scene
 * directly and place hoplites by hand. Units placed by Stand have their actor and agent disabled
 * so they stay where they are put. Private members of the enemy director are reached by reflection
 * to read its reserve, test its spending check and set its roster.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Host;
using TorvoRa.NewGame;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    /// <summary>Enemy AI, outposts, camera, battle ambience and the HUD's look.</summary>
    public class WorldTests
    {
        [Fact]
        public void EnemyBuildsMineAndBarracksAndSendsItsBoughtSlotsEachWaveSpendingFasterOnHard()
        {
            // Each call starts a new match from the menu with the given difficulty and returns the
            // enemy unit lines printed after 75 s.
            string[] easy = EnemyUnitsAfterTwoWaves("Easy", out string show);
            Assert.Contains("entity mine@EnemyBuildingSlot1 Enemy Building", show);
            Assert.Contains("entity barracks@EnemyBuildingSlot2 Enemy Building", show);
            // Sent from its own half of the map, x > 0.
            Assert.All(easy, l => Assert.True(TestGame.Position(l).x > 0f, l));
            int hard = EnemyUnitsAfterTwoWaves("Hard", out _).Length;
            // Both difficulties must field some units, and Hard strictly more than Easy.
            Assert.True(easy.Length > 0 && hard > easy.Length, $"easy {easy.Length}, hard {hard}");
        }

        [Fact]
        public void PlayerUnitsWalkingOntoTheOutpostCaptureItAndRaiseIncomeAndFollowers()
        {
            StartMatch("Easy");
            // Builds barracks in the first slot, waits 12 s for it, picks the mid lane and hires
            // two hoplites 5 s apart; income and capacity are read before any capture.
            TestGame.Run("click PlayerBuildingSlot1", "click Build_barracks", "wait 12", "click LaneMidButton", "click Unit_hoplite", "wait 5", "click Unit_hoplite");
            string income = TestGame.Line("IncomeText"), capacity = Capacity();
            OutpostController outpost = TestGame.Find<OutpostController>("OutpostMid");
            // Polls one second at a time, for at most 60 s, until the player owns the outpost.
            for (int i = 0; i < 60 && outpost.Owner != Team.Player; i++) TestGame.Run("wait 1");

            string show = TestGame.Show();
            Assert.Equal(Team.Player, outpost.Owner);
            Assert.Contains("sfx_capture_player", show);
            Assert.Contains("image OutpostMidTowerSlot/Opportunity", show);
            Assert.Equal("text IncomeText: +120/МИН", income);
            Assert.Equal("text IncomeText: +180/МИН", TestGame.Line("IncomeText"));
            // The capture raised income from 120 to 180 a minute and follower capacity by exactly
            // one.
            Assert.Equal(int.Parse(capacity) + 1, int.Parse(Capacity()));
        }

        [Fact]
        public void CaptureGrowsWithSquadSizeDecaysWhenContestedOrEmptyAndRestartsForANewLeader()
        {
            TestGame.Load("Map-Game");
            OutpostController outpost = TestGame.Find<OutpostController>("OutpostMid");
            List<UnitActor> units = Stand(Team.Player, 1);
            // One standing player unit gains 0.1 per scan.
            float one = Scan(outpost);
            units.AddRange(Stand(Team.Player, 3));
            float four = Scan(outpost) - one;
            Assert.Equal(0.1f, one, 4);
            // Four units together gain 0.16 per scan, 1.6 times one unit, so the gain grows more
            // slowly than the head count.
            Assert.Equal(1.6f * one, four, 4);

            units.AddRange(Stand(Team.Enemy, 1));
            float before = outpost.CaptureProgress;
            // With one enemy in the zone as well, progress falls by 0.05 x 0.1 = 0.005 per scan.
            Assert.Equal(before - 0.05f * one, Scan(outpost), 4);
            Remove(units);
            before = outpost.CaptureProgress;
            // With nobody in the zone it falls faster, by 0.2 x 0.1 = 0.02 per scan.
            Assert.Equal(before - 0.2f * one, Scan(outpost), 4);

            Stand(Team.Enemy, 1);
            // A lone enemy now leads, and its progress starts over at 0.1 instead of continuing
            // from the player's value.
            Assert.Equal(one, Scan(outpost), 4);
            Assert.Equal(Team.Enemy, outpost.CapturingTeam);
            Assert.Equal(Team.Neutral, outpost.Owner);
        }

        [Fact]
        public void EnemyReserveIsLoweredEarlyAndACommitKeepsTheReserveBack()
        {
            TestGame.Load("Map-Game");
            EnemyWaveDirector ai = TestGame.First<EnemyWaveDirector>();
            // The director is disabled so its own frame updates spend nothing while its reserve is
            // read.
            ai.enabled = false;
            Assert.Equal(15, Reserve(ai));
            Roster(ai, 3);
            // The reserve starts at 15, three bought slots raise it to 20, and after a mine is
            // built and 9 s pass it is 70.
            Assert.Equal(20, Reserve(ai));
            Assert.True(GameContext.Build.TryBuildEnemy(TestGame.Find<ConstructionSlot>("EnemyBuildingSlot1"), GameContext.Content.Mine.Definition, 1, ai, out _));
            TestGame.Run("wait 9");
            Assert.Equal(70, Reserve(ai));

            EnemyDifficultyPreference.Current = EnemyDifficulty.Hard;
            // After Initialize with Hard chosen, the same three slots give a reserve of 30 instead
            // of 20.
            ai.Initialize();
            Roster(ai, 3);
            Assert.Equal(30, Reserve(ai));

            // 100 gold: cost 60 with reserve 45 needs 105; a negative cost never commits.
            typeof(EnemyWaveDirector).GetProperty("Gold").SetValue(ai, 100);
            Assert.False(Commit(ai, 60, 45));
            // 55 + 45 = 100 equals the gold and commits, so spending may go down to exactly the
            // reserve.
            Assert.True(Commit(ai, 55, 45));
            Assert.False(Commit(ai, -1, 0));
        }

        [Fact]
        public void CameraKeysMoveAndTurnTheViewTouchPansTheWheelZoomsAndThePivotStaysOnTheMap()
        {
            TestGame.Load("Map-Game");
            StrategyCameraController camera = TestGame.First<StrategyCameraController>();
            Vector3 start = camera.PivotPosition;
            TestGame.Run("hold W 1");
            // Holding W for 1 s moves the pivot 14 units along +z and leaves x unchanged.
            Assert.Equal(start.z + 14f, camera.PivotPosition.z, 2);
            Assert.Equal(start.x, camera.PivotPosition.x, 2);
            // The map follows the finger: 200 px at 0.025 a pixel, times 24 / 20 for the zoom.
            TestGame.Run("touch 200 0");
            Assert.Equal(start.x - 6f, camera.PivotPosition.x, 2);

            float yaw = camera.transform.eulerAngles.y;
            TestGame.Run("hold Q 1", "wait 1");
            // Repeat wraps the expected angle into 0 to 360, the range eulerAngles reports.
            Assert.Equal(Mathf.Repeat(yaw - 75f, 360f), camera.transform.eulerAngles.y, 0);
            // With the inspector's left-mouse rotate on, a left drag turns 0.28 degrees a pixel.
            Scenes.Set(camera, "allowLeftMouseRotate", true);
            yaw = camera.transform.eulerAngles.y;
            TestGame.Run("drag left 100 0", "wait 1");
            Assert.Equal(Mathf.Repeat(yaw + 28f, 360f), camera.transform.eulerAngles.y, 0);
            float distance = camera.Distance;
            TestGame.Run("scroll 2");
            // Two wheel notches bring the camera 5 units closer.
            Assert.Equal(distance - 5f, camera.Distance, 2);

            // Ten-second A and S holds push the pivot toward the map corner and scroll -20 zooms
            // far out, so the pivot must be clamped inside MapBounds against a minimum edge and
            // the distance held at 36.
            TestGame.Run("hold A 10", "hold S 10", "scroll -20");
            Bounds map = TestGame.Find<StrategyCameraBounds>("MapBounds").WorldBounds;
            Vector3 pivot = camera.PivotPosition;
            Assert.True(pivot.x >= map.min.x && pivot.x <= map.max.x && pivot.z >= map.min.z && pivot.z <= map.max.z, pivot.ToString());
            Assert.True(Mathf.Approximately(pivot.x, map.min.x) || Mathf.Approximately(pivot.z, map.min.z), pivot.ToString());
            Assert.Equal(36f, camera.Distance);
        }

        [Fact]
        public void BattleAmbienceStartsWithFightersGrowsWithThemAndStopsWhenTheyAreGone()
        {
            TestGame.Load("Map-Game");
            AudioSource ambience = TestGame.Find<AudioSource>("BattleAmbienceSource");
            // One facing pair must start the melee loop within a second.
            List<UnitActor> units = Fight(1);
            Assert.Contains("battle_melee_loop", TestGame.Run("wait 1", "show"));
            Assert.True(ambience.isPlaying);
            float few = ambience.volume;

            units.AddRange(Fight(8));
            TestGame.Run("wait 1");
            // Nine pairs must play louder than one.
            Assert.True(ambience.volume > few, $"{few} -> {ambience.volume}");

            Remove(units);
            TestGame.Run("wait 1");
            // With all fighters destroyed the ambience must stop within a second.
            Assert.False(ambience.isPlaying);
        }

        [Fact]
        public void HudCanvasScalesTo1920x1080AndThemedImagesTakeTheirSprites()
        {
            TestGame.Load("Map-Game");
            CanvasScaler scaler = TestGame.Find<CanvasScaler>("HUD");
            Assert.Equal(CanvasScaler.ScaleMode.ScaleWithScreenSize, scaler.uiScaleMode);
            Assert.Equal(new Vector2(1920f, 1080f), scaler.referenceResolution);
            // A match of 0.5 weighs screen width and height equally when scaling.
            Assert.Equal(0.5f, scaler.matchWidthOrHeight);
            string show = TestGame.Show();
            Assert.Contains("image TopBar ui_topBar", show);
            Assert.Contains("image Unit_hoplite ui_unitCard", show);
            Assert.Contains("image Unit_hopliteIcon unit_hoplite", show);
        }

        private static void StartMatch(string difficulty)
        {
            TestGame.Load("MainMenu");
            // The difficulty is picked by its menu button, Easy giving EasyButton, before Start is
            // clicked.
            TestGame.Run("click " + difficulty + "Button", "click StartButton");
        }

        private static string[] EnemyUnitsAfterTwoWaves(string difficulty, out string show)
        {
            StartMatch(difficulty);
            show = TestGame.Run("wait 75", "show");
            // Spaces on both sides of " Enemy Unit " keep the match to enemy unit entity lines.
            return TestGame.Lines(show, " Enemy Unit ");
        }

        private static string Capacity() => TestGame.Line("FollowersText").Split('/')[1];

        /// <summary>Units of a team standing still beside the outpost (their AI and agent switched off).</summary>
        private static List<UnitActor> Stand(Team team, int count)
        {
            // All stand from (1, 0, 1) on, each further along z than the last.
            List<UnitActor> units = Spawn(team, count, new Vector3(1f, 0f, 1f));
            foreach (UnitActor unit in units)
            {
                // With the actor and its agent off, the units neither move nor act, so every scan
                // sees the same crowd.
                unit.enabled = false;
                unit.GetComponent<NavMeshAgent>().enabled = false;
            }

            return units;
        }

        /// <summary>Pairs of hoplites, one of each team, face to face away from the cores and the outpost.</summary>
        private static List<UnitActor> Fight(int pairs)
        {
            // Players stand at x 15 and enemies at 16.5, 1.5 apart, so each pair is already face
            // to face.
            return Spawn(Team.Player, pairs, new Vector3(15f, 0f, 0f)).Concat(Spawn(Team.Enemy, pairs, new Vector3(16.5f, 0f, 0f))).ToList();
        }

        private static List<UnitActor> Spawn(Team team, int count, Vector3 at)
        {
            List<UnitActor> units = new List<UnitActor>();
            for (int i = 0; i < count; i++)
            {
                UnitActor unit = TestGame.Spawn("Hoplite", team);
                // Each unit is set 0.6 further along z than the one before, so they do not
                // overlap.
                unit.transform.position = at + new Vector3(0f, 0f, 0.6f * i);
                units.Add(unit);
            }

            return units;
        }

        private static void Remove(List<UnitActor> units)
        {
            // The list is cleared after the objects are destroyed, so it holds no destroyed units
            // when it is reused.
            foreach (UnitActor unit in units) UnityEngine.Object.Destroy(unit.gameObject);
            units.Clear();
        }

        /// <summary>Steps frames until the outpost's next capture scan reports; returns the progress.</summary>
        private static float Scan(OutpostController outpost)
        {
            bool scanned = false;
            Action<OutpostController, float> onProgress = (o, p) => scanned = true;
            outpost.ProgressChanged += onProgress;
            // At most 50 steps of 0.02 s, one second in all, are given for a scan to report.
            for (int i = 0; i < 50 && !scanned; i++) TestGame.Run("wait 0.02");
            // The handler is removed before the assert so it does not stay on the outpost after
            // the call.
            outpost.ProgressChanged -= onProgress;
            Assert.True(scanned);
            return outpost.CaptureProgress;
        }

        private static int Reserve(EnemyWaveDirector ai) => (int)Call(ai, "GetAdaptiveReserve");

        private static bool Commit(EnemyWaveDirector ai, int cost, int reserve) => (bool)Call(ai, "CanCommit", cost, reserve);

        private static object Call(object target, string method, params object[] args)
        {
            // Only non-public instance methods are searched, and Invoke returns the boxed result
            // that Reserve and Commit cast.
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        /// <summary>Gives the AI that many bought hoplite slots in the top lane.</summary>
        private static void Roster(EnemyWaveDirector ai, int slots)
        {
            var rosters = (Dictionary<LaneId, Dictionary<UnitDefinition, int>>)typeof(EnemyWaveDirector)
                .GetField("_rosters", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ai);
            // The top lane's roster must already exist; the slot count is set for the first unit
            // in the content.
            rosters[LaneId.Top][GameContext.Content.Units[0].Definition] = slots;
        }
    }
}
