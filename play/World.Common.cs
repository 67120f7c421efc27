using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Play
{
    // the common objects (camera, canvas, GameManager, TextData, SpriteData, MapChipMasterData, ColorData, FadeOut, admob, DBManager, ShareManager)
    public partial class World
    {
        /// <summary>The coin display (CoinObjectManager) on the common canvas; screens show and hide it.</summary>
        public GameObject CoinObject;
        /// <summary>The menu music: title, stage list and shared maps play this one clip, so it does not restart between them.</summary>
        public AudioClip TitleBgm;

        void BuildCommon()
        {
            ResetGameStatics();

            // ---- camera, canvas, event system ----
            var camObj = Build.Obj("Main Camera", null);
            camObj.tag = "MainCamera";
            camObj.transform.position = new Vector3(0f, 0f, -10f);
            Camera = camObj.AddComponent<Camera>();
            Camera.orthographic = true;
            Camera.orthographicSize = 4.8f;

            Canvas = Build.ScreenCanvas("Canvas", null);

            Build.Obj("EventSystem", null).AddComponent<EventSystem>();

            // ---- data (Awake order: TextData, SpriteData, MapChipMasterData, ColorData) ----
            Build.Obj("TextData", null).AddComponent<TextData>();

            var sprites = Build.Obj("SpriteData", null);
            sprites.tag = "Sprites";
            SpriteData = sprites.AddComponent<SpriteData>();
            FillSprites(SpriteData);
            MapChipMaster = sprites.AddComponent<MapChipMasterData>();   // reads SpriteData on its own object
            ColorData = sprites.AddComponent<ColorData>();

            // ---- the coin display (read by GameManager.Awake through coin_text) ----
            CoinObject = Build.UI("CoinObject", Canvas);
            CoinObject.GetComponent<RectTransform>().localPosition = new Vector3(220f, 440f, 0f);
            Build.Image("CoinIcon", CoinObject, Build.BlankSprite("coin", 32, 32));
            var coinText = Build.Text("CoinText", CoinObject, "0");
            CoinObject.AddComponent<CoinObjectManager>().coin_text = coinText;
            CoinObject.SetActive(false);

            // ---- GameManager (tag Manager) with its audio and the share ----
            var gmObj = Build.Obj("GameManager", null);
            gmObj.tag = "Manager";
            var gm = GameManager = gmObj.AddComponent<GameManager>();
            var bgm = gmObj.AddComponent<AudioSource>();
            bgm.loop = true;
            bgm.playOnAwake = false;
            var se = gmObj.AddComponent<AudioSource>();
            se.loop = false;
            se.playOnAwake = false;
            Share = gmObj.AddComponent<ShareManager>();   // gets GameManager from its own object

            TitleBgm = Build.Clip("title");

            gm.coin_text = coinText;
            gm.BGM_Source = bgm;
            gm.SE_Source = se;
            gm.button_se = Build.Clip("button");
            gm.japanese_font = new Font("japanese");
            gm.default_font = new Font("default");
            gm.spriteData = SpriteData;
            gm.map_chip_master = MapChipMaster;
            gm.colorData = ColorData;

            // ---- the white fade over the whole screen ----
            var fadeObj = Build.Obj("FadeOut", null);
            fadeObj.transform.position = new Vector3(0f, 0f, -5f);
            var fadeRenderer = fadeObj.AddComponent<SpriteRenderer>();
            fadeRenderer.sprite = Build.BlankSprite("fade", 640, 960);
            fadeRenderer.color = new Color(1f, 1f, 1f, 0f);
            fadeRenderer.sortingOrder = 1000;
            Fade = fadeObj.AddComponent<FadeOut>();
            Fade.sprite = fadeRenderer;
            fadeObj.SetActive(false);
            gm.fade = Fade;

            // ---- ads, with the window shown when a reward video gave a coin ----
            var coinWindow = Build.Window("GetCoinWindow", Canvas);
            coinWindow.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 240);
            Build.Image("Coin", coinWindow, Build.BlankSprite("coin", 32, 32));
            Build.Text("Text", coinWindow, "+1");
            Build.CloseOn(Build.Button("GetCoinOK", coinWindow, "OK", null), coinWindow);

            Ads = Build.Obj("admob", null).AddComponent<admob>();
            // Google's published test ad units (the real ones are the publisher's).
            Ads.Android_Banner = "ca-app-pub-3940256099942544/6300978111";
            Ads.Android_Interstitial = "ca-app-pub-3940256099942544/1033173712";
            Ads.Android_Reward = "ca-app-pub-3940256099942544/5224354917";
            Ads.game_manager = gm;
            Ads.GetCoinWindow = coinWindow;

            // ---- the online database (ErrorWindow and every_map come from the shared-maps screen, in LinkCommon) ----
            DB = Build.Obj("DBManager", null).AddComponent<DBManager>();
            DB.IdentityPoolId = "us-east-1:00000000-0000-0000-0000-000000000000";
        }

        void LinkCommon()
        {
            GameManager.Title = Title;
            GameManager.CloseObjects = new[] { StageSelect, StageDetail, GameMain, EveryOneMap, MapEditor };
            GameManager.stageDtailManager = StageDetailManager;

            Fade.battle_manager = Battle;

            DB.ErrorWindow = ErrorWindow;
            DB.every_map = EveryOneMapManager;
        }

        /// <summary>
        /// A fresh launch: the game's static state starts from its initial values, as in a new
        /// process (World.Create may run several times in one process, as the tests do).
        /// MapChipMasterData's tables are static; GameData's stage_state throws on Add when
        /// GameManager reads a save a second time. The initial values are those seen
        /// when World is first used (a type initializer cannot be run twice on .NET).
        /// </summary>
        static readonly System.Type[] gameStaticTypes = { typeof(GameData), typeof(MapChipMasterData),
            typeof(GameManager), typeof(UserData), typeof(BuildingMasterData) };
        static readonly List<KeyValuePair<System.Reflection.FieldInfo, object>> pristineStatics = SnapshotStatics();

        static List<KeyValuePair<System.Reflection.FieldInfo, object>> SnapshotStatics()
        {
            const System.Reflection.BindingFlags statics = System.Reflection.BindingFlags.Static
                | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
            var list = new List<KeyValuePair<System.Reflection.FieldInfo, object>>();
            foreach (var t in gameStaticTypes)
                foreach (var f in t.GetFields(statics))
                    if (!f.IsLiteral && !f.IsInitOnly)
                        list.Add(new KeyValuePair<System.Reflection.FieldInfo, object>(f, CopyValue(f.GetValue(null))));
            return list;
        }

        /// <summary>Lists and dictionaries are copied, so the game's changes never reach the snapshot.</summary>
        static object CopyValue(object v)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            var type = v.GetType();
            if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>)
                                       || type.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
                return System.Activator.CreateInstance(type, v);
            return v;
        }

        static void ResetGameStatics()
        {
            foreach (var p in pristineStatics) p.Key.SetValue(null, CopyValue(p.Value));
        }

        /// <summary>
        /// Blank placeholder art, every array as long as the code indexes it:
        /// characters and monsters by animation frame (12: three frames in four directions),
        /// tabs (selected, not), backgrounds and base tiles by MapType (5), map chips 32x32
        /// (0 forest, 1 mountain; 100 the special floor of volcano and snow), buildings 64x64
        /// by slot (0..3 normal S..LL, 4 castle, 5 cave, 6 summon, 7 warp), the editor's file
        /// icons (0 save, 1 test play, 2 upload, 3 leave).
        /// </summary>
        static void FillSprites(SpriteData s)
        {
            Sprite[] Set(string name, int n, int w, int h)
            {
                var a = new Sprite[n];
                for (int i = 0; i < n; i++) a[i] = Build.BlankSprite(name + "_" + i, w, h);
                return a;
            }
            s.chara1 = Set("chara_player", 12, 32, 32);
            s.chara2 = Set("chara_enemy1", 12, 32, 32);
            s.chara3 = Set("chara_enemy2", 12, 32, 32);
            s.chara4 = Set("chara_enemy3", 12, 32, 32);
            s.chara5 = Set("chara_enemy4", 12, 32, 32);
            s.monster_none = Set("monster_none", 12, 64, 64);
            s.monster1 = Set("monster_player", 12, 64, 64);
            s.monster2 = Set("monster_enemy1", 12, 64, 64);
            s.monster3 = Set("monster_enemy2", 12, 64, 64);
            s.monster4 = Set("monster_enemy3", 12, 64, 64);
            s.monster5 = Set("monster_enemy4", 12, 64, 64);

            s.tab = Set("tab", 2, 120, 60);
            s.maps = Set("map", 5, 578, 768);
            s.map_chip = Set("map_chip", 5, 32, 32);

            s.parts_chip_normal = Set("chip_normal", 2, 32, 32);
            s.parts_chip_sand = Set("chip_sand", 2, 32, 32);
            s.parts_chip_snow = Set("chip_snow", 2, 32, 32);
            s.parts_chip_snow_special = Set("chip_snow_special", 1, 32, 32);
            s.parts_chip_volc = Set("chip_volc", 2, 32, 32);
            s.parts_chip_volc_special = Set("chip_volc_special", 1, 32, 32);
            s.parts_chip_dark = Set("chip_dark", 2, 32, 32);

            s.parts_build_normal = Set("build_normal", 8, 64, 64);
            s.parts_build_sand = Set("build_sand", 8, 64, 64);
            s.parts_build_snow = Set("build_snow", 8, 64, 64);
            s.parts_build_volc = Set("build_volc", 8, 64, 64);
            s.parts_build_dark = Set("build_dark", 8, 64, 64);

            s.save_icons = Set("save_icon", 4, 64, 64);
            s.deleteButton = Build.BlankSprite("delete_button", 64, 64);
            s.removeButton = Build.BlankSprite("remove_button", 64, 64);
            s.skill_on = Build.BlankSprite("skill_on", 32, 32);
            s.skill_off = Build.BlankSprite("skill_off", 32, 32);
            s.stage_select_button = Build.BlankSprite("stage_select_button", 120, 120);
            s.stage_select_lock = Build.BlankSprite("stage_select_lock", 120, 120);
            s.star_none = Build.BlankSprite("star_none", 32, 32);
            s.star_on = Build.BlankSprite("star_on", 32, 32);
            s.star = Build.BlankSprite("star", 32, 32);
        }
    }
}
