/*
 * Exercises sharing from the result window after a win, from the share button during a battle and
 * from the window shown after an editor map is uploaded. Each share is checked through the [share]
 * line in Run's output, which carries the text, the common links tail and the image path with its
 * byte size. The map share is also opened as a PNG and its pixels are read. Random.InitState(5)
 * seeds Unity's random generator before the scripted battles.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ShareTests : GameTest
    {
        /// <summary>
        /// Every share text ends with this tail. Each \\n is a literal backslash followed by n in
        /// the expected output, not a line break.
        /// </summary>
        const string Links = "url=[iOS]https://store.example/ios\\n[android]https://store.example/android\\n#jintori_yusha";

        /// <summary>
        /// Image path that shares are expected to write, inside the test's save directory.
        /// </summary>
        string Screenshot => Path.Combine(SaveDir, "screenshot.png");

        /// <summary>Stage 1 won from the title: the result window is shown.</summary>
        void WinStageOne()
        {
            Launch();
            Random.InitState(5);
            Run("press GameStartOK", "press StageSelectButton", "wait 3", "press Stage1", "wait 2", "press PlayButton", "wait 6",
                "tap 8_3", "tap 8_11", "press Send25", "tap 8_3", "tap 8_19", "press Send100", "wait 45");
            // battle_end confirms that the battle is over before any share is pressed.
            Assert.Equal(GameManager.GameMode.battle_end, GameData.game_mode);
        }

        /// <summary>
        /// A map made in the editor (player 8_3, enemy1 8_17), test played, won and uploaded; the
        /// upload-complete window is shown. Returns the map's id.
        /// </summary>
        long UploadMap()
        {
            OpenEditor();
            // The player's tower gets limit 30 and starts at 20, and the enemy's gets limit 10 and
            // starts at 3. The map is test played and won before its name is typed and it is
            // uploaded.
            Run("press TabBuildings", "press 1", "tap 8_3", "wait 1", "press 1", "tap 8_17", "wait 1",
                "press TabPower", "tap 8_3", "wait 1", "press OwnerPlayer", "slide LimitSlider 30", "slide InitSlider 20", "press PowerOK", "wait 1",
                "tap 8_17", "wait 1", "press OwnerEnemy1", "slide LimitSlider 10", "slide InitSlider 3", "press PowerOK", "wait 1",
                "press TabFile", "press 2", "wait 1", "press TestPlayYes", "wait 6",
                "tap 8_3", "tap 8_17", "press Send100", "wait 20", "press ResultBack", "wait 4",
                "type MapNameInput MyMap", "press NameOK", "wait 4");
            Assert.Contains("window ServerSaveCompleteWindow", Run("screen"));
            // share_id is read after the upload completes, so it holds this map's id.
            return GameData.share_id;
        }

        [Fact]
        public void ResultShareAfterAStageWinSharesTheStageTextLinksAndBattleScreenshot()
        {
            WinStageOne();
            var shared = Run("press ResultShare", "wait 2");
            Assert.Contains("[share] text=I played this stage with \"EncampmentHero\"!\\n " + Links
                            + " image=" + Screenshot + " (" + new FileInfo(Screenshot).Length + " bytes)", shared);
            // The file must begin with the start of the PNG signature.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(Screenshot)[..4]);
        }

        [Fact]
        public void SharingDuringABattleCapturesTheScreenAndSharesIt()
        {
            Launch();
            Run("press GameStartOK", "press StageSelectButton", "wait 3", "press Stage1", "wait 2", "press PlayButton", "wait 6");
            // Deleting the file first proves that the capture writes a new screenshot.
            File.Delete(Screenshot);
            var shared = Run("press BattleShare", "wait 2");
            Assert.Contains("[capture] " + Screenshot, shared);
            // A share during a battle has empty text before the links.
            Assert.Contains("[share] text= " + Links + " image=" + Screenshot + " (" + new FileInfo(Screenshot).Length + " bytes)", shared);
        }

        [Fact]
        public void AnUploadedMapIsSharedAsAPngOfTheMapWithOwnersTinted()
        {
            UploadMap();
            File.Delete(Screenshot);
            var shared = Run("press UploadShare", "wait 2");
            Assert.Contains("[share] text= " + Links + " image=" + Screenshot + " (", shared);

            // 640 x 960, 32 px tiles shifted 32 right and 96 up; rows from the top in the file
            var png = new Hjg.Pngcs.PngReader(File.OpenRead(Screenshot));
            Assert.Equal((640, 960), (png.ImgInfo.Cols, png.ImgInfo.Rows));
            // y is flipped with 959 - y so that it counts from the bottom, and four RGBA values
            // are sliced from x * 4.
            int[] Pixel(int x, int y) => png.ReadRowInt(959 - y).Scanline[(x * 4)..(x * 4 + 4)];
            // x = 8*32+32+10 = 298 and y = 17*32+96+10 = 650, ten pixels inside tile 8_17.
            Assert.Equal(new[] { 205, 0, 0, 255 }, Pixel(8 * 32 + 32 + 10, 17 * 32 + 96 + 10));   // enemy1's building, red
            Assert.Equal(new[] { 0, 0, 205, 255 }, Pixel(8 * 32 + 32 + 10, 3 * 32 + 96 + 10));    // the player's building, blue
            png.End();
        }

        [Fact]
        public void ResultShareOfASharedMapNamesThePlayedStageId()
        {
            long id = UploadMap();
            Launch();
            Random.InitState(5);
            // The uploaded id is typed into the search, the clone that appears is played, and the
            // editor's winning attack is repeated.
            Run("press EveryOneMapButton", "wait 4", "type IdInput " + id, "wait 3", "press OnlineMapButton(Clone)", "wait 3",
                "press PlayButton", "wait 6", "tap 8_3", "tap 8_17", "press Send100", "wait 20");
            var shared = Run("press ResultShare", "wait 2");
            // For a shared map the result text names the stage id, unlike the text for a normal
            // stage.
            Assert.Contains("[share] text=I played this share map with \"EncampmentHero\"!\\n stage_id[" + id + "]\\n " + Links, shared);
        }
    }
}
