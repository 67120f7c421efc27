using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    // the map editor: MapManager on the screen root (MapEditWindow.startTestPlay closes
    // map_manager.gameObject and GameMainBackButton opens World.MapEditor, so they are one object)
    public partial class World
    {
        // Editor objects that other screens or the shell may need.
        public MapManager MapManager;
        public MapEditWindow MapEditWindow;

        /// <summary>
        /// An object that stands for a prefab: active itself but kept under an inactive holder, so
        /// it never wakes up; its clones (Instantiate without a parent) are active at once.
        /// </summary>
        GameObject editorPrefabs;
        GameObject EditorPrefab(string name)
        {
            if (editorPrefabs == null) editorPrefabs = Build.Obj("EditorPrefabs", null, false);
            // Build.Obj leaves the child itself active; only the inactive holder keeps it from
            // waking.
            return Build.Obj(name, editorPrefabs);
        }

        /// <summary>
        /// The whole screen is built under an inactive root, so none of the components added here
        /// get Awake or OnEnable while their fields are still unset.
        /// </summary>
        void BuildEditor()
        {
            // MapEditWindow sits on the root beside MapManager and before it: its OnEnable must run
            // first (it drops the edit buttons destroyed on the last close and sets terrain 0), so that
            // MapManager.OnEnable can rebuild a test-played draft with its own terrain afterwards
            // (the other order throws on the stale buttons when coming back from test play).
            MapEditor = Build.Obj("MapEditor", null, false);
            MapEditor.tag = "EditWindow";
            var ew = MapEditWindow = MapEditor.AddComponent<MapEditWindow>();
            var mm = MapManager = MapEditor.AddComponent<MapManager>();

            // ---- the field: background, grid of tiles, painted chips and buildings ----
            var mapSprite = Build.Obj("Map", MapEditor).AddComponent<SpriteRenderer>();
            mapSprite.sortingLayerName = "BackGround";
            // 0.6 world units are 60 UI pixels at the screen canvas's 1/100 scale, so the map sits
            // that far above the centre.
            mapSprite.transform.localPosition = new Vector3(0f, 0.6f, 0f);

            var mapDatas = Build.Obj("MapDatas", MapEditor);

            var tile = EditorPrefab("Tile");
            tile.layer = LayerMask.NameToLayer("Tiles");
            tile.AddComponent<BoxCollider2D>();

            var grid = Build.Obj("Grid", mapDatas);
            grid.AddComponent<LineRenderer>();
            var drawGrid = grid.AddComponent<DrawGrid>();
            drawGrid.tile_col = tile;
            drawGrid.MapDatas_Object = mapDatas;

            // MapManager gives each chip the layer named like its parent.
            var maps = Build.Obj("Maps", mapDatas);
            maps.layer = LayerMask.NameToLayer("Maps");
            var buildings = Build.Obj("Building", mapDatas);
            buildings.layer = LayerMask.NameToLayer("Building");

            var chip = EditorPrefab("MapChip");
            chip.AddComponent<SpriteRenderer>().sortingLayerName = "MapChip";
            chip.AddComponent<MapChipData>();
            // 0.32 x 0.32 units matches the 32 x 32 pixel chip sprites at 100 pixels to a unit.
            chip.AddComponent<BoxCollider2D>().size = new Vector2(0.32f, 0.32f);
            // The "Line" child starts hidden.
            Build.Obj("Line", chip, false).AddComponent<LineRenderer>().positionCount = 5;

            var circle = EditorPrefab("circle");
            circle.AddComponent<SpriteRenderer>().sortingLayerName = "Select";

            // the chip chosen in the edit window ("複製するチップ"), shared by MapEditWindow and MapManager
            var chipData = Build.Obj("SelectChip", MapEditor).AddComponent<MapChipData>();

            // ---- the UI ----
            var canvas = Build.ScreenCanvas("Canvas", MapEditor);
            // This group is what the loading cover locks while a map is uploaded.
            var canvasGroup = canvas.AddComponent<CanvasGroup>();

            var editWindowObj = Build.UI("EditWindow", canvas);
            // The canvas is 960 pixels high and centred, so its bottom edge is at -480; the edit
            // window sits 80 pixels above it.
            editWindowObj.GetComponent<RectTransform>().localPosition = new Vector3(0f, -400f, 0f);

            var scroll = Build.UI("Scroll", editWindowObj);
            var contents = Build.UI("Contents", scroll);
            var powerText = Build.LocText("PowerText", editWindowObj, TextData.TextType.text_power_window);
            // Hidden at first; MapEditWindow receives it as PowerText.
            powerText.gameObject.SetActive(false);

            // the edit buttons: name = slot index (parsed by MapEditWindow), selection frame on the
            // root Image, child 0 the icon, child 1 the size label holder with its Text
            var editButton = EditorPrefab("MapEditButton");
            // EditorPrefab uses Build.Obj, not Build.UI, so the RectTransform has to be added
            // here.
            editButton.AddComponent<RectTransform>();
            editButton.AddComponent<Image>();
            var editButtonComp = editButton.AddComponent<MapEditButton>();
            var editButtonButton = editButton.AddComponent<Button>();
            editButtonButton.onClick.AddListener(editButtonComp.OnButton);
            // The children are added in this order so that Icon is child 0 and Size is child 1, as
            // the comment above requires.
            Build.Image("Icon", editButton);
            var sizeHolder = Build.Image("Size", editButton).gameObject;
            Build.Text("Text", sizeHolder);

            // the menu tabs; their parent holds mapEditMainButtons
            var tabs = Build.UI("Tabs", editWindowObj);
            var mainButtons = tabs.AddComponent<mapEditMainButtons>();
            mainButtons.spriteData = SpriteData;
            // mainButtons.buttons keeps the tabs in this order, index 0 for the terrain tab
            // through 4 for the file tab.
            var tabDefs = new (string name, string label, MapManager.EditorType type)[] {
                ("TabTerrain", "Map", MapManager.EditorType.MapSelect),
                ("TabChips", "Chip", MapManager.EditorType.MapPaint),
                ("TabBuildings", "Building", MapManager.EditorType.ObjectPaint),
                ("TabPower", "Power", MapManager.EditorType.Power),
                ("TabFile", "File", MapManager.EditorType.Other),
            };
            mainButtons.buttons = new GameObject[tabDefs.Length];
            for (int i = 0; i < tabDefs.Length; i++)
            {
                var b = Build.Button(tabDefs[i].name, tabs, tabDefs[i].label, null);
                var mb = b.gameObject.AddComponent<MapEditMenuButton>();
                mb.type = tabDefs[i].type;
                mb.window = ew;
                // Each tab's click goes to its MapEditMenuButton, which carries the tab's
                // EditorType and the edit window.
                b.onClick.AddListener(mb.OnButton);
                mainButtons.buttons[i] = b.gameObject;
            }

            // ---- windows ----
            // power window: building, owner buttons around it, limit and starting strength
            var pw = Build.Window("PowerWindow", canvas);
            pw.layer = LayerMask.NameToLayer("Window");
            pw.GetComponent<RectTransform>().localPosition = new Vector3(0f, -240f, 0f);
            pw.GetComponent<RectTransform>().sizeDelta = new Vector2(600f, 440f);
            // The collider matches the window's 600 x 440 UI size, which is 6 x 4.4 world units at
            // the canvas scale.
            pw.AddComponent<BoxCollider2D>().size = new Vector2(600f, 440f);
            pw.AddComponent<WindowAnimation>();
            var pwm = pw.AddComponent<PowerWindowManager>();
            Build.LocText("Title", pw, TextData.TextType.power_setting_title);
            var owners = Build.UI("Owners", pw);
            owners.GetComponent<RectTransform>().localPosition = new Vector3(-160f, 60f, 0f);
            pwm.building_image = Build.Image("BuildingImage", owners);
            // The six positions ring the building image at about 64 pixels, one every 60 degrees:
            // (55, 32) lies at sqrt(55² + 32²), about 63.6.
            var ownerDefs = new (string name, OwnerDatas.Owner owner, Vector2 pos)[] {
                ("OwnerNone", OwnerDatas.Owner.none, new Vector2(0f, 64f)),
                ("OwnerPlayer", OwnerDatas.Owner.player, new Vector2(55f, 32f)),
                ("OwnerEnemy1", OwnerDatas.Owner.enemy1, new Vector2(55f, -32f)),
                ("OwnerEnemy2", OwnerDatas.Owner.enemy2, new Vector2(0f, -64f)),
                ("OwnerEnemy3", OwnerDatas.Owner.enemy3, new Vector2(-55f, -32f)),
                ("OwnerEnemy4", OwnerDatas.Owner.enemy4, new Vector2(-55f, 32f)),
            };
            pwm.buttons = new Button[ownerDefs.Length];
            for (int i = 0; i < ownerDefs.Length; i++)
            {
                // A null label makes Build.Button skip its "Text" child, which is what leaves
                // "Selected" as child 0.
                var b = Build.Button(ownerDefs[i].name, owners, null, null);
                // character_color is indexed by each owner's enum value, so it needs an entry for
                // every owner listed here.
                b.GetComponent<Image>().color = ColorData.character_color[(int)ownerDefs[i].owner];
                b.GetComponent<RectTransform>().localPosition = ownerDefs[i].pos;
                Build.Image("Selected", b.gameObject).gameObject.SetActive(false);   // child 0: the mark
                b.gameObject.AddComponent<RotateButton>();
                var cb = b.gameObject.AddComponent<CharacterButton>();
                cb.owner = ownerDefs[i].owner;
                cb.manager = pwm;
                b.onClick.AddListener(cb.onButton);
                pwm.buttons[i] = b;
            }
            pwm.build_detail = Build.Text("BuildDetail", pw);
            pwm.power_detail = Build.Text("PowerDetail", pw);

            var limitGroup = Build.UI("Limit", pw);
            Build.LocText("Label", limitGroup, TextData.TextType.text_durability_building);
            var limit = pwm.limit_slider = Build.Slider("LimitSlider", limitGroup, 0f, 1f, 0f);
            // SliderManager is given the group's "Value" text, placed beside the slider.
            limit.gameObject.AddComponent<SliderManager>().value_text = Build.Text("Value", limitGroup);
            SliderStep("LimitMinus", limitGroup, limit, -1);
            SliderStep("LimitPlus", limitGroup, limit, 1);

            var initGroup = Build.UI("Init", pw);   // init_slider's parent: hidden for unowned buildings
            Build.LocText("Label", initGroup, TextData.TextType.text_init_chara_num);
            var init = pwm.init_slider = Build.Slider("InitSlider", initGroup, 0f, 1f, 0f);
            init.gameObject.AddComponent<SliderManager>().value_text = Build.Text("Value", initGroup);
            // InitSlider gets the limit slider as check_slider and the init slider as
            // target_slider.
            var initCap = init.gameObject.AddComponent<InitSlider>();
            initCap.check_slider = limit;
            initCap.target_slider = init;
            SliderStep("InitMinus", initGroup, init, -1);
            SliderStep("InitPlus", initGroup, init, 1);

            // This OK button has no CloseOn, unlike the other windows' OK buttons; its click only
            // calls endEdit.
            Build.Button("PowerOK", pw, "OK", pwm.endEdit);
            pwm.color_data = ColorData;
            pwm.map_manager = mm;

            // map name window (upload)
            var nw = Build.Window("NameWindow", canvas);
            nw.AddComponent<Animator>();
            nw.AddComponent<WindowAnimation>();
            var nwm = nw.AddComponent<MapNameWindowManager>();
            Build.LocText("Title", nw, TextData.TextType.text_enter_map_name);
            Build.LocText("Notice1", nw, TextData.TextType.text_enter_map_notice1);
            Build.LocText("Notice2", nw, TextData.TextType.text_enter_map_notice2);
            nwm.input = Build.InputField("MapNameInput", nw);
            nwm.error_text = Build.LocText("Error", nw, TextData.TextType.text_enter_map_error);
            nwm.error_text.gameObject.SetActive(false);
            nwm.map_manager = mm;
            Build.Button("NameOK", nw, "OK", nwm.onButton);
            // Cancel closes through the window's WindowAnimation rather than a CloseButton.
            Build.Button("NameCancel", nw, "Cancel", nw.GetComponent<WindowAnimation>().closeWindow);

            // message window (local save done)
            var msg = Build.Window("MessageWindow", canvas);
            var msgm = msg.AddComponent<MessageWindowManager>();
            msgm.text = Build.Text("Text", msg);
            Build.CloseOn(Build.Button("MessageOK", msg, "OK", null), msg);

            // upload done: the map's share
            var done = Build.Window("ServerSaveCompleteWindow", canvas);
            Build.LocText("Text", done, TextData.TextType.server_save_success);
            Build.LocButton("UploadShare", done, TextData.TextType.sns_share, Share.OnShareCreateMap);
            Build.CloseOn(Build.Button("UploadOK", done, "OK", null), done);

            // a draft is left: load it or start anew
            var cl = Build.Window("CheckLocalDataWindow", canvas);
            Build.LocText("Title", cl, TextData.TextType.text_title_load_data);
            Build.LocText("Text", cl, TextData.TextType.text_text_load_data);
            var loadDraft = Build.LocButton("LoadDraft", cl, TextData.TextType.button_load_file, mm.createTempMap);
            // The onClick listeners run in the order they were added, so createTempMap runs before
            // the window closes.
            Build.CloseOn(loadDraft, cl);
            // CreateNew only closes the window.
            Build.CloseOn(Build.LocButton("CreateNew", cl, TextData.TextType.button_create_new, null), cl);

            // terrain change while special chips are placed
            var cc = Build.Window("ConfChangeMapWindow", canvas);
            Build.LocText("Text", cc, TextData.TextType.text_change_map_notice);
            // Yes passes true and No passes false to confChangeMapButton; both then close the
            // window.
            Build.CloseOn(Build.Button("ChangeMapYes", cc, "Yes", () => ew.confChangeMapButton(true)), cc);
            Build.CloseOn(Build.Button("ChangeMapNo", cc, "No", () => ew.confChangeMapButton(false)), cc);

            // no player or no enemy building
            var pe = Build.Window("PowerErrorWindow", canvas);
            Build.LocText("Title", pe, TextData.TextType.text_error_power_title);
            Build.LocText("Notice1", pe, TextData.TextType.text_error_power_notice1);
            Build.LocText("Notice2", pe, TextData.TextType.text_error_power_notice2);
            Build.CloseOn(Build.Button("PowerErrorOK", pe, "OK", null), pe);

            // leaving with unsaved changes
            var ns = Build.Window("NoneSaveWindow", canvas);
            Build.LocText("Title", ns, TextData.TextType.text_local_save_none_title);
            Build.LocText("Text", ns, TextData.TextType.text_local_save_none_notice);
            // GameManager must already be built for backTitle to be bound here; the window closes
            // after it.
            var leaveYes = Build.Button("LeaveYes", ns, "Yes", GameManager.backTitle);
            Build.CloseOn(leaveYes, ns);
            Build.CloseOn(Build.Button("LeaveNo", ns, "No", null), ns);

            // upload asks for a cleared test play first
            var ct = Build.Window("CheckTestPlayWindow", canvas);
            Build.LocText("Text", ct, TextData.TextType.check_test_play);
            // The test play starts first, then the window closes.
            var testYes = Build.LocButton("TestPlayYes", ct, TextData.TextType.test_button, ew.startTestPlay);
            Build.CloseOn(testYes, ct);
            Build.CloseOn(Build.Button("TestPlayNo", ct, "Cancel", null), ct);

            // loading while the map is uploaded: the editor's canvas is locked
            var loading = Build.Loading("Loading", canvas, canvasGroup);
            // windows stay usable over the lock (the error window's Retry, for one)

            // ---- fields ----
            mm.MapParent = maps;
            mm.BuildingParent = buildings;
            mm.map_chip_prefab = chip;
            mm.map_chip_data = chipData;
            mm.grid = drawGrid;
            mm.map_edit_window = ew;
            mm.PowerWindow = pw;
            mm.ServerSaveCompleteWindow = done;
            mm.color_data = ColorData;
            mm.map_chip_master = MapChipMaster;
            mm.CheckLocalDataWindow = cl;
            mm.circle_sprite = circle;
            mm.game_manager = GameManager;
            // A blank clip, so the music printer shows its name.
            mm.edit_bgm = Build.Clip("map_editor");
            mm.ad = Ads;
            mm.db_manager = DB;
            mm.message_window = msgm;
            mm.Loading = loading;

            // MapEditWindow's references, sharing the same chip data, windows and game manager as
            // MapManager.
            ew.MapEditButton_prefab = editButton;
            ew.ScrollContents = contents;
            ew.spriteData = SpriteData;
            ew.Map_Sprite = mapSprite;
            ew.map_manager = mm;
            ew.game_manager = GameManager;
            ew.menu_manager = mainButtons;
            ew.map_chip_data = chipData;
            ew.PowerText = powerText.gameObject;
            ew.confChangeMapWindw = cc;
            ew.message_window = msgm;
            ew.map_name_window = nwm;
            ew.power_error_window = pe;
            ew.none_save_window = ns;
            ew.check_test_play_window = ct;
            ew.fade = Fade;
            // GameMain is copied as it is now; if the game screen were built later, this field
            // would stay null.
            ew.game_main_object = GameMain;
        }

        /// <summary>
        /// Adds a button that steps the slider by num through ChangeSliderButton; the label is "+1"
        /// for 1 and "-1" for -1, since ToString already gives negative numbers their sign.
        /// </summary>
        void SliderStep(string name, GameObject parent, Slider slider, int num)
        {
            var b = Build.Button(name, parent, num > 0 ? "+" + num : num.ToString(), null);
            var c = b.gameObject.AddComponent<ChangeSliderButton>();
            c.slider = slider;
            c.num = num;
            b.onClick.AddListener(c.onButton);
        }
    }
}
