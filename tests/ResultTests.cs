/*
 * Plays stage battles through to the result window and checks the rewards of a win on normal, that
 * they survive a relaunch, that retry rebuilds the map with its starting owners, that retire stops
 * and resumes time, and which stages show tutorial panels. Each test launches and then feeds
 * commands to Run, whose screen dump is searched for expected lines.
 */
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The result (job 6): rewards and their saving, back, retry, retire, tutorial panels.</summary>
    public class ResultTests : GameTest
    {
        /// <summary>Stage 1 won: the neutral tower taken with a quarter, the enemy's with the rest.</summary>
        string WinStageOne()
        {
            StartStage(1);
            // The tutorial panel is closed first. A quarter of the troops goes from 8_3 to the
            // neutral 8_11, then all of them to the enemy at 8_19, and 45 seconds let both attacks
            // land.
            return Run("press Tutorial1Close", "tap 8_3", "tap 8_11", "press Send25", "tap 8_3", "tap 8_19", "press Send100", "wait 45", "screen");
        }

        [Fact]
        public void WinOnNormalAddsExperienceFillsTheBarForACoinSavesTheStarAndOpensTheNextStage()
        {
            Launch();
            GameData.exp = 85;   // progress as if played: 15 short of a full bar
            World.GameManager.saveData();
            // Saving and relaunching makes the 85 come from the save file rather than from memory.
            Launch();
            // Normal is picked in the options before the stage starts, so the star goes to
            // StarNormal.
            Run("press GameStartOK", "press OptionButton", "press Normal", "press OptionClose");
            var result = WinStageOne();
            Assert.Contains("text Clear \"Clear\"", result);
            Assert.Contains("[sound] get_star", result);
            Assert.Contains("stars: StarEasy off, StarNormal on, StarHard off", result);
            Assert.Contains("[sound] coin", result);
            Assert.Contains("text GetCoinLabel \"Coin +1\"", result);
            // two towers taken (10 each) and 20 for normal: 125, a full bar of 100 turns into a coin
            Assert.Contains("coins: 2", result);
            // Only the remainder past the full bar stays as experience.
            Assert.Equal(25, GameData.exp);

            var list = Run("press ResultBack", "wait 3", "screen");
            Assert.Contains("[StageSelect]", list);
            Assert.Contains("button Stage1 \"1\"  stars: Easy off, Normal on, Hard off", list);
            Assert.Contains("button Stage2 \"2\"  stars:", list);

            Launch();
            // A fresh launch shows that the coin, the star and the opening of stage 2 were saved
            // by the win.
            var again = Run("screen", "press StageSelectButton", "wait 3", "screen");
            Assert.Contains("coins: 2", again);
            Assert.Contains("button Stage1 \"1\"  stars: Easy off, Normal on, Hard off", again);
            Assert.Contains("button Stage2 \"2\"  stars:", again);
            Assert.Equal(25, GameData.exp);
        }

        [Fact]
        public void RetryRestartsTheSameMapFromItsStart()
        {
            Launch();
            Run("press GameStartOK");
            var result = WinStageOne();
            // The enemy tower belongs to the player before retry, so the owners checked after
            // retry show that the map was rebuilt.
            Assert.Contains("building 8_19 player", result);
            var again = Run("press ResultRetry", "wait 8", "screen");
            Assert.Equal(GameManager.GameMode.battle, GameData.game_mode);
            Assert.DoesNotContain("ResultWindow", again);
            Assert.Contains("building 8_3 player", again);
            Assert.Contains("building 8_11 none", again);
            Assert.Contains("building 8_19 enemy1", again);
        }

        [Fact]
        public void RetirePausesTheBattleGoingOnResumesItAndLeavingReturnsToTheList()
        {
            Launch();
            Run("press GameStartOK");
            StartStage(1);
            // The enemy tower is held directly so that its hp can be watched while paused and
            // after resuming.
            var enemy = World.BattleMapDatas.transform.Find("BuildParent/8_19").GetComponent<TowerManager>();
            var paused = Run("press RetireButton", "screen");
            Assert.Contains("window RetireWindow", paused);
            Assert.Equal(0f, Time.timeScale);
            float hp = enemy.hp;
            Run("wait 5");
            // With timeScale 0 the battle is frozen, so five seconds of waiting leave hp
            // unchanged.
            Assert.Equal(hp, enemy.hp);

            Run("press RetireNo", "wait 5");
            Assert.Equal(1f, Time.timeScale);
            Assert.True(enemy.hp > hp);

            var list = Run("press RetireButton", "press RetireYes", "wait 3", "screen");
            Assert.Equal(1f, Time.timeScale);
            Assert.Contains("[StageSelect]", list);
            // Stage 2 stays locked, so retiring does not count as a clear.
            Assert.Contains("button Stage2 [locked]", list);
        }

        [Fact]
        public void TutorialPanelsShowOnTheirStagesOnly()
        {
            LaunchWithProgress(19);
            foreach (var stage in new[] { 1, 2, 3, 4, 5, 6, 13, 14, 15, 20 })
            {
                StartStage(stage);
                var shown = Run("screen");
                // Stages 6 and 15 are checked as stages where no text mentions Tutorial at all.
                bool expected = stage <= 5 || stage == 13 || stage == 14 || stage == 20;
                Assert.Equal(expected, shown.Contains("text Tutorial" + stage + "Text"));
                Assert.Equal(expected, shown.Contains("Tutorial"));
                Run("press RetireButton", "press RetireYes", "wait 3");
            }
        }
    }
}
