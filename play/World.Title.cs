/*
 * Builds the title screen, the stage list and the stage detail panel as objects, adds their
 * scripts and fills those scripts' fields. Buttons are wired so that a click runs its own action
 * and also the button sound. BuildTitle makes the three screens in a fixed order because the
 * detail screen reads StageSelect and StageSelectCanvas, which the stage list sets. Links to
 * objects made in other partial files, such as the shared-maps root and canvas and the battle
 * objects, stay empty here. LinkTitle fills them, and World.Create calls it only after every Build
 * method has run.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Play
{
    // the title screen with its windows, the stage select and the stage detail
    //
    // Title (TitleManager)
    //   Canvas                  title art and the menu buttons
    //   WindowCanvas            GameStartWindow, OptionWindow, PrivacyPolicyWindow, CreditWindow, ReviewWindow
    // StageSelect (StageSelectManager)
    //   Canvas                  CanvasGroup + CanvasGroupController; Page1, Page2 (ten SelectStageButton each), paging, back
    //   WindowCanvas            OpenMapEditorWindow, ReviewWindow
    // StageDetail (StageDetailManager)
    //   StageData               the previewed map is built here (MapWindow: the frame behind it)
    //   Canvas                  CanvasGroupController: name, stars, boost skills, coins, play, back, reward ad
    public partial class World
    {
        /// <summary>
        /// Filled while the screens are built. BuildStageDetail reads StageSelectCanvas for the
        /// local back button, so BuildStageSelect must run before it.
        /// </summary>
        public GameObject OptionWindow;
        public StageSelectManager StageSelectManager;
        public CanvasGroupController StageSelectCanvas;
        public StageDetailManager StageDetailManager;

        /// <summary>
        /// These scene changers are built with no screen to open. LinkTitle sets their OpenObject
        /// once the stage list and the shared-maps root exist. The maps and editor buttons both
        /// open the shared-maps root, and only the game mode set beside them differs.
        /// </summary>
        ChangeSceneButton titleToStages, titleToMaps, titleToEditor;
        /// <summary>
        /// Both are kept as fields so LinkTitle can reach the online one. That one gets its
        /// stage_canvas only there, because the shared-maps canvas is built in another partial
        /// file.
        /// </summary>
        BackStageSelectButton detailBackLocal, detailBackOnline;

        /// <summary>
        /// The order matters: stage select must exist before stage detail, which hands StageSelect
        /// and StageSelectCanvas to its manager and its back button.
        /// </summary>
        void BuildTitle()
        {
            BuildTitleScreen();
            BuildStageSelect();
            BuildStageDetail();
        }

        /// <summary>A button that also plays the button sound, as the menu buttons did.</summary>
        Button MenuButton(string name, GameObject parent, TextData.TextType type, UnityAction onClick)
        {
            var b = Build.LocButton(name, parent, type, onClick);
            // GameManager.OnButtonSE is added after whatever listener Build.LocButton set up, so
            // one click runs both.
            b.onClick.AddListener(GameManager.OnButtonSE);
            return b;
        }

        Button PlainButton(string name, GameObject parent, string label, UnityAction onClick)
        {
            var b = Build.Button(name, parent, label, onClick);
            b.onClick.AddListener(GameManager.OnButtonSE);
            return b;
        }

        /// <summary>
        /// The position is local to the parent and z is forced to 0. One overload takes a component
        /// and the other a bare object.
        /// </summary>
        static void At(Component c, float x, float y) { c.transform.localPosition = new Vector3(x, y, 0f); }
        static void At(GameObject g, float x, float y) { g.transform.localPosition = new Vector3(x, y, 0f); }

        /// <summary>Sets the game mode, then fades from one screen to another (the scenes' pair of components).</summary>
        ChangeSceneButton SceneChange(Button b, GameObject close, GameObject open, GameManager.GameMode mode)
        {
            // The mode listener is added before the fade listener. UnityEvent listeners run in the
            // order added, so the game mode is already set when the fade starts.
            var m = b.gameObject.AddComponent<ChangeGameModeButton>();
            m.game_mode = mode;
            b.onClick.AddListener(m.OnButton);
            var c = b.gameObject.AddComponent<ChangeSceneButton>();
            c.CloseObject = close;
            c.OpenObject = open;
            c.fade = Fade;
            b.onClick.AddListener(c.OnButton);
            // The changer is returned so that a caller passing a null open object can set
            // OpenObject later, as LinkTitle does.
            return c;
        }

        /// <summary>The review request: thanks, a plea for stars, review (opens the store page) or not.</summary>
        GameObject ReviewWindow(GameObject parent)
        {
            // Each call makes a new window under the given parent. The title screen and the stage
            // list each get their own copy.
            var w = Build.Window("ReviewWindow", parent);
            Build.LocText("Thanks", w, TextData.TextType.text_thanks);
            Build.LocText("Text", w, TextData.TextType.text_review);
            var review = Build.LocButton("Review", w, TextData.TextType.button_review, GameManager.goReview);
            At(review, -120, -120);
            Build.CloseOn(review, w);
            // The NoReview button has no action of its own; it only closes the window.
            var no = Build.LocButton("NoReview", w, TextData.TextType.button_no_review, null);
            At(no, 120, -120);
            Build.CloseOn(no, w);
            return w;
        }

        // ------------------------------------------------------------------ title
        void BuildTitleScreen()
        {
            // The title root has a null parent, so it sits at the top of the scene.
            Title = Build.Obj("Title", null);
            var canvas = Build.ScreenCanvas("Canvas", Title);

            var logo = Build.Image("TitleLogo", canvas);
            At(logo, 0, 250);
            var tc = logo.gameObject.AddComponent<TitleController>();
            tc.jp = Build.BlankSprite("title_jp", 560, 280);
            tc.en = Build.BlankSprite("title_en", 560, 280);
            // a touch on the title leaves particles where it is
            Title.AddComponent<TapManager>().tapEffect = Build.Obj("TapEffect", Title).AddComponent<ParticleSystem>();

            // Menu buttons are made with no action. Their work is added afterwards through
            // SceneChange or Build.OpenOn. Layout: a column at y 0, -100 and -200, then a row at y
            // -330 with x -200, 0 and 200.
            var stage = MenuButton("StageSelectButton", canvas, TextData.TextType.select_stage, null);
            At(stage, 0, 0);
            var maps = MenuButton("EveryOneMapButton", canvas, TextData.TextType.everyone_maps, null);
            At(maps, 0, -100);
            var editor = MenuButton("MapEditorButton", canvas, TextData.TextType.map_editor, null);
            At(editor, 0, -200);
            var option = MenuButton("OptionButton", canvas, TextData.TextType.Option, null);
            At(option, -200, -330);
            var credit = MenuButton("CreditButton", canvas, TextData.TextType.credit, null);
            At(credit, 0, -330);
            var review = MenuButton("ReviewButton", canvas, TextData.TextType.button_review, null);
            At(review, 200, -330);
            var others = MenuButton("OtherGameButton", canvas, TextData.TextType.other_game, GameManager.others);
            At(others, 0, -420);

            // the stage list; the shared maps; the editor's own-map list (the shared-maps screen in editor mode)
            titleToStages = SceneChange(stage, Title, null, GameManager.GameMode.stage_select);
            titleToMaps = SceneChange(maps, Title, null, GameManager.GameMode.everyone_map);
            titleToEditor = SceneChange(editor, Title, null, GameManager.GameMode.map_editor);

            var windows = Build.ScreenCanvas("WindowCanvas", Title);

            // before the first clear
            var start = Build.Window("GameStartWindow", windows);
            Build.LocText("Text", start, TextData.TextType.text_game_start);
            // This button uses Build.Button directly, so no button sound is attached to it.
            var startOk = Build.Button("GameStartOK", start, "OK", null);
            At(startOk, 0, -120);
            Build.CloseOn(startOk, start);

            // options: difficulty, music and sound volume, the privacy policy
            var ow = OptionWindow = Build.Window("OptionWindow", windows);
            ow.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 700);
            At(Build.LocText("Title", ow, TextData.TextType.Option), 0, 300);

            At(Build.Text("DifficultyLabel", ow, "Difficulty"), 0, 210);
            var diff = Build.UI("Difficulty", ow);
            At(diff, 0, 150);
            var bar = diff.AddComponent<DifficultyBarController>();
            bar.button = Build.Image("Marker", diff).gameObject;
            // Slot i of diff_buttons follows this order, so slot 0 is Easy, 1 is Normal and 2 is
            // Hard. The buttons sit 180 apart, centred on the bar.
            var diffDefs = new (string name, GameManager.Difficulty d, float x)[] {
                ("Easy", GameManager.Difficulty.easy, -180f),
                ("Normal", GameManager.Difficulty.normal, 0f),
                ("Hard", GameManager.Difficulty.hard, 180f),
            };
            bar.diff_buttons = new GameObject[diffDefs.Length];
            for (int i = 0; i < diffDefs.Length; i++)
            {
                var b = Build.Button(diffDefs[i].name, diff, diffDefs[i].name, null);
                At(b, diffDefs[i].x, 0);
                var db = b.gameObject.AddComponent<DifficultyButton>();
                db.diff = diffDefs[i].d;
                // DifficultyButton.OnButton is added first, so the difficulty changes before the
                // sound plays.
                b.onClick.AddListener(db.OnButton);
                b.onClick.AddListener(GameManager.OnButtonSE);
                bar.diff_buttons[i] = b.gameObject;
            }

            // The music row is placed at y 50 and the sound row at y -60 inside the options
            // window.
            VolumeSlider(ow, "Music", "BGM", GameManager.BGM_Source, 50);
            VolumeSlider(ow, "Sound", "SE", GameManager.SE_Source, -60);

            // The policy window is created after the options window in the same canvas. As a later
            // sibling it draws on top of the options window when both are open.
            var policyWindow = Build.Window("PrivacyPolicyWindow", windows);
            policyWindow.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 800);
            var pp = policyWindow.AddComponent<PrivacyPolicy>();
            // PrivacyPolicy receives one text object per language.
            pp.Japanese = Build.Text("Japanese", policyWindow, "プライバシーポリシー").gameObject;
            pp.English = Build.Text("English", policyWindow, "Privacy Policy").gameObject;
            var ppClose = Build.Button("PrivacyPolicyClose", policyWindow, "Close", null);
            At(ppClose, 0, -340);
            Build.CloseOn(ppClose, policyWindow);

            // This button lives inside the options window and opens the sibling policy window.
            var policyButton = MenuButton("PrivacyPolicyButton", ow, TextData.TextType.PrivacyPolicy, null);
            At(policyButton, 0, -170);
            Build.OpenOn(policyButton, policyWindow);

            // closing the options keeps the chosen difficulty and volumes
            var optionClose = PlainButton("OptionClose", ow, "Close", GameManager.saveData);
            At(optionClose, 0, -290);
            Build.CloseOn(optionClose, ow);
            // The title's option button, created earlier without an action, gets its opening
            // action here.
            Build.OpenOn(option, ow);

            var cw = Build.Window("CreditWindow", windows);
            cw.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 700);
            At(Build.LocText("Title", cw, TextData.TextType.credit), 0, 300);
            Build.Text("Text", cw, "ObmeBex");
            var creditClose = PlainButton("CreditClose", cw, "Close", null);
            At(creditClose, 0, -290);
            Build.CloseOn(creditClose, cw);
            Build.OpenOn(credit, cw);

            // The title's review button opens a fresh ReviewWindow under the title's window
            // canvas.
            Build.OpenOn(review, ReviewWindow(windows));

            // TitleManager is added last, so every object it is handed already exists. The maps
            // and editor buttons, whose OpenObject is still empty, are among them.
            var tm = Title.AddComponent<TitleManager>();
            tm.CoinObject = CoinObject;
            tm.game_manager = GameManager;
            tm.title_bgm = TitleBgm;
            tm.every_one_button = maps;
            tm.map_editor_button = editor;
            tm.GameStartWindow = start;
        }

        /// <summary>A 0..100 volume slider with its number (SoundSlider keeps the AudioSource's volume).</summary>
        void VolumeSlider(GameObject parent, string name, string label, AudioSource source, float y)
        {
            // Layout on one row: label at x -220, slider at 0, value text at 230.
            At(Build.Text(name + "Label", parent, label), -220, y);
            var slider = Build.Slider(name + "Slider", parent, 0f, 100f, 100f);
            At(slider, 0, y);
            // The value text starts as "100", which matches the last argument given to the slider.
            var value = Build.Text(name + "Value", parent, "100");
            At(value, 230, y);
            var ss = slider.gameObject.AddComponent<SoundSlider>();
            ss.slider = slider;
            ss.sound = source;
            ss.text = value;
        }

        // ------------------------------------------------------------------ stage select
        void BuildStageSelect()
        {
            StageSelect = Build.Obj("StageSelect", null, false);

            var canvas = Build.ScreenCanvas("Canvas", StageSelect);
            // The CanvasGroup goes to the manager as sm.canvas. The CanvasGroupController goes to
            // StageSelectCanvas, which the detail screen's local back button uses.
            var group = canvas.AddComponent<CanvasGroup>();
            StageSelectCanvas = canvas.AddComponent<CanvasGroupController>();
            At(Build.LocText("Title", canvas, TextData.TextType.select_stage), 0, 400);

            var page1 = Build.UI("Page1", canvas);
            page1.AddComponent<CanvasGroup>();
            var page2 = Build.UI("Page2", canvas);
            page2.AddComponent<CanvasGroup>();
            // Page2 sits 640 to the right of Page1.
            At(page2, 640, 0);

            // Twenty stage buttons, ten per page, in two columns and five rows. For example, i=13
            // goes to page2 with k=3, giving x 130 because k is odd and y 280-130*1 = 150. The
            // rows fall at y 280, 150, 20, -110 and -240.
            for (int i = 0; i < 20; i++)
            {
                var page = i < 10 ? page1 : page2;
                int k = i % 10;
                var go = Build.UI("Stage" + (i + 1), page);
                At(go, (k % 2 == 0 ? -130f : 130f), 280f - 130f * (k / 2));
                go.AddComponent<Image>();
                var button = go.AddComponent<Button>();
                var ssb = go.AddComponent<SelectStageButton>();
                // stage_number is zero-based while the label shows i+1, so button "14" carries 13.
                ssb.stage_number = i;
                button.onClick.AddListener(ssb.OnButton);
                button.onClick.AddListener(GameManager.OnButtonSE);
                Build.Text("Text", go, (i + 1).ToString());
                var stars = Build.UI("Stars", go);
                At(stars, 0, -45);
                At(Build.Image("Easy", stars), -36, 0);
                At(Build.Image("Normal", stars), 0, 0);
                At(Build.Image("Hard", stars), 36, 0);
            }

            // The manager is added before the paging buttons because their actions are its methods
            // nextPage and prevPage.
            var sm = StageSelectManager = StageSelect.AddComponent<StageSelectManager>();
            var next = PlainButton("NextPage", canvas, ">", sm.nextPage);
            At(next, 270, -380);
            var prev = PlainButton("PrevPage", canvas, "<", sm.prevPage);
            At(prev, -270, -380);
            var back = PlainButton("BackTitle", canvas, "Title", null);
            At(back, 0, -420);
            // The back button closes StageSelect, opens Title and sets the mode to title. It gets
            // the same pair of mode and fade listeners as the title buttons.
            SceneChange(back, StageSelect, Title, GameManager.GameMode.title);

            var windows = Build.ScreenCanvas("WindowCanvas", StageSelect);
            var unlock = Build.Window("OpenMapEditorWindow", windows);
            Build.LocText("Text", unlock, TextData.TextType.text_open_map_editor);
            var unlockOk = Build.Button("OpenMapEditorOK", unlock, "OK", null);
            At(unlockOk, 0, -120);
            Build.CloseOn(unlockOk, unlock);
            var review = ReviewWindow(windows);

            // The manager gets the raw CanvasGroup, not the CanvasGroupController stored in
            // StageSelectCanvas.
            sm.canvas = group;
            sm.CoinObject = CoinObject;
            sm.game_manager = GameManager;
            // The same TitleBgm object is handed here as title_se and to TitleManager as
            // title_bgm.
            sm.title_se = TitleBgm;
            sm.page1 = page1;
            sm.page2 = page2;
            sm.prev_button = prev.gameObject;
            sm.next_button = next.gameObject;
            sm.open_map_editor_window = unlock;
            sm.open_review_window = review;
        }

        // ------------------------------------------------------------------ stage detail
        void BuildStageDetail()
        {
            StageDetail = Build.Obj("StageDetail", null, false);

            // The map preview is built under this object. The back buttons get it as stage_data.
            var data = Build.Obj("StageData", StageDetail, false);
            var frame = Build.Obj("MapFrame", data);
            var frameRenderer = frame.AddComponent<SpriteRenderer>();
            frameRenderer.sprite = Build.BlankSprite("map_window", 600, 800);
            // The frame is drawn on the "BackGround" sorting layer so it sits behind the preview.
            frameRenderer.sortingLayerName = "BackGround";

            var canvas = Build.ScreenCanvas("Canvas", StageDetail);
            // The detail canvas starts with alpha 0 and inactive. The same controller is handed to
            // both back buttons as detail_canvas.
            canvas.AddComponent<CanvasGroup>().alpha = 0f;
            var detailCanvas = canvas.AddComponent<CanvasGroupController>();
            canvas.SetActive(false);

            // The manager is created before the buttons because the skill, play and ad buttons
            // take its methods or reference it.
            var sd = StageDetailManager = StageDetail.AddComponent<StageDetailManager>();

            // the base panels: a stage of the list, or a shared map; each with its way back
            var backLocal = Build.Image("BackLocal", canvas).gameObject;
            var localBack = PlainButton("DetailBack", backLocal, "Back", null);
            At(localBack, -220, -420);
            detailBackLocal = localBack.gameObject.AddComponent<BackStageSelectButton>();
            localBack.onClick.AddListener(detailBackLocal.OnButton);

            var backOnline = Build.Image("BackOnline", canvas).gameObject;
            // BackOnline starts inactive while BackLocal stays active. Both are handed to the
            // manager as back_local and back_online.
            backOnline.SetActive(false);
            var onlineBack = PlainButton("DetailBack", backOnline, "Back", null);
            At(onlineBack, -220, -420);
            detailBackOnline = onlineBack.gameObject.AddComponent<BackStageSelectButton>();
            // The online back button calls OnButtonOnline, while the local one calls OnButton.
            onlineBack.onClick.AddListener(detailBackOnline.OnButtonOnline);

            var name = Build.Text("StageName", canvas, "");
            At(name, 0, 430);
            var id = Build.Text("StageId", canvas, "");
            At(id, 0, 390);
            // The stage id text is hidden from the start, and its value is left empty.
            id.gameObject.SetActive(false);

            var stars = Build.UI("Stars", canvas);
            At(stars, 0, -60);
            At(Build.Image("Easy", stars), -50, 0);
            At(Build.Image("Normal", stars), 0, 0);
            At(Build.Image("Hard", stars), 50, 0);

            // boost skills, a coin each; child 0 is the on/off lamp
            var skills = Build.UI("Skills", canvas);
            At(skills, 0, -170);
            var skillDetailObj = Build.UI("SkillDetail", canvas, false);
            At(skillDetailObj, 0, -100);
            skillDetailObj.AddComponent<Image>();
            var skillDetail = skillDetailObj.AddComponent<SkillDetail>();
            skillDetail.text = Build.Text("SkillText", skillDetailObj);
            // Four skills spaced 120 apart from x -180 to 180. The type string is what SkillButton
            // receives.
            var skillDefs = new (string name, string type, float x)[] {
                ("Attack", "attack", -180f), ("Speed", "speed", -60f), ("HP", "hp", 60f), ("Barrier", "barrier", 180f),
            };
            foreach (var def in skillDefs)
            {
                var go = Build.UI(def.name, skills);
                At(go, def.x, 0);
                go.AddComponent<Image>();
                var button = go.AddComponent<Button>();
                // Lamp is added before Text, which keeps it as child 0 of each skill button.
                Build.Image("Lamp", go);
                Build.Text("Text", go, def.name);
                var sb = go.AddComponent<SkillButton>();
                sb.type = def.type;
                // Every skill button shares the one manager and the one SkillDetail panel.
                sb.stage_detail = sd;
                sb.skill_detail = skillDetail;
                button.onClick.AddListener(sb.OnButton);
                button.onClick.AddListener(GameManager.OnButtonSE);
            }

            var coinIcon = Build.Image("UseCoinIcon", canvas, Build.BlankSprite("coin", 32, 32));
            At(coinIcon, -40, -250);
            var useCoin = Build.Text("UseCoin", canvas, "×   0");
            At(useCoin, 30, -250);
            var coinError = Build.LocText("CoinError", canvas, TextData.TextType.text_coin_shortage);
            At(coinError, 0, -290);

            // Play calls playStage on the manager and then plays the button sound.
            var play = PlainButton("PlayButton", canvas, "Play", sd.playStage);
            At(play, 120, -380);

            // The ad button is built with Build.LocButton directly, so it gets no button sound.
            var ad = Build.LocButton("AdButton", canvas, TextData.TextType.text_ad_view, sd.OnRewardAds);
            At(ad, 220, -250);

            sd.spriteData = SpriteData;
            sd.stage_name = name;
            sd.coin_text = useCoin;
            sd.coin_error_text = coinError;
            sd.play_button = play;
            sd.map_window = frame;
            sd.StageSelectObject = StageSelect;
            sd.CoinObject = CoinObject;
            sd.back_local = backLocal;
            sd.back_online = backOnline;
            sd.stage_id_text = id;
            sd.ad = Ads;
            sd.ad_button = ad.gameObject;

            // The local back button returns to the stage list through StageSelectCanvas. The
            // online one gets its stage_canvas in LinkTitle.
            detailBackLocal.stage_canvas = StageSelectCanvas;
            detailBackLocal.detail_canvas = detailCanvas;
            detailBackLocal.stage_data = data;
            detailBackLocal.CoinObject = CoinObject;
            detailBackOnline.detail_canvas = detailCanvas;
            detailBackOnline.stage_data = data;
            detailBackOnline.CoinObject = CoinObject;
        }

        /// <summary>
        /// Fills the links to screens built in other partial files. It must run after every Build
        /// method, or these fields stay null.
        /// </summary>
        void LinkTitle()
        {
            titleToStages.OpenObject = StageSelect;
            titleToMaps.OpenObject = EveryOneMap;
            // The editor button opens the shared-maps root, the same object as the maps button
            // opens.
            titleToEditor.OpenObject = EveryOneMap;

            // The stage list gets the detail root only here, after all screens exist.
            StageSelectManager.StageDetail = StageDetail;

            StageDetailManager.map_create = BattleMapCreate;
            StageDetailManager.battle_manager = Battle;
            StageDetailManager.GameMain = GameMain;
            StageDetailManager.GameMainMapDatas = BattleMapDatas;
            StageDetailManager.EveryOneObject = EveryOneMap;

            // The online back button's stage_canvas is set to the shared-maps canvas, made in
            // another partial file.
            detailBackOnline.stage_canvas = EveryOneMapCanvas;
        }
    }
}
