/*
 * Builds the shared-maps screen under its own EveryOneMap root. It creates the list manager and a
 * MapCreateManager that draws map previews from a chip prefab. The list sits on one canvas, whose
 * CanvasGroup is handed to the loading cover, and the policy windows sit on a second canvas. The
 * error window goes on the common Canvas, and at the end every built piece is wired into
 * EveryOneMapManager's fields. It reads DB, GameManager, MapChipMaster, SpriteData, ColorData,
 * TitleBgm and CoinObject, so BuildCommon must run first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    // the shared maps screen (also the editor's own-map list: the title's editor button sets
    // GameMode.map_editor and opens this screen, whose "new map" button opens World.MapEditor)
    public partial class World
    {
        // Read by LinkCommon (DBManager.ErrorWindow / every_map) and by the stage detail's online back
        // button (BackStageSelectButton.stage_canvas).
        public GameObject ErrorWindow;
        /// <summary>
        /// Assigned here and handed to DB.every_map by LinkCommon, so LinkCommon has to run after
        /// BuildOnline.
        /// </summary>
        public EveryOneMapManager EveryOneMapManager;
        public CanvasGroupController EveryOneMapCanvas;

        void BuildOnline()
        {
            EveryOneMap = Build.Obj("EveryOneMap", null, false);
            var em = EveryOneMapManager = EveryOneMap.AddComponent<EveryOneMapManager>();

            // previews of the listed maps
            var create = EveryOneMap.AddComponent<MapCreateManager>();
            // The preview chip carries a renderer, MapChipData, a 2D collider and a child named
            // Line, and is given to MapCreateManager as its map_chip_prefab.
            var chip = EditorPrefab("OnlineMapChip");
            chip.AddComponent<SpriteRenderer>();
            chip.AddComponent<MapChipData>();
            chip.AddComponent<BoxCollider2D>();
            Build.Obj("Line", chip, false);
            create.map_chip_prefab = chip;
            create.map_chip_master = MapChipMaster;
            create.spriteData = SpriteData;
            create.colorData = ColorData;

            // the list: locked by the loading cover
            var canvasObj = Build.ScreenCanvas("Canvas", EveryOneMap);
            // This group is passed to Build.Loading below, so the cover acts on this canvas only
            // and leaves WindowCanvas alone.
            var group = canvasObj.AddComponent<CanvasGroup>();
            var canvas = EveryOneMapCanvas = canvasObj.AddComponent<CanvasGroupController>();
            Build.LocText("Title", canvasObj, TextData.TextType.everyone_maps);

            // The two page roots reach em as SelectButtonParent1 and SelectButtonParent2.
            var page1 = Build.UI("Page1", canvasObj);
            var page2 = Build.UI("Page2", canvasObj);

            // one map of the list: its preview under MapData, name and likes
            var mapButton = EditorPrefab("OnlineMapButton");
            mapButton.AddComponent<RectTransform>();
            mapButton.AddComponent<Image>();
            var select = mapButton.AddComponent<OnlineMapSelectButton>();
            // The listener is bound to this object's own OnlineMapSelectButton, so each copy of
            // the prefab calls its own component.
            mapButton.AddComponent<Button>().onClick.AddListener(select.OnButtn);
            Build.UI("MapData", mapButton);
            Build.Text("Text", mapButton);
            Build.Text("Good_Num", mapButton);

            var sort = Build.Button("SortButton", canvasObj, "", em.changeSortMode);
            // This needs a child named Text under the button, and GetComponent on a missing child
            // would throw.
            var sortText = sort.transform.Find("Text").GetComponent<Text>();

            var idInput = Build.InputField("IdInput", canvasObj);
            // onEndEdit passes the typed string straight to em.searchStage.
            idInput.onEndEdit.AddListener(em.searchStage);

            // the editor's own-map list: a new map
            var newMap = Build.LocButton("NewMapButton", canvasObj, TextData.TextType.text_create_map, null);
            SceneChange(newMap, EveryOneMap, MapEditor, GameManager.GameMode.map_editor);

            var next = Build.Button("NextPage", canvasObj, ">", em.NextButton);
            var prev = Build.Button("PrevPage", canvasObj, "<", em.PrevButton);
            Build.Button("MapsBackTitle", canvasObj, "Title", GameManager.backTitle);

            // windows over the list (not locked by the loading cover)
            var windows = Build.ScreenCanvas("WindowCanvas", EveryOneMap);

            var loading = Build.Loading("Loading", windows, group);

            var policyText = Build.Window("PrivacyPolicyWindow", windows);
            var pp = policyText.AddComponent<PrivacyPolicy>();
            pp.Japanese = Build.Text("Japanese", policyText, "プライバシーポリシー").gameObject;
            pp.English = Build.Text("English", policyText, "Privacy Policy").gameObject;
            Build.CloseOn(Build.Button("ClosePolicyText", policyText, "Close", null), policyText);

            var policy = Build.Window("PolicyWindow", windows);
            Build.LocText("Title", policy, TextData.TextType.text_check_policy_title);
            Build.LocText("Text", policy, TextData.TextType.text_conf_policy);
            // ReadPolicy opens the policy text without closing the consent window, so closing the
            // text leaves the consent window showing.
            Build.OpenOn(Build.LocButton("ReadPolicy", policy, TextData.TextType.text_read_policy, null), policyText);
            var agree = Build.LocButton("AgreePolicy", policy, TextData.TextType.text_agree_policy, em.agreePolicy);
            Build.CloseOn(agree, policy);
            // Disagreeing closes the consent window and returns to the title through
            // GameManager.backTitle.
            var disagree = Build.LocButton("DisagreePolicy", policy, TextData.TextType.text_disagree_policy, GameManager.backTitle);
            Build.CloseOn(disagree, policy);

            // the server error window: over every screen (upload, list, like)
            var err = ErrorWindow = Build.Window("ErrorWindow", Canvas);
            // Its parent is the common Canvas rather than EveryOneMap, so it stays visible while
            // this screen's root is inactive.
            Build.LocText("Title", err, TextData.TextType.text_error_communication_title);
            Build.LocText("Text", err, TextData.TextType.text_error_communication_notice);
            // Building the DB.Retry delegate throws if DB is still null, which is another reason
            // BuildCommon must come first.
            Build.CloseOn(Build.Button("Retry", err, "Retry", DB.Retry), err);
            Build.CloseOn(Build.Button("ErrorBackTitle", err, "Title", GameManager.backTitle), err);

            // Each reference is copied into em at this point, so StageDetailManager must already
            // be set, or em.stage_detail stays null.
            em.map_create_manager = create;
            em.db_manager = DB;
            em.button_prefab = mapButton;
            em.SelectButtonParent1 = page1;
            em.SelectButtonParent2 = page2;
            em.change_sort_button_text = sortText;
            em.LoadingObject = loading;
            em.SortButton = sort.gameObject;
            em.IdInput = idInput.gameObject;
            em.MapEdtor = newMap.gameObject;
            em.canvas = canvas;
            em.search_input = idInput;
            em.CheckPolicyWindow = policy;
            em.game_manager = GameManager;
            em.title_bgm = TitleBgm;
            em.nextButton = next.gameObject;
            em.prevButton = prev.gameObject;
            // This is the common coin display built in BuildCommon, shared with the other screens.
            em.CoinObject = CoinObject;
            em.stage_detail = StageDetailManager;
        }
    }
}
