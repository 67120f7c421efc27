/*
 * Checks the title screen after launch: the title music, the start window and the locked
 * shared-map and editor buttons on a first launch, their unlocking after ten clears, and Japanese
 * texts when LANG is Japanese.
 */
using Xunit;

namespace Tests
{
    public class TitleTests : GameTest
    {
        [Fact]
        public void FirstLaunchShowsTitleWithLockedModesStartWindowAndMusic()
        {
            Launch();
            var shown = Run("screen");
            // The music is looked for in the whole output since launch, not in the screen dump.
            Assert.Contains("[music] title", Output.ToString());
            Assert.Contains("button StageSelectButton", shown);
            Assert.Matches("button EveryOneMapButton .*\\[locked\\]", shown);
            Assert.Matches("button MapEditorButton .*\\[locked\\]", shown);
            Assert.Contains("window GameStartWindow", shown);
        }

        [Fact]
        public void TenClearedStagesUnlockSharedMapsAndEditorWithoutStartWindow()
        {
            LaunchWithProgress(10);
            var shown = Run("screen");
            Assert.DoesNotMatch("button EveryOneMapButton .*\\[locked\\]", shown);
            Assert.DoesNotMatch("button MapEditorButton .*\\[locked\\]", shown);
            Assert.DoesNotContain("window GameStartWindow", shown);
        }

        [Fact]
        public void JapaneseLanguageSettingShowsJapaneseTexts()
        {
            System.Environment.SetEnvironmentVariable("LANG", "ja_JP.UTF-8");
            Launch();
            var shown = Run("screen");
            Assert.Equal("jp", TextData.language);
            // The expected string comes from the game's own text table under the jp key, so the
            // check does not depend on the wording.
            Assert.Contains(TextData.text_data[TextData.TextType.select_stage]["jp"], shown);
        }
    }
}
