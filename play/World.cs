using UnityEngine;

namespace Play
{
    /// <summary>
    /// The game's one scene, built in code: every screen's objects with the names, tags, layers,
    /// children and field values the scripts look up. Each screen is built in its own partial file.
    /// </summary>
    public partial class World
    {
        // Shared by every partial file: the camera and canvas (BuildCommon), the managers, and the
        // screen roots that the fade switches between (each made by its screen's Build method).
        public Camera Camera;
        public GameObject Canvas;
        public GameManager GameManager;
        public SpriteData SpriteData;
        public MapChipMasterData MapChipMaster;
        public ColorData ColorData;
        public FadeOut Fade;
        public admob Ads;
        public DBManager DB;
        public ShareManager Share;

        public GameObject Title;
        public GameObject StageSelect;
        public GameObject StageDetail;
        public GameObject GameMain;
        public GameObject EveryOneMap;
        public GameObject MapEditor;

        public static World Create()
        {
            EngineLoop.Reset();
            var world = new World();
            EngineLoop.BeginLoading();
            world.BuildCommon();
            world.BuildTitle();
            world.BuildBattle();
            world.BuildEditor();
            world.BuildOnline();
            world.LinkCommon();
            world.LinkTitle();
            world.LinkBattle();
            EngineLoop.EndLoading();
            return world;
        }
    }
}
