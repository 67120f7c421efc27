/*
 * Checks the stage list: which stages are open or locked for a given number of clears, the star
 * row of each stage, paging between the two pages, and refusal to open a locked stage. It also
 * checks that the editor unlock and review windows show once and are saved so that they do not
 * return.
 */
using Xunit;

namespace Tests
{
    public class StageSelectTests : GameTest
    {
        [Fact]
        public void ListShowsOpenAndLockedStagesWithStarsOnTwoPages()
        {
            LaunchWithProgress(3, 1, () => Stars(0, true, false, true));
            var page1 = Run("press StageSelectButton", "wait 2", "screen");
            Assert.Contains("button Stage1 \"1\"  stars: Easy on, Normal off, Hard on", page1);
            Assert.Contains("button Stage4 \"4\"  stars: Easy off, Normal off, Hard off", page1);
            Assert.Contains("button Stage5 [locked]", page1);
            Assert.DoesNotContain("PrevPage", page1);

            var page2 = Run("press NextPage", "wait 1", "screen");
            Assert.Contains("button Stage11 [locked]", page2);
            Assert.Contains("button PrevPage", page2);
            // The trailing space stops Stage10 to Stage19 from matching, so only stage 1 itself
            // must be absent.
            Assert.DoesNotContain("Stage1 ", page2);

            var back = Run("press PrevPage", "wait 1", "screen");
            Assert.Contains("button Stage1 \"1\"", back);
            Assert.Contains("button NextPage", back);
        }

        [Fact]
        public void LockedStageCannotBeOpened()
        {
            Launch();
            var shown = Run("press GameStartOK", "press StageSelectButton", "wait 2", "press Stage2", "wait 1");
            Assert.Contains("error: button 'Stage2' is locked", shown);
            Assert.False(World.StageDetail.activeSelf);
        }

        [Fact]
        public void TwentyClearsOpenTheListOnPageTwo()
        {
            // With twenty clears the newest open stage is on page two, and the list opens on that
            // page.
            LaunchWithProgress(20);
            var shown = Run("press StageSelectButton", "wait 2", "screen");
            Assert.Contains("button Stage20 \"20\"", shown);
            Assert.Contains("button PrevPage", shown);
            Assert.DoesNotContain("NextPage", shown);
        }

        [Theory]
        [InlineData(10, "OpenMapEditorWindow")]
        [InlineData(40, "ReviewWindow")]
        public void UnlockAndReviewWindowsShowOnceAndAreSaved(int clears, string window)
        {
            LaunchWithProgress(clears);
            var first = Run("press StageSelectButton", "wait 2", "screen");
            Assert.Contains("window " + window, first);
            // A save is expected as soon as the window appears, so the relaunch below must not
            // show it again.
            Assert.Contains("[save] SAVE", first);

            Launch();
            Assert.DoesNotContain("window " + window, Run("press StageSelectButton", "wait 2", "screen"));
        }
    }
}
