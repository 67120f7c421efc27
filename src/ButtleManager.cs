/*
 * Runs one battle scene from start to result. OnEnable clears the tower lists and hides the UI,
 * then starts _stay. _stay polls until game_mode is battle_start, which _testPlayInit sets in test
 * play. It then zooms the field with fieldSize and registers towers and owner HP totals through
 * attachManager and setHPs. After the start animation it sets battle mode. In battle mode Update
 * redraws the player HP and calls endGame on a loss, or when no AI is left. Other methods build
 * characters, monsters, aim circles and effects for the rest of the game, mostly through
 * ObjectPool, and ResetGame and OnDisable tear the battle down.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;

public class ButtleManager : MonoBehaviour {

	public MapCreateManager map_create_manager;
    public ColorData colorData;
	public GameObject DamageBar;
	public GameObject Canvas;

    public GameObject HP_Text;

	public GameObject MapDatas;
	public GameObject Character_parent;

	public GameObject Character_Prefab;
    public GameObject Monster_Prefab;
	public GameObject Aim_Circle_Prefab;

	public GameObject EffectAttack;
    public GameObject EffectBomb;
    public GameObject EffectBloom;
    public GameObject EffectMonsterAttack;
    public GameObject EffectTowerAttack;
    public GameObject EffectWarpAttack;
    public GameObject EffectJump;

    public TutorialManager tutorial;

    private AIManager ai_manager;
    /// <summary>
    /// Set by init, or by createMap from the value the map builder returns.
    /// </summary>
    [HideInInspector] public GameManager.MapType map_type;

	/// <summary>
	/// Every CharacterManager handed out by createCharacter, each listed once. Pooled characters
	/// stay in the list after being switched off, so the queries below skip inactive ones.
	/// </summary>
	private List<CharacterManager> all_character_list = new List<CharacterManager>();

	public List<GameObject> warp_towers = new List<GameObject>();

    /// <summary>
    /// Per-owner totals built by setHPs. max_hps sums max_hp of normal and castle towers only,
    /// while now_hps sums the current hp of every active tower. Update reads the player entries
    /// only in battle mode, which startBattle sets after setHPs has added every key.
    /// </summary>
    public Dictionary<OwnerDatas.Owner, float> max_hps = new Dictionary<OwnerDatas.Owner, float>();
    public Dictionary<OwnerDatas.Owner, float> now_hps = new Dictionary<OwnerDatas.Owner, float>();

	public float send_chara_per = 1f;

	/// <summary>
	/// Every active tower under BuildParent; recaver_tower_list holds only the normal and castle
	/// ones. Both are cleared in OnEnable and ResetGame and refilled by attachManager.
	/// </summary>
	private List<TowerManager> tower_list = new List<TowerManager>();
    private List<TowerManager> recaver_tower_list = new List<TowerManager>();

    public GameObject CoinObject;
    public GameObject player_hp;
    /// <summary>
    /// The player HP values last written to the text fields; Update compares against them so the
    /// text is rewritten only when a total changes.
    /// </summary>
    public float old_player_max_hp;
    public float old_player_now_hp;
    public Text player_max_hp;
    public Text player_now_hp;

    public GameObject retire_window;
    public GameObject BattleStatrtSprite;
    private GameObject BattleMainObject;

    public GameObject ResultWindow;
    public CanvasGroup ui_canvas;

    public GameManager game_manager;

    public AudioClip battle_bgm;
    public AudioClip bomb_se;
    public AudioClip tower_attack_se;
    public AudioClip monster_attack_se;
    public AudioClip get_tower_se;
    public AudioClip warp_se;
    public AudioClip jump_se;

    public FadeOut fade;

    /// <summary>
    /// Set on quit so OnDisable skips destroying the map while the application is closing.
    /// </summary>
    private bool is_app_end;

    private void Awake()
    {
        // Cached here because OnEnable uses BattleMainObject.
        ai_manager = GetComponent<AIManager>();

        BattleMainObject = transform.Find("BattleMain").gameObject;
    }

    // Use this for initialization
    void Start()
    {

    }

    private void OnEnable()
    {
        // Undo the zoom that _stay tweened in during the previous battle.
        BattleMainObject.transform.localScale = new Vector3(1f, 1f, 1f);

        CoinObject.SetActive(false);

        ResultWindow.SetActive(false);

        tower_list.Clear();
        recaver_tower_list.Clear();
        warp_towers.Clear();

        player_hp.SetActive(false);

        // The battle UI stays hidden and untouchable until _stay has finished setting up.
        ui_canvas.interactable = false;
        ui_canvas.alpha = 0;

        // Test play loads its own map, and _testPlayInit's switch to battle_start is what releases
        // _stay.
        if (GameData.game_mode == GameManager.GameMode.test_play)
        {
            GameData.old_game_mode = GameManager.GameMode.test_play;
            StartCoroutine(_testPlayInit());
        }
        StartCoroutine(_stay());
        game_manager.StopBGM();
    }

    /// <summary>
    /// Setup sequence shared by OnEnable and ResetGame; each wait lets the previous step or
    /// animation finish before the next one starts.
    /// </summary>
    private IEnumerator _stay()
    {
        tutorial.endTutorial();

        //　処理がすべての初期化終了までストップ
        while (GameData.game_mode != GameManager.GameMode.battle_start)
        {
            // In test play this ends one frame later, when _testPlayInit sets battle_start.
            yield return new WaitForEndOfFrame();
        }

        float scale = fieldSize();
        BattleMainObject.transform.DOScale(scale, 0.5f);
        // Waiting out the 0.5 s tween means later code such as createCharacter, which reads
        // localScale.x, sees the final zoom.
        yield return new WaitForSeconds(0.5f);

        //AI_Managerの初期化
        GameData.tmp_exp = 0;
        // attachManager fills the tower lists and HP tables, and must run only once per battle
        // because it appends to lists cleared only in OnEnable and ResetGame.
        attachManager();
        ai_manager.init(MapDatas);
        yield return new WaitForSeconds(0.5f);

        //BattleStartのアニメーション
        BattleStatrtSprite.SetActive(true);        
        yield return new WaitForSeconds(2.5f);

        startBattle();
        yield return new WaitForEndOfFrame();
        player_hp.SetActive(true);
        // These keys exist here because attachManager has already run setHPs.
        player_max_hp.text = max_hps[OwnerDatas.Owner.player].ToString();
        player_now_hp.text = now_hps[OwnerDatas.Owner.player].ToString();

        ScreenCapture.CaptureScreenshot("screenshot.png");
        yield return new WaitForEndOfFrame();
        ui_canvas.alpha = 1;
        ui_canvas.interactable = true;

        //バトル開始BGM
        game_manager.OnBGM(battle_bgm);
        // The tutorial is offered only when the battle was entered from stage select.
        if (GameData.old_game_mode == GameManager.GameMode.stage_select)
        {
            tutorial.OnTutorial(GameData.play_stage_id);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (GameData.game_mode == GameManager.GameMode.battle)
        {
            // Negative totals are clamped to 0 and stored back. The maximum is shown rounded up
            // and the current value rounded down, so max 12.3 and now 12.7 display as 13 and 12.
            if(old_player_now_hp != now_hps[OwnerDatas.Owner.player] || old_player_max_hp != max_hps[OwnerDatas.Owner.player])
            {
                if(max_hps[OwnerDatas.Owner.player] <= 0)
                {
                    max_hps[OwnerDatas.Owner.player] = 0;
                }

                if (now_hps[OwnerDatas.Owner.player] <= 0)
                {
                    now_hps[OwnerDatas.Owner.player] = 0;
                }
                player_max_hp.text = Mathf.CeilToInt(max_hps[OwnerDatas.Owner.player]).ToString();
                player_now_hp.text = Mathf.FloorToInt(now_hps[OwnerDatas.Owner.player]).ToString();
                old_player_max_hp = max_hps[OwnerDatas.Owner.player];
                old_player_now_hp = now_hps[OwnerDatas.Owner.player];
            }

            // Loss when both totals round to zero, e.g. now 0.4 rounds to 0. endGame leaves battle
            // mode, so this check and the win check stop running on later frames.
            if (Mathf.RoundToInt(max_hps[OwnerDatas.Owner.player]) <= 0 && Mathf.RoundToInt(now_hps[OwnerDatas.Owner.player]) <= 0)
            {
                endGame(false);
            }

            // Win when the AI list is empty. For stage 0 from stage select, every registered tower
            // must also belong to the player; an empty tower_list counts as all owned.
            if (ai_manager.battle_ai.Count <= 0)
            {
                if (GameData.old_game_mode == GameManager.GameMode.stage_select && GameData.play_stage_id == 0)
                {
                    bool is_all = true;

                    foreach (TowerManager t in tower_list)
                    {
                        if(t.owner != OwnerDatas.Owner.player)
                        {
                            is_all = false;
                            break;
                        }
                    }

                    if (is_all)
                    {
                        endGame(true);
                    }
                }
                else
                {
                    endGame(true);
                }
            }
        }
    }

    /// <summary>
    /// Prepares for a map built elsewhere: records the map type, forgets old characters and puts
    /// the map containers back at their base offsets.
    /// </summary>
    public void init(GameManager.MapType map)
    {
        map_type = map;
        all_character_list.Clear();
        BattleMainObject.transform.Find("Map").transform.localPosition = new Vector3(0f, 0f, 0f);
        MapDatas.transform.localPosition = new Vector3(0f, 0.32f, 0f);
    }

    /// <summary>
    /// Waits one frame, builds the map from the stage JSON stored by ES2 under the temporary tag,
    /// then sets battle_start so _stay can continue.
    /// </summary>
    private IEnumerator _testPlayInit()
    {
        yield return new WaitForEndOfFrame();
        MapDatas.transform.localPosition = new Vector3(0f, 0f, 0f);
        createMap(ES2.Load<string>("STAGES?tag=temporary"));
        GameData.game_mode = GameManager.GameMode.battle_start;
        all_character_list.Clear();
    }

    /// <summary>
    /// Builds tiles and buildings under MapDatas, moves a "Map" child under BattleMainObject if one
    /// was made, and restores the 0.32 vertical offset.
    /// </summary>
    public void createMap(string json)
    {
        map_type = map_create_manager.createMap(json, MapDatas, true);
        if (MapDatas.transform.Find("Map"))
        {
            MapDatas.transform.Find("Map").SetParent(BattleMainObject.transform);
        }
        MapDatas.transform.localPosition = new Vector3(0f, 0.32f, 0f);
    }

	/// <summary>
	/// Each active child of BuildParent gets a TowerManager if it lacks one and is initialised. It
	/// is then sorted into the warp, recovery and full tower lists before the HP totals are
	/// rebuilt.
	/// </summary>
	public void attachManager()
	{
		foreach(Transform t in MapDatas.transform.Find("BuildParent"))
		{
            if (!t.gameObject.activeSelf)
            {
                continue;
            }

			if (!t.gameObject.GetComponent<TowerManager>())
			{
				t.gameObject.AddComponent<TowerManager>();
			}
			t.gameObject.GetComponent<TowerManager>().init();

			if (t.gameObject.GetComponent<TowerManager>().tower_type == GameManager.TowerType.warp)
			{
				warp_towers.Add (t.gameObject);
			}

			if (t.gameObject.activeSelf && (t.gameObject.GetComponent<TowerManager>().tower_type == GameManager.TowerType.normal || t.gameObject.GetComponent<TowerManager>().tower_type == GameManager.TowerType.castle))
			{
                recaver_tower_list.Add(t.GetComponent<TowerManager>());
			}

            if (t.gameObject.activeSelf)
            {
                tower_list.Add(t.GetComponent<TowerManager>());
            }
		}
        setHPs();
	}

	private void startBattle()
	{
		GameData.game_mode = GameManager.GameMode.battle;
	}


    /// <summary>
    /// Adds a key for every owner, zeroes both totals, then sums them. Example: a player castle
    /// (max 100, hp 80), a normal tower (50, 50) and a warp tower (hp 20) give max 150 and now 150.
    /// </summary>
    private void setHPs()
    {
        foreach (OwnerDatas.Owner owner in Enum.GetValues(typeof(OwnerDatas.Owner)))
        {
            if (!max_hps.ContainsKey(owner))
            {
                max_hps.Add(owner, 0f);
            }
            if (!now_hps.ContainsKey(owner))
            {
                now_hps.Add(owner, 0f);
            }

            max_hps[owner] = 0f;
            now_hps[owner] = 0f;
        }

        foreach (TowerManager tower in recaver_tower_list)
        {
            max_hps[tower.owner] += tower.max_hp;
        }

        foreach (TowerManager tower in tower_list)
        {
            now_hps[tower.owner] += tower.hp;
        }

        old_player_max_hp = max_hps[OwnerDatas.Owner.player];
        old_player_now_hp = now_hps[OwnerDatas.Owner.player];
    }

    /// <summary>
    /// Puts a hidden gauge under Canvas at the tower's world position and hands it to the tower's
    /// TowerManager. The local z is zeroed so the bar sits flat on the canvas plane.
    /// </summary>
    public void setDamageBar(GameObject g)
    {
        var bar = Instantiate(DamageBar, g.transform.position, Quaternion.identity);
        bar.transform.SetParent(Canvas.transform);
        g.GetComponent<TowerManager>().damage_bar = bar.GetComponent<GaugeManager>();
        var pos = bar.GetComponent<RectTransform>().localPosition;
        pos.z = 0;
        bar.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
        bar.GetComponent<RectTransform>().localPosition = pos;
        bar.SetActive(false);
    }

    /// <summary>
    /// Same placement as setDamageBar, but for the tower's HP text, which stays visible.
    /// </summary>
    public void setHPText(GameObject g)
    {
        var hp_text = Instantiate(HP_Text, g.transform.position, Quaternion.identity);
        hp_text.transform.SetParent(Canvas.transform);
        hp_text.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
        hp_text.GetComponent<RectTransform>().localPosition = new Vector3(hp_text.GetComponent<RectTransform>().localPosition.x, hp_text.GetComponent<RectTransform>().localPosition.y, 0f);
        g.GetComponent<TowerManager>().hp_text = hp_text.GetComponent<Text>();
    }

	public void changeOwner(GameObject g, OwnerDatas.Owner owner)
	{
        // The owner's enum value indexes character_color, so every owner needs an entry there.
        g.GetComponent<SpriteRenderer>().color = colorData.character_color[(int)owner];
	}

	/// <summary>
	/// Spawns a pooled character at a random point inside half the tower sprite's bounds. Tall
	/// sprites are capped and nudged down: at scale 1.5, a half height of 0.9 is at least 0.705, so
	/// y ranges ±0.48 and shifts by -0.24.
	/// </summary>
	public CharacterManager createCharacter(GameObject g, OwnerDatas.Owner owner, float hp)
	{
        Vector2 visiSize = g.GetComponent<SpriteRenderer>().bounds.size / 2;
        float plus_y = 0f;
        float size = BattleMainObject.transform.localScale.x;
        if(visiSize.y >= 0.47f * size)
        {
            visiSize.y = 0.32f * size;
            plus_y = -0.16f * size;
        }

		float dif_x = UnityEngine.Random.Range (-visiSize.x, visiSize.x);
		float dif_y = UnityEngine.Random.Range (-visiSize.y, visiSize.y);

        var character = ObjectPool.instance.GetGameObject(Character_Prefab, new Vector2(g.transform.position.x + dif_x, g.transform.position.y + dif_y + plus_y), Quaternion.identity);
		character.transform.SetParent (Character_parent.transform);
		character.transform.localScale = new Vector3 (0.6f, 0.6f, 1f);
		var script = character.GetComponent<CharacterManager> ();
		script.main_tower = g;
		script.init (g, hp, owner);

		// A pooled object can come back for a new spawn, so the check keeps the list free of
		// duplicates.
		if (!all_character_list.Contains(script))
		{
			all_character_list.Add (script);
		}

		return script;
	}

    /// <summary>
    /// Creates a monster as a child of the tower, 0.32 above its origin.
    /// </summary>
    public MonsterManager createMonster(GameObject g)
    {
        var monster = Instantiate(Monster_Prefab);
        monster.transform.SetParent(g.transform);
        monster.transform.localPosition = new Vector3(0, 0.32f, 0f);
        monster.transform.localScale = new Vector3(1f, 1f, 1f);

        return monster.GetComponent<MonsterManager>();
    }

    /// <summary>
    /// Creates an aim circle on the tower at five times scale, tied to the tower, with its sprite
    /// hidden until something enables it.
    /// </summary>
    public AimCircleManager createAimCircle(GameObject g)
    {
        var aim_circle = Instantiate(Aim_Circle_Prefab);
        aim_circle.transform.SetParent(g.transform);
        aim_circle.transform.localPosition = new Vector3(0f, 0f, 0f);
        aim_circle.transform.localScale = new Vector3(5f, 5f, 1f);
        var script = aim_circle.GetComponent<AimCircleManager>();
        script.setTower(g.GetComponent<TowerManager>());
        aim_circle.GetComponent<SpriteRenderer>().enabled = false;

        return script;
    }

	/// <summary>
	/// Pooled hit effect tinted in the attacker's owner colour.
	/// </summary>
	public void attackEffect(Vector2 pos, OwnerDatas.Owner owner)
	{
        var effect = ObjectPool.instance.GetGameObject(EffectAttack, pos, Quaternion.identity);

        effect.GetComponent<SpriteRenderer>().color = colorData.character_color[(int)owner];
	}

	public GameObject bombEffect(Vector2 pos)
    {
        return ObjectPool.instance.GetGameObject(EffectBomb, pos, Quaternion.identity);
    }

    public void bloomEffect(Vector2 pos, Sprite sprite, OwnerDatas.Owner owner)
    {
        var effect = ObjectPool.instance.GetGameObject(EffectBloom, pos, Quaternion.identity);

        effect.GetComponent<SpriteRenderer>().sprite = sprite;
        effect.GetComponent<SpriteRenderer>().color = colorData.character_color[(int)owner];

        game_manager.OnSE(get_tower_se);
    }

    public void attackMonsterEffect(Vector2 pos, OwnerDatas.Owner owner)
    {
        ObjectPool.instance.GetGameObject(EffectMonsterAttack, pos, Quaternion.identity);
    }

    /// <summary>
    /// The trail is drawn on the Character layer at order 100 and kept short at 0.05 s.
    /// </summary>
    public GameObject attackTowerEffect(Vector2 pos)
    {
        var effect = ObjectPool.instance.GetGameObject(EffectTowerAttack, pos, Quaternion.identity);
        effect.GetComponent<TrailRenderer>().sortingLayerName = "Character";
        effect.GetComponent<TrailRenderer>().sortingOrder = 100;
        effect.GetComponent<TrailRenderer>().time = 0.05f;
        return effect;
    }

    /// <summary>
    /// Parented to MapDatas and placed using the tower's own localPosition rather than its world
    /// position.
    /// </summary>
    public GameObject warpEffect(TowerManager t)
    {
        var effect = ObjectPool.instance.GetGameObject(EffectWarpAttack, new Vector2(0f, 0f), Quaternion.identity);
        effect.transform.SetParent(MapDatas.transform);
        Vector2 pos = t.transform.localPosition;
        effect.transform.localPosition = pos;

        effect.transform.localScale = new Vector3(0.75f, 0.75f, 1f);
        return effect;
    }

    /// <summary>
    /// Shows the given sprite in owner colour at the tower, gives the JampAnimation its tower and
    /// plays the jump sound.
    /// </summary>
    public void JumpEffect(GameObject tower, Sprite sprite, OwnerDatas.Owner owner)
    {
        var effect = ObjectPool.instance.GetGameObject(EffectJump, new Vector2(0f, 0f), Quaternion.identity);
        effect.transform.SetParent(MapDatas.transform);
        effect.transform.localPosition = tower.transform.localPosition;

        effect.transform.localScale = new Vector3(1f, 1f, 1f);
        effect.GetComponent<SpriteRenderer>().sprite = sprite;

        effect.GetComponent<SpriteRenderer>().color = colorData.character_color[(int)owner];
        effect.GetComponent<JampAnimation>().tower = tower;

        game_manager.OnSE(jump_se);
    }

    /// <summary>
    /// True if any active character of another owner is heading for this tower.
    /// </summary>
    public bool allCharacterTargets(GameObject tower, OwnerDatas.Owner owner)
    {
        foreach (CharacterManager c in all_character_list)
        {
            if (!c.gameObject.activeSelf) continue;
            if(c.owner != owner && c.target_tower == tower)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// False as soon as the owner's summed tower HP rounds to zero, even if characters remain;
    /// otherwise true only if one of its characters is still active.
    /// </summary>
    public bool allCharacterRemain(OwnerDatas.Owner owner)
    {
        if (Mathf.RoundToInt(now_hps[owner]) <= 0)
            return false;

        foreach (CharacterManager c in all_character_list)
        {
            if (!c.gameObject.activeSelf) continue;
            if (c.owner == owner)
            {
                return true;
            }
        }
        return false;
    }

    public void onRetireWindow()
    {
        retire_window.SetActive(true);
        // Pausing time freezes the battle behind the window.
        Time.timeScale = 0f;
    }

    /// <summary>
    /// Only resumes time; the window itself is not hidden here.
    /// </summary>
    public void offRetireWindow()
    {
        Time.timeScale = 1f;
    }

    public void startResetGame()
    {
        fade.gameObject.SetActive(true);
        fade.resetGameFade();
        ui_canvas.interactable = false;
    }

    /// <summary>
    /// Leaves battle mode and stops the AI. It then switches off every Canvas child (damage bars
    /// and HP texts) and every character, resets active towers and clears the lists. Finally _stay
    /// restarts and waits for battle_start again.
    /// </summary>
    public void ResetGame()
    {
        ui_canvas.alpha = 0;
        GetComponent<BattleTapManager>().resetSelected();
        ResultWindow.SetActive(false);
        GameData.game_mode = GameManager.GameMode.reset;
        ai_manager.reset_coroutin();

        foreach (Transform c in Canvas.transform)
        {
            c.gameObject.SetActive(false);
        }

        foreach (Transform c in Character_parent.transform)
        {
            c.gameObject.SetActive(false);
        }

        foreach (Transform t in MapDatas.transform.Find("BuildParent"))
        {
            if (t.gameObject.activeSelf)
            {
                t.GetComponent<TowerManager>().resetGame();
            }
        }

        BattleMainObject.transform.localScale = new Vector3(1f, 1f, 1f);


        CoinObject.SetActive(false);

        tower_list.Clear();
        recaver_tower_list.Clear();
        warp_towers.Clear();

        player_hp.SetActive(false);

        StartCoroutine(_stay());
    }

    /// <summary>
    /// Reads tile coordinates from "x_y" child names to find the used area, then returns the
    /// largest zoom, clamped to 1 to 2, that fits it around the grid centre.
    /// </summary>
    private float fieldSize()
    {
        float zoom = 0f;
        int min_x = 0;
        int max_x = 0;
        int min_y = 0;
        int max_y = 0;
        // Minimums start at the grid size and maximums at 0, so the first active tile sets each
        // bound.
        min_x = GameManager.tile_num_x;
        min_y = GameManager.tile_num_y;
        foreach (Transform child in MapDatas.transform.Find("BuildParent")) {
            if (!child.gameObject.activeSelf) continue;
            Vector2 point = getTileNameToVector(child.name);
            if (point.x <= min_x)
            {
                min_x = Mathf.RoundToInt(point.x);
            }
            if (point.x >= max_x)
            {
                max_x = Mathf.RoundToInt(point.x);
            }

            if (point.y >= max_y)
            {
                max_y = Mathf.RoundToInt(point.y);
            }
            if (point.y <= min_y)
            {
                min_y = Mathf.RoundToInt(point.y);
            }
        }
        // Buildings reach two tiles past their named corner; map tiles below extend the maximum by
        // one.
        max_x += 2;
        max_y += 2;
        foreach (Transform child in MapDatas.transform.Find("MapParent"))
        {
            if (!child.gameObject.activeSelf) continue;
            Vector2 point = getTileNameToVector(child.name);
            if (point.x <= min_x)
            {
                min_x = Mathf.RoundToInt(point.x);
            }
            if (point.x >= max_x)
            {
                max_x = Mathf.RoundToInt(point.x) + 1;
            }

            if (point.y >= max_y)
            {
                max_y = Mathf.RoundToInt(point.y) + 1;
            }
            if (point.y <= min_y)
            {
                min_y = Mathf.RoundToInt(point.y);
            }
        }

        int center_x = GameManager.tile_num_x / 2;
        int center_y = GameManager.tile_num_y / 2;

        int extent_x = 0;
        int extent_y = 0;

        // Turns bounds into signed distances from the centre and keeps the farther side per axis.
        min_x = center_x - min_x;
        max_x = center_x - max_x;
        min_y = center_y - min_y;
        max_y = center_y - max_y;

        if (Math.Abs(min_x) > Math.Abs(max_x))
        {
            extent_x = Math.Abs(min_x);
        }
        else
        {
            extent_x = Math.Abs(max_x);
        }
        if (Math.Abs(min_y) > Math.Abs(max_y))
        {
            extent_y = Math.Abs(min_y);
        }
        else
        {
            extent_y = Math.Abs(max_y);
        }

        // Example: centres 5 and 8 with x 3..7 and y 5..11 give extents 2 and 3, zooms 2.5 and
        // 2.67, so 2.5 is clamped to 2. An extent of 0 gives infinity, which also clamps to 2.
        float zoom_x = (float)center_x / (float)extent_x;
        float zoom_y = (float)center_y / (float)extent_y;

        if (zoom_x < zoom_y)
        {
            zoom = zoom_x;
        }
        else
        {
            zoom = zoom_y;
        }

        if (zoom <= 1f)
        {
            zoom = 1f;
        }
        else if (zoom >= 2f)
        {
            zoom = 2f;
        }

        return zoom;
    }

    /// <summary>
    /// Leaving battle mode stops Update's checks. It also stops the AI, clears the target circle,
    /// hides the battle UI and shows the result.
    /// </summary>
    public void endGame(bool is_win)
    {
        GameData.game_mode = GameManager.GameMode.battle_end;
        ai_manager.reset_coroutin();
        GetComponent<BattleTapManager>().resetTargetCircle();
        ui_canvas.alpha = 0;
        ui_canvas.interactable = false;
        ResultWindow.SetActive(true);
        ResultWindow.GetComponent<ResultWindowManager>().startResult(is_win);
        tutorial.endTutorial();
    }

    /// <summary>
    /// Expects names such as "3_5"; int.Parse throws on anything else.
    /// </summary>
    private Vector2 getTileNameToVector(string name)
    {
        string[] point = name.Split('_');
        return new Vector2(int.Parse(point[0]), int.Parse(point[1]));
    }

    void OnApplicationQuit()
    {
        is_app_end = true;
    }

    /// <summary>
    /// Unless the app is quitting, destroys the built map and resets the pool, so the next enable
    /// needs a freshly built map.
    /// </summary>
    void OnDisable()
    {
        if(!is_app_end)
        {
            if (MapDatas.transform.Find("BuildParent"))
            {
                Destroy(MapDatas.transform.Find("BuildParent").gameObject);
            }
            if (MapDatas.transform.Find("MapParent"))
            {
                Destroy(MapDatas.transform.Find("MapParent").gameObject);
            }
            if (BattleMainObject.transform.Find("Map"))
            {
                Destroy(BattleMainObject.transform.Find("Map").gameObject);
            }

            ObjectPool.instance.ResetGameObject();
        }
    }
}
