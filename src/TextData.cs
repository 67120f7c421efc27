/*
 * Holds the game's localized UI strings in one static two-level table and picks the active
 * language once at startup. The outer key of text_data is a TextType value and the inner key is a
 * language code. The static constructor fills the table before any static member or instance of
 * TextData is first used, so the table is complete before Awake runs. Awake then sets language to
 * "jp" on a Japanese system and to "en" on any other. A lookup reads text_data[type][language],
 * and every entry added here has both "jp" and "en" keys, so either setting of language finds a
 * string.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A MonoBehaviour only so that Awake runs once the component is in a scene. All state is static
/// and shared by every instance. Placing the component in more than one scene just sets language
/// again to the same value.
/// </summary>
public class TextData : MonoBehaviour
{
    /// <summary>
    /// Keys of the outer table. Members get implicit integer values in declaration order. An enum
    /// field serialized by Unity in a scene or prefab stores that integer, so inserting a member
    /// above an existing one shifts every later value and points such fields at a different text.
    /// </summary>
    public enum TextType
    {
        select_stage,
        everyone_maps,
        map_editor,
        other_game,
        credit,
        local_save_success,
        server_save_success,
        server_save_failed,
        sort_new,
        sort_good,
        sort_search_id,
        Option,
        PrivacyPolicy,
        sns_share,
        share_text_new_stage,
        share_text_everyone,
        share_text_local,
        check_test_play,
        test_button,
        power_setting_title,
        on_select_power_text,
        player_power_text,
        enemy1_power_text,
        enemy2_power_text,
        enemy3_power_text,
        enemy4_power_text,
        text_durability_building,
        text_init_chara_num,
        text_build_normal_1,
        text_build_normal_2,
        text_build_normal_3,
        text_build_normal_4,
        text_build_castle,
        text_build_cave,
        text_build_summon,
        text_build_warp,
        text_power_window,
        text_create_map,
        button_create_new,
        button_load_file,
        text_title_load_data,
        text_text_load_data,
        text_enter_map_name,
        text_enter_map_notice1,
        text_enter_map_notice2,
        text_enter_map_error,
        text_error_power_title,
        text_error_power_notice1,
        text_error_power_notice2,
        /// <summary>
        /// The constructor adds no entry for this member, so text_data[TextType.none] throws
        /// KeyNotFoundException. Any code that may pass none needs TryGetValue or ContainsKey.
        /// </summary>
        none,
        text_change_map_notice,
        text_local_save_none_title,
        text_local_save_none_notice,

        text_check_retire,
        button_retire,
        text_error_communication_title,
        text_error_communication_notice,
        text_check_policy_title,
        text_read_policy,
        text_agree_policy,
        text_disagree_policy,
        text_conf_policy,
        text_coin_shortage,
        text_skill_attack,
        text_skill_speed,
        text_skill_hp,
        text_skill_barrier,
        text_ad_view,
        text_tutorial_1,
        text_tutorial_2,
        text_tutorial_3,
        text_tutorial_4,
        text_tutorial_5,
        /// <summary>
        /// The tutorial numbers skip values; only the numbers listed here have texts, and each one
        /// is added in the static constructor.
        /// </summary>
        text_tutorial_13,
        text_tutorial_14,
        text_tutorial_20,
        text_tutorial_21,
        text_tutorial_27,
        text_tutorial_34,
        text_thanks,
        text_review,
        button_review,
        button_no_review,
        text_game_start,

        text_open_map_editor,
        /// <summary>
        /// Last member. Appending new members after it leaves the integer values of all existing
        /// members unchanged.
        /// </summary>
        button_kaijo,

    };


    /// <summary>
    /// Inner key for every lookup, and only ever "jp" or "en" as set by Awake. It stays null until
    /// some instance's Awake has run, and indexing a Dictionary with a null key throws
    /// ArgumentNullException. Any lookup made before that point fails.
    /// </summary>
    public static string language;
    /// <summary>
    /// Static and shared by all instances. This class never assigns it, so it stays null until set
    /// from elsewhere.
    /// </summary>
    public static Font font;
    /// <summary>
    /// Built once by the static constructor and then only read here. An example shape is
    /// text_data[TextType.credit]["en"] giving "Credit".
    /// </summary>
    public static Dictionary<TextType, Dictionary<string,string>> text_data;

    /// <summary>
    /// Runs once per component instance when the object loads. It only chooses the language code
    /// and leaves the table, already built by the static constructor, untouched.
    /// </summary>
    void Awake()
    {
        // Only SystemLanguage.Japanese selects "jp". Every other value, for example
        // SystemLanguage.French or ChineseSimplified, falls to the else branch and gets the
        // English texts.
        if(Application.systemLanguage == SystemLanguage.Japanese)
        {
            language = "jp";
        }
        else
        {
            language = "en";
        }
    }
    /// <summary>
    /// Runs exactly once, before the first use of any static member or the first instance.
    /// Dictionary.Add throws ArgumentException on a duplicate key, so each TextType may be added
    /// only once. An exception here leaves TextData unusable, and later uses throw
    /// TypeInitializationException. The order of the Add calls does not need to match the enum
    /// order, because lookups go by key.
    /// </summary>
    static TextData()
    {
        // Created before any Add, so each entry below goes into this one shared instance.
        text_data = new Dictionary<TextType, Dictionary<string, string>>();

        // Worked example: with language "jp", text_data[TextType.select_stage][language] returns
        // the first string; with "en" it returns "Stage Select".
        text_data.Add(TextType.select_stage, new Dictionary<string, string> {
            { "jp", "ステージセレクト" },
            { "en", "Stage Select" },
        });
        text_data.Add(TextType.everyone_maps, new Dictionary<string, string> {
            { "jp", "みんなのマップ" },
            { "en", "Everyone's Maps" },
        });
        text_data.Add(TextType.map_editor, new Dictionary<string, string> {
            { "jp", "マップエディタ" },
            { "en", "Map Editor" },
        });
        text_data.Add(TextType.credit, new Dictionary<string, string> {
            { "jp", "クレジット" },
            { "en", "Credit" },
        });
        text_data.Add(TextType.other_game, new Dictionary<string, string> {
            { "jp", "他のアプリ" },
            { "en", "Other Game" },
        });
        text_data.Add(TextType.Option, new Dictionary<string, string> {
            { "jp", "設定" },
            { "en", "Option" },
        });
        text_data.Add(TextType.PrivacyPolicy, new Dictionary<string, string> {
            { "jp", "利用規約" },
            { "en", "Privacy Policy" },
        });
        text_data.Add(TextType.sort_new, new Dictionary<string, string> {
            { "jp", "新着順" },
            { "en", "New" },
        });
        text_data.Add(TextType.sort_good, new Dictionary<string, string> {
            { "jp", "人気順" },
            { "en", "Popular" },
        });
        text_data.Add(TextType.sort_search_id, new Dictionary<string, string> {
            { "jp", "ID検索" },
            { "en", "Search ID" },
        });

        // Three save-result messages. Local and server success are separate keys, and only the
        // server has a failure text.
        text_data.Add(TextType.local_save_success, new Dictionary<string, string> {
            { "jp", "端末に保存しました" },
            { "en", "Saved on device" },
        });
        text_data.Add(TextType.server_save_success, new Dictionary<string, string> {
            { "jp", "サーバに保存しました" },
            { "en", "Saved on server" },
        });
        text_data.Add(TextType.server_save_failed, new Dictionary<string, string> {
            { "jp", "サーバに保存に失敗しました" },
            { "en", "Failed to save to the server" },
        });
        text_data.Add(TextType.sns_share, new Dictionary<string, string> {
            { "jp", "SNSに共有" },
            { "en", "Share" },
        });
        // Three share texts, one per kind of map the player shared: a newly made map, a shared
        // map, or a built-in stage. The escaped quotes in the English strings are part of the text
        // itself.
        text_data.Add(TextType.share_text_new_stage, new Dictionary<string, string> {
            { "jp", "『陣取り勇者』で新しいマップを作ったよ！" },
            { "en", "I made a new map with \"EncampmentHero\"!" },
        });
        text_data.Add(TextType.share_text_everyone, new Dictionary<string, string> {
            { "jp", "『陣取り勇者』でこの共有マップをプレイ！" },
            { "en", "I played this share map with \"EncampmentHero\"!" },
        });
        text_data.Add(TextType.share_text_local, new Dictionary<string, string> {
            { "jp", "『陣取り勇者』でこのステージをプレイ！" },
            { "en", "I played this stage with \"EncampmentHero\"!" },
        });
        text_data.Add(TextType.check_test_play, new Dictionary<string, string> {
            {"jp", "TestPlayでクリアを確認してください" },
            {"en", "Please TestPlay and check clear" },
        });
        // Both languages hold the same string, so the button label does not change with language.
        text_data.Add(TextType.test_button, new Dictionary<string, string> {
            {"jp", "TestPlay" },
            {"en", "TestPlay" },
        });
        text_data.Add(TextType.power_setting_title, new Dictionary<string, string> {
            {"jp", "勢力設定" },
            {"en", "Power Setting" },
        });
        text_data.Add(TextType.on_select_power_text, new Dictionary<string, string> {
            {"jp", "勢力を選んでください" },
            {"en", "Select Power" },
        });
        text_data.Add(TextType.player_power_text, new Dictionary<string, string> {
            {"jp", "プレイヤーの勢力です" },
            {"en", "It is the power of the player" },
        });
        // enemy1 through enemy4 describe one terrain each: volcano, snow, desert, and, for enemy4,
        // the dark map plus special tiles. player_power_text above covers the player.
        text_data.Add(TextType.enemy1_power_text, new Dictionary<string, string> {
            {"jp", "火山マップの効果を受けません" },
            {"en", "This power is not affected by the Volcano Map" },
        });
        text_data.Add(TextType.enemy2_power_text, new Dictionary<string, string> {
            {"jp", "雪マップの効果を受けません" },
            {"en", "This power is not affected by the Snow Map" },
        });
        text_data.Add(TextType.enemy3_power_text, new Dictionary<string, string> {
            {"jp", "砂漠マップの効果を受けません" },
            {"en", "This power is not affected by the Desert Map" },
        });
        // Only the English text contains a \r\n break, so the two languages wrap differently when
        // shown.
        text_data.Add(TextType.enemy4_power_text, new Dictionary<string, string> {
            {"jp", "闇マップで強くなり、火山や雪の特殊床の効果を受けません" },
            {"en", "This power becomes strong in the Dark Map \r\nand does not receive the effect of the Special Tile" },
        });
        // Both texts end at the colon and hold no value of their own.
        text_data.Add(TextType.text_durability_building, new Dictionary<string, string> {
            {"jp", "耐久度：" },
            {"en", "Durability :" },
        });
        text_data.Add(TextType.text_init_chara_num, new Dictionary<string, string> {
            {"jp", "初期の人数：" },
            {"en", "Number of initial soldiers:" },
        });
        // normal_1 to normal_4 rise from very slow to fast recovery. The castle entry below
        // continues the scale with very fast and adds an attack.
        text_data.Add(TextType.text_build_normal_1, new Dictionary<string, string> {
            {"jp", "回復速度：とてもおそい" },
            {"en", "Recovery speed: Very Slow" },
        });
        text_data.Add(TextType.text_build_normal_2, new Dictionary<string, string> {
            {"jp", "回復速度：おそい" },
            {"en", "Recovery speed: Slow" },
        });
        text_data.Add(TextType.text_build_normal_3, new Dictionary<string, string> {
            {"jp", "回復速度：普通" },
            {"en", "Recovery speed: Normal" },
        });
        text_data.Add(TextType.text_build_normal_4, new Dictionary<string, string> {
            {"jp", "回復速度：はやい" },
            {"en", "Recovery speed: Fast" },
        });
        text_data.Add(TextType.text_build_castle, new Dictionary<string, string> {
            {"jp", "回復速度：とてもはやい　周囲の敵を攻撃する" },
            {"en", "Recovery speed: Very Fast. Attack surrounding enemies." },
        });
        text_data.Add(TextType.text_build_cave, new Dictionary<string, string> {
            {"jp", "他の洞窟へ移動できる" },
            {"en", "Move to another cave" },
        });
        text_data.Add(TextType.text_build_summon, new Dictionary<string, string> {
            {"jp", "周囲の敵を攻撃する" },
            {"en", "Attack surrounding enemies" },
        });
        text_data.Add(TextType.text_build_warp, new Dictionary<string, string> {
            {"jp", "他の建物へ瞬時に移動できる" },
            {"en", "Move instantly to other buildings" },
        });
        text_data.Add(TextType.text_power_window, new Dictionary<string, string> {
            {"jp", "建物をタップして詳細設定" },
            {"en", "Tap the building to Power Setting" },
        });
        text_data.Add(TextType.text_create_map, new Dictionary<string, string> {
            {"jp", "新しいマップを作る" },
            {"en", "Create New Map" },
        });
        text_data.Add(TextType.button_create_new, new Dictionary<string, string> {
            {"jp", "新規作成" },
            {"en", "Create New" },
        });
        text_data.Add(TextType.button_load_file, new Dictionary<string, string> {
            {"jp", "読み込む" },
            {"en", "Load Data" },
        });
        text_data.Add(TextType.text_title_load_data, new Dictionary<string, string> {
            {"jp", "一時保存したデータを読み込みますか？" },
            {"en", "Do you want to read the temporarily saved data?" },
        });
        // Line breaks are written into the strings as \r\n, so the layout of these multi-line
        // notices is fixed here rather than by the text component.
        text_data.Add(TextType.text_text_load_data, new Dictionary<string, string> {
            {"jp", "読み込まない場合は、上書き等により\r\nデータが端末から削除される場合があります。" },
            {"en", "If it does not read, data may be deleted\r\nfrom the terminal by overwriting etc." },
        });
        text_data.Add(TextType.text_enter_map_name, new Dictionary<string, string> {
            {"jp", "マップの名前を入力してください" },
            {"en", "Please enter the name of the map" },
        });
        text_data.Add(TextType.text_enter_map_notice1, new Dictionary<string, string> {
            {"jp", "※サーバに保存され、他プレイヤーに共有されます。" },
            {"en", "* It is stored in the server and shared with other players." },
        });
        // Both languages begin with a notice mark: the Japanese has it on notice1 only, while the
        // English has "*" on notice1 and on notice2.
        text_data.Add(TextType.text_enter_map_notice2, new Dictionary<string, string> {
            {"jp", "個人情報や個人の特定につながる情報、第三者の権利を侵害するもの、または公序良俗に反するものは登録しないようにお願い致します。" },
            {"en", "*Please do not register personal information, information leading to the identification of individuals, things that violate the rights of third parties, or those against public order and morality." },
        });
        text_data.Add(TextType.text_enter_map_error, new Dictionary<string, string> {
            {"jp", "使用できない単語が含まれています" },
            {"en", "Word that can not be used is included" },
        });
        text_data.Add(TextType.text_error_power_title, new Dictionary<string, string> {
            {"jp", "勢力を設定してください" },
            {"en", "Please set the power" },
        });
        // The <color=yellow> tags are Unity rich-text markup. They render as coloured words only
        // where the displaying text component has rich text enabled; otherwise they show up
        // literally.
        text_data.Add(TextType.text_error_power_notice1, new Dictionary<string, string> {
            {"jp", "<color=yellow>プレイヤー</color>と<color=yellow>敵</color>の設定が必要です。" },
            {"en", "You need to set up <color=yellow>Players</color> and <color=yellow>Enemies</color>." },
        });
        text_data.Add(TextType.text_error_power_notice2, new Dictionary<string, string> {
            {"jp", "（勢力は『Power』タブから設定できます）" },
            {"en", "(The power can be set from \"Power\" tab)" },
        });
        // The longest entry, with several \r\n breaks including a blank line between its two
        // paragraphs, in both languages.
        text_data.Add(TextType.text_change_map_notice, new Dictionary<string, string> {
            {"jp", "現在使用しているマップでのみ使用できるパーツを\r\n使用しています。\r\n\r\nマップを変更すると、一部のパーツが削除されます。\r\nよろしいですか？" },
            {"en", "You are using parts that can be used only \r\nwith the map currently being used.\r\n\r\nWhen you change the map, some parts will be deleted. Is it OK?" },
        });
        text_data.Add(TextType.text_local_save_none_title, new Dictionary<string, string> {
            {"jp", "変更がセーブされていません" },
            {"en", "Changes are not saved" },
        });
        text_data.Add(TextType.text_local_save_none_notice, new Dictionary<string, string> {
            {"jp", "セーブせずにタイトルに戻ってよろしいですか？" },
            {"en", "Do you want to return to the title without saving?" },
        });
        text_data.Add(TextType.text_check_retire, new Dictionary<string, string> {
            {"jp", "リタイアしますか？" },
            {"en", "Do you retire?" },
        });
        text_data.Add(TextType.button_retire, new Dictionary<string, string> {
            {"jp", "リタイア" },
            {"en", "Retire" },
        });
        // A title and notice pair for a failed server connection. Only the Japanese notice has a
        // line break.
        text_data.Add(TextType.text_error_communication_title, new Dictionary<string, string> {
            {"jp", "通信に失敗しました" },
            {"en", "Connection to server failed" },
        });
        text_data.Add(TextType.text_error_communication_notice, new Dictionary<string, string> {
            {"jp", "通信環境の良いところで、\r\n再度接続してください。" },
            {"en", "Please connect again in a good communication environment." },
        });
        // A title and a confirmation question, with the read, agree and disagree labels in the
        // following entries.
        text_data.Add(TextType.text_check_policy_title, new Dictionary<string, string> {
            {"jp", "通信を行います" },
            {"en", "This application will communicate" },
        });
        text_data.Add(TextType.text_conf_policy, new Dictionary<string, string> {
            {"jp", "利用規約に同意しますか？" },
            {"en", "Do you agree to the Privacy Policy?" },
        });
        text_data.Add(TextType.text_read_policy, new Dictionary<string, string> {
            {"jp", "利用規約を読む" },
            {"en", "Read the Privacy Policy" },
        });
        text_data.Add(TextType.text_agree_policy, new Dictionary<string, string> {
            {"jp", "同意する" },
            {"en", "Agree" },
        });
        text_data.Add(TextType.text_disagree_policy, new Dictionary<string, string> {
            {"jp", "同意しない" },
            {"en", "Disagree" },
        });
        text_data.Add(TextType.text_coin_shortage, new Dictionary<string, string> {
            {"jp", "コインが足りません" },
            {"en", "You do not have enough coins" },
        });
        // Four skill descriptions: attack, speed, recovery and map-effect immunity.
        text_data.Add(TextType.text_skill_attack, new Dictionary<string, string> {
            {"jp", "攻撃力が上昇します" },
            {"en", "Attack increases" },
        });
        text_data.Add(TextType.text_skill_speed, new Dictionary<string, string> {
            {"jp", "移動速度が上昇します" },
            {"en", "Moving speed increases" },
        });
        text_data.Add(TextType.text_skill_hp, new Dictionary<string, string> {
            {"jp", "回復速度が上昇します" },
            {"en", "Recovery speed increases" },
        });
        text_data.Add(TextType.text_skill_barrier, new Dictionary<string, string> {
            {"jp", "マップの効果を受け付けなくします" },
            {"en", "Map effect will be invalid" },
        });
        text_data.Add(TextType.text_ad_view, new Dictionary<string, string> {
            {"jp", "広告をみて" },
            {"en", "View AD" },
        });
        // Two numbered steps split by \r\n, with the key phrase wrapped in a <color=red> rich-text
        // tag in both languages.
        text_data.Add(TextType.text_tutorial_1, new Dictionary<string, string> {
            {"jp", "1.タップかスワイプで移動元⇒移動先の順で選択\r\n2.移動先に出ているコマンドで<color=red>送る兵士の割合</color>を選択" },
            {"en", "1. Tap or swipe to select current point and destination\r\n2. Select the <color=red>percentage of soldiers to send</color> with the command in the destination." },
        });
        text_data.Add(TextType.text_tutorial_2, new Dictionary<string, string> {
            {"jp", "一度に複数の建物を選択可能" },
            {"en", "Select multiple buildings at once" },
        });
        text_data.Add(TextType.text_tutorial_3, new Dictionary<string, string> {
            {"jp", "1.森は移動速度が遅くなる\r\n2.山にさえぎられた建物には移動できない\r\n（ラインが赤いときは進行不能）\r\n（一見行けるようでも、山が邪魔していることも…）" },
            {"en", "1. Forest moves slow down\r\n2. You can not move to a building blocked by a mountain\r\n(When the line is red it is unable to proceed)\r\n(Even though it seems like a glance, the mountains are disturbing ...)" },
        });
        text_data.Add(TextType.text_tutorial_4, new Dictionary<string, string> {
            {"jp", "城とドラゴンは周囲の兵士を攻撃する" },
            {"en", "The castle and the dragon attack the surrounding soldiers" },
        });
        text_data.Add(TextType.text_tutorial_5, new Dictionary<string, string> {
            {"jp", "1.洞窟は他の洞窟への移動に限り障害物を無視できる\r\n2.ワープは一瞬でどの建物へも移動可能" },
            {"en", "1. The cave can move to other caves\r\n2. Warp can move to any building in a flash" },
        });
        // The volcano, snow and desert tutorials each pair the terrain's effect with the enemy
        // colour that ignores it. This matches the enemy1 to enemy3 power texts above.
        text_data.Add(TextType.text_tutorial_13, new Dictionary<string, string> {
            {"jp", "1.火山マップは移動中にダメージを受けます\r\n2.赤は火山マップの影響を受けません" },
            {"en", "1. Volcanic Map is damaged during movement\r\n2. Red Enemy is not affected by Volcanic Map" },
        });
        text_data.Add(TextType.text_tutorial_14, new Dictionary<string, string> {
            {"jp", "溶岩の床の上を歩くとダメージを受けます" },
            {"en", "Walking on the lava floor will damage soldiers" },
        });
        text_data.Add(TextType.text_tutorial_20, new Dictionary<string, string> {
            {"jp", "1.雪マップは移動速度が遅くなります\r\n2.緑は雪山の影響を受けません" },
            {"en", "1. Snow Map will be moving slower\r\n2. Green Enemy is not affected by Snow Map" },
        });
        text_data.Add(TextType.text_tutorial_21, new Dictionary<string, string> {
            {"jp", "氷の上を歩くと滑ります" },
            {"en", "Soldiers will slip when walking on the ice" },
        });
        text_data.Add(TextType.text_tutorial_27, new Dictionary<string, string> {
            {"jp", "1.砂漠は移動速度が遅くなり、移動中にダメージを受けます\r\n2.黄は砂漠の影響を受けません" },
            {"en", "1. Desert Map willbe moveing slower and receives damage\r\n2. Yellow Enemy is not affected by Desert Map" },
        });
        text_data.Add(TextType.text_tutorial_34, new Dictionary<string, string> {
            {"jp", "ダークは闇の影響で強化されます" },
            {"en", "Dark Enemy is strengthened by the influence of Dark Map" },
        });
        text_data.Add(TextType.text_thanks, new Dictionary<string, string> {
            {"jp", "遊んでいただき、ありがとうございます！" },
            {"en", "Thank you for playing!!" },
        });
        // The ☆ character is stored directly in both strings, so the displaying font needs a glyph
        // for it.
        text_data.Add(TextType.text_review, new Dictionary<string, string> {
            {"jp", "今後の開発の励みになりますので\r\nもしよろしければ☆5レビューをお願いいたします。" },
            {"en", "I will encourage future development\r\nso if you have any ☆ 5 review please." },
        });
        text_data.Add(TextType.button_review, new Dictionary<string, string> {
            {"jp", "レビューする" },
            {"en", "Review" },
        });
        text_data.Add(TextType.button_no_review, new Dictionary<string, string> {
            {"jp", "しない" },
            {"en", "No thanks" },
        });
        // The stage number "10" sits inside both strings as text, so changing the unlock stage
        // means editing both languages here.
        text_data.Add(TextType.text_game_start, new Dictionary<string, string> {
            {"jp", "共有マップ機能は\r\n「ステージ10」クリア後に開放されます" },
            {"en", "Shared map function will be released \r\nafter \"Stage 10\" clear" },
        });
        text_data.Add(TextType.text_open_map_editor, new Dictionary<string, string> {
            {"jp", "マップエディタが開放されました" },
            {"en", "\"Map Editor\" has been released" },
        });
        // The last entry. Any new TextType member needs a matching Add with both "jp" and "en"
        // keys here, or lookups for it throw KeyNotFoundException.
        text_data.Add(TextType.button_kaijo, new Dictionary<string, string> {
            {"jp", "解除" },
            {"en", "Cancel" },
        });
    }
}
