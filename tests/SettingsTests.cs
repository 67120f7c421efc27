/*
 * Checks the options window. Difficulty and volume changes apply at once, are saved when the
 * window closes and are restored on the next launch, where the difficulty marker moves onto the
 * chosen button. The privacy policy follows the LANG setting, and the credit and review windows
 * open and close.
 */
using Xunit;

namespace Tests
{
    public class SettingsTests : GameTest
    {
        [Fact]
        public void OptionsSetDifficultyAndVolumesSavedOnCloseForTheNextLaunch()
        {
            Launch();
            // Slider positions 40 and 70 on a 0..100 range become volumes 0.4 and 0.7, which are
            // compared to three decimal places.
            Run("press GameStartOK", "press OptionButton", "press Hard", "slide MusicSlider 40", "slide SoundSlider 70", "wait 0.5");
            Assert.Equal(GameManager.Difficulty.hard, GameData.difficulty);
            Assert.Equal(0.4f, World.GameManager.BGM_Source.volume, 3);
            Assert.Equal(0.7f, World.GameManager.SE_Source.volume, 3);
            Assert.Contains("[save] SAVE", Run("press OptionClose"));

            Launch();
            var shown = Run("press OptionButton", "screen");
            Assert.Contains("difficulty: hard", shown);
            Assert.Contains("slider MusicSlider=40 (0..100)", shown);
            Assert.Contains("text MusicValue \"40\"", shown);
            Assert.Contains("slider SoundSlider=70 (0..100)", shown);
            var bar = World.OptionWindow.transform.Find("Difficulty");
            // The marker must sit exactly on the Hard button, so a restored difficulty has to move
            // it as well.
            Assert.Equal(bar.Find("Hard").localPosition, bar.Find("Marker").localPosition);
        }

        [Theory]
        [InlineData("en_US.UTF-8", "English", "Japanese")]
        [InlineData("ja_JP.UTF-8", "Japanese", "English")]
        public void PrivacyPolicyIsShownInTheGameLanguage(string lang, string shownText, string hiddenText)
        {
            // LANG is set before Launch so that the launch picks it up.
            System.Environment.SetEnvironmentVariable("LANG", lang);
            Launch();
            var shown = Run("press OptionButton", "press PrivacyPolicyButton", "screen");
            Assert.Contains("window PrivacyPolicyWindow", shown);
            // The trailing space limits the match to a text element with exactly that name.
            Assert.Contains("text " + shownText + " ", shown);
            Assert.DoesNotContain("text " + hiddenText + " ", shown);
            Assert.DoesNotContain("PrivacyPolicyWindow", Run("press PrivacyPolicyClose", "screen"));
        }

        [Fact]
        public void CreditAndReviewWindowsOpenAndClose()
        {
            Launch();
            Assert.Contains("window CreditWindow", Run("press GameStartOK", "press CreditButton", "screen"));
            Assert.DoesNotContain("CreditWindow", Run("press CreditClose", "screen"));
            Assert.Contains("window ReviewWindow", Run("press ReviewButton", "screen"));
            Assert.DoesNotContain("ReviewWindow", Run("press NoReview", "screen"));
        }
    }
}
