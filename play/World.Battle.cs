/*
 * Builds the battle screen in code: the GameMain hierarchy, an inactive holder of templates that
 * the battle scripts clone, the managers on GameMain, the battle UI and its tutorial, retire and
 * result windows, and the references each manager needs. BuildBattle creates the pieces in the
 * order the wiring needs: prefabs before ButtleManager receives them, BattleTap before the send
 * buttons capture it, and Battle before the windows register its handlers. It reads World members
 * filled elsewhere (SpriteData, ColorData, MapChipMaster, GameManager, Fade, CoinObject, DB, Ads),
 * so those must be set before it runs. LinkBattle is a later second step that points the two back
 * buttons at the other screens once those exist.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    // the battle (GameMain), its prefabs, the result, retire and tutorial windows
    //
    // GameMain (tag GameMain; ButtleManager, AIManager, BattleTapManager)
    //   BattleMain                 zoomed by ButtleManager; receives "Map" (the background)
    //     MapDatas                 receives BuildParent and MapParent
    //       TargetCircles          BattleTapManager.Parent (same frame as BuildParent)
    //     Characters               the soldiers' parent
    //   BattleMapCreate            MapCreateManager for test play
    //   Canvas                     world-space canvas for HP texts and damage bars (cleared by ResetGame)
    //   BattleScreen               screen canvas
    //     BattleUI                 CanvasGroup (ui_canvas): player HP, retire, share, send %, send buttons
    //     BattleStart              the start banner
    //     Tutorial                 TutorialManager with its panels
    //     RetireWindow             pause window
    //     ResultWindow             ResultWindowManager
    //   BattlePrefabs (inactive)   templates that the scripts instantiate
    public partial class World
    {
        /// <summary>
        /// Parts kept after the build. BattleTap and BattleSendButtons are read again by
        /// BattleSendButton, and Battle by the window builders, so these fields must be set before
        /// those helpers run.
        /// </summary>
        public ButtleManager Battle;
        public BattleTapManager BattleTap;
        public MapCreateManager BattleMapCreate;
        public GameObject BattleMapDatas;
        public GameObject BattleCharacters;
        public GameObject BattleScreen;
        public GameObject BattleSendButtons;
        public ResultWindowManager Result;
        /// <summary>The back buttons of the retire and result windows (their targets are set in LinkBattle).</summary>
        public GameMainBackButton RetireBack, ResultBack;

        /// <summary>Templates, active themselves under an inactive holder (so they never wake; clones do).</summary>
        public GameObject BattlePrefabs;
        /// <summary>
        /// Templates handed to the managers for cloning; all of them are built under BattlePrefabs.
        /// </summary>
        public GameObject BattleMapChipPrefab, SoldierPrefab, MonsterPrefab, AimCirclePrefab,
            TargetCirclePrefab, EnemyCirclePrefab, DamageBarPrefab, HPTextPrefab;

        void BuildBattle()
        {
            // GameMain is a root built inactive. Components added to an inactive object wait for
            // its activation to Awake, so the managers added below Awake only once GameMain is
            // shown, by which time they are fully wired.
            GameMain = Build.Obj("GameMain", null, false);
            GameMain.tag = "GameMain";

            // The template holder is an inactive root too, so no template ever becomes active in
            // the hierarchy.
            BattlePrefabs = Build.Obj("BattlePrefabs", null, false);

            // ---- the field ----
            var battleMain = Build.Obj("BattleMain", GameMain);
            BattleMapDatas = Build.Obj("MapDatas", battleMain);
            // MapDatas sits one tile above BattleMain's origin: 0.32 units, the size of the chip
            // collider.
            BattleMapDatas.transform.localPosition = new Vector3(0f, 0.32f, 0f);
            var circles = Build.Obj("TargetCircles", BattleMapDatas);
            BattleCharacters = Build.Obj("Characters", battleMain);

            // world-space canvas: HP texts and damage bars are put at the towers' world positions
            var worldCanvas = Build.ScreenCanvas("Canvas", GameMain);

            // ---- prefabs ----
            BuildBattlePrefabs();

            // ---- managers on GameMain (Awake order: ButtleManager, AIManager, BattleTapManager) ----
            var bm = Battle = GameMain.AddComponent<ButtleManager>();
            GameMain.AddComponent<AIManager>();
            var tap = BattleTap = GameMain.AddComponent<BattleTapManager>();

            var createObj = Build.Obj("BattleMapCreate", GameMain);
            // The test-play builder gets the same chip template, chip master, sprites and colours
            // as the battle.
            var create = BattleMapCreate = createObj.AddComponent<MapCreateManager>();
            create.map_chip_prefab = BattleMapChipPrefab;
            create.map_chip_master = MapChipMaster;
            create.spriteData = SpriteData;
            create.colorData = ColorData;

            // ---- the screen UI ----
            BattleScreen = Build.ScreenCanvas("BattleScreen", GameMain);

            var ui = Build.UI("BattleUI", BattleScreen);
            // BattleStretch sets only the size, so BattleUI covers the whole 640 x 960 canvas
            // around its centre.
            BattleStretch(ui);
            // This group becomes ButtleManager.ui_canvas below. Whenever it is not interactable,
            // or its alpha is 0, the Shell reports every control in BattleUI as locked or hidden.
            var uiGroup = ui.AddComponent<CanvasGroup>();

            var playerHp = Build.UI("PlayerHP", ui);
            // Positions are canvas pixels from the centre: y 440 is 40 pixels below the top edge
            // at 480, and within the Shell's 490 limit.
            playerHp.transform.localPosition = new Vector3(-200f, 440f, 0f);
            Build.Text("PlayerHPLabel", playerHp, "HP");
            var nowHp = Build.Text("PlayerNowHP", playerHp, "0");
            Build.Text("PlayerHPSlash", playerHp, "/");
            var maxHp = Build.Text("PlayerMaxHP", playerHp, "0");

            // The pause button's handler is ButtleManager's onRetireWindow; bm exists here because
            // it was added above.
            var retireButton = Build.Button("RetireButton", ui, "||", bm.onRetireWindow);
            retireButton.transform.localPosition = new Vector3(270f, 440f, 0f);
            var shareButton = Build.Button("BattleShare", ui, "Share", Share.OnShareWithScreenShot);
            shareButton.transform.localPosition = new Vector3(180f, 440f, 0f);

            // the share percentage shown over the target while swiping; child 0 marks 100 %
            var perArea = Build.UI("SendPerArea", ui);
            BattleStretch(perArea);
            var sendPerText = Build.Text("SendPerText", perArea, "50 %");
            Build.Image("SendPerMax", sendPerText.gameObject).gameObject.SetActive(false);

            // the send buttons put over the target in tap mode, each on a circle of radius 64
            BattleSendButtons = Build.UI("SendButtons", ui);
            BattleSendButtons.AddComponent<SendCommand>();
            // The labels come from the float: 25 gives "25%". The buttons sit left, above, right
            // and below the target, in that order of share.
            BattleSendButton("Send25", 25, new Vector2(-64f, 0f));
            BattleSendButton("Send50", 50, new Vector2(0f, 64f));
            BattleSendButton("Send75", 75, new Vector2(64f, 0f));
            BattleSendButton("Send100", 100, new Vector2(0f, -64f));

            var fps = Build.Text("FPS", ui, "");
            fps.gameObject.AddComponent<FPS>();
            fps.transform.localPosition = new Vector3(-270f, -460f, 0f);
            // The FPS counter is built but starts hidden.
            fps.gameObject.SetActive(false);

            // the start banner: its clip plays a sound, a lightning and hides it (events of the clip)
            var startBanner = Build.UI("BattleStart", BattleScreen, false);
            // 480 x 160 pixels at 100 per unit make the banner 4.8 x 1.6 units.
            startBanner.AddComponent<Image>().sprite = Build.BlankSprite("battle_start", 480, 160);
            // Each pair names a handler and its time on the clip: OnDon at 0.2, OnLightning at
            // 0.8, and endAnimation at 2, which the EndAnimation added below receives.
            startBanner.AddComponent<Animator>().events = new[] { ("OnDon", 0.2f), ("OnLightning", 0.8f), ("endAnimation", 2f) };
            var startEffect = startBanner.AddComponent<BattleEffect>();
            startEffect.Lightning = Build.Image("Lightning", startBanner).gameObject;
            startEffect.don_se = Build.Clip("don");
            startEffect.thander_se = Build.Clip("thunder");
            startEffect.game_manager = GameManager;
            startBanner.AddComponent<EndAnimation>();

            // Built after bm exists, because their buttons register bm's handlers.
            var tutorial = BuildBattleTutorial();
            var retireWindow = BuildRetireWindow();
            Result = BuildResultWindow();

            // ---- ButtleManager ----
            bm.map_create_manager = create;
            bm.colorData = ColorData;
            bm.DamageBar = DamageBarPrefab;
            bm.Canvas = worldCanvas;
            bm.HP_Text = HPTextPrefab;
            bm.MapDatas = BattleMapDatas;
            bm.Character_parent = BattleCharacters;
            bm.Character_Prefab = SoldierPrefab;
            bm.Monster_Prefab = MonsterPrefab;
            bm.Aim_Circle_Prefab = AimCirclePrefab;
            // Effect templates are sized in pixels at 100 per unit: 32 gives 0.32 units, one tile,
            // and 64 gives two. Each ends through its endAnimation event at 0.5.
            bm.EffectAttack = BattleEffectPrefab("EffectAttack", 32, 32).gameObject;
            bm.EffectBomb = BattleEffectPrefab("EffectBomb", 32, 32).gameObject;
            bm.EffectBloom = BattleEffectPrefab("EffectBloom", 64, 64).gameObject;
            var monsterAttack = BattleEffectPrefab("EffectMonsterAttack", 64, 64).gameObject;
            monsterAttack.AddComponent<ParticleController>();
            bm.EffectMonsterAttack = monsterAttack;
            // The tower attack has a trail and a ParticleController but no sprite; the warp effect
            // below has both a sprite and a controller.
            var towerAttack = Build.Obj("EffectTowerAttack", BattlePrefabs);
            towerAttack.AddComponent<TrailRenderer>();
            towerAttack.AddComponent<ParticleController>();
            bm.EffectTowerAttack = towerAttack;
            var warp = Build.Obj("EffectWarpAttack", BattlePrefabs);
            warp.AddComponent<SpriteRenderer>().sprite = Build.BlankSprite("warp", 64, 64);
            warp.AddComponent<ParticleController>();
            bm.EffectWarpAttack = warp;
            // The jump effect's renderer has no sprite; its endAnimation at 0.5 is received by
            // JampAnimation.
            var jump = Build.Obj("EffectJump", BattlePrefabs);
            jump.AddComponent<SpriteRenderer>();
            jump.AddComponent<Animator>().events = new[] { ("endAnimation", 0.5f) };
            jump.AddComponent<JampAnimation>();
            bm.EffectJump = jump;
            bm.tutorial = tutorial;
            bm.player_hp = playerHp;
            bm.player_max_hp = maxHp;
            bm.player_now_hp = nowHp;
            bm.retire_window = retireWindow;
            bm.BattleStatrtSprite = startBanner;
            bm.ResultWindow = Result.gameObject;
            bm.ui_canvas = uiGroup;
            bm.game_manager = GameManager;
            bm.battle_bgm = Build.Clip("battle");
            bm.bomb_se = Build.Clip("bomb");
            bm.tower_attack_se = Build.Clip("tower_attack");
            bm.monster_attack_se = Build.Clip("monster_attack");
            bm.get_tower_se = Build.Clip("get_tower");
            bm.warp_se = Build.Clip("warp");
            bm.jump_se = Build.Clip("jump");
            // The same Fade is also given to both back buttons in LinkBattle.
            bm.fade = Fade;
            bm.CoinObject = CoinObject;

            // ---- BattleTapManager ----
            tap.Character = SoldierPrefab;
            // The tap manager clones the same soldier template that ButtleManager gets as
            // Character_Prefab.
            tap.TargetCirclePrefab = TargetCirclePrefab;
            tap.TargetCircleEnemyPrefab = EnemyCirclePrefab;
            // Target circles go under TargetCircles inside MapDatas, so they share the map's
            // offset.
            tap.Parent = circles;
            tap.send_per_text = sendPerText;
            tap.SendButtons = BattleSendButtons;
        }

        void BuildBattlePrefabs()
        {
            // Every template goes under BattlePrefabs. Sizes are in world units at 100 pixels per
            // unit, where 0.32 is one tile.
            var p = BattlePrefabs;

            // map chip and building: one template; MapCreateManager sets sprite, layer and collider,
            // attachManager adds TowerManager to the buildings. Child 0 is the editor's frame.
            var chip = BattleMapChipPrefab = Build.Obj("MapChip", p);
            chip.AddComponent<SpriteRenderer>();
            // 0.32 units square, the size of one 32-pixel tile.
            chip.AddComponent<BoxCollider2D>().size = new Vector2(0.32f, 0.32f);
            chip.AddComponent<MapChipData>();
            // The frame line starts hidden.
            Build.Obj("Line", chip, false).AddComponent<LineRenderer>();

            // soldier: the picture on child 0, a trigger on layer Character that meets map chips
            // and range circles while marching
            var soldier = SoldierPrefab = Build.Obj("Soldier", p);
            soldier.layer = LayerMask.NameToLayer("Character");
            Build.Obj("Sprite", soldier).AddComponent<SpriteRenderer>().sprite = Build.BlankSprite("chara", 32, 32);
            soldier.AddComponent<Animator>();
            var sc = soldier.AddComponent<BoxCollider2D>();
            sc.isTrigger = true;
            // A soldier's trigger is 0.16 units, half a tile.
            sc.size = new Vector2(0.16f, 0.16f);
            // A kinematic body lets the trigger report contacts while scripts move the soldier,
            // without gravity or collisions pushing it.
            soldier.AddComponent<Rigidbody2D>().isKinematic = true;
            soldier.AddComponent<CharacterManager>();
            soldier.AddComponent<CharacterAnimationManager>();

            // the summon tower's monster: picture on child 0
            var monster = MonsterPrefab = Build.Obj("Monster", p);
            Build.Obj("Sprite", monster).AddComponent<SpriteRenderer>().sprite = Build.BlankSprite("monster", 64, 64);
            monster.AddComponent<Animator>();
            monster.AddComponent<MonsterManager>();

            // range of castles and summon towers: scaled 5 by createAimCircle, so 1.6 units across
            var aim = AimCirclePrefab = Build.Obj("AimCircle", p);
            aim.AddComponent<SpriteRenderer>().sprite = Build.BlankSprite("aim_circle", 32, 32);
            // The collider is 0.32 units like the 32-pixel sprite, so after the 5x scale both span
            // 1.6 units.
            var ac = aim.AddComponent<BoxCollider2D>();
            ac.isTrigger = true;
            ac.size = new Vector2(0.32f, 0.32f);
            aim.AddComponent<AimCircleManager>();

            // the selection ring with its aiming line; the ring is one unit across (scaled to the
            // tower's width), the line grows up from its foot (its y scale is the length) and is
            // a trigger that meets blocking map chips
            var target = TargetCirclePrefab = Build.Obj("TargetCircle", p);
            Build.Obj("circle", target).AddComponent<SpriteRenderer>().sprite = Build.BlankSprite("target_circle", 100, 100);
            var line = Build.Obj("line", target);
            // A 4 x 3 pixel sprite with pivot (2, 0), which becomes the normalised pivot (0.5, 0),
            // the bottom centre. The 0.04 x 0.03 collider, raised 0.015, covers exactly the sprite
            // above that pivot, so a y scale lengthens both together.
            line.AddComponent<SpriteRenderer>().sprite = Build.BlankSprite("target_line", 4, 3, 2f, 0f);
            var lc = line.AddComponent<BoxCollider2D>();
            lc.isTrigger = true;
            lc.size = new Vector2(0.04f, 0.03f);
            lc.offset = new Vector2(0f, 0.015f);
            // The same kinematic setup as the soldier, so the line's trigger reports contacts.
            line.AddComponent<Rigidbody2D>().isKinematic = true;
            line.AddComponent<TargetLineManager>();

            var enemy = EnemyCirclePrefab = Build.Obj("TargetCircleEnemy", p);
            // The enemy ring is a single sprite with no aiming line.
            enemy.AddComponent<SpriteRenderer>().sprite = Build.BlankSprite("target_circle_enemy", 100, 100);

            // the ring gauge of a tower under attack: one ring per owner, a label per side
            var bar = DamageBarPrefab = Build.UI("DamageBar", p);
            // 100 x 100 UI pixels, matching the 100-pixel gauge sprites.
            bar.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
            var g = bar.AddComponent<GaugeManager>();
            // Six rings, gauge_0 to gauge_5, and five labels, text_1 to text_5; there is no
            // text_0.
            g.gauge_0 = BattleGauge("gauge_0", bar);
            g.gauge_1 = BattleGauge("gauge_1", bar);
            g.gauge_2 = BattleGauge("gauge_2", bar);
            g.gauge_3 = BattleGauge("gauge_3", bar);
            g.gauge_4 = BattleGauge("gauge_4", bar);
            g.gauge_5 = BattleGauge("gauge_5", bar);
            g.text_1 = Build.Text("text_1", bar);
            g.text_2 = Build.Text("text_2", bar);
            g.text_3 = Build.Text("text_3", bar);
            g.text_4 = Build.Text("text_4", bar);
            g.text_5 = Build.Text("text_5", bar);

            // a tower's strength
            var hp = HPTextPrefab = Build.UI("HP_Text", p);
            // Objects holding HP_Text are skipped by the Shell's screen listing.
            hp.AddComponent<Text>();
            hp.AddComponent<Outline>();
            hp.AddComponent<HP_Text>();
        }

        /// <summary>
        /// Each call makes a new blank 100 x 100 sprite, so no two rings share a sprite.
        /// </summary>
        Image BattleGauge(string name, GameObject parent)
        {
            return Build.Image(name, parent, Build.BlankSprite("gauge", 100, 100));
        }

        /// <summary>
        /// Returns the renderer; callers take its gameObject. Like the other effects, its
        /// endAnimation event comes at 0.5.
        /// </summary>
        SpriteRenderer BattleEffectPrefab(string name, int w, int h)
        {
            var e = Build.Obj(name, BattlePrefabs);
            var sr = e.AddComponent<SpriteRenderer>();
            sr.sprite = Build.BlankSprite(name, w, h);
            e.AddComponent<Animator>().events = new[] { ("endAnimation", 0.5f) };
            e.AddComponent<EffectManager>();
            return sr;
        }

        void BattleSendButton(string name, float per, Vector2 pos)
        {
            var tap = BattleTap;
            // The tap manager is copied into a local, so the click calls sendSoldier on the
            // BattleTap set at build time with this button's share. BattleTap must already be
            // assigned.
            var b = Build.Button(name, BattleSendButtons, per + "%", () => tap.sendSoldier(per));
            // Each button is 56 x 56 pixels, centred 64 pixels from the target.
            b.GetComponent<RectTransform>().sizeDelta = new Vector2(56, 56);
            b.transform.localPosition = pos;
            b.gameObject.AddComponent<RotateButton>();
        }

        /// <summary>
        /// Eleven panels, one for each tutorial stage: 1 to 5, 13, 14, 20, 21, 27 and 34. Each goes
        /// to the TutorialManager field with the same number.
        /// </summary>
        TutorialManager BuildBattleTutorial()
        {
            var go = Build.UI("Tutorial", BattleScreen);
            BattleStretch(go);
            var t = go.AddComponent<TutorialManager>();
            t.tutorial_1 = BattleTutorialPanel(go, 1, TextData.TextType.text_tutorial_1);
            t.tutorial_2 = BattleTutorialPanel(go, 2, TextData.TextType.text_tutorial_2);
            t.tutorial_3 = BattleTutorialPanel(go, 3, TextData.TextType.text_tutorial_3);
            t.tutorial_4 = BattleTutorialPanel(go, 4, TextData.TextType.text_tutorial_4);
            t.tutorial_5 = BattleTutorialPanel(go, 5, TextData.TextType.text_tutorial_5);
            t.tutorial_13 = BattleTutorialPanel(go, 13, TextData.TextType.text_tutorial_13);
            t.tutorial_14 = BattleTutorialPanel(go, 14, TextData.TextType.text_tutorial_14);
            t.tutorial_20 = BattleTutorialPanel(go, 20, TextData.TextType.text_tutorial_20);
            t.tutorial_21 = BattleTutorialPanel(go, 21, TextData.TextType.text_tutorial_21);
            t.tutorial_27 = BattleTutorialPanel(go, 27, TextData.TextType.text_tutorial_27);
            t.tutorial_34 = BattleTutorialPanel(go, 34, TextData.TextType.text_tutorial_34);
            return t;
        }

        GameObject BattleTutorialPanel(GameObject parent, int stage, TextData.TextType text)
        {
            // Panels start hidden. A panel is named after its stage, such as "Tutorial13", with
            // children "Tutorial13Text" and "Tutorial13Close".
            var panel = Build.UI("Tutorial" + stage, parent, false);
            panel.AddComponent<Image>();
            panel.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 240);
            panel.transform.localPosition = new Vector3(0f, -300f, 0f);
            Build.LocText("Tutorial" + stage + "Text", panel, text);
            // The OK button has no handler of its own; CloseOn gives it the CloseButton listener
            // that closes this panel.
            Build.CloseOn(Build.Button("Tutorial" + stage + "Close", panel, "OK", null), panel);
            return panel;
        }

        GameObject BuildRetireWindow()
        {
            var bm = Battle;
            // Build.Window gives a hidden 560 x 400 window, which is then resized.
            var w = Build.Window("RetireWindow", BattleScreen);
            w.GetComponent<RectTransform>().sizeDelta = new Vector2(520, 320);
            Build.LocText("RetireText", w, TextData.TextType.text_check_retire);

            // leave: time runs again, the window closes and the fade goes back where play began
            var yes = Build.LocButton("RetireYes", w, TextData.TextType.button_retire, bm.offRetireWindow);
            // Yes has three listeners, added in this order: offRetireWindow from LocButton, the
            // CloseButton, then RetireBack.OnButton.
            Build.CloseOn(yes, w);
            // RetireBack's target screens and fade are set later by LinkBattle.
            RetireBack = yes.gameObject.AddComponent<GameMainBackButton>();
            yes.onClick.AddListener(RetireBack.OnButton);

            // go on: time runs again and the window closes
            Build.CloseOn(Build.Button("RetireNo", w, "Continue", bm.offRetireWindow), w);
            // Continue has two listeners: offRetireWindow and the CloseButton.
            return w;
        }

        ResultWindowManager BuildResultWindow()
        {
            var bm = Battle;
            // A full-screen hidden UI, not a Window, so it has no Image of its own. Its
            // CanvasGroup is shared by ResultWindowManager and the loading cover below.
            var w = Build.UI("ResultWindow", BattleScreen, false);
            BattleStretch(w);
            var canvas = w.AddComponent<CanvasGroup>();
            var r = w.AddComponent<ResultWindowManager>();

            var flash = Build.Image("Flash", w).gameObject;
            BattleStretch(flash);
            // The flash ends through its endAnimation event at 0.5 and starts hidden.
            flash.AddComponent<Animator>().events = new[] { ("endAnimation", 0.5f) };
            flash.AddComponent<EndAnimation>();
            flash.SetActive(false);

            var failed = Build.Text("Failed", w, "Failed").gameObject;
            // Failed and Clear share y 330, 150 pixels below the top. Failed's endAnimation comes
            // at 1; Clear's Animator has no events.
            failed.transform.localPosition = new Vector3(0f, 330f, 0f);
            failed.AddComponent<Animator>().events = new[] { ("endAnimation", 1f) };
            failed.AddComponent<FaildAnimation>();
            failed.SetActive(false);
            var clear = Build.Text("Clear", w, "Clear").gameObject;
            clear.transform.localPosition = new Vector3(0f, 330f, 0f);
            clear.AddComponent<Animator>();
            clear.SetActive(false);

            var panel = Build.UI("ResultPanel", w);
            panel.AddComponent<Image>();
            panel.GetComponent<RectTransform>().sizeDelta = new Vector2(560, 560);

            // The name "Stars" lets the Shell print this object as a star row.
            var stars = Build.UI("Stars", panel);
            stars.transform.localPosition = new Vector3(0f, 180f, 0f);
            // The three stars sit at x -120, 0 and 120 in the row.
            r.Star_Easy = BattleResultStar("StarEasy", stars, -120f);
            r.Star_Normal = BattleResultStar("StarNormal", stars, 0f);
            r.Star_Hard = BattleResultStar("StarHard", stars, 120f);

            // The experience slider runs from 0 to 100 and starts at 0.
            var exp = Build.Slider("Exp", panel, 0, 100, 0);
            exp.transform.localPosition = new Vector3(0f, 60f, 0f);
            var getCoin = Build.UI("GetCoin", panel, false);
            Build.Text("GetCoinLabel", getCoin, "Coin +1");
            // The coin display starts hidden, with its count in GetCoinText.
            var coinMgr = getCoin.AddComponent<CoinObjectManager>();
            coinMgr.coin_text = Build.Text("GetCoinText", getCoin, "0");

            var good = Build.Button("ResultLike", panel, "Like", r.OnGoodButton);
            good.transform.localPosition = new Vector3(-120f, -80f, 0f);
            var tweet = Build.Button("ResultShare", panel, "Share", Share.OnShare);
            tweet.transform.localPosition = new Vector3(120f, -80f, 0f);

            // Both lower buttons call OnAdButton first. Back then runs its GameMainBackButton, and
            // Retry then runs ButtleManager's startResetGame.
            var back = Build.Button("ResultBack", panel, "Back", r.OnAdButton);
            back.transform.localPosition = new Vector3(-120f, -200f, 0f);
            ResultBack = back.gameObject.AddComponent<GameMainBackButton>();
            // ResultBack's targets are set later by LinkBattle.
            back.onClick.AddListener(ResultBack.OnButton);
            var retry = Build.Button("ResultRetry", panel, "Retry", r.OnAdButton);
            retry.transform.localPosition = new Vector3(120f, -200f, 0f);
            retry.onClick.AddListener(bm.startResetGame);

            // shown while the like is sent
            var loading = Build.UI("ResultLoading", w, false);
            BattleStretch(loading);
            // This cover locks the result's CanvasGroup. Its Black image is left active here,
            // while Build.Loading hides its own.
            var lm = loading.AddComponent<LoadingManager>();
            lm.canvas = new CanvasGroup[] { canvas };
            lm.black = Build.Image("Black", loading).gameObject;

            r.Flash = flash;
            r.canvas = canvas;
            r.canvas_parent = panel;
            r.GoodButton = good;
            r.Stars = stars;
            r.spriteData = SpriteData;
            r.Loading = loading;
            r.TweetButton = tweet.gameObject;
            r.exp_slider = exp;
            r.get_coin_object = getCoin;
            r.win_bgm = Build.Clip("win");
            r.lose_bgm = Build.Clip("lose");
            r.coin_se = Build.Clip("coin");
            // The database and ads objects come from the World.
            r.db_manager = DB;
            r.ad = Ads;
            return r;
        }

        /// <summary>A star image; child 0 plays the new-star animation (lights the star, rings).</summary>
        GameObject BattleResultStar(string name, GameObject parent, float x)
        {
            // The star's Image gets no sprite here.
            var star = Build.Image(name, parent).gameObject;
            star.transform.localPosition = new Vector3(x, 0f, 0f);
            var effect = Build.Image(name + "New", star).gameObject;
            // The child's events are onSE at 0.2 and changeStar at 0.5; it stays hidden until
            // played.
            effect.AddComponent<Animator>().events = new[] { ("onSE", 0.2f), ("changeStar", 0.5f) };
            var sa = effect.AddComponent<StarAnimation>();
            sa.game_manager = GameManager;
            sa.get_star_se = Build.Clip("get_star");
            effect.SetActive(false);
            return star;
        }

        void LinkBattle()
        {
            // Both back buttons get the same targets. This needs BuildBattle done first, or
            // RetireBack and ResultBack are null, and needs StageSelect, EveryOneMap, MapEditor
            // and Fade already built.
            foreach (var back in new[] { RetireBack, ResultBack })
            {
                back.Main = GameMain;
                back.StageSelect = StageSelect;
                back.EveryOneMap = EveryOneMap;
                back.MapEditor = MapEditor;
                back.fade = Fade;
            }
        }

        static void BattleStretch(GameObject go)
        {
            // Only the size changes; position and anchors stay as built, so the object fills the
            // canvas only when it sits at the centre.
            go.GetComponent<RectTransform>().sizeDelta = new Vector2(640, 960);
        }
    }
}
