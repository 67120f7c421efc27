/*
 * Opens the stage detail window from the list and checks its title, star row, building owners and
 * powers, chip counts and ad button. It then checks the coin cost of the boost buttons, that Play
 * locks when the cost exceeds the coins held, and that Play pays the cost and keeps only the
 * boosts left on.
 */
using Xunit;

namespace Tests
{
    public class StageDetailTests : GameTest
    {
        [Fact]
        public void DetailBuildsTheStageMapWithStarsAndSkillsAndGoesBack()
        {
            // Two clears with one coin open stage 3, and star index 2 marks stage 3's Easy star.
            LaunchWithProgress(2, 1, () => Stars(2, true, false, false));
            var shown = Run("press StageSelectButton", "wait 2", "press Stage3", "wait 1", "screen");
            Assert.Contains("text StageName \"Stage 3\"", shown);
            Assert.Contains("\n  stars: Easy on, Normal off, Hard off", shown);
            Assert.Contains("building 3_3 player 20 (max 30)", shown);
            Assert.Contains("building 13_18 enemy1 15 (max 40)", shown);
            Assert.Contains("chips: 11000 x17, 11001 x7", shown);
            Assert.Contains("button AdButton", shown);

            var boosted = Run("press Attack", "screen");
            Assert.Contains("button Attack \"Attack\"  on", boosted);
            Assert.Contains("text UseCoin \"×   1\"", boosted);
            // One coin covers one boost, so Play stays unlocked.
            Assert.DoesNotContain("PlayButton \"Play\" [locked]", boosted);

            var back = Run("press DetailBack", "wait 1", "screen");
            Assert.DoesNotContain("StageName", back);
            Assert.Contains("button Stage3 \"3\"", back);
        }

        [Fact]
        public void PlayIsLockedWhileBoostsCostMoreCoinsThanHeldAndPaysOnPlay()
        {
            LaunchWithProgress(1, 1);
            Run("press StageSelectButton", "wait 2", "press Stage1", "wait 1");
            // Two boosts cost 2, against the single coin held.
            var shortOf = Run("press Attack", "press Speed", "screen");
            Assert.Contains("text UseCoin \"×   2\"", shortOf);
            Assert.Contains("text CoinError \"You do not have enough coins\"", shortOf);
            Assert.Contains("button PlayButton \"Play\" [locked]", shortOf);

            // Pressing Speed a second time turns it off, which brings the cost back to 1.
            var enough = Run("press Speed", "screen");
            Assert.DoesNotContain("CoinError", enough);
            Assert.DoesNotContain("PlayButton \"Play\" [locked]", enough);

            Run("press PlayButton", "wait 1");
            // The single coin is spent on the attack boost when Play is pressed.
            Assert.Equal(0, GameData.coin);
            Assert.True(GameData.is_skill_attack);
            Assert.False(GameData.is_skill_spd);
        }
    }
}
