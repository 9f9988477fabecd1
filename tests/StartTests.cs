/*
 * Drives the menu and game scenes through host commands and checks what the show output, the
 * engine host and the game context report. Each test starts from TestGame.Load, which resets
 * difficulty, time scale, audio pause and the quit flag, so no earlier test leaves Hard, frozen
 * time or paused audio behind. Damage goes through Hit, which attacks from the side opposite the
 * core. Timing checks rely on wait commands stepping the engine frame by frame.
 */
using System.IO;
using System.Reflection;
using Host;
using TorvoRa.NewGame;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The start: main menu, enemy difficulty, audio settings, match start and HUD, match end.</summary>
    public class StartTests
    {
        private static void Hit(CoreStructure core, float amount)
        {
            // The attacker is always the team opposite the core's own, so the hit counts as
            // hostile damage whichever core is passed.
            Team attacker = core.Entity.Team == Team.Player ? Team.Enemy : Team.Player;
            core.Entity.TakeDamage(new DamageInfo(amount, DamageType.Siege, attacker, null));
        }

        [Fact]
        public void MenuShowsDifficultyPlaysMusicStartsTheGameAndQuits()
        {
            TestGame.Load(Scenes.MenuScene);
            // The short wait runs menu frames before the state is printed, so the playing music
            // clip shows up in the output.
            string menu = TestGame.Run("wait 0.1", "show");
            Assert.Contains("text DifficultyText: СЛОЖНОСТЬ ВРАГА: ", menu);
            Assert.Matches("clips .*music_main_menu", menu);

            TestGame.Run("click StartButton");
            Assert.Equal(Scenes.GameScene, EngineHost.ActiveSceneName);

            TestGame.Load(Scenes.MenuScene);
            // The host's command loop ends when a command returns false.
            Assert.False(Commands.Run("click QuitButton", TextWriter.Null));
        }

        [Fact]
        public void DifficultyButtonsChangeTheTextAndTheChoiceReachesTheEnemy()
        {
            TestGame.Load(Scenes.MenuScene);
            // DifficultyButton comes last, after Easy, and the text goes back to the hard label,
            // so that button switches between the two.
            foreach ((string button, string shown) in new[] { ("HardButton", "ТЯЖЁЛАЯ"), ("EasyButton", "ЛЁГКАЯ"), ("DifficultyButton", "ТЯЖЁЛАЯ") })
            {
                TestGame.Run("click " + button);
                Assert.Equal("text DifficultyText: СЛОЖНОСТЬ ВРАГА: " + shown, TestGame.Line("DifficultyText"));
            }

            // After a first game frame the enemy wave director must hold the Hard choice made in
            // the menu.
            TestGame.Run("click StartButton", "wait 0.1");
            Assert.Equal(EnemyDifficulty.Hard, GameContext.EnemyWaves.Difficulty);
        }

        [Fact]
        public void AudioSlidersShowPercentsApplyAndAreKeptForTheNextStart()
        {
            TestGame.Load(Scenes.MenuScene);
            // Master is set to 0.25, music to 0.5 and sfx to 0.756; master goes straight to the
            // listener volume.
            TestGame.Run("wait 0.1", "click SettingsButton", "slider MasterSlider 0.25", "slider MusicSlider 0.5", "slider SfxSlider 0.756");
            Assert.Equal(0.25f, AudioListener.volume);
            // The menu music plays at its own gain of 0.82 times the music volume.
            Assert.Equal(0.41f, TestGame.Find<AudioSource>("MusicSource").volume, 3);

            // A next start sees only the saved file: the prefs cache and the listener start afresh.
            typeof(PlayerPrefs).GetField("_values", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Setting the listener back to 1 makes the next assert prove that the saved master
            // value was loaded again, not left over.
            AudioListener.volume = 1f;
            TestGame.Load(Scenes.MenuScene);
            Assert.Equal(0.25f, AudioListener.volume);
            string settings = TestGame.Run("click SettingsButton", "show");
            Assert.Contains("text MasterValue: 25%", settings);
            Assert.Contains("text MusicValue: 50%", settings);
            // The sfx value of 0.756 is shown rounded to 76%.
            Assert.Contains("text SfxValue: 76%", settings);
            // The defaults back, for the tests after.
            TestGame.Run("slider MasterSlider 1", "slider MusicSlider 0.8", "slider SfxSlider 0.9");
        }

        [Fact]
        public void HudShowsEconomyFollowersTimersAndCoresAndTheyChangeOverTime()
        {
            TestGame.Load(Scenes.GameScene);
            Assert.True(GameContext.IsReady && GameContext.Match.IsRunning);
            string start = TestGame.Show();
            // The trailing newline makes sure 180 is the whole number and not the start of a
            // longer one.
            Assert.Contains("text GoldText: 180\n", start);
            Assert.Contains("text IncomeText: +120/МИН", start);
            Assert.Contains("text FollowersText: 4/8", start);
            Assert.Contains("text GrowthText: +3/МИН", start);
            Assert.Contains("text MatchTimerText: КОНЕЦ 10:00", start);
            Assert.Contains("text WaveTimerText: СЛЕД. ВОЛНА 00:35", start);
            Assert.Contains("text BaseHealthText: 2000/2000", start);
            Assert.Contains("text AltarHealthText: 2000/2000", start);

            // An income tick of 10 is 5 s and a growth tick of 1 follower 20 s.
            Hit(GameContext.Match.PlayerBase, 100f);
            // Over 21 s income ticks at 5, 10, 15 and 20 s, so 180 + 4 x 10 = 220; growth ticks
            // once at 20 s, 4 to 5; both clocks drop by 21 s, 10:00 to 09:39 and 00:35 to 00:14.
            string later = TestGame.Run("wait 21", "show");
            Assert.Contains("text GoldText: 220\n", later);
            Assert.Contains("text FollowersText: 5/8", later);
            Assert.Contains("text MatchTimerText: КОНЕЦ 09:39", later);
            Assert.Contains("text WaveTimerText: СЛЕД. ВОЛНА 00:14", later);
            // 100 Siege on Fortified armour 5: 100 x 1.5 - 5.
            Assert.Contains("text BaseHealthText: 1855/2000", later);

            // Growth stops at capacity: 5 ticks by 102 s, but only 4 places were free.
            TestGame.Run("wait 81");
            Assert.Equal("text FollowersText: 8/8", TestGame.Line("FollowersText"));
        }

        [Fact]
        public void AltarDestroyedWinsAndTimeUpEndsTheMatchForGood()
        {
            TestGame.Load(Scenes.GameScene);
            Assert.Null(TestGame.Line("ResultText"));
            // 1e6 is far above the altar's 2000 health, so one hit destroys it.
            Hit(GameContext.Match.EnemyAltar, 1e6f);
            Assert.Equal("text ResultText: ПОБЕДА", TestGame.Line("ResultText"));
            Assert.False(GameContext.Match.IsRunning);

            TestGame.Load(Scenes.GameScene);
            // The match length is set to 2 s on the freshly loaded match, so time-up must fall
            // between the 1.9 s and 2.1 s checks.
            Scenes.Set(GameContext.Match, "matchDurationSeconds", 2f);
            TestGame.Run("wait 1.9");
            Assert.Null(TestGame.Line("ResultText"));
            TestGame.Run("wait 0.2");
            Assert.Equal("text ResultText: ВРЕМЯ ВЫШЛО", TestGame.Line("ResultText"));
            Assert.Equal("text MatchTimerText: КОНЕЦ 00:00", TestGame.Line("MatchTimerText"));

            // Only the first ending counts, and the stopped match holds the wave clock.
            float toWave = GameContext.Waves.TimeToNextWave;
            // The altar hit after time-up must not change the result, and the wave timer must not
            // move during the next second.
            Hit(GameContext.Match.EnemyAltar, 1e6f);
            TestGame.Run("wait 1");
            Assert.Equal("text ResultText: ВРЕМЯ ВЫШЛО", TestGame.Line("ResultText"));
            Assert.Equal(toWave, GameContext.Waves.TimeToNextWave);
        }

        [Fact]
        public void DefeatShowsTheLossOnlyAfterTheHandStrikeAndTheMenuStartsANewMatch()
        {
            TestGame.Load(Scenes.GameScene);
            MatchService match = GameContext.Match;
            GameObject result = EngineHost.FindInScene("ResultRoot");
            // Destroying the player's base stops the match at once, but the result waits for the
            // cutscene, whose RUK object must be active after one second.
            Hit(match.PlayerBase, 1e6f);
            TestGame.Run("wait 1");
            Assert.False(match.IsRunning);
            Assert.True(EngineHost.FindInScene("RUK").activeSelf);
            // The altar falling during the strike is no win.
            Hit(match.EnemyAltar, 1e6f);

            // sinceImpact stays -1 until the frame on which the impact clip starts, then counts
            // one per frame; the loop fails after 400 frames without a result.
            int sinceImpact = -1;
            for (int frame = 0; !result.activeSelf; frame++)
            {
                Assert.True(frame < 400, "no result after the strike");
                EngineHost.Step(Commands.FrameSeconds);
                if (sinceImpact >= 0) sinceImpact++;
                else if (EngineHost.TakeStartedClips().Contains("siege_impact")) sinceImpact = 0;
            }

            // The impact, then the 0.72 s shake and the 0.35 s pause, come before the result.
            Assert.True(sinceImpact >= 50, "result " + sinceImpact + " frames after the impact");
            Assert.Equal("text ResultText: ПОРАЖЕНИЕ", TestGame.Line("ResultText"));

            // The cutscene left time frozen and gameplay audio paused; the menu restores both.
            EngineHost.LoadScene(Scenes.MenuScene);
            // LoadScene is called directly instead of TestGame.Load, so nothing here resets time
            // or audio; a clock at 09:58 after 2 s and unpaused audio show the menu and the new
            // match did it.
            TestGame.Run("wait 0.1", "click StartButton", "wait 2");
            Assert.False(AudioListener.pause);
            Assert.Equal("text MatchTimerText: КОНЕЦ 09:58", TestGame.Line("MatchTimerText"));
        }

        [Fact]
        public void CoreAttackPointsSpreadFaceTheUnitAndAFreedPointIsReused()
        {
            TestGame.Load(Scenes.GameScene);
            CoreStructure altar = GameContext.Match.EnemyAltar;
            UnitActor[] units = new UnitActor[3];
            for (int i = 0; i < units.Length; i++)
            {
                units[i] = new GameObject("Attacker" + i).AddComponent<UnitActor>();
                units[i].transform.position = new Vector3(20f, 0f, 0f);
            }

            // Two units asking with the same arguments get different points.
            Vector3 first = altar.GetMeleeAttackPoint(units[0], null, 1f);
            Vector3 second = altar.GetMeleeAttackPoint(units[1], null, 1f);
            Assert.NotEqual(first, second);
            // The same unit asking again gets its first point back, not a new one.
            Assert.Equal(first, altar.GetMeleeAttackPoint(units[0], null, 1f));
            // The altar's box reaches x = 37 on the side the units come from; the point lies outside it.
            Assert.True(first.x < 37f, "point " + first);

            altar.ReleaseMeleeAttackPoint(units[0]);
            // The released point goes to the next unit that asks.
            Assert.Equal(first, altar.GetMeleeAttackPoint(units[2], null, 1f));
        }
    }
}
