/*
 * Sets difficulty, experience, liked stage ids, three flags, stars and both volumes inside the
 * progress callback, then checks each value, the coin count and the stage list after the launch,
 * so any field that is not saved and read back fails here.
 */
using Xunit;

namespace Tests
{
    public class ProgressTests : GameTest
    {
        [Fact]
        public void ProgressSavedByTheGameIsReadBackOnTheNextLaunch()
        {
            LaunchWithProgress(3, 4, () =>
            {
                GameData.difficulty = GameManager.Difficulty.hard;
                GameData.exp = 55;
                GameData.good_stage_ids.AddRange(new long[] { 12, 34 });
                GameData.is_policy = true;
                GameData.is_map_editor_on = true;
                GameData.is_review = true;
                // Star index 0 belongs to the list's Stage1, which gives the expected row Easy on,
                // Normal on, Hard off.
                Stars(0, true, true, false);
                World.GameManager.BGM_Source.volume = 0.3f;
                World.GameManager.SE_Source.volume = 0.6f;
            });

            Assert.Equal(55, GameData.exp);
            Assert.Equal(new long[] { 12, 34 }, GameData.good_stage_ids);
            Assert.True(GameData.is_policy && GameData.is_map_editor_on && GameData.is_review);
            Assert.Equal(0.3f, World.GameManager.BGM_Source.volume);
            Assert.Equal(0.6f, World.GameManager.SE_Source.volume);
            var shown = Run("press StageSelectButton", "wait 2", "screen");
            Assert.Contains("coins: 4  difficulty: hard", shown);
            Assert.Contains("button Stage1 \"1\"  stars: Easy on, Normal on, Hard off", shown);
            Assert.Contains("button Stage4 \"4\"", shown);
            // With three clears the test expects stages up to 4 to be open and stage 5 to be
            // locked.
            Assert.Contains("button Stage5 [locked]", shown);
        }
    }
}
