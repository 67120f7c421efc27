/*
 * Shows the detail preview for a chosen stage and then hands it off to battle. setMapLocal and
 * setMapOnline both go through setMap. setMap builds the map under the StageData child with
 * map_create and animates it into a preview spot. changeUseCoin prices the selected skills against
 * GameData.coin. playStage spends the coins, grows the map to full size, moves its Map,
 * BuildParent and MapParent children into the battle objects and starts battle_manager with the
 * map type that setMap stored, so setMap must run before playStage. OnEnable resets the coin
 * display, and OnDisable destroys any map children still left under StageData.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System.Collections.Generic;

public class StageDetailManager : MonoBehaviour
{
    public MapCreateManager map_create; // マップ作成マネージャー

    public SpriteData spriteData; //制御するスプライトデータ
    GameObject stage_object;    // ステージを表示するオブジェクト
    CanvasGroupController canvas; // キャンバスグループ
    GameObject stars;            // スターのオブジェクト
    int use_coin; // 使われているコイン
    public Text stage_name; // ステージのテキスト
    public Text coin_text; // コインのテキスト
    public Text coin_error_text; // コインのエラー文章
    public Button play_button; // プレイボタン

    public ButtleManager battle_manager; // 戦闘マネージャー

    public GameObject GameMain; // ゲームメインオブジェクト
    public GameObject GameMainMapDatas; // マップのデータ

    public GameObject map_window; // ステージ選択画面
    public GameObject StageSelectObject;
    public GameObject EveryOneObject;
    public GameObject CoinObject;

    GameManager.MapType map_type;

    // プレイステージの情報
    public GameObject back_local; // ベースになるパネルオブジェクト

    public GameObject back_online; // ベースになるパネルオブジェクト(オンライン)

    public Text stage_id_text; // ローカルならステージの場所、オンラインならステージのID


    // Admobスクリプト
    public admob ad;

    // 広告を見る用のボタン
    public GameObject ad_button;
    private void Awake()
    {
        // Awake finds these children by name, so this object needs children named StageData and
        // Canvas, and the canvas needs a child named Stars.
        stage_object = this.gameObject.transform.Find("StageData").gameObject;
        canvas = this.gameObject.transform.Find("Canvas").GetComponent<CanvasGroupController>();
        stars = canvas.transform.Find("Stars").gameObject;

    }
    private void OnEnable()
    {
        // Each time the screen opens, the cost starts at zero and play is allowed; changeUseCoin
        // recomputes both when skills change.
        use_coin = 0;
        coin_text.text = "×   0";
        coin_error_text.gameObject.SetActive(false);
        play_button.interactable = true;
        map_window.SetActive(true);
        CoinObject.SetActive(true);
    }
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Polled every frame so the ad button follows whether a reward ad is currently available.
        if (ad.checkRewardAds())
        {
            ad_button.SetActive(true);
        }
        else
        {
            ad_button.SetActive(false);
        }

    }

    // ローカルに保存してあるステージを読み込み時に行う処理
    public void setMapLocal(string json, Vector2 start_pos, string map_name, int stage_num)
    {
        // Local stages start the animation at scale 0.1 and online stages at 0.3; both then tween
        // to the same 0.4 preview size.
        setMap(json, start_pos, new Vector3(0.1f, 0.1f, 0.1f), map_name);
        // クリアしたステージの現在の情報表示
        stars.SetActive(true);
        back_local.SetActive(true);
        back_online.SetActive(false);
        stage_id_text.gameObject.SetActive(false);
        // stage_num indexes GameData.stage_state, whose keys must each name a child of Stars,
        // because every key is looked up with Find.
        GameData.play_stage_id = stage_num;
        foreach (KeyValuePair<string, bool> star in GameData.stage_state[stage_num])
        {
            if (star.Value)
            {
                stars.transform.Find(star.Key).GetComponent<Image>().sprite = spriteData.star_on;
            }
            else
            {
                stars.transform.Find(star.Key).GetComponent<Image>().sprite = spriteData.star_none;
            }
        }
    }

    // オンラインに保存してあるステージを読み込み時に行う処理
    public void setMapOnline(string json, Vector2 start_pos, string map_name, int good_num, long stage_id)
    {
        setMap(json, start_pos, new Vector3(0.3f, 0.3f, 0.3f), map_name);
        back_local.SetActive(false);
        back_online.SetActive(true);
        stage_id_text.gameObject.SetActive(true);
        stage_id_text.text = "StageID : " + stage_id;
        // The online stage ID goes into the same play_stage_id field that local stages fill with
        // their stage number.
        GameData.play_stage_id = stage_id;
        stars.SetActive(false);
    }

    void setMap(string json, Vector2 start_pos, Vector3 scale, string map_name)
    {
        // The transform is reset to unit scale at the origin before createMap, so the map is built
        // unscaled; the caller's scale and start point are applied afterwards as the animation's
        // start.
        stage_object.SetActive(true);
        stage_object.transform.localScale = new Vector3(1, 1, 1);
        stage_object.transform.localPosition = new Vector3(0, 0, 0);
        // The returned map type is kept for battle_manager.init in playStage.
        map_type = map_create.createMap(json, stage_object, true);
        stage_object.transform.Find("Map").localScale = new Vector3(1, 1, 1);
        // The -0.32 offset cancels the 0.32 y that playStage later moves this object to at scale
        // 1, so the map ends at y 0: 0.32 + (-0.32 × 1) = 0.
        stage_object.transform.Find("Map").localPosition = new Vector3(0, -0.32f, 0);
        stage_object.transform.localScale = scale;
        stage_object.transform.localPosition = start_pos;

        Sequence seq = DOTween.Sequence();

        // Join runs the scale tween alongside the move, so both finish together after 0.8 s at (0,
        // 1.4) with scale 0.4.
        seq.Append(stage_object.transform.DOLocalMove(new Vector3(0, 1.4f, 0), 0.8f).SetEase(Ease.OutCubic));
        seq.Join(stage_object.transform.DOScale(new Vector3(0.4f, 0.4f, 1), 0.8f).SetEase(Ease.OutCubic));

        canvas.gameObject.SetActive(true);
        canvas.enableCanvas();
        stage_name.text = map_name;
    }

    // ステージの挑戦を押したときの処理
    public void playStage()
    {
        GameMain.SetActive(true);
        GameMainMapDatas.transform.localPosition = new Vector3(0, 0, 0);
        map_window.SetActive(false);

        // Everyone and editor modes copy the list state (data, page, last page, sort) into
        // GameData before the list objects are hidden; a last_page of zero or less is stored as 0.
        if (GameData.game_mode == GameManager.GameMode.everyone_map || GameData.game_mode == GameManager.GameMode.map_editor)
        {
            GameData.old_game_mode = GameData.game_mode;
            GameData.map_datas = EveryOneObject.GetComponent<EveryOneMapManager>().map_datas;
            GameData.every_map_page = EveryOneObject.GetComponent<EveryOneMapManager>().page;
            if (EveryOneObject.GetComponent<EveryOneMapManager>().last_page > 0)
            {
                GameData.every_map_last_page = EveryOneObject.GetComponent<EveryOneMapManager>().last_page;
            }
            else
            {
                GameData.every_map_last_page = 0;
            }
            GameData.sort_mode = EveryOneObject.GetComponent<EveryOneMapManager>().sort_mode;
        }
        else if (GameData.game_mode == GameManager.GameMode.stage_select)
        {
            GameData.old_game_mode = GameData.game_mode;
        }

        Sequence seq = DOTween.Sequence();

        // Coins are deducted as soon as play is pressed, not when the animation ends.
        GameData.coin -= use_coin;
        seq.Append(stage_object.transform.DOLocalMove(new Vector3(0, 0.32f, 0), 0.8f).SetEase(Ease.OutCubic));
        seq.Join(stage_object.transform.DOScale(new Vector3(1f, 1f, 1f), 0.8f).SetEase(Ease.OutCubic));
        canvas.disableCanvas();
        // Order matters here: game_mode becomes battle_start before this object is disabled, so
        // OnDisable skips the pool reset. The three children are reparented first, so OnDisable no
        // longer finds them under StageData to destroy.
        seq.OnComplete(() =>
        {
            GameData.game_mode = GameManager.GameMode.battle_start;
            stage_object.transform.localScale = new Vector3(1, 1, 1);
            stage_object.transform.localPosition = new Vector3(0, 0, 0);
            stage_object.transform.Find("Map").transform.SetParent(GameMain.transform.Find("BattleMain"));
            stage_object.transform.Find ("BuildParent").transform.SetParent (GameMainMapDatas.transform);
            stage_object.transform.Find ("MapParent").transform.SetParent (GameMainMapDatas.transform);
            battle_manager.init(map_type);
            StageSelectObject.SetActive(false);
            EveryOneObject.SetActive(false);
            this.gameObject.SetActive(false);
        });


    }

    // コインの使用する合計を計算する処理
    public void changeUseCoin()
    {
        // Each of the four skill flags costs one coin, so the total is 0 to 4. With attack and hp
        // on and 1 coin, the total is 2 > 1, so the text turns red, the error shows and play is
        // disabled.
        use_coin = 0;
        if (GameData.is_skill_attack)
        {
            use_coin++;
        }
        if (GameData.is_skill_effect)
        {
            use_coin++;
        }
        if (GameData.is_skill_hp)
        {
            use_coin++;
        }
        if (GameData.is_skill_spd)
        {
            use_coin++;
        }
        if (GameData.coin < use_coin)
        {
            coin_text.color = new Color(1, 0, 0, 1);
            coin_error_text.gameObject.SetActive(true);
            play_button.interactable = false;
        }
        else
        {
            coin_text.color = new Color(1, 1, 1, 1);
            coin_error_text.gameObject.SetActive(false);
            play_button.interactable = true;
        }
        coin_text.text = "×   " + use_coin;

    }

    public void OnRewardAds()
    {
        ad.pushAds();
    }

    public void onCanvas()
    {
        this.canvas.gameObject.SetActive(true);
    }

    /// <summary>
    /// Set on application quit so OnDisable skips its cleanup during shutdown.
    /// </summary>
    bool is_app_end=false;

    void OnApplicationQuit()
    {
        is_app_end=true;
    }

    private void OnDisable()
    {
        if (!is_app_end)
        {
            if(stage_object.transform.Find ("BuildParent")){
                Destroy(stage_object.transform.Find("BuildParent").gameObject);
            }
            if(stage_object.transform.Find ("MapParent")){
                Destroy(stage_object.transform.Find("MapParent").gameObject);
            }
            
            
            if(stage_object.transform.Find ("Map")){
                Destroy (stage_object.transform.Find("Map").gameObject);
            }
            // The pool is reset only when the screen closes without a battle starting.
            if (GameData.game_mode != GameManager.GameMode.battle_start)
            {
                ObjectPool.instance.ResetGameObject();
            }
        }
    }
}
