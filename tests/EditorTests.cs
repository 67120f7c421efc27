/*
 * Drives the map editor and its upload through typed shell commands, then checks the printed
 * screens, the editor's JSON and the GameData statics. Each test reaches a new map through
 * OpenEditor, so Random is seeded and a user is registered before any edit. The numbered presses
 * pick a terrain, chip or building depending on the open tab. Tile names such as 8_3 pair two grid
 * coordinates, and each placed building is a child object named after its tile, which is how the
 * helpers find buildings and collect the active ones. A test play leaves the editor scene, so
 * anything meant for comparison is captured before it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>The map editor (job 8) and the upload (job 9), and the rules they rest on, through the start's objects.</summary>
    public class EditorTests : GameTest
    {
        /// <summary>The tile names of the editor's buildings, in order.</summary>
        string[] PlacedNames() => World.MapManager.BuildingParent.GetComponentsInChildren<MapChipData>()
            .Where(b => b.gameObject.activeSelf).Select(b => b.name).OrderBy(n => n).ToArray();

        /// <summary>
        /// Transform.Find also returns inactive children, so this can reach buildings that
        /// PlacedNames leaves out, including the one held in hand, which carries the name of the
        /// tile under the finger; an unknown tile gives null and the GetComponent call throws.
        /// </summary>
        MapChipData Building(string tile) => World.MapManager.BuildingParent.transform.Find(tile).GetComponent<MapChipData>();

        /// <summary>
        /// Parses CreateJsonData back through JsonUtility so tests compare the parallel arrays
        /// field by field; for buildings, entry i of b_i, o, b_mh and b_h belongs to the tile at
        /// b_t[i].
        /// </summary>
        MapJsonData Json() => JsonUtility.FromJson<MapJsonData>(World.MapManager.CreateJsonData());

        /// <summary>A tap on a free tile: the finger leaving the building in hand puts it down.</summary>
        const string PutDown = "tap 1_1";

        /// <summary>The player's building on 8_3 (limit 30, 20 soldiers) and enemy1's on 8_17 (limit 10, 3 soldiers).</summary>
        void PlaceTwoSides() =>
            Run("press TabBuildings", "press 1", "tap 8_3", "press 1", "tap 8_17", PutDown,
                "press TabPower", "tap 8_3", "wait 1", "press OwnerPlayer", "slide LimitSlider 30", "slide InitSlider 20", "press PowerOK", "wait 1",
                "tap 8_17", "wait 1", "press OwnerEnemy1", "slide LimitSlider 10", "slide InitSlider 3", "press PowerOK", "wait 1");

        // ------------------------------------------------------------------ the jobs

        [Fact]
        public void AnEditedMapSavedAsDraftIsOfferedAndRebuiltAfterARelaunch()
        {
            OpenEditor();
            // Chip 1 is laid on 3_3 and on 5_5 through 8_5, and chip 3 on 4_4; the eraser then
            // clears 3_3, 6_5 and 7_5, leaving 5_5 and 8_5 (printed 14000 on this terrain) and one
            // chip 3 (14100), while building 2 on 8_17 keeps no owner and its default limit of 10.
            Run("press 1",                                                                   // volcano
                "press TabChips", "press 1", "tap 3_3", "drag 5_5 6_5 7_5 8_5", "press 3", "tap 4_4",
                "press 0", "tap 3_3", "drag 6_5 7_5",                                          // the eraser, by tap and drag
                "press TabBuildings", "press 1", "tap 8_3", "press 2", "tap 8_17", PutDown,
                "press TabPower", "tap 8_3", "wait 1", "press OwnerPlayer", "slide LimitSlider 30", "slide InitSlider 20", "press PowerOK", "wait 1");
            var edited = Run("screen");
            Assert.Contains("  building 8_3 player 20 (max 30)\n  building 8_17 none 0 (max 10)\n  chips: 14000 x2, 14100 x1", edited);
            // Kept as text so the rebuilt draft can be compared with it character for character,
            // terrain included.
            string json = World.MapManager.CreateJsonData();

            // Leaving an unsaved map through file button 3 opens NoneSaveWindow instead of going
            // to the title.
            Assert.Contains("window NoneSaveWindow", Run("press TabFile", "press 3", "wait 1", "screen"));
            // LeaveNo stays in the editor, and button 0 then writes the draft, shown by the STAGES
            // save line and the message.
            var saved = Run("press LeaveNo", "press 0", "wait 1", "screen");
            Assert.Contains("[save] STAGES", saved);
            Assert.Contains("text Text \"Saved on device\"", saved);
            Assert.Contains("[music] title", Run("press MessageOK", "press 3", "wait 3"));   // saved: no question

            // The new launch reads the same save folder, so the STAGES file written above is what
            // the editor finds.
            Launch();
            var offered = Run("press MapEditorButton", "wait 3", "press NewMapButton", "wait 3", "screen");
            Assert.Contains("window CheckLocalDataWindow", offered);
            // No building is drawn while the load question is still open.
            Assert.DoesNotContain("building", offered);
            var loaded = Run("press LoadDraft", "wait 1", "screen");
            Assert.Contains("  building 8_3 player 20 (max 30)\n  building 8_17 none 0 (max 10)\n  chips: 14000 x2, 14100 x1", loaded);
            // The terrain comes back from the draft as well.
            Assert.Equal(GameManager.MapType.volc, World.MapManager.map_type);
            Assert.Equal(json, World.MapManager.CreateJsonData());
        }

        [Fact]
        public void TestPlayIsRefusedWithoutAnEnemyElsePlaysTheDraftAndReturnsToTheEditor()
        {
            OpenEditor();
            // Only the player's building gets an owner; 8_17 stays neutral.
            Run("press TabBuildings", "press 1", "tap 8_3", "press 1", "tap 8_17", PutDown,
                "press TabPower", "tap 8_3", "wait 1", "press OwnerPlayer", "slide LimitSlider 30", "slide InitSlider 20", "press PowerOK", "wait 1");
            // Test play through file button 1 is refused with PowerErrorWindow while no building
            // belongs to an enemy, and the mode stays map_editor.
            Assert.Contains("window PowerErrorWindow", Run("press TabFile", "press 1", "wait 1", "screen"));
            Assert.Equal(GameManager.GameMode.map_editor, GameData.game_mode);

            // The limit slider is left alone, so 8_17 keeps building 1's default limit of 5, as
            // the later screen shows.
            Run("press PowerErrorOK", "press TabPower", "tap 8_17", "wait 1", "press OwnerEnemy1", "slide InitSlider 3", "press PowerOK", "wait 1");
            var battle = Run("press TabFile", "press 1", "wait 6", "screen");
            Assert.Equal(GameManager.GameMode.battle, GameData.game_mode);
            Assert.Contains("building 8_3 player", battle);
            Assert.Contains("building 8_17 enemy1", battle);
            // Tapping the player's building, then the enemy's, and sending all soldiers wins
            // within the wait; ResultBack leads back to the editor.
            var back = Run("tap 8_3", "tap 8_17", "press Send100", "wait 20", "press ResultBack", "wait 4", "screen");
            Assert.Contains("[MapEditor]", back);
            // The editor shows the draft's values, 20 and 3, not what the battle left in the
            // buildings.
            Assert.Contains("  building 8_3 player 20 (max 30)\n  building 8_17 enemy1 3 (max 5)", back);
            Assert.True(GameData.is_test_play_clear);

            // changed since: the upload asks for a new test play, and a retired one offers no upload
            Run("press TabPower", "tap 8_17", "wait 1", "slide InitSlider 4", "press PowerOK", "wait 1");
            // After the soldier count changes, upload through file button 2 asks for a new test
            // play.
            Assert.Contains("window CheckTestPlayWindow", Run("press TabFile", "press 2", "wait 1", "screen"));
            // Retiring from that test play returns to the editor with the change to 4 soldiers
            // kept.
            var retired = Run("press TestPlayYes", "wait 6", "press RetireButton", "press RetireYes", "wait 4", "screen");
            Assert.Contains("  building 8_3 player 20 (max 30)\n  building 8_17 enemy1 4 (max 5)", retired);
            Assert.Equal(GameManager.GameMode.map_editor, GameData.game_mode);
            Assert.DoesNotContain("NameWindow", retired);
            Assert.Contains("window CheckTestPlayWindow", Run("press TabFile", "press 2", "wait 1", "screen"));
        }

        [Fact]
        public void AfterAClearedTestPlayANgNameIsRefusedAndAGoodOneSavesTheMapOnline()
        {
            OpenEditor();
            PlaceTwoSides();
            // A won test play started from the upload question comes back with NameWindow open.
            Run("press TabFile", "press 2", "wait 1", "press TestPlayYes", "wait 6",
                "tap 8_3", "tap 8_17", "press Send100", "wait 20", "press ResultBack", "wait 4");
            string json = World.MapManager.CreateJsonData();

            // Both screens land in the same output, so NameWindow may be matched from the first
            // one, before the name is sent.
            var refused = Run("screen", "type MapNameInput Baka Castle", "press NameOK", "wait 2", "screen");
            Assert.Contains("window NameWindow", refused);                   // opened by the cleared test play
            Assert.Contains("text Error \"Word that can not be used is included\"", refused);
            Assert.Contains("input MapNameInput=\"Baka Castle\"", refused);
            // share_id still at 0 shows nothing was uploaded for the refused name.
            Assert.Equal(0, GameData.share_id);

            var done = Run("type MapNameInput Twin Towers T8", "press NameOK", "wait 4", "screen");
            Assert.Contains("window ServerSaveCompleteWindow", done);
            Assert.DoesNotContain("NameWindow", done);
            // The new map's stage id comes back in share_id.
            long id = GameData.share_id;
            Assert.True(id > 0);
            Assert.DoesNotContain("temporary", File.ReadAllText(Path.Combine(SaveDir, "STAGES")));   // the draft is gone

            // read back online: the editor's list of own maps
            var own = Run("press UploadOK", "press TabFile", "press 3", "wait 3", "press MapEditorButton", "wait 4", "screen");
            Assert.Contains("button OnlineMapButton(Clone) \"Twin Towers T8 | 0\"", own);
            // Single holds because this test's save folder registered a fresh user, and the editor
            // lists only that user's maps.
            var row = World.EveryOneMapManager.map_datas.Values.Single();
            Assert.Equal((id, "Twin Towers T8", json), (row.stage_id, row.name, row.json));
        }

        // ------------------------------------------------------------------ the rules

        [Fact]
        public void ATerrainIsTakenAtOnceButAsksFirstWhileItsOwnChipsAreOnTheMap()
        {
            OpenEditor();
            // Counting down from 4 to 0, each digit on an empty map switches terrain at once; the
            // digit is both the MapType value and the index into SpriteData.maps for the map
            // sprite.
            for (int t = 4; t >= 0; t--)
            {
                Run("press " + t);
                Assert.Equal((GameManager.MapType)t, World.MapManager.map_type);
                Assert.Equal(World.SpriteData.maps[t], World.MapEditWindow.Map_Sprite.sprite);
            }
            Run("press 1", "press TabChips", "press 1", "drag 5_5 6_5", "press 3", "tap 4_4",   // volcano, with its own floor on 4_4
                "press TabBuildings", "press 1", "tap 8_3", PutDown, "press TabTerrain");

            // Snow (2) over volcano asks first because chip 3 on 4_4 is volcano's own floor.
            Assert.Contains("window ConfChangeMapWindow", Run("press 2", "wait 1", "screen"));
            Assert.Contains("chips: 14000 x2, 14100 x1", Run("press ChangeMapNo", "wait 1", "screen"));
            Assert.Equal(GameManager.MapType.volc, World.MapManager.map_type);

            // Accepted, the two chip-1 tiles are rebased from 14000 to 13000 and the floor on 4_4
            // is removed; the newline shows no other chip entry follows.
            var snow = Run("press 2", "press ChangeMapYes", "wait 1", "screen");
            Assert.Contains("chips: 13000 x2\n", snow);
            Assert.Equal(GameManager.MapType.snow, World.MapManager.map_type);
            // The building's number follows the terrain too: 23000 on snow.
            Assert.Equal(23000, Building("8_3").num);
            // With only the two rebased chips left, the change to sand (3) needs no question.
            Assert.DoesNotContain("ConfChangeMapWindow", Run("press 3", "wait 1", "screen"));
            Assert.Equal(GameManager.MapType.sand, World.MapManager.map_type);
        }

        [Fact]
        public void ABuildingMustFitTheGridAndNotOverlapAnotherAndFreesItsTilesWhenMovedOrDeleted()
        {
            OpenEditor();
            // 2 x 2 tiles from the tile touched: 16_10 reaches the right edge, 17_12 and 4_23 run off the grid
            Run("press TabBuildings", "press 1", "tap 8_3", "press 1", "tap 16_10", "press 1", "tap 17_12", "press 1", "tap 4_23", PutDown);
            Assert.Equal(new[] { "16_10", "8_3" }, PlacedNames());

            // dragged over 9_4, a tile of 8_3's: dark red in the hand, gone when put down
            Run("press 1", "drag 12_6 10_5 9_4");
            Assert.Equal(new Color(0.5f, 0f, 0f, 1f), Building("9_4").GetComponent<SpriteRenderer>().color);
            // Put down on an overlap, the held building is dropped instead of placed.
            Run(PutDown);
            Assert.Equal(new[] { "16_10", "8_3" }, PlacedNames());

            // 8_3 moved up to 8_7 leaves 9_4 free; 16_10 deleted leaves 16_11 free
            Run("drag 8_3 8_5 8_7", PutDown, "press 1", "tap 9_4", PutDown, "press 0", "tap 17_11", "press 1", "tap 16_11", PutDown);
            Assert.Equal(new[] { "16_11", "8_7", "9_4" }, PlacedNames());

            // the chip pressed again is put back; the eraser's tap on a free tile puts down the one in hand;
            // a deleted building's place takes a new one where the first stood
            var first = Building("8_7").transform.position;
            // Chip 1 pressed twice leaves nothing in hand, so the tap on 3_14 places nothing; the
            // building taken on 12_12 is put down by the eraser's tap on 5_20 and then erased by
            // its tap on 12_12; 8_7 is erased and placed anew.
            Run("press 1", "press 1", "tap 3_14", "press 1", "tap 12_12", "press 0", "tap 5_20", "tap 12_12", "tap 8_7", "press 1", "tap 8_7", PutDown);
            Assert.Equal(new[] { "16_11", "8_7", "9_4" }, PlacedNames());
            Assert.Equal(first, Building("8_7").transform.position);
        }

        [Fact]
        public void ThePowerWindowSetsOwnerLimitAndStartingSoldiersOnTheBuildingAndInTheJson()
        {
            OpenEditor();
            Run("press TabBuildings", "press 2", "tap 8_3", "press 2", "tap 8_17", PutDown, "press TabPower", "tap 8_3", "wait 1");
            var window = Run("screen");
            Assert.Contains("slider LimitSlider=10 (10..100)", window);   // an M building's bounds
            Assert.DoesNotContain("InitSlider", window);                  // no owner, no soldiers

            // Sliding to 70 past the limit of 60 leaves 60, as the soldier slider's range runs up
            // to the limit.
            Assert.Contains("slider InitSlider=60 (0..60)", Run("press OwnerEnemy3", "slide LimitSlider 60", "slide InitSlider 70", "screen"));
            Run("press PowerOK", "wait 1");
            var b = Building("8_3");
            // The soldiers are kept as hp and the limit as max_hp.
            Assert.Equal((OwnerDatas.Owner.enemy3, 60, 60), (b.owner, b.max_hp, b.hp));
            Assert.Equal(World.ColorData.character_color[(int)OwnerDatas.Owner.enemy3], b.GetComponent<SpriteRenderer>().color);

            // an owner taken back to none keeps the limit and no soldiers
            Run("tap 8_17", "wait 1", "press OwnerPlayer", "slide LimitSlider 40", "slide InitSlider 25", "press OwnerNone", "press PowerOK", "wait 1");
            var json = Json();
            Assert.Equal(new[] { "8_3", "8_17" }, json.b_t);
            Assert.Equal(new[] { OwnerDatas.Owner.enemy3, OwnerDatas.Owner.none }, json.o);
            Assert.Equal(new[] { 60, 40 }, json.b_mh);
            Assert.Equal(new[] { 60, 0 }, json.b_h);

            // reopened after the lower limit of 8_17, 8_3 still shows its own soldiers
            Assert.Contains("slider InitSlider=60 (0..60)", Run("tap 8_3", "wait 1", "screen"));
        }

        [Fact]
        public void TheJsonHoldsTheShownChipsAndBuildingsAndIsBuiltBackTheSame()
        {
            OpenEditor();
            // Chip 1 goes on 7_2, 8_2, 9_2, 8_3 and 8_4, and chip 3 on 2_20; building 1 on 8_3 is
            // the player's with untouched sliders, and building 5 on 8_17 is enemy2's with limit
            // 400 and 100 soldiers.
            Run("press 1", "press TabChips", "press 1", "drag 7_2 8_2 9_2", "drag 8_3 8_4", "press 3", "tap 2_20",
                "press TabBuildings", "press 1", "tap 8_3", "press 5", "tap 8_17", PutDown,
                "press TabPower", "tap 8_3", "wait 1", "press OwnerPlayer", "press PowerOK", "wait 1",
                "tap 8_17", "wait 1", "press OwnerEnemy2", "slide LimitSlider 400", "slide InitSlider 100", "press PowerOK", "wait 1");

            var json = Json();
            Assert.Equal(GameManager.MapType.volc, json.map_type);
            Assert.Equal(new[] { "7_2", "8_2", "9_2", "2_20" }, json.m_t);   // 8_3 and 8_4 lie under the building
            Assert.Equal(new[] { 0, 0, 0, 100 }, json.m_i);                  // without the terrain's base
            Assert.Equal(new[] { "8_3", "8_17" }, json.b_t);
            // b_i is the pressed digit minus one: buildings 1 and 5 give 0 and 4.
            Assert.Equal(new[] { 0, 4 }, json.b_i);
            Assert.Equal(new[] { OwnerDatas.Owner.player, OwnerDatas.Owner.enemy2 }, json.o);
            // Untouched sliders leave building 1 at its default limit of 5 and 0 soldiers.
            Assert.Equal(new[] { 5, 400 }, json.b_mh);
            Assert.Equal(new[] { 0, 100 }, json.b_h);

            // Both projections skip inactive children, so only shown chips and buildings count, in
            // hierarchy order.
            static IEnumerable<string> Chips(Transform parent) => parent.GetComponentsInChildren<MapChipData>()
                .Where(c => c.gameObject.activeSelf).Select(c => c.name + " " + c.num);
            static IEnumerable<string> Buildings(Transform parent) => parent.GetComponentsInChildren<MapChipData>()
                .Where(c => c.gameObject.activeSelf).Select(c => c.name + " " + c.num + " " + c.owner + " " + c.max_hp + " " + c.hp);
            // Captured now because the test play leaves the editor scene.
            var chips = Chips(World.MapManager.MapParent.transform).ToList();
            var buildings = Buildings(World.MapManager.BuildingParent.transform).ToList();

            Run("press TabFile", "press 1", "wait 3");   // the test play builds the draft with MapCreateManager
            var map = World.BattleMapDatas.transform;
            // Lists are compared element by element, so names, numbers and order must all match.
            Assert.Equal(chips, Chips(map.Find("MapParent")));
            Assert.Equal(buildings, Buildings(map.Find("BuildParent")));
            // Building type 4 is built as a castle.
            Assert.Equal(GameManager.TowerType.castle, map.Find("BuildParent/8_17").GetComponent<MapChipData>().tower_type);
        }
    }
}
