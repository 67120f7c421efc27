/*
 * Drives the game through scripted commands and checks the log lines it prints (ad, save, music)
 * and the screen dumps. Launch starts the game, and Run plays commands and returns their text, so
 * each assertion sees only the run it names. Ad state and the static offline flag live across
 * calls, so each case keeps its commands in order and puts the flag back when it ends.
 */
using GoogleMobileAds.Api;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class AdTests : GameTest
    {
        [Fact]
        public void BannerShowsAndIsHiddenInTheEditor()
        {
            LaunchWithProgress(10);
            // The banner load is looked for in everything printed since launch, as it happens
            // during start-up.
            Assert.Contains("[ad] banner loaded", Output.ToString());
            var editor = Run("press MapEditorButton", "wait 3", "press AgreePolicy", "wait 3", "press NewMapButton", "wait 3");
            Assert.Contains("[ad] banner hidden", editor);
            // Leaving the editor must show the banner again and bring the title music back.
            var left = Run("press TabFile", "press 3", "wait 3");
            Assert.Contains("[ad] banner shown", left);
            Assert.Contains("[music] title", left);
        }

        [Fact]
        public void LeavingTheResultOfAWinMayShowTheInterstitial()
        {
            Launch();
            // A fixed seed makes the battle's random draws repeat, so the scripted taps always end
            // in a clear.
            Random.InitState(5);
            Run("press GameStartOK", "press StageSelectButton", "wait 3", "press Stage1", "wait 2", "press PlayButton", "wait 6",
                "tap 8_3", "tap 8_11", "press Send25", "tap 8_3", "tap 8_19", "press Send100", "wait 45");
            Assert.Contains("text Clear", Run("screen"));
            Random.InitState(14);   // the draw of ResultWindowManager.OnAdButton: 4 of 100, under the one in five
            var left = Run("press ResultBack", "wait 3");
            Assert.Contains("[ad] interstitial shown", left);
        }

        [Fact]
        public void RewardVideoGivesASavedCoinShowsTheCoinWindowAndLoadsAgain()
        {
            Launch();
            Run("press GameStartOK", "press StageSelectButton", "wait 3", "press Stage1", "wait 2");
            var first = Run("press AdButton", "screen");
            Assert.Contains("[ad] reward video shown", first);
            Assert.Contains("[save] SAVE", first);
            Assert.Contains("window GetCoinWindow", first);
            // The coin count shown after the first reward is 2, so one more saved reward makes it
            // 3.
            Assert.Contains("text CoinText \"2\"", first);

            // A second video can only show if another was loaded after the first.
            var again = Run("press GetCoinOK", "press AdButton");
            Assert.Contains("[ad] reward video shown", again);
            // Launching again reads the saved data, so this checks that the second reward was
            // saved too.
            Launch();
            Assert.Equal(3, GameData.coin);
        }

        [Fact]
        public void AFailedRewardLoadIsRetriedOnceANetworkIsReported()
        {
            // The flag is static and outlives this test, so the finally block clears it even when
            // an assertion fails.
            AdNetwork.offline = true;
            try
            {
                Launch();
                int failedLoads = 0;
                // Counted only from here on, so the load tried during launch does not count.
                RewardBasedVideoAd.Instance.OnAdFailedToLoad += (s, e) => failedLoads++;
                var offline = Run("press GameStartOK", "press StageSelectButton", "wait 3", "press Stage1", "wait 40", "screen");
                Assert.DoesNotContain("button AdButton", offline);
                Assert.Equal(0, failedLoads);   // no new try while no network is reported

                AdNetwork.offline = false;
                // Once the network is back, a retry within eleven seconds must load a video and
                // show the button.
                var online = Run("wait 11", "screen");
                Assert.Contains("button AdButton", online);
            }
            finally
            {
                AdNetwork.offline = false;
            }
        }
    }
}
