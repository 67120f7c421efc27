/*
 * Builds a tile map from JSON. createMap reads MapJsonData, then finds or creates MapParent,
 * BuildParent and a Map background under the given parent. It takes ground chips and buildings
 * from ObjectPool and places them on a grid centred on the parent. Children left from an earlier
 * build are deactivated rather than destroyed. Buildings also get an owner colour, hit points, a
 * tower type and a pivot correction through adjustPivot. The is_game_map flag chooses between a
 * playable map with colliders and a scaled-down preview without them.
 */
using UnityEngine;
using DG.Tweening;

public class MapCreateManager : MonoBehaviour {
    public GameObject map_chip_prefab;
    public MapChipMasterData map_chip_master;
    public SpriteData spriteData;
    public ColorData colorData;
    // Use this for initialization
    void Start () {
        if (ES2.Exists ("STAGES?tag=1")) {
            var json = ES2.Load<string> ("STAGES?tag=1");
        }
    }
    /// <summary>
    /// Returns the map type read from the JSON. The arrays m_t/m_i and b_t/b_i/b_mh/b_h/o are read
    /// with the same index i in each loop, so each group must have matching lengths.
    /// </summary>
    public GameManager.MapType createMap (string json, GameObject parent, bool is_game_map = true) {
        MapJsonData deserialze_data = JsonUtility.FromJson<MapJsonData> (json);
        // The scale is reset first because a preview build shrinks the parent to 0.3 at the end,
        // and a later build on the same parent would otherwise inherit that scale.
        parent.transform.localScale = new Vector3 (1, 1, 1);
        GameObject map_parent;
        if (parent.transform.Find ("MapParent")) {
            map_parent = parent.transform.Find ("MapParent").gameObject;
            // Old tiles are only hidden here; the new tiles are requested from ObjectPool below.
            foreach (Transform child in map_parent.transform) {
                child.gameObject.SetActive (false);
            }
        } else {
            map_parent = new GameObject ();
            map_parent.name = "MapParent";
            map_parent.transform.SetParent (parent.transform);
            map_parent.transform.localPosition = new Vector3 (0, 0, 0);
        }
        GameObject build_parent;
        if (parent.transform.Find ("BuildParent")) {
            build_parent = parent.transform.Find ("BuildParent").gameObject;
            foreach (Transform child in build_parent.transform) {
                child.gameObject.SetActive (false);
            }
        } else {
            build_parent = new GameObject ();
            build_parent.name = "BuildParent";
            build_parent.transform.SetParent (parent.transform);
            build_parent.transform.localPosition = new Vector3 (0, 0, 0);
        }

        GameObject map;
        // The Map background is looked for first beside the parent (under the grandparent), then
        // under the parent, and is created under the parent only when neither has one. The parent
        // must itself have a parent for the first lookup.
        if (parent.transform.parent.Find ("Map")) {
            map = parent.transform.parent.Find ("Map").gameObject;
        } else if (parent.transform.Find ("Map")) {
            map = parent.transform.Find ("Map").gameObject;
        } else {
            map = new GameObject ();
            map.name = "Map";
            map.transform.SetParent (parent.transform);
            map.transform.localPosition = new Vector3 (0, 0, 0);
        }

        if (map.GetComponent<SpriteRenderer> ()) {
            // map_type is cast to int to index spriteData.maps, so the enum order must line up
            // with the sprite array.
            map.GetComponent<SpriteRenderer> ().sprite = spriteData.maps[(int) deserialze_data.map_type];
        } else {
            map.AddComponent<SpriteRenderer> ().sprite = spriteData.maps[(int) deserialze_data.map_type];
        }
        map.GetComponent<SpriteRenderer> ().sortingLayerName = "BackGround";
        map.GetComponent<SpriteRenderer> ().sortingOrder = 10;
        if (!is_game_map) {
            map.transform.localScale = new Vector3 (100f, 90f, 100f);
        }
        for (int i = 0; i < deserialze_data.m_t.Length; i++) {
            //タイルのポジション
            Vector2 tile_position_vector = getTileNameToVector (deserialze_data.m_t[i]);
            //座標変換
            Vector2 tile_position;
            // The grid is centred on the parent. For example, tile "3_5" with tile_num_x 10 and
            // tile_size 0.32 gives x = (3 - 5) * 0.32 + 0.16 = -0.48, the centre of that cell.
            tile_position.x = (tile_position_vector.x - GameManager.tile_num_x / 2) * GameManager.tile_size + (GameManager.tile_size / 2);
            tile_position.y = (tile_position_vector.y - GameManager.tile_num_y / 2) * GameManager.tile_size + (GameManager.tile_size / 2);

            GameObject g = ObjectPool.instance.GetGameObject (map_chip_prefab, tile_position, Quaternion.identity);
            g.transform.SetParent (map_parent.transform);
            g.name = deserialze_data.m_t[i];
            g.transform.localScale = new Vector3 (1, 1, 1);
            // SetParent keeps the world position, so the local z can be non-zero; it is forced to
            // 0 here.
            g.transform.localPosition = new Vector3 (g.transform.localPosition.x, g.transform.localPosition.y, 0);

            // The chip index is the map type's base plus the ground offset map_number plus the
            // per-tile index from the JSON. It is stored on MapChipData and picks the sprite from
            // the static map_chip table.
            int mapNumber = map_chip_master.getMapNumber (deserialze_data.map_type) + map_chip_master.map_number + deserialze_data.m_i[i];

            g.GetComponent<MapChipData> ().num = mapNumber;
            g.GetComponent<SpriteRenderer> ().sprite = MapChipMasterData.map_chip[deserialze_data.map_type][mapNumber].sprite;
            g.GetComponent<SpriteRenderer> ().color = new Color (1f, 1f, 1f, 1f);
            g.GetComponent<SpriteRenderer> ().sortingLayerName = "MapChip";
            g.layer = LayerMask.NameToLayer ("Maps");
            // Every chip hides the prefab's first child, so the prefab needs at least one child.
            g.transform.GetChild (0).gameObject.SetActive (false);
            if (is_game_map) {
                g.GetComponent<BoxCollider2D> ().enabled = true;
                g.GetComponent<BoxCollider2D> ().offset = new Vector2 (0, 0);
                // Ground colliders are fixed to one centred 0.32 square, the size of a tile.
                g.GetComponent<BoxCollider2D> ().size = new Vector2 (0.32f, 0.32f);
            } else {
                g.GetComponent<BoxCollider2D> ().enabled = false;
            }
        }

        for (int i = 0; i < deserialze_data.b_t.Length; i++) {
            Vector2 tile_position_vector = getTileNameToVector (deserialze_data.b_t[i]);
            //座標変換
            Vector2 tile_position;
            tile_position.x = (tile_position_vector.x - GameManager.tile_num_x / 2) * GameManager.tile_size + (GameManager.tile_size / 2);
            tile_position.y = (tile_position_vector.y - GameManager.tile_num_y / 2) * GameManager.tile_size + (GameManager.tile_size / 2);
            GameObject g = ObjectPool.instance.GetGameObject (map_chip_prefab, tile_position, Quaternion.identity);
            g.transform.SetParent (build_parent.transform);
            g.name = deserialze_data.b_t[i];
            g.transform.localScale = new Vector3 (1, 1, 1);
            g.transform.localPosition = new Vector3 (g.transform.localPosition.x, g.transform.localPosition.y, 0);

            // Buildings use build_number as their offset instead of map_number, so the same
            // per-tile index selects from the building range.
            int mapNumber = map_chip_master.getMapNumber (deserialze_data.map_type) + map_chip_master.build_number + deserialze_data.b_i[i];

            g.GetComponent<MapChipData> ().num = mapNumber;
            g.GetComponent<SpriteRenderer> ().sprite = MapChipMasterData.build_chip[deserialze_data.map_type][mapNumber].sprite;
            g.GetComponent<SpriteRenderer> ().sortingLayerName = "Tower";
            g.layer = LayerMask.NameToLayer ("Building");
            g.transform.GetChild (0).gameObject.SetActive (false);
            // This runs after localPosition is set, so the pivot shift is added on top of the grid
            // position.
            adjustPivot (g);

            // The owner enum is cast to int to index character_color, so a building is tinted with
            // its owner's colour.
            g.GetComponent<SpriteRenderer> ().color = colorData.character_color[(int) deserialze_data.o[i]];
            g.GetComponent<MapChipData> ().max_hp = deserialze_data.b_mh[i];
            g.GetComponent<MapChipData> ().hp = deserialze_data.b_h[i];
            g.GetComponent<MapChipData> ().owner = deserialze_data.o[i];
            g.GetComponent<MapChipData> ().tower_type = map_chip_master.getTowerType (mapNumber);
            if (is_game_map) {
                Vector2 widthAndHeight = new Vector2 (g.GetComponent<SpriteRenderer> ().sprite.bounds.size.x, g.GetComponent<SpriteRenderer> ().sprite.bounds.size.y);
                // Sprites no larger than one tile in both directions get a 0.42 square collider.
                // Larger sprites use their own sprite bounds.
                if (widthAndHeight.x <= 0.32f && widthAndHeight.y <= 0.32f) {
                    widthAndHeight = new Vector2 (0.42f, 0.42f);
                }
                g.GetComponent<BoxCollider2D> ().enabled = true;
                // 当たり判定上部が大きいので、ずらしておきます。
                g.GetComponent<BoxCollider2D> ().size = widthAndHeight;
                g.GetComponent<BoxCollider2D> ().offset = new Vector2 (0, -0.16f);
            } else {
                g.GetComponent<BoxCollider2D> ().enabled = false;
            }

        }
        if (!is_game_map) {
            //プレビューの計算からそのまま座標に合わせたらここがあわないのでサイズだけ合わせておきます
            parent.transform.localScale = new Vector3 (0.3f, 0.3f, 1);
        }
        return deserialze_data.map_type;
    }
    /// <summary>
    /// Turns a tile name of the form "x_y" into grid coordinates; for example "12_4" gives (12, 4).
    /// A name without an underscore, or with parts that are not integers, throws.
    /// </summary>
    Vector2 getTileNameToVector (string name) {
        var datas = name.Split ('_');
        return new Vector2 (int.Parse (datas[0]), int.Parse (datas[1]));
    }
    /// <summary>
    /// Worked example: a pivot at (16, 0) gives (0, -16), divided by 100 this moves the building
    /// 0.16 units down.
    /// </summary>
    void adjustPivot (GameObject g) {
        Vector3 new_pivot = g.GetComponent<SpriteRenderer> ().sprite.pivot;
        // 基本となる画素数が32なので共通処理にする。可変させる場合は，基本の割る数も引く数も使用する画像の幅を取ってきて、計算するように変更してください。
        new_pivot.x -= 16;
        new_pivot.y -= 16;
        new_pivot.z = 0;
        //画素数ないので100で割る
        g.transform.localPosition = g.transform.localPosition + new_pivot / 100f;
    }
}
