/*
 * Holds sprite arrays assigned in the Inspector. In Awake it turns the character and
 * summoned-monster arrays into per-owner dictionaries from array index to sprite. Each Owner enum
 * value gets one entry in each dictionary, so chara[o] and monster[o] exist for every owner once
 * Awake has run. MapChipMasterData reads the map-chip and building arrays directly.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpriteData : MonoBehaviour {

    public Sprite[] chara1;
    public Sprite[] chara2;
    public Sprite[] chara3;
    public Sprite[] chara4;
    public Sprite[] chara5;

    public Sprite[] monster_none;
    public Sprite[] monster1;
    public Sprite[] monster2;
    public Sprite[] monster3;
    public Sprite[] monster4;
    public Sprite[] monster5;

    public Sprite[] tab;
    public Sprite[] maps;
    public Sprite[] map_chip;

    //マップチップ画像
    public Sprite[] parts_chip_normal;  //平原
    public Sprite[] parts_chip_sand;    //砂漠
    public Sprite[] parts_chip_snow;    //雪原
    /// <summary>
    /// These get IDs from base + region + 100, after the plain snow chips. Array order decides each
    /// sprite's ID, so reordering changes which sprite an ID names.
    /// </summary>
    public Sprite[] parts_chip_snow_special;//雪原カサ
    public Sprite[] parts_chip_volc;    //火山
    public Sprite[] parts_chip_volc_special;//火山ハチノス
    public Sprite[] parts_chip_dark;    //暗黒(ラストダンジョン)

    //建物画像
    public Sprite[] parts_build_normal; //平原
    public Sprite[] parts_build_sand;   //砂漠
    public Sprite[] parts_build_snow;    //雪原
    public Sprite[] parts_build_volc;    //火山
    public Sprite[] parts_build_dark;    //暗闇(ラストダンジョン)

    // セーブロードのアイコン
    public Sprite[] save_icons;

    public Sprite deleteButton; // 削除ボタン
    public Sprite removeButton; // ストーリー削除ボタン

    public Sprite skill_on;     // スキルランプon
    public Sprite skill_off;    // スキルランプoff

    public Sprite stage_select_button; // ステージ選択　選択してないボタン
    public Sprite stage_select_lock;   //　ステージ選択　選択できないボタン

    public Sprite star_none;
    public Sprite star_on;
    public Sprite star;

    //キャラクター画像
    public Dictionary<OwnerDatas.Owner, Dictionary<int, Sprite>> chara = new Dictionary<OwnerDatas.Owner, Dictionary<int, Sprite>>();

    public Dictionary<OwnerDatas.Owner, Dictionary<int, Sprite>> monster = new Dictionary<OwnerDatas.Owner, Dictionary<int, Sprite>>();
	// Use this for initialization
	void Awake () {
        //キャラ画像
        foreach (OwnerDatas.Owner o in System.Enum.GetValues(typeof(OwnerDatas.Owner)))
        {
            // The owner's entry must exist before setCharaSprite runs, because the setter adds
            // into chara[o].
            chara.Add(o, new Dictionary<int, Sprite>());
            setCharaSprite(o);
        }
        //送還獣画像
        foreach (OwnerDatas.Owner o in System.Enum.GetValues(typeof(OwnerDatas.Owner)))
        {
            monster.Add(o, new Dictionary<int, Sprite>());
            setMonsterSprite(o);
        }
	}

    private void setCharaSprite(OwnerDatas.Owner o){
        Sprite[] s = null;
        switch (o) {
            // none keeps an empty dictionary, since the return skips filling. monster instead uses
            // monster_none for this owner.
            case OwnerDatas.Owner.none:
                return;
            case OwnerDatas.Owner.player:
                s = chara1;
            break;
            case OwnerDatas.Owner.enemy1:
                s = chara2;
                break;
            case OwnerDatas.Owner.enemy2:
                s = chara3;
                break;
            case OwnerDatas.Owner.enemy3:
                s = chara4;
                break;
            case OwnerDatas.Owner.enemy4:
                s = chara5;
                break;
            // Owners without a case share the player's sprites.
            default:
                s = chara1;
            break;
        }
        // The key is the array index, so chara[o][0] is the first sprite of that owner's array.
        for (int i = 0; i < s.Length; i++)
        {
            chara[o].Add(i, s[i]);
        }
    }
    private void setMonsterSprite(OwnerDatas.Owner o){
        Sprite[] s = null;
        switch (o) {
            case OwnerDatas.Owner.none:
                s = monster_none;
            break;
            case OwnerDatas.Owner.player:
                s = monster1;
            break;
            case OwnerDatas.Owner.enemy1:
                s = monster2;
                break;
            case OwnerDatas.Owner.enemy2:
                s = monster3;
                break;
            case OwnerDatas.Owner.enemy3:
                s = monster4;
                break;
            case OwnerDatas.Owner.enemy4:
                s = monster5;
                break;
            default:
                // As with characters, owners without a case fall back to the player's monster
                // sprites.
                s = monster1;
            break;
        }
        for (int i = 0; i < s.Length; i++)
        {
            monster[o].Add(i, s[i]);
        }
    }
}
