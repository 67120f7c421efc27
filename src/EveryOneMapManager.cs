/*
 * Shows online maps four at a time in a 2×2 grid, fetching them through db_manager and sliding
 * between pages with two button sets that take turns. OnEnable builds the buttons and starts
 * _checkUniqueID. That coroutine waits for policy consent and a user id, then calls
 * changeSortMode, whose init starts loadMaps, which ends in createMapView. Each server step is
 * tracked through the shared GameData.server_save_state, which this class resets to none before
 * each stage and which back_title ends early. Fetched maps collect in map_datas in arrival order,
 * so pages already held are shown without a new request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class EveryOneMapManager : MonoBehaviour {

    public enum sortMode {
        news = 0,
        good = 1,
        search = 2
    };

    public sortMode sort_mode = sortMode.good; //都度変更が必要

    public MapCreateManager map_create_manager;
    public DBManager db_manager;

    public GameObject button_prefab;
    public GameObject SelectButtonParent1;
    public GameObject SelectButtonParent2;

    public Text change_sort_button_text;

    /// <summary>
    /// Two pooled sets of four slot buttons, keyed first by set (0 for SelectButtonParent1, 1 for
    /// SelectButtonParent2) and then by slot 0 to 3; odd pages fill set 0 and even pages set 1.
    /// </summary>
    Dictionary<int, Dictionary<int, GameObject>> buttons = new Dictionary<int, Dictionary<int, GameObject>>();
    /// <summary>
    /// Every map fetched so far, keyed 0, 1, 2 in the order addMapData receives them; page p reads
    /// keys (p-1)*4 to (p-1)*4+3.
    /// </summary>
    public Dictionary<int, MapDB> map_datas = new Dictionary<int, MapDB>();

    public GameObject LoadingObject;

    /// <summary>
    /// 0 means the final page is not known yet; loadMaps sets it once the server reports no
    /// continuation key, and a search fixes it at 1.
    /// </summary>
    public int last_page = 0;

    public int page = 1;
    int max_map_num = 4;

    /// <summary>
    /// Number of pages the maps in map_datas can fill, recomputed at the start of each loadMaps.
    /// </summary>
    int loaded_page = 1;

    public GameObject SortButton;
    public GameObject IdInput;

    public GameObject MapEdtor;

    public GameObject CoinObject;

    public StageDetailManager stage_detail;

    public CanvasGroupController canvas;

    public InputField search_input;

    public GameObject CheckPolicyWindow;


    public GameManager game_manager;

    public AudioClip title_bgm;

    long search_id = 0;

    /// <summary>
    /// Page shown before the current one; createMapView compares it with page to pick the slide
    /// direction.
    /// </summary>
    int old_page = 1;

    /// <summary>
    /// Horizontal distance a button set travels when it slides in or out.
    /// </summary>
    float width = 640;

    public GameObject nextButton;
    public GameObject prevButton;

    /// <summary>
    /// Set on quit so OnDisable skips its cleanup while the application shuts down.
    /// </summary>
    bool is_app_end = false;

    private void Awake() {
    }

    private void OnEnable() {

        CoinObject.SetActive(false);

        canvas.gameObject.SetActive(true);

        game_manager.OnBGM(title_bgm);

        // Coming back from the online list or the editor restores that mode. sort_mode is set to
        // the opposite of the saved GameData.sort_mode because changeSortMode, called at the end
        // of _checkUniqueID, toggles it back: saved good gives news here and good after the
        // toggle.
        if ( GameData.old_game_mode == GameManager.GameMode.everyone_map || GameData.old_game_mode == GameManager.GameMode.map_editor ) {
            GameData.game_mode = GameData.old_game_mode;
            if ( GameData.sort_mode == sortMode.good ) {
                this.sort_mode = sortMode.news;
            }
            else {
                this.sort_mode = sortMode.good;
            }
        }
        else {
            // A fresh entry clears the search box and starts from good, so the toggle in
            // changeSortMode makes the first list sorted by news.
            search_input.text = string.Empty;
            this.sort_mode = sortMode.good;
        }

        // Editor mode lists the user's own maps (is_mine in loadMaps), so sort and id search are
        // hidden.
        if ( GameData.game_mode == GameManager.GameMode.map_editor ) {
            SortButton.SetActive(false);
            IdInput.SetActive(false);
            MapEdtor.SetActive(true);
        }
        else {
            SortButton.SetActive(true);
            IdInput.SetActive(true);
            MapEdtor.SetActive(false);
        }


        // OnDisable empties buttons, and these Add calls need that: Add throws if key 0 or 1 is
        // still present.
        buttons.Add(0, new Dictionary<int, GameObject>());
        buttons.Add(1, new Dictionary<int, GameObject>());
        createButton(SelectButtonParent1, 0);
        createButton(SelectButtonParent2, 1);


        // changeSortMode and the waits below act only on particular states, so any state left from
        // an earlier screen is cleared first.
        GameData.server_save_state = GameManager.ServerStatus.none;
        StartCoroutine("_checkUniqueID");
    }

    IEnumerator _checkUniqueID() {
        nextButton.SetActive(false);
        prevButton.SetActive(false);
        // The page buttons stay hidden, and canvas.init runs one frame after enabling.
        yield return new WaitForEndOfFrame();

        canvas.init();

        // Without consent the policy window stays up, and this loop polls each frame until
        // agreePolicy sets GameData.is_policy; backTitle setting back_title ends the coroutine
        // instead.
        if ( GameData.is_policy == false ) {
            LoadingObject.SetActive(true);
            CheckPolicyWindow.SetActive(true);

            while ( GameData.is_policy == false ) {
                yield return new WaitForEndOfFrame();
                if ( GameData.server_save_state == GameManager.ServerStatus.back_title ) {
                    yield break;
                }
            }
        }


        // With no user name yet, an id is requested from db_manager and the loop polls until the
        // state reads loaded, or stops on back_title.
        if ( UserData.user_name == null ) {
            LoadingObject.SetActive(true);
            db_manager.getUniqueID();
            while ( true ) {
                if ( GameData.server_save_state == GameManager.ServerStatus.loaded ) {
                    break;
                }
                if ( GameData.server_save_state == GameManager.ServerStatus.back_title ) {
                    yield break;
                }
                yield return new WaitForEndOfFrame();
            }
        }

        // changeSortMode returns early unless the state is none or load_map, so the loaded state
        // must be cleared before the first listing can start.
        GameData.server_save_state = GameManager.ServerStatus.none;
        changeSortMode();
    }

    void test() {
    }

    /// <summary>
    /// Records consent and saves at once through the GameManager tagged Manager, so saveData writes
    /// is_policy and the next launch skips the window.
    /// </summary>
    public void agreePolicy() {
        GameData.is_policy = true;

        var game_manager = GameObject.FindGameObjectWithTag("Manager").GetComponent<GameManager>();
        game_manager.saveData();
    }

    /// <summary>
    /// Resets paging and starts loadMaps. For a search, last_page is fixed to 1 and search_id is
    /// kept; otherwise both are cleared.
    /// </summary>
    void init(bool is_search = false) {
        page = 1;
        loaded_page = 0;
        old_page = 1;

        if ( is_search == false ) {
            last_page = 0;
            search_id = 0;
        }
        else {
            last_page = 1;
        }

        // On return from the online list or the editor, the maps and page kept in GameData are
        // reused instead of fetching again. old_game_mode is then set to title so the restore
        // happens once.
        if ( GameData.old_game_mode == GameManager.GameMode.everyone_map || GameData.old_game_mode == GameManager.GameMode.map_editor ) {
            GameData.game_mode = GameData.old_game_mode;

            map_datas = GameData.map_datas;
            page = GameData.every_map_page;
            last_page = GameData.every_map_last_page;

            GameData.old_game_mode = GameManager.GameMode.title;
            GameData.every_map_page = 0;
            GameData.every_map_last_page = 0;
        }
        else {
            // Otherwise earlier results are dropped and the database continuation key is reset, so
            // the next fetch starts from the first map.
            map_datas.Clear();
            this.db_manager.resetLastEvaluatedKey();
        }

        nextButton.SetActive(false);
        prevButton.SetActive(false);

        GameData.server_save_state = GameManager.ServerStatus.none;
        StartCoroutine("loadMaps", is_search);      
    }

    IEnumerator loadMaps(bool is_search = false) {
        bool is_mine = false;
        // Pages the cached maps fill: 9 maps give ceil(9/4) = 3, the third holding one map.
        loaded_page = Mathf.CeilToInt(map_datas.Count / (float)max_map_num);


        // Index name passed to the query: the editor lists the user's own maps, otherwise maps are
        // ordered by creation time or by good count.
        string sort_type;
        if (GameData.game_mode == GameManager.GameMode.map_editor )
        {
            sort_type = "del-user_id-index";
            is_mine = true;
        }
        else
        {
            is_mine = false;
            if (sort_mode == sortMode.news) {
                sort_type = "del-createTime-index";
            }
            else {
                sort_type = "del-good-index";
            }
        }

        bool is_chace = false;
        // A page already in map_datas is shown from cache. On the last cached page, if the server
        // still has a continuation key, 8 more maps (two pages) are requested in the background.
        if ( page <= loaded_page ) {
            is_chace = true;
            if ( page == loaded_page && db_manager.getLastEvaluatedKeyCount() > 0 ) {
                if ( is_search == false ) {
                    db_manager.loadMapBySort(8, sort_type, is_mine);
                }
                else {
                    db_manager.loadMapByID(search_id);
                }
            }
        }
        else if ( page == 1 ) {
            if ( is_search == false ) {
                db_manager.loadMapBySort(8, sort_type, is_mine);
            }
            else {
                db_manager.loadMapByID(search_id);
            }
        }


        LoadingObject.SetActive(true);
        while ( true ) {
            if ( GameData.server_save_state == GameManager.ServerStatus.load_map || is_chace == true ) {
                // Once no continuation key remains, the last page follows from the map count and
                // is at least 1: 8 maps give 2, 0 maps give 1.
                if ( last_page == 0 ) {
                    if ( db_manager.getLastEvaluatedKeyCount() <= 0 ) {
                        last_page = Mathf.Max(1, Mathf.CeilToInt(map_datas.Count / (float)max_map_num));
                    }
                }

                // A known last page caps the current page, so a jump past the end shows the final
                // page.
                if ( last_page != 0 ) {
                    if ( page >= last_page ) {
                        page = last_page;
                    }
                }
                createMapView();
                break;
            }
            else if ( GameData.server_save_state == GameManager.ServerStatus.back_title ) {
                break;
            }
            else if ( GameData.server_save_state == GameManager.ServerStatus.notfound ) {
                // notfound makes the current page the final one and still draws it, with empty
                // slots hidden.
                last_page = page;
                createMapView();
                break;
            }
            yield return new WaitForEndOfFrame();
        }

        // After a cached view the shared state is left as is, so a load started above for later
        // pages can still be seen by the next loadMaps. Otherwise it is cleared for the next
        // request.
        if ( is_chace == false ) {
            GameData.server_save_state = GameManager.ServerStatus.none;
        }

        LoadingObject.SetActive(false);
        yield return null;
    }

    void createMapView() {
        // Index of the first map on this page: page 3 starts at key 8.
        int map_num = (page-1) * max_map_num;
        int parent_num = 0;

        GameObject new_parent;
        GameObject old_parent;


        // Odd pages use set 0 and even pages set 1, so the outgoing page keeps its own buttons
        // while the two slide past each other.
        if ( page % 2 == 0 ) {
            parent_num = 1;
            new_parent = SelectButtonParent2;
            old_parent = SelectButtonParent1;
        }
        else {
            new_parent = SelectButtonParent1;
            old_parent = SelectButtonParent2;
        }
        new_parent.GetComponent<RectTransform>().localPosition = new Vector3(0f, 0f, 0f);
        for (int i = 0; i < max_map_num; ++i) {
            // Slots without a map are hidden, so a final page holding one map shows only the
            // top-left button.
            if ( map_datas.ContainsKey(map_num + i) ) {
                buttons[parent_num][i].SetActive(true);
                //これは回避策 ここで再度指定しないと正常に子供の位置が決まらない
                buttons[parent_num][i].GetComponent<RectTransform>().localPosition = new Vector3(0f, 0f, 0f);

                // Draws a preview of the map JSON under the slot's MapData child, then puts the
                // button back in its grid slot and copies name, good count, JSON and stage id into
                // its labels and OnlineMapSelectButton.
                map_create_manager.createMap(map_datas[map_num+i].json, buttons[parent_num][i].transform.Find("MapData").gameObject);
                setButtonPos(parent_num, i);
                buttons[parent_num][i].transform.Find("Text").GetComponent<Text>().text = map_datas[map_num + i].name;
                buttons[parent_num][i].transform.Find("Good_Num").GetComponent<Text>().text = map_datas[map_num + i].good.ToString();

                buttons[parent_num][i].GetComponent<OnlineMapSelectButton>().name = map_datas[map_num + i].name;
                buttons[parent_num][i].GetComponent<OnlineMapSelectButton>().good_num = map_datas[map_num + i].good;
                buttons[parent_num][i].GetComponent<OnlineMapSelectButton>().json = map_datas[map_num + i].json;
                buttons[parent_num][i].GetComponent<OnlineMapSelectButton>().stage_id = map_datas[map_num + i].stage_id;
            }
            else {
                buttons[parent_num][i].SetActive(false);
            }
        }

        // The very first page appears in place. Otherwise the new set starts one width to the
        // right when moving forward (the old set leaves to -640) or to the left when moving back,
        // both easing over 0.8 s with the page buttons hidden.
        if ( page == 1 && old_page == 1 ) {
            new_parent.GetComponent<RectTransform>().localPosition = new Vector3(0f, 0f, 0f );
            checkEnableNextAndPrevButton();
        }
        else {
            nextButton.SetActive(false);
            prevButton.SetActive(false);
            if ( old_page < page ) {
                new_parent.GetComponent<RectTransform>().localPosition = new Vector3( width, 0f, 0f );
                old_parent.GetComponent<RectTransform>().DOLocalMove( new Vector3( -width, 0, 0 ), 0.8f ).SetEase( Ease.OutCubic );
            }
            else {
                new_parent.GetComponent<RectTransform>().localPosition = new Vector3( -width, 0f, 0f );
                old_parent.GetComponent<RectTransform>().DOLocalMove( new Vector3( width, 0, 0 ), 0.8f ).SetEase( Ease.OutCubic );
            }
        }

        // The page buttons come back once the incoming set reaches the centre.
        new_parent.GetComponent<RectTransform>().DOLocalMove( new Vector3( 0, 0, 0 ), 0.8f ).SetEase( Ease.OutCubic ).OnComplete(()=> {
            checkEnableNextAndPrevButton();
        });
        
        // Remembered so the next call can tell forward from back.
        old_page = page;
    }

    public void addMapData( MapDB map_db ) {
        // The key is the current count, so maps are numbered in arrival order without gaps: the
        // fifth map gets key 4, page 2, slot 0.
        this.map_datas.Add(this.map_datas.Count, map_db);
    }

    public void changeSortMode() {
        // Ignored while any server step other than load_map is in progress. Otherwise it toggles
        // between news and good, sets the button label and restarts from page 1; from search the
        // else branch applies, giving news.
        if (GameData.server_save_state != GameManager.ServerStatus.none && GameData.server_save_state != GameManager.ServerStatus.load_map )
        {
            return;
        }

        if (sort_mode == sortMode.news) {
            this.sort_mode = sortMode.good;
            change_sort_button_text.text = TextData.text_data[TextData.TextType.sort_good][TextData.language];
        }
        else {
            this.sort_mode = sortMode.news;
            change_sort_button_text.text = TextData.text_data[TextData.TextType.sort_new][TextData.language];
        }
        init();
    }

    public void NextButton() {
        // Moves one page on, never past a known last page, and loads it from cache when possible.
        page++;
        if ( last_page != 0 && page > last_page ) {
            page = last_page;
        }
        StartCoroutine("loadMaps", false);
    }

    public void PrevButton() {
        // Moves one page back, never below page 1.
        page--;
        if ( page <= 0 ) {
            page = 1;
        }
        StartCoroutine("loadMaps", false);
    }

    public void searchStage( string id ) {
        if ( GameData.server_save_state != GameManager.ServerStatus.none && GameData.server_save_state != GameManager.ServerStatus.load_map ) {
            return;
        }

        // An empty id leaves search: sort_mode is set to good so the toggle in changeSortMode
        // lands on news.
        if ( id == string.Empty ) {
            this.sort_mode = sortMode.good;
            changeSortMode();
            return;
        }

        // long.Parse throws on non-digit or out-of-range input, before the mode and label change.
        this.search_id = long.Parse(id);
        this.sort_mode = sortMode.search;
        change_sort_button_text.text = TextData.text_data[TextData.TextType.sort_search_id][TextData.language];
        init(true);
    }

    void checkEnableNextAndPrevButton() {
        // While last_page is still 0 the end is unknown, so next stays visible.
        nextButton.SetActive(true);
        prevButton.SetActive(true);
        if ( page == 1 ){
            //最初のページではprevを消す
            prevButton.SetActive(false);
        }
        if ( page == this.last_page ) {
            //最後のページではnextを消す
            nextButton.SetActive(false);
        }
    }

    void createButton(GameObject parent, int num) {
        // Fills one set with four hidden buttons from button_prefab, each given a reference back
        // to this manager.
        for ( int i = 0; i < max_map_num; ++i ) {
            this.buttons[num].Add(i, Instantiate(button_prefab, new Vector2(0, 0), Quaternion.identity));
            this.buttons[num][i].transform.SetParent(parent.transform);
            //表示位置がずれるのでScaleを戻す
            this.buttons[num][i].transform.localScale = new Vector3(1, 1, 1);
            //each get OnlineMapSelectButton.cs
            this.buttons[num][i].GetComponent<OnlineMapSelectButton>().every_manager = this;
            setButtonPos(num, i);
            this.buttons[num][i].SetActive(false);
        }
    }

    void setButtonPos(int num, int i) {
        // Slots form a 2×2 grid 300 units wide with rows at y 230 and -170; any index outside 0 to
        // 3 is left where it is.
        switch ( i ) {
            //左上
            case 0:
                this.buttons[num][i].transform.localPosition = new Vector3(-150f, 230f, 0f);
                break;
            //右上
            case 1:
                this.buttons[num][i].transform.localPosition = new Vector3(150f, 230f, 0f);
                break;
            //左下
            case 2:
                this.buttons[num][i].transform.localPosition = new Vector3(-150f, -170f, 0f);
                break;
            //右下
            case 3:
                this.buttons[num][i].transform.localPosition = new Vector3(150f, -170f, 0f);
                break;
        }
    }


    public void viewDetail( GameObject g, string json, string m_name, int g_num, long stage_id ) {
        // Opens the stage detail at the clicked button's world position and hides the list canvas.
        this.stage_detail.gameObject.SetActive(true);
        this.stage_detail.setMapOnline(json, g.transform.position, m_name, g_num, stage_id);
        canvas.gameObject.SetActive(false);
    }

    private void OnApplicationQuit() {
        is_app_end = true;
    }

    private void OnDisable() {
        // Destroys both button sets so OnEnable can rebuild them, resets the object pool unless
        // the game is moving to battle_start, and returns the shared state to none.
        if ( !is_app_end ) {
            foreach ( KeyValuePair<int, Dictionary<int, GameObject>> parent_buttons in buttons ) {
                foreach ( KeyValuePair<int, GameObject> slot_button in parent_buttons.Value ) {
                    Destroy(slot_button.Value);
                }
            }
            buttons.Clear();
            //戦闘シーンに遷移するときは放置
            if ( GameData.game_mode != GameManager.GameMode.battle_start ) {
                ObjectPool.instance.ResetGameObject();
            }
            GameData.server_save_state = GameManager.ServerStatus.none;
        }
    }
}
