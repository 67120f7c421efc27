/*
 * Holds app-wide settings and services that other screens call on. Awake loads saved progress and
 * volumes into GameData and sets the tile grid; saveData writes the same values back under the
 * same tags. It plays music and sound effects and starts the fade to the title. backTitle sets the
 * shared server_save_state to back_title, which waiting loops elsewhere check so they can stop.
 * createScreenshotTexture renders a map JSON into a 640×960 PNG in the persistent data folder.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameManager : MonoBehaviour {

    public StageDetailManager stageDtailManager;
    public Text coin_text;

    public AudioSource BGM_Source;
    public AudioSource SE_Source;

    /// <summary>
    /// Grid values shared as statics; setSize overwrites the tile fields, and Awake calls it with
    /// small, so 18×24 tiles of 0.32 apply after startup.
    /// </summary>
    public static float screen_width = 5.78f;
    public static float screen_height = 7.68f;
    public static float tile_size = 0.64f;
    public static int tile_num_x = 10;
    public static int tile_num_y = 13;


    public AudioClip button_se;

    public Font japanese_font;
    public Font default_font;

    public FadeOut fade;

    public GameObject Title;
    public GameObject[] CloseObjects;


    public enum Difficulty {
        easy,
        normal,
        hard
    };

    public enum MapType {
        normal,
        volc,
        snow,
        sand,
        dark
    }

    public enum TowerType {
        normal,
        castle,
        cave,
        summon,
        warp
    }

    public enum GameMode {
        title,
        stage_select,
        battle,
        everyone_map,
        map_editor,
        battle_start,
        battle_end,
        test_play,
        reset,
    }

    public enum RetryStatus {
        none,
        yes,
        no
    }

    /// <summary>
    /// Progress of server work, held in GameData.server_save_state and polled each frame by waiting
    /// coroutines.
    /// </summary>
    public enum ServerStatus {
        none,
        start,
        count,
        map_save,
        send_good,
        load_map,
        loaded,
        failed_count,
        failed_map_save,
        failed_send_good,
        failed_load_map_sort,
        failed_load_map_id,
        faild_save_user,
        faild_load_user,
        notfound,
        back_title,
        faild_user_count,
        check_policy
    }

    public SpriteData spriteData;
    public MapChipMasterData map_chip_master;
    public ColorData colorData;

    void Awake() {
        // Single touch and 30 frames per second for the whole app.
        Input.multiTouchEnabled = false;
        Application.targetFrameRate = 30;

        if ( TextData.language == "jp" ) {
            TextData.font = this.japanese_font;
        }
        else {
            TextData.font = this.default_font;
        }

        // Saved values are read only when a SAVE file exists; otherwise GameData keeps its
        // defaults. stage_state entries are read as stage_state_0 up to the saved count minus one.
        if ( ES2.Exists("SAVE") ) {
            int stage_state_num = ES2.Load<int>("SAVE?tag=stage_state_num");

            GameData.coin = ES2.Load<int>("SAVE?tag=coin");
            GameData.difficulty = ES2.Load<Difficulty>("SAVE?tag=difficulty");
            GameData.clear_stage = ES2.Load<int>("SAVE?tag=clear_stage");
            GameData.play_time = ES2.Load<float>("SAVE?tag=play_time");
            GameData.good_stage_ids = ES2.LoadList<long>("SAVE?tag=good_stage_ids");
            GameData.is_policy = ES2.Load<bool>("SAVE?tag=is_policy");

            GameData.exp = ES2.Load<int>("SAVE?tag=exp");

            this.BGM_Source.volume = ES2.Load<float>("SAVE?tag=bgm");
            this.SE_Source.volume = ES2.Load<float>("SAVE?tag=se");

            GameData.is_map_editor_on = ES2.Load<bool>("SAVE?tag=map_editor_open");

            GameData.is_review = ES2.Load<bool>("SAVE?tag=is_review");

            for ( int i = 0; i < stage_state_num; ++i ) {
                GameData.stage_state.Add(i, ES2.LoadDictionary<string, bool>("SAVE?tag=stage_state_" + i));
            }
        }

        setSize();
        // Adding 0 only refreshes the coin label with the loaded amount.
        changeCoin(0);
    }

    // Start is called before the first frame update
    void Start() {


    }

    // Update is called once per frame
    void Update() {
        // Unscaled time, so play time keeps counting while timeScale is 0.
        GameData.play_time += Time.unscaledDeltaTime;
    }

    public void setSize(bool small = true) {
        // Small is the default: 18×24 tiles of 0.32 units; otherwise 10×13 tiles of 0.64.
        if ( small ) {
           
            tile_num_x = 18;
            tile_num_y = 24;
            tile_size = 0.32f;
        }
        else {

            tile_num_x = 10;
            tile_num_y = 13;
            tile_size = 0.64f;
        }
    }

    public void backTitle() {
        // Setting back_title first lets polling coroutines stop before the fade replaces
        // CloseObjects with Title.
        GameData.server_save_state = ServerStatus.back_title;
        List<GameObject> list = new List<GameObject>();
        for ( int i = 0; i < this.CloseObjects.Length; ++i ) {
            list.Add(CloseObjects[i]);
        }
        this.fade.gameObject.SetActive(true);
        this.fade.changeSceneWithObjects(list, Title);
    }

    public void changeCoin( int num ) {
        GameData.coin += num;
        coin_text.text = GameData.coin.ToString();
    }

    public void changeCoinText() {
        coin_text.text = GameData.coin.ToString();
    }
    public void saveData() {
        // The count is written first and each stage_state entry under its own key. Awake reads
        // keys 0 to count-1, so the round trip holds when keys run from 0 without gaps.
        ES2.Save<int>(GameData.stage_state.Count, "SAVE?tag=stage_state_num");

        foreach ( var pair in GameData.stage_state ) {
            ES2.Save<string, bool>(pair.Value, "SAVE?tag=stage_state_" + pair.Key);
        }
        ES2.Save<int>(GameData.coin, "SAVE?tag=coin");
        ES2.Save<Difficulty>(GameData.difficulty, "SAVE?tag=difficulty");
        ES2.Save<int>(GameData.clear_stage, "SAVE?tag=clear_stage");
        ES2.Save<float>(GameData.play_time, "SAVE?tag=play_time");
        ES2.Save<long>(GameData.good_stage_ids, "SAVE?tag=good_stage_ids");
        ES2.Save<bool>(GameData.is_policy, "SAVE?tag=is_policy");
        ES2.Save<int>(GameData.exp, "SAVE?tag=exp");
        ES2.Save<float>(this.BGM_Source.volume, "SAVE?tag=bgm");
        ES2.Save<float>(this.SE_Source.volume, "SAVE?tag=se");
        ES2.Save<bool>(GameData.is_map_editor_on, "SAVE?tag=map_editor_open");
        ES2.Save<bool>(GameData.is_review, "SAVE?tag=is_review");
    }



    public void createScreenshotTexture(string json) {
        // Canvas of 20×30 cells, 32 pixels each.
        Texture2D texture = new Texture2D(640, 960, TextureFormat.RGBA32, false);

        MapJsonData map_json = JsonUtility.FromJson<MapJsonData>(json);

        // Pixels of the base tile for this map type, cut from the sprite's rectangle in its atlas.
        Color[] base_pixels = spriteData.map_chip[(int)map_json.map_type].texture.GetPixels(
            (int)spriteData.map_chip[(int)map_json.map_type].textureRect.x,
            (int)spriteData.map_chip[(int)map_json.map_type].textureRect.y,
            (int)spriteData.map_chip[(int)map_json.map_type].textureRect.width,
            (int)spriteData.map_chip[(int)map_json.map_type].textureRect.height);

        Debug.Log("color:" + base_pixels[1]);

        // Repeats the base tile over the whole canvas in 32-pixel steps.
        for ( int y = 0; y < 30; ++y ) {
            for ( int x = 0; x < 20; ++x ) {
                texture.SetPixels(32 * x, 32 * y, (int)spriteData.map_chip[(int)map_json.map_type].textureRect.width, (int)spriteData.map_chip[(int)map_json.map_type].textureRect.height, base_pixels);
            }
        }

        int chip_id;

        for ( int i = 0; i < map_json.m_t.Length; ++i ) {
            // Chip id is the map type's offset plus the map-chip offset plus the tile's own index.
            chip_id = map_chip_master.getMapNumber(map_json.map_type) + map_chip_master.map_number + map_json.m_i[i];

            Vector2 pos = getTileNameToVector(map_json.m_t[i]);

            for ( int y = 0; y < MapChipMasterData.map_chip[map_json.map_type][chip_id].sprite.textureRect.height; ++y ) {
                for ( int x = 0; x < MapChipMasterData.map_chip[map_json.map_type][chip_id].sprite.textureRect.width; ++x ) {
                    Color chip = MapChipMasterData.map_chip[map_json.map_type][chip_id].sprite.texture.GetPixel((int)MapChipMasterData.map_chip[map_json.map_type][chip_id].sprite.textureRect.x + x, (int)MapChipMasterData.map_chip[map_json.map_type][chip_id].sprite.textureRect.y + y );
                    // Transparent pixels are skipped so the base shows through. Partly transparent
                    // ones are blended over the base tile pixel at the same x,y: alpha 0.25 gives
                    // 0.75 base plus 0.25 chip.
                    if ( chip.a == 0 ) {
                        continue;
                    }
                    if ( chip.a != 1 ) {
                        Color b = spriteData.map_chip[(int)map_json.map_type].texture.GetPixel(
                            (int)spriteData.map_chip[(int)map_json.map_type].textureRect.x + x,
                            (int)spriteData.map_chip[(int)map_json.map_type].textureRect.y + y);
                        chip = b * (1f - chip.a) + chip * chip.a;
                        chip.a = 1f;
                    }
                    // Cell (x,y) goes at pixel (32x+32, 32y+96), leaving one cell on the left and
                    // three at the bottom.
                    texture.SetPixel((int)pos.x * 32 + x + 32, (int)pos.y * 32 + y + 96, chip);
                }
            }
        }
        // Buildings follow the same steps with the build-chip offset and are drawn after, so they
        // cover map chips.
        for ( int i = 0; i < map_json.b_t.Length; ++i ) {
            chip_id = map_chip_master.getMapNumber(map_json.map_type) + map_chip_master.build_number + map_json.b_i[i];

            Vector2 pos = getTileNameToVector(map_json.b_t[i]);

            for ( int y = 0; y < MapChipMasterData.build_chip[map_json.map_type][chip_id].sprite.textureRect.height; ++y ) {
                for ( int x = 0; x < MapChipMasterData.build_chip[map_json.map_type][chip_id].sprite.textureRect.width; ++x ) {
                    Color chip = MapChipMasterData.build_chip[map_json.map_type][chip_id].sprite.texture.GetPixel((int)MapChipMasterData.build_chip[map_json.map_type][chip_id].sprite.textureRect.x + x, (int)MapChipMasterData.build_chip[map_json.map_type][chip_id].sprite.textureRect.y + y);
                    if ( chip.a == 0 ) {
                        continue;
                    }
                    if ( chip.a != 1 ) {
                        Color b = spriteData.map_chip[(int)map_json.map_type].texture.GetPixel(
                            (int)spriteData.map_chip[(int)map_json.map_type].textureRect.x + x,
                            (int)spriteData.map_chip[(int)map_json.map_type].textureRect.y + y);
                        chip = b * (1f - chip.a) + chip * chip.a;
                        chip.a = 1f;
                    }
                    // An owned building is tinted by multiplying each channel by the owner colour;
                    // the 255 factors cancel, so chip red 0.8 with owner red 0.5 gives 0.4.
                    if (map_json.o[i] != OwnerDatas.Owner.none ) {
                        Color owner_color = colorData.character_color[(int)map_json.o[i]];

                        float r = (chip.r * 255f) * ((owner_color.r * 255) / 255f);
                        float g = (chip.g * 255f) * ((owner_color.g * 255) / 255f);
                        float b = (chip.b * 255f) * ((owner_color.b * 255) / 255f);

                        chip = new Color(r / 255f, g / 255f, b / 255f, 1f);
                    }
                    chip.a = 1f;
                    texture.SetPixel((int)pos.x * 32 + x + 32, (int)pos.y * 32 + y + 96, chip);
                }
            }
        }




        // Apply commits the SetPixel calls. After encoding, the texture is destroyed and the PNG
        // overwrites screenshot.png in persistentDataPath.
        texture.Apply();

        byte[] bytes = texture.EncodeToPNG();
        Destroy(texture);

        System.IO.File.WriteAllBytes(Application.persistentDataPath + "/screenshot.png", bytes);
    }

    Vector2 getTileNameToVector(string name) {
        // Tile names are x_y: "3_5" gives (3, 5); a name without two numeric parts throws.
        string[] tiles = name.Split('_');
        return new Vector2(int.Parse(tiles[0]), int.Parse(tiles[1]));
    }

    public void goReview() {
        // Opens the app's store page in the system browser; others opens the publisher's page.
        string url = "https://play.google.com/store/apps/details?id=jp.co.obmebex.encampmenthero";
        Application.OpenURL(url);
    }
    public void others() {
        string url = "https://play.google.com/store/apps/developer?id=ObmeBex";
        Application.OpenURL(url);
    }

    public void OnBGM( AudioClip audio ) {
        // Only a different clip restarts playback, so returning to a screen with the same music
        // keeps it playing.
        if ( this.BGM_Source.clip != audio ) {
            this.BGM_Source.clip = audio;
            this.BGM_Source.Play();
        }
    }


    public void OnSE( AudioClip audio ) {
        // The single SE source is reassigned and restarted, cutting off any effect still playing.
        this.SE_Source.clip = audio;
        this.SE_Source.Play();
    }


    public void StopBGM() {
        this.BGM_Source.Stop();
    }

    public void StartBGM() {
        this.BGM_Source.Play();
    }

    public void OnButtonSE() {
        OnSE(button_se);
    }

}
