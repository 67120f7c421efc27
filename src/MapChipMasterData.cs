/*
 * Builds static lookup tables of map-chip and building masters from the sprite arrays of the
 * SpriteData on the same object, keyed first by map type and then by numeric ID. Awake clears the
 * tables and refills them, so readers must run after it. Each sprite array gets consecutive IDs
 * that start at a base plus a region offset. A parallel order list per map type keeps the
 * registration order. For buildings, the last three digits of an ID choose the hit-point range and
 * the tower type.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapChipMasterData : MonoBehaviour {

    private SpriteData sprite_data;

    /// <summary>
    /// Unity serializes public fields, so values set in the Inspector replace these defaults before
    /// Awake. IDs are the sum of base, region and optionally special, e.g. 10000 + 4000 + 100 =
    /// 14100 for the first volcano special chip.
    /// </summary>
    public int map_number       = 10000;
    public int build_number     = 20000;

    public int normal_number    = 1000;
    public int sand_number      = 2000;
    public int snow_number      = 3000;
    public int volc_number      = 4000;
    public int dark_number      = 5000;

    /// <summary>
    /// Special chips start 100 above their region's plain chips. A region's plain array must
    /// therefore hold at most 100 sprites, or its IDs run into the special block and Dictionary.Add
    /// throws on the repeated key.
    /// </summary>
    public int special_number   = 100;

    //マップチップマスター
    public static Dictionary<GameManager.MapType, Dictionary<int, MapChipMaster>> map_chip = new Dictionary<GameManager.MapType, Dictionary<int, MapChipMaster>>();
    //建物マスター
    public static Dictionary<GameManager.MapType, Dictionary<int, MapChipMaster>> build_chip = new Dictionary<GameManager.MapType, Dictionary<int, MapChipMaster>>();

    // マップチップ用順番
    public static Dictionary<GameManager.MapType, List<int>> map_chip_order = new Dictionary<GameManager.MapType, List<int>>();
    // 建物用順番
    public static Dictionary<GameManager.MapType, List<int>> build_chip_order = new Dictionary<GameManager.MapType, List<int>>();

    // Use this for initialization
    void Awake () {
        // GetComponent returns null when this GameObject has no SpriteData, and every registration
        // call below would then throw.
        sprite_data = GetComponent<SpriteData>();
        // The tables are static and outlive the component, so a second Awake starts them empty.
        map_chip.Clear();
        map_chip_order.Clear();
        build_chip.Clear();
        build_chip_order.Clear();
        //マップチップ登録
        setMapChip();
        //建物登録
        setBuildChip();
	}

    //マップチップをすべてリストに登録
    private void setMapChip(){
        //平原
        _setMapChip(GameManager.MapType.normal, sprite_data.parts_chip_normal, map_number + normal_number, false);
        //火山
        _setMapChip(GameManager.MapType.volc, sprite_data.parts_chip_volc, map_number + volc_number, false);
        // This runs after the plain volcano chips, so map_chip_order for volc reads 14000, 14001,
        // … and then 14100, 14101, ….
        _setMapChip(GameManager.MapType.volc, sprite_data.parts_chip_volc_special, map_number + volc_number + special_number, true);
        //雪原
        _setMapChip(GameManager.MapType.snow, sprite_data.parts_chip_snow, map_number + snow_number, false);
        _setMapChip(GameManager.MapType.snow, sprite_data.parts_chip_snow_special, map_number + snow_number + special_number, true);
        //砂漠
        _setMapChip(GameManager.MapType.sand, sprite_data.parts_chip_sand, map_number + sand_number, false);
        //暗闇(ラストダンジョン)
        _setMapChip(GameManager.MapType.dark, sprite_data.parts_chip_dark, map_number + dark_number, false);
    }
    //建物をすべてリストに登録
    private void setBuildChip()
    {
        //平原
        _setBuildChip(GameManager.MapType.normal, sprite_data.parts_build_normal, build_number + normal_number, false);
        //火山
        _setBuildChip(GameManager.MapType.volc, sprite_data.parts_build_volc, build_number + volc_number, false);
        //雪原
        _setBuildChip(GameManager.MapType.snow, sprite_data.parts_build_snow, build_number + snow_number, false);
        //砂漠
        _setBuildChip(GameManager.MapType.sand, sprite_data.parts_build_sand, build_number + sand_number, false);
        //暗闇(ラストダンジョン)
        _setBuildChip(GameManager.MapType.dark, sprite_data.parts_build_dark, build_number + dark_number, false);
    }

    /// <summary>
    /// マップなどの共通部分
    /// </summary>
    private void _setMapChip(GameManager.MapType type, Sprite[] s, int start_id, bool special_flag){
        // One instance is re-initialised on every pass. The table stores the result of mm.Clone(),
        // while the order list stores only the ID.
        MapChipMaster mm = new MapChipMaster();
        for (int i = 0; i < s.Length; i++)
        {
            mm.init(start_id, s[i], special_flag);

            // Dictionary.Add throws on a duplicate key; Awake empties the static tables first.
            if (!map_chip.ContainsKey(type))
            {
                map_chip.Add(type, new Dictionary<int, MapChipMaster>());
            }
            map_chip[type].Add(mm.id, mm.Clone());

            if (!map_chip_order.ContainsKey(type))
            {
                map_chip_order.Add(type, new List<int>());
            }
            // The order list keeps insertion order, which the Dictionary itself does not promise.
            map_chip_order[type].Add(mm.id);

            start_id ++;
        }
    }
    private void _setBuildChip(GameManager.MapType type, Sprite[] s, int start_id, bool special_flag)
    {
        MapChipMaster mm = new MapChipMaster();
        for (int i = 0; i < s.Length; i++)
        {
            mm.init(start_id, s[i], special_flag);
            // start_id equals mm.id here, so the HP range follows the ID, e.g. 21002 gives index 2
            // and the L bounds.
            mm.setHP(getMinHP(start_id), getMaxHP(start_id));

            if (!build_chip.ContainsKey(type))
            {
                build_chip.Add(type, new Dictionary<int, MapChipMaster>());
            }
            build_chip[type].Add(mm.id, mm.Clone());

            if (!build_chip_order.ContainsKey(type))
            {
                build_chip_order.Add(type, new List<int>());
            }
            build_chip_order[type].Add(mm.id);

            start_id++;
        }
    }

    //ナンバーを取得
    public int getMapNumber(GameManager.MapType type){
        // Any map type without a case leaves num at 0.
        int num = 0;
        switch (type) {
            case GameManager.MapType.normal:
                num = normal_number;
            break;
            case GameManager.MapType.sand:
                num = sand_number;
            break;
            case GameManager.MapType.snow:
                num = snow_number;
            break;
            case GameManager.MapType.volc:
                num = volc_number;
            break;
            case GameManager.MapType.dark:
                num = dark_number;
            break;
        }
        return num;
    }

    private int getMinHP(int id)
    {
        // Only the last three digits count, so every region maps alike: 21001 and 25001 both give
        // 1 and the M minimum. Indices above 4 fall back to S.
        int i = id % 1000;
        int num = 0;
        switch (i) {
            case 0:
                num = BuildingMasterData.MIN_BUILDING_S;
            break;
            case 1:
                num = BuildingMasterData.MIN_BUILDING_M;
                break;
            case 2:
                num = BuildingMasterData.MIN_BUILDING_L;
                break;
            case 3:
                num = BuildingMasterData.MIN_BUILDING_LL;
                break;
            case 4:
                num = BuildingMasterData.MIN_BUILDING_CASTLE;
                break;
            default:
                num = BuildingMasterData.MIN_BUILDING_S;
                break;
        }
        return num;
    }

    private int getMaxHP(int id)
    {
        // The index is the same as in getMinHP, but the fallback is the LL maximum, so 21005 gets
        // the S minimum with the LL maximum.
        int i = id % 1000;
        int num = 0;
        switch (i)
        {
            case 0:
                num = BuildingMasterData.MAX_BUILDING_S;
                break;
            case 1:
                num = BuildingMasterData.MAX_BUILDING_M;
                break;
            case 2:
                num = BuildingMasterData.MAX_BUILDING_L;
                break;
            case 3:
                num = BuildingMasterData.MAX_BUILDING_LL;
                break;
            case 4:
                num = BuildingMasterData.MAX_BUILDING_CASTLE;
                break;
            default:
                num = BuildingMasterData.MAX_BUILDING_LL;
                break;
        }
        return num;
    }

    //タワータイプを取得
    public GameManager.TowerType getTowerType(int id){
        // For building IDs, 21004 gives castle and 21005 to 21007 give cave, summon and warp. A
        // map-chip ID such as 14100 gives 100 and so normal.
        int i = id % 1000;
        GameManager.TowerType t = GameManager.TowerType.normal;
        switch (i)
        {
            case 4:
                t = GameManager.TowerType.castle;
                break;
            case 5:
                t = GameManager.TowerType.cave;
                break;
            case 6:
                t = GameManager.TowerType.summon;
                break;
            case 7:
                t = GameManager.TowerType.warp;
                break;
            default:
                t = GameManager.TowerType.normal;
                break;
        }
        return t;
    }
}
