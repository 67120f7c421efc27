/*
 * Holds game-wide state as static fields, so every script shares the same values without needing
 * an instance. The fields cover the selected mode and difficulty, stage progress and stars, coins,
 * skill toggles, online map paging and sorting, share data, experience, audio volumes and a list
 * of blocked words. The static initializers set the defaults, such as title mode, easy difficulty
 * and one coin. All members are static.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameData : MonoBehaviour
{
  public static bool is_policy = false;
  public static GameManager.ServerStatus server_save_state = GameManager.ServerStatus.none; //serverにあるかどうか

  public static GameManager.GameMode game_mode = GameManager.GameMode.title; //ゲームモード
  public static GameManager.Difficulty difficulty = GameManager.Difficulty.easy; //難易度

  /// <summary>
  /// SelectStageButton unlocks each stage whose number is at most this value. With the default of
  /// 0, only stage 0 is playable.
  /// </summary>
  public static int clear_stage  = 0; //クリアしているステージ番号
  /// <summary>
  /// The admob reward handler adds one coin per rewarded view.
  /// </summary>
  public static int coin = 1; //コイン

  public static float play_time = 0.0f; //プレイ時間

  /// <summary>
  /// SkillButton writes these flags on each toggle, and sets its own flag back to false whenever it
  /// is enabled.
  /// </summary>
  public static bool is_skill_attack = false; //攻撃スキルを使用するかどうか
  public static bool is_skill_spd    = false; //加速スキルを使用するかどうか
  public static bool is_skill_hp     = false; //体力スキルを使用するかどうか
  public static bool is_skill_effect = false; //拡散ビームスキルを使用するかどうか

  /// <summary>
  /// Maps a stage number to flags keyed "Easy", "Normal" and "Hard", which record whether that
  /// difficulty's star was earned. SelectStageButton.Awake adds a stage with all three flags false.
  /// </summary>
  public static Dictionary<int, Dictionary<string, bool>> stage_state = new Dictionary<int, Dictionary<string, bool>>();  //stage情報管理
  
  /// <summary>
  /// GameMainBackButton reads this value to decide which screen the back button returns to.
  /// </summary>
  public static GameManager.GameMode old_game_mode = GameManager.GameMode.title; //一時保存GameMode

  public static int every_map_page = 0;

  public static int every_map_last_page = 0;

  public static EveryOneMapManager.sortMode sort_mode = EveryOneMapManager.sortMode.good;

  public static Dictionary<int, MapDB> map_datas = new Dictionary<int, MapDB>(); //オンライン情報

  public static long play_stage_id = 0;

  public static List<long> good_stage_ids = new List<long>(); //goodしたステージID一覧

  public static bool is_test_play_clear = false; //テストプレイのクリアフラグ

  //////Share実装////////
  public static bool is_share_test_play = false; //テストプレイを行うかどうか
  public static string share_json = null; //シェアのjson
  public static long share_id = 0;
  //////Share実装終了////////

  public static int exp = 0;
  public static int tmp_exp = 0;


  public static float bgm = 1.0f;
  public static float se = 1.0f;

  public static bool is_map_editor_on = false;

  public static bool is_review = false;

  public static int play_style = 0;

  /// <summary>
  /// Blocked words in kana, kanji and Latin spellings with mixed casing. This class only stores the
  /// list.
  /// </summary>
  public static List<string> ng_words = new List<string>() {  //NGワード
  "エッチ",
  "陰毛",
  "いんもう",
  "まんこ",
  "ま○こ",
  "ま〇こ",
  "まんk",
  "マソコ",
  "オメコ",
  "ヴァギナ",
  "クリトリス",
  "ちんこ",
  "ちんk",
  "ちんちん",
  "チンポ",
  "ペニス",
  "penis",
  "きんたま",
  "金玉",
  "肉棒",
  "勃起",
  "ボッキ",
  "精子",
  "射精",
  "ザーメン",
  "セックス",
  "SEX",
  "S○X",
  "淫乱",
  "アナル",
  "anus",
  "おっぱい",
  "oppai",
  "おっぱお",
  "巨乳",
  "きょにゅう",
  "きょにゅー",
  "貧乳",
  "ひんにゅう",
  "ひんにゅー",
  "手ブラ",
  "てブラ",
  "パンツ",
  "パンティ",
  "パンt",
  "ノーパン",
  "乳首",
  "ちくび",
  "ビーチク",
  "自慰",
  "オナニ",
  "オナヌ",
  "マスターベーション",
  "しこって",
  "しこしこ",
  "脱げ",
  "ぬげ",
  "脱いで",
  "ぬいで",
  "脱ごう",
  "ぬごう",
  "喘いで",
  "あえいで",
  "クンニ",
  "フェラ",
  "まんぐり",
  "パイズリ",
  "風俗",
  "ふうぞく",
  "ふーぞく",
  "ソープ",
  "デリヘル",
  "ヘルス",
  "姦",
  "包茎",
  "ほうけい",
  "童貞",
  "どうてい",
  "どうてー",
  "どーてー",
  "どーてい",
  "性器",
  "処女",
  "やりまん",
  "乱交",
  "バイブ",
  "ローター",
  "パイパン",
  "中出し",
  "中田氏",
  "スカトロ",
  "糞",
  "うんこ",
  "パコパコ",
  "ホモ",
  "homo",
  "ぱいぱい",
  "ノーブラ",
  "手コキ",
  "手マン",
  "潮吹",
  "下乳",
  "横乳",
  "きもい",
  "きめえ",
  "変態",
  "馬鹿",
  "ばーか",
  "baka",
  "fuck",
  "f*ck",
  "ファック",
  "不細工",
  "ぶさいく",
  "ブス",
  "気違い",
  "基地外",
  "ブタ",
  "くたばれ",
  "潰せ",
  "bitch",
  "ビッチ",
  "死す",
  "死な",
  "死ぬ",
  "しぬ",
  "死ね",
  "しね",
  "氏ね",
  "shine",
  "死の",
  "死ん",
  "ﾀﾋ",
  "タヒ",
  "殺さ",
  "殺し",
  "殺す",
  "ころす",
  "殺せ",
  "ころせ",
  "殺そ",
  "乞食",
  "ばばあ",
  "ばばぁ",
  "BBA",
  "くず",
  "大麻",
  "麻薬",
  "レイプ",
  "犯し",
  "bitch",
  "boob",
  "orgasm",
  "Rape",
  "Cumshot",
  "masturbation",
  "necrophilia",
  "virgin",
  "Semen",
  "nipple",
  "anal",
  "clit",
  "cunnilingus",
  "fellatio"
};
}
