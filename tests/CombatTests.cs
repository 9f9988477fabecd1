/*
 * Combat tests on the Map-Game scene. Each test loads the scene with TestGame.Load, places spawned
 * lane units or bare Dummy entities, advances simulated time with "wait" commands through
 * TestGame.Run, and then checks health, what TestGame.Show prints, and which objects remain in the
 * scene. Entity state is read two ways: directly from CombatEntity members, and from the "entity
 * <name> <team> <category> <current>/<max>" lines of the show output that EntityLine picks out.
 */
using System.Linq;
using TorvoRa.NewGame;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Units in battle: units spawned on the Map-Game lanes walk, fight, heal, shoot and die.</summary>
    public class CombatTests
    {
        /// <summary>A bare combat entity with a 1x2x1 box, like a placeholder unit body.</summary>
        private static CombatEntity Dummy(Team team, Vector3 position, float armor = 0f, ArmorType armorType = ArmorType.Unarmored)
        {
            // The box is 2 tall with its centre raised by 1, so it spans height 0 to 2 above the
            // given position rather than sinking halfway into the ground.
            GameObject go = new GameObject("Dummy" + team);
            go.transform.position = position;
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.size = new Vector3(1f, 2f, 1f);
            box.center = new Vector3(0f, 1f, 0f);
            CombatEntity entity = go.AddComponent<CombatEntity>();
            // Health always starts at 100 here, which is why later asserts treat a dummy still at
            // 100f as untouched.
            entity.Initialize(team, TargetCategory.Unit, 100f, armor, armorType);
            return entity;
        }

        /// <summary>
        /// Gives the first line TestGame.Lines returns for "entity &lt;name&gt; ", or null when
        /// there is none. The trailing space keeps a name from also matching a longer name that
        /// begins with it.
        /// </summary>
        private static string EntityLine(string show, string name) => TestGame.Lines(show, "entity " + name + " ").FirstOrDefault();

        [Fact]
        public void OpposingUnitsOnALaneMeetFightAndTheFallenOneIsRemoved()
        {
            TestGame.Load("Map-Game");
            UnitActor myrmidon = TestGame.Spawn("Myrmidon", Team.Player, LaneId.Mid);
            UnitActor hoplite = TestGame.Spawn("Hoplite", Team.Enemy, LaneId.Mid);
            // The name is kept before the fight so that lookups by name still work after the
            // hoplite has died and been removed.
            string hopliteName = hoplite.name;

            TestGame.Run("wait 14");
            string show = TestGame.Show();
            // 300/300 and 180/180 are the full health of the myrmidon and the hoplite, so their
            // absence means each has already taken damage. The x check expects the player unit
            // past -20 and the enemy short of 20 after 14 s.
            Assert.Contains("Player Unit", EntityLine(show, myrmidon.name));
            Assert.DoesNotContain("300/300", EntityLine(show, myrmidon.name));
            Assert.DoesNotContain("180/180", EntityLine(show, hopliteName));
            Assert.True(myrmidon.transform.position.x > -20f && hoplite.transform.position.x < 20f, "both walked the lane");

            // Seven or eight blows kill the hoplite; its body is removed after the death cleanup delay.
            TestGame.Run("wait 12");
            // 26 s after the spawn, the hoplite must be gone from both the show output and the
            // scene. The myrmidon must live on wounded, and the hoplite's death sound must have
            // been printed.
            show = TestGame.Show();
            Assert.Null(EntityLine(show, hopliteName));
            Assert.True(EngineHost.FindInScene(hopliteName) == null, "dead unit removed");
            Assert.True(myrmidon.Entity.IsAlive && myrmidon.Entity.CurrentHealth < 300f);
            Assert.Contains("sfx_hoplite_death", show);
        }

        [Fact]
        public void DamageFollowsTheArmourTableWithAFloorOfOneAndSparesTheOwnTeam()
        {
            TestGame.Load("Map-Game");
            CombatEntity fortified = Dummy(Team.Enemy, new Vector3(0f, 0f, -30f), 5f, ArmorType.Fortified);
            // CombatEntity's own example: 10 Pierce * 0.35 - 5 armour is below 1, so 1.
            Assert.Equal(1f, fortified.TakeDamage(new DamageInfo(10f, DamageType.Pierce, Team.Player, null)));
            // The Siege hit lands its full 10 through the armour, while a hit whose source is the
            // target's own team deals 0. Health therefore ends at 100 - 1 - 10 = 89.
            Assert.Equal(10f, fortified.TakeDamage(new DamageInfo(10f, DamageType.Siege, Team.Player, null)));
            Assert.Equal(0f, fortified.TakeDamage(new DamageInfo(10f, DamageType.Siege, Team.Enemy, null)));
            Assert.Equal(89f, fortified.CurrentHealth);
        }

        [Fact]
        public void APriestHealsTheMostWoundedAllyInsteadOfAttacking()
        {
            TestGame.Load("Map-Game");
            UnitActor priest = TestGame.Spawn("Priest", Team.Player, LaneId.Top);
            UnitActor badly = TestGame.Spawn("Hoplite", Team.Player, LaneId.Top);
            UnitActor lightly = TestGame.Spawn("Hoplite", Team.Player, LaneId.Top);
            // Both hoplites' actors are disabled before they are wounded. With 60 and 20 damage
            // taken, the first is the more wounded, and the asserts expect the priest to heal only
            // it, by 18, within one second.
            badly.enabled = false;
            lightly.enabled = false;
            badly.Entity.TakeDamage(new DamageInfo(60f, DamageType.Normal, Team.Enemy, null));
            lightly.Entity.TakeDamage(new DamageInfo(20f, DamageType.Normal, Team.Enemy, null));
            float badlyBefore = badly.Entity.CurrentHealth;
            float lightlyBefore = lightly.Entity.CurrentHealth;
            // An enemy dummy stands 3 units from the priest; it must stay at 100, which shows the
            // priest healed instead of attacking.
            CombatEntity enemy = Dummy(Team.Enemy, priest.transform.position + new Vector3(3f, 0f, 0f));

            // Run returns the printed output of its commands, so the heal sound is looked for in
            // what "wait 1" and "show" printed.
            string printed = TestGame.Run("wait 1", "show");
            Assert.Equal(badlyBefore + 18f, badly.Entity.CurrentHealth);
            Assert.Equal(lightlyBefore, lightly.Entity.CurrentHealth);
            Assert.Equal(100f, enemy.CurrentHealth);
            Assert.Contains("sfx_priest_heal", printed);
        }

        [Fact]
        public void ABallistaTowersSplashShotHitsEachEnemyInItsRadiusOnceAndSparesAllies()
        {
            TestGame.Load("Map-Game");
            // The 200 extra gold makes the ballista affordable; it is built in the mid tower slot
            // and finished within the 13 s wait.
            GameContext.Economy.AddGold(200);
            TestGame.Run("click PlayerTowerSlotMid", "click Build_hephaestus_ballista", "wait 13");
            // Measured from the centre, near is 1.5 away, ally 1 away and far 5 away. The splash
            // must therefore reach past 1.5 but not 5, and it must spare the ally inside it
            // because of its team.
            Vector3 centre = new Vector3(-30f, 0f, -3f);
            CombatEntity target = Dummy(Team.Enemy, centre);
            // A second collider on a child: still one entity, hit once.
            GameObject part = new GameObject("Part");
            // Parenting with worldPositionStays false keeps the child's local placement, so its
            // collider overlaps the target's own box.
            part.transform.SetParent(target.transform, false);
            part.AddComponent<BoxCollider>().center = new Vector3(0f, 1f, 0f);
            CombatEntity near = Dummy(Team.Enemy, centre + new Vector3(1.5f, 0f, 0f));
            CombatEntity ally = Dummy(Team.Player, centre + new Vector3(-1f, 0f, 0f));
            CombatEntity far = Dummy(Team.Enemy, centre + new Vector3(0f, 0f, -5f));

            // Polls in 0.05 s steps, at most 100 times or 5 s, and stops at the first damage to
            // the target, so the values are read right after one shot. Target and near should then
            // be at 100 - 57 = 43; a second hit through the child collider would push the target
            // lower.
            for (int i = 0; i < 100 && target.CurrentHealth == 100f; i++) TestGame.Run("wait 0.05");
            // 38 Siege on no armour is 57.
            Assert.Equal(new[] { 43f, 43f, 100f, 100f }, new[] { target, near, ally, far }.Select(e => e.CurrentHealth));
        }

        [Fact]
        public void AUnitWithNoEnemyLeftWalksToTheLanesEndAndStrikesTheEnemyCore()
        {
            // No enemy unit is spawned, so within 27 s the hoplite must walk the whole mid lane
            // and strike the altar, whose full health the check takes as 2000.
            TestGame.Load("Map-Game");
            TestGame.Spawn("Hoplite", Team.Player, LaneId.Mid);
            TestGame.Run("wait 27");
            Assert.True(TestGame.Find<CoreStructure>("EnemyAltar").Entity.CurrentHealth < 2000f);
        }
    }
}
