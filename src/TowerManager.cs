/*
 * Runs one map tower in battle: its durability (hp), the soldier objects that show it, attacks
 * from other owners' soldiers, capture, and an automatic attack on soldiers inside an aim circle
 * for castle and summon towers. init must run after Awake; it reads MapChipData, registers the
 * owner with battle_manager, spawns soldiers and, for normal and castle towers, starts the
 * updateTime regeneration coroutine. attacked starts the attackTime coroutine on the first enemy
 * soldier; that loop drains the per-owner pools in battle_hps through culcBattle, runs capture,
 * and hands the tower to the last pool via changeOwner. battle_manager.now_hps and max_hps are
 * changed alongside hp so the per-owner totals stay in step, and moveCharacterForAttack and
 * moveCharacterForBack move hp out of the tower into the soldiers they return.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Derives from OwnerDatas, so the nested Owner type can be used here without qualification.
/// </summary>
public class TowerManager : OwnerDatas {
    /// <summary>
    /// 耐久値
    /// </summary>
    public float hp = 10.0f;
    /// <summary>
    /// 最大耐久値
    /// </summary>
    public float max_hp = 10.0f;
    /// <summary>
    /// 前回の耐久値
    /// </summary>
    private float old_hp = 10.0f;
    /// <summary>
    /// マスターデータ
    /// </summary>
    private MapChipData master_data;
    /// <summary>
    /// 所有者
    /// </summary>
    public OwnerDatas.Owner owner;
    /// <summary>
    /// 耐久値UI
    /// </summary>
    private Text enemy_hp_text;
    /// <summary>
    /// バトル時のゲージ
    /// </summary>
    public GaugeManager damage_bar;
    /// <summary>
    /// HPのテキスト
    /// </summary>
    public Text hp_text;
    /// <summary>
    /// 耐久値回復までの時間
    /// </summary>
    private float power_up_time = 1;
    /// <summary>
    /// バトル中の耐久値管理
    /// </summary>
    public Dictionary<Owner, float> battle_hps = new Dictionary<Owner, float>();
    /// <summary>
    /// 兵士
    /// </summary>
    private List<CharacterManager> characters = new List<CharacterManager>();
    /// <summary>
    /// 敵兵士
    /// </summary>
    private Dictionary<Owner, List<CharacterManager>> enemy_characters = new Dictionary<Owner, List<CharacterManager>>();
    /// <summary>
    /// 兵士の最大数
    /// </summary>
    private int max_chara_num = 15;
    /// <summary>
    /// 兵士1人あたりの最大HP
    /// </summary>
    private float max_chara_hp = 5.0f;
    /// <summary>
    /// 攻撃中判定
    /// </summary>
    public bool is_attacked = false;
    /// <summary>
    /// 占領中判定
    /// </summary>
    public bool is_capture = false;
    /// <summary>
    /// タワーの攻撃アニメーション
    /// </summary>
    private bool is_tower_attack_animation = false;
    /// <summary>
    /// タワータイプ
    /// </summary>
    public GameManager.TowerType tower_type = GameManager.TowerType.normal;
    /// <summary>
    /// バトルマネージャー
    /// </summary>
    private ButtleManager battle_manager;
    /// <summary>
    /// 怪獣クラス
    /// </summary>
    private MonsterManager monster;
    /// <summary>
    /// ターゲット範囲
    /// </summary>
    private AimCircleManager aim_circle;
    /// <summary>
    /// 怪獣のベースポジション
    /// </summary>
    private Vector2 base_pos;
    /// <summary>
    /// タワーのアニメーション
    /// </summary>
    private Animator anim;
    /// <summary>
    /// 怪獣の攻撃処理中判定
    /// </summary>
    public bool is_chapture_animation;
    /// <summary>
    /// 占領中のOwner
    /// </summary>
    private Owner capturing_owner;
    /// <summary>
    /// DOTween tween that moves the monster or the castle's attack effect; it is killed before a
    /// new tower attack begins.
    /// </summary>
    private Tweener tween;
    /// <summary>
    /// 怪獣の攻撃対象
    /// </summary>
    private CharacterManager attack_target;

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    void Awake() {
        // ButtleManager is read from the object four levels up the hierarchy; Awake caches it with
        // MapChipData and Animator so init can use them later.
        battle_manager = transform.parent.parent.parent.parent.GetComponent<ButtleManager>();
        master_data = GetComponent<MapChipData>();
        anim = GetComponent<Animator>();
    }

    // Use this for initialization
    void Start() {
    }

    /// <summary>
    /// Resets the tower from its MapChipData for a new battle. It needs Awake to have run, because
    /// battle_manager and master_data are cached there, and it must run before Update, which
    /// dereferences hp_text set in createHPText.
    /// </summary>
    public void init() {
        hp = master_data.hp;
        owner = master_data.owner;
        max_hp = master_data.max_hp;
        // 所属なしのタワーは耐久を最大にする
        if (owner == Owner.none) {
            // A neutral tower starts at full durability whatever its stored hp is.
            hp = max_hp;
        }

        // 所属タワー
        battle_manager.changeOwner(this.gameObject, owner);

        // Syncing old_hp stops the next Update from treating init's hp as a change.
        old_hp = hp;
        is_attacked = false;
        is_capture = false;
        this.is_tower_attack_animation = false;
        tower_type = GetComponent<MapChipData>().tower_type;
        // Battle pools and soldier lists from an earlier battle are dropped so attackTime starts
        // from empty dictionaries.
        this.battle_hps.Clear();
        this.characters.Clear();
        this.enemy_characters.Clear();

        // HP表示
        createHPText();

        // ゲージの取得
        battle_manager.setDamageBar(this.gameObject);

        // 兵士の作成
        characterControll(characters, hp, owner);

        // モンスター
        if (tower_type == GameManager.TowerType.summon) {
            // base_pos is where the monster returns after each dash in
            // towerAttackProcessAimCircle.
            this.monster = battle_manager.createMonster(this.gameObject);
            base_pos = monster.transform.localPosition;
            monster.setOwner(owner);
        }

        // ターゲットサークル
        if (this.tower_type == GameManager.TowerType.summon || this.tower_type == GameManager.TowerType.castle) {
            // Only summon and castle towers get an aim circle; towerAttackProcessAimCircle and
            // changeAimCircleEnable dereference aim_circle.
            this.aim_circle = battle_manager.createAimCircle(this.gameObject);
        }
        if (this.tower_type == GameManager.TowerType.normal || this.tower_type == GameManager.TowerType.castle) {
            // Only normal and castle towers regenerate; resetGame ends this coroutine through
            // StopAllCoroutines.
            StartCoroutine("updateTime");
        }
    }

    /// <summary>
    /// 時間経過によるパワーアップ
    /// </summary>
    /// <returns></returns>
    IEnumerator updateTime() {
        // Holds off until battle mode so the interval is chosen only once the battle runs.
        while (GameData.game_mode != GameManager.GameMode.battle) { yield return new WaitForEndOfFrame(); }

        if (this.tower_type == GameManager.TowerType.castle) {
            this.power_up_time = 0.6f;
        } else {
            // The remainder of num modulo 1000 picks the recovery interval in seconds: 0 gives 1.4
            // and 3 gives 1.1. Any other remainder keeps whatever power_up_time already holds,
            // which is 1 on a fresh component.
            var num = this.GetComponent<MapChipData>().num % 1000;
            if (num == 0) {
                this.power_up_time = 1.4f;
            } else if (num == 1) {
                this.power_up_time = 1.3f;
            } else if (num == 2) {
                this.power_up_time = 1.2f;
            } else if (num == 3) {
                this.power_up_time = 1.1f;
            }
        }
        if (GameData.is_skill_hp && this.owner == Owner.player) {
            // The skill speeds up player recovery by 40%: an interval of 1.4 s becomes 0.84 s, and
            // the castle's 0.6 s becomes 0.36 s.
            this.power_up_time *= 0.6f;
        }

        // Each tick adds one hp while the owner's now_hps is below its cap in max_hps. hp,
        // now_hps[owner] and, during an attack, battle_hps[owner] all rise together so the battle
        // pool and the totals agree. Nothing is added while the tower is being captured.
        while (true) {
            // 所属なしのタワーは回復しない
            if (owner != Owner.none && battle_manager.max_hps[owner] > battle_manager.now_hps[owner]) {
                if (!is_capture) {
                    hp++;
                    battle_manager.now_hps[owner]++;
                    if (is_attacked && battle_hps.ContainsKey(owner)) {
                        battle_hps[owner]++;
                    }
                }
            }
            // The wait runs on every pass, including passes that added nothing, so a tower at its
            // cap checks again one interval later.
            yield return new WaitForSeconds(power_up_time);
        }
    }
	
    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    void Update() {
        if (GameData.game_mode == GameManager.GameMode.battle) {
            // Changes to hp are detected by comparing with the previous frame instead of hooking
            // each place that writes hp.
            if (old_hp != hp) {
                old_hp = hp;
                // While capturing, attackTime writes the capture value into hp_text, so the
                // tower's own hp is not shown over it.
                if (hp_text.gameObject.activeSelf && !is_capture) {
                    hp_text.GetComponent<HP_Text>().changeText(hp);
                }
                // バトル以外でキャラを更新
                if (is_attacked == false) {
                     // Outside an attack the soldier count follows hp here. During an attack,
                     // attackTime resizes the same list through enemy_characters[owner], so Update
                     // leaves it alone.
                     characterControll( characters, hp, owner);
                }
            } else if (!is_attacked && hp > 0 && characters.Count <= 0) {
                // Refills soldiers when hp is unchanged but the list is empty, for example after
                // changeOwner's resetCharacter cleared it.
                characterControll( characters, hp, owner);
            }

            // タワーからのアタック
            towerAttackProcessAimCircle();
        }
    }

    /// <summary>
    /// 所属の変更
    /// </summary>
    /// <param name="owner">Owner.</param>
    public void changeOwner(Owner next_owner) {
        // ポップタワーの場合には総量を変更
        if (this.tower_type == GameManager.TowerType.normal || this.tower_type == GameManager.TowerType.castle) {
            // For normal and castle towers the tower's max_hp moves from the old owner's cap to
            // the new owner's, so updateTime's cap check follows the tower. Both owners must
            // already be keys in max_hps. Calling it with the current owner leaves max_hps
            // unchanged.
            battle_manager.max_hps[owner] -= max_hp;
            battle_manager.max_hps[next_owner] += max_hp;
        }
        owner = next_owner;


        if (!is_capture) {
            // During capture attackTime colours the text for the capturing side, so it is not
            // recoloured here.
            hp_text.GetComponent<HP_Text>().changeColor(owner);
        }
        battle_manager.changeOwner(this.gameObject, owner);
        if (tower_type == GameManager.TowerType.summon) {
            monster.setOwner(owner);
        }
        // Hides the old owner's soldiers; Update recreates them for the new owner once hp is above
        // zero and no attack is running.
        resetCharacter();
    }

    /// <summary>
    /// キャラがアタックの時に兵糧を減らす
    /// </summary>
    /// <param name="dec_hp"></param>
    public void decHP(float dec_hp) {
        // hp and the owner's now_hps drop by the same amount; neither is clamped at zero.
        hp -= dec_hp;
        battle_manager.now_hps[owner] -= dec_hp;
    }

    /// <summary>
    /// キャラの置き換え用
    /// </summary>
    private void resetCharacter() {
        // Walks from the end and only deactivates the objects; the list is emptied afterwards.
        for (int i = characters.Count - 1; i >= 0; i--) {
            characters[i].gameObject.SetActive(false);
        }
        characters.Clear();
    }

    /// <summary>
    /// キャラの再作成
    /// </summary>
    private void characterControll(List<CharacterManager> charas, float hp_data, Owner o) {
        // A neutral owner gets no soldiers.
        if (o == Owner.none) {
            return;
        }
        if (hp_data < 1) {
            // Forcing hp below 1 to -1 makes the count CeilToInt(-0.2) = 0. Without it, hp 0.5
            // would give CeilToInt(0.1) = 1 soldier.
            hp_data = -1;
        }
        int count_before = charas.Count;
        // One soldier per max_chara_hp (5) of hp, rounded up: hp 12 gives 3 soldiers, and 75 or
        // more hp gives the cap of 15.
        int count_after = Mathf.CeilToInt(hp_data / max_chara_hp);
        if (count_after > max_chara_num) {
            count_after = max_chara_num;
        }
        if (count_after > count_before) {
            for (int i = 0; i < count_after - count_before; i++) {
                charas.Add(battle_manager.createCharacter(this.gameObject, o, 0));
            }
        } else if (count_after < count_before) {
            // Surplus soldiers are taken from the end of the list, so lower indices stay valid
            // while removing.
            for (int i = count_before - 1; i >= count_after; i--) {
                // 移動中のものも一旦セット(SetHP 0でなくても消える)
                charas[i].gameObject.SetActive(false);
                charas.Remove(charas[i]);
            }
        }
    }

    /// <summary>
    /// キャラにアタックを移譲する(戻り値の個数で引き算をしている場合があるため実処理とdecHP(移譲内)の処理は統一すること)
    /// </summary>
    /// <param name="target">Target.</param>
    public List<CharacterManager> moveCharacterForAttack(GameObject target, float set_per=1) {
        // Sends the share set_per of hp out as soldiers taken from the end of characters. The hp
        // removed from the tower equals the sum passed to the returned soldiers' changeHP, so
        // callers that count the list get a matching result.
        List<CharacterManager> result = new List<CharacterManager>();
        float per = set_per;
        // タワーからの攻撃時には移譲する兵士数は変えない
        float per_hp = max_chara_hp;

        int count_before = characters.Count;
        // The share is rounded to a whole number, for example hp 23 with set_per 0.5 gives 12
        // (11.5 rounds to even).
        float _hp = Mathf.RoundToInt(hp * per);
        int count_after = Mathf.CeilToInt(_hp / per_hp);

        if (hp < 1 || count_before == 0) {
            return result;
        }
        // A tower with at least 1 hp whose share rounds to 0 (hp 1, set_per 0.4) still sends one
        // soldier carrying 1.
        if (hp >= 1 && _hp == 0) {
            _hp = 1;
            count_after = 1;
        }

        // 移譲する兵数chara_numを決める
        if (count_after > max_chara_num) {
            count_after = max_chara_num;
        }
        if (count_after > count_before) {
            count_after = count_before;
        }

        // タワーのHP = キャラのHP * キャラの数の計算
        // キャラのHPで割り切れなかったらキャラの数+1
        per_hp = Mathf.CeilToInt(_hp / count_after);
        // キャラのHPで割った数がキャラの数にならない場合があるため、キャラの数をもう一度計算
        count_after = Mathf.CeilToInt (_hp / per_hp);

        // The hp leaves the tower and, mid-battle, the owner's pool; now_hps is not changed here.
        this.hp -= _hp;
        if (battle_hps.ContainsKey(owner)) {
            battle_hps[owner] -= _hp;
        }
        // Takes count_after soldiers from the end of the list; removing index i does not shift the
        // lower indices still to visit.
        for (int i = count_before - 1; i >= count_before - count_after; i--) {
            float set_hp;
            // タワーのHPを分割
            if (_hp > per_hp) {
                set_hp = per_hp;
            } else {
                set_hp = _hp;
            }
            characters[i].changeHP(set_hp);
            characters[i].setTargetTower(target);
            result.Add(characters[i]);
            characters.Remove(characters[i]);
            // _hp counts down, so the last soldier gets what is left: _hp 11 split over 3 gives 4,
            // 4 and 3.
            _hp -= per_hp;
        }
        // ワープタワーの演出
        if (tower_type == GameManager.TowerType.warp) {
            // The warp effect plays at both this tower and the target tower.
            battle_manager.warpEffect(this);
            battle_manager.warpEffect(target.GetComponent<TowerManager>());
        }
		return result;
    }

    /// <summary>
    /// キャラにアタックを移譲する
    /// </summary>
    /// <param name="target">Target.</param>
    public List<CharacterManager> moveCharacterForBack(GameObject target, Owner o, float set_per=1) {
        // Returns null, not an empty list, when o has no pool at this tower; the later early
        // return gives an empty list.
        if (!battle_hps.ContainsKey(o)) {
            return null;
        }
        List<CharacterManager> result = new List<CharacterManager>();
        float per = set_per;
        float per_hp = max_chara_hp;
        int count_before = enemy_characters[o].Count;
        // Rounded share of o's pool, for example pool 9 with set_per 0.5 gives 4 (4.5 rounds to
        // even).
        float _hp = Mathf.RoundToInt(battle_hps[o] * per);
        // Unlike moveCharacterForAttack, the number of soldiers sent back scales with set_per
        // instead of coming from the HP; at least one goes.
        int count_after = Mathf.Max(1, Mathf.RoundToInt(count_before * per));

        // As in moveCharacterForAttack, nothing is sent without HP or soldiers at the tower.
        if (battle_hps[o] < 1 || count_before == 0) {
            return result;
        }
        // A pool of at least 1 whose share rounds to 0 still sends one soldier with 1 hp.
        if (battle_hps[o] >= 1 && _hp == 0) {
            _hp = 1;
            count_after = 1;
        }

        if (count_after > count_before) {
            count_after = count_before;
        }
        // There is no recount here: _hp 10 over 4 soldiers gives per_hp 3 and the soldiers carry
        // 3, 3, 3 and 1.
        per_hp = Mathf.CeilToInt(_hp / count_after);

        battle_hps[o] -= _hp;
        // Rounding can take more than the pool holds: pool 4.6 with set_per 1 gives _hp 5, leaving
        // -0.4, which is clamped to 0.
        if (battle_hps[o] <= 0) {
            battle_hps[o] = 0;
        }
        for (int i = count_before - 1; i >= count_before - count_after; i--) {
            float set_hp;
            if (_hp > per_hp) {
                set_hp = per_hp;
            } else {
                set_hp = _hp;
            }
            enemy_characters[o][i].changeHP(set_hp);
            enemy_characters[o][i].setTargetTower(target);
            result.Add(enemy_characters[o][i]);
            enemy_characters[o].Remove(enemy_characters[o][i]);
            _hp -= per_hp;
        }
        return result;
    }

    /// <summary>
    /// モンスターからアタックを受けた時の挙動
    /// </summary>
    /// <param name="enemy_object">Enemy.</param>
    public void attacked(GameObject enemy_object) {
        // Owner and hp are read from the arriving soldier; the soldier itself is deactivated or
        // kept as a visible attacker below.
        Owner enemy_owner = enemy_object.GetComponent<CharacterManager>().owner;
        float enemy_hp = enemy_object.GetComponent<CharacterManager>().hp;

        // 所属が同じならば攻撃が無効にして兵糧を回復するのみ（※今のところは）
        if (enemy_owner == owner) {
            // A friendly soldier that arrives mid-battle joins the owner's pool and ends the
            // capture state, so the defence resumes. In peacetime its hp goes straight into the
            // tower's hp.
            if (this.is_attacked) {
                if (!this.enemy_characters.ContainsKey(owner)) {
                    this.enemy_characters.Add(owner, new List<CharacterManager>());
                }
                if (!this.battle_hps.ContainsKey(owner)) {
                    this.battle_hps.Add (owner, enemy_hp);
                } else {
                    this.battle_hps[owner] += enemy_hp;
                }
                this.is_capture = false;
            } else {
                hp += enemy_hp;
            }
            enemy_object.SetActive(false);
            return;
        }

        // Attacking soldiers are kept per owner up to max_chara_num (15); extra ones are hidden,
        // but their hp still counts in the pool below.
        if (!this.enemy_characters.ContainsKey(enemy_owner)) {
            this.enemy_characters.Add(enemy_owner, new List<CharacterManager>());
        }
        if (this.enemy_characters[enemy_owner].Count < this.max_chara_num) {
            this.enemy_characters[enemy_owner].Add(enemy_object.GetComponent<CharacterManager>());
        } else {
            enemy_object.SetActive(false);
        }

        if (this.is_attacked == false) {
            // The first attacker starts a fresh battle with its own pool. attackTime then adds the
            // defender's pool from hp.
            this.battle_hps.Clear();
            this.battle_hps.Add (enemy_owner, enemy_hp);
            if (!this.enemy_characters.ContainsKey(owner)) {
                this.enemy_characters.Add(owner, new List<CharacterManager>());
            }
            // The defender's list is shared by reference, so attackTime resizing
            // enemy_characters[owner] also resizes this tower's characters.
            this.enemy_characters[owner] = this.characters;

            _setAttackAnim(this.characters);
            StartCoroutine(attackTime());
        } else {
            // 攻撃中に攻撃された場合、呼び出し元がenemy_objectを非表示にするし、
            // 実送信先の兵士countも維持してるけど、モンスターの場合には基本的にattackしないdecHpしない敵に
            // 当たった時は敵側が止まって見えちゃう
            if (this.battle_hps.ContainsKey(enemy_owner)) {
                // Another attacker arriving mid-battle merges into its owner's pool, or opens a
                // new one, which makes attackTime run the multi-pool fight.
                this.battle_hps[enemy_owner] += enemy_hp;
            } else {
                this.battle_hps.Add(enemy_owner, enemy_hp);
            }
            _setAttackAnim(this.characters);
        }
    }

    /// <summary>
    /// Only active soldiers are switched to the attack animation.
    /// </summary>
    void _setAttackAnim(List<CharacterManager> chara) {
        foreach (var c in chara) {
            if (c.gameObject.activeSelf) {
                c.setNextAttackAnimation();
            }
        }
    }

    /// <summary>
    /// タワー攻撃中のボム演出
    /// </summary>
    /// <returns></returns>
    IEnumerator _bombEffect() {
        // Half the sprite's bounds gives a random point anywhere over the tower sprite.
        Vector2 sprite_size = GetComponent<SpriteRenderer>().bounds.size / 2;
        Vector2 pos = this.transform.position;
        pos.x += Random.Range(-sprite_size.x, sprite_size.x);
        pos.y += Random.Range(-sprite_size.y, sprite_size.y);
        GameObject bomb = battle_manager.bombEffect(pos);
        // A random start delay keeps the two bomb coroutines started by attackTime out of step.
        yield return new WaitForSeconds(Random.Range(0f, 1f));
        while (true) {
            yield return new WaitForEndOfFrame();
            // Ends when the battle ends; while capturing it keeps waiting without showing bombs.
            if (is_attacked == false) {
                break;
            }
            if (is_capture) {
                continue;
            }
            // Whenever the bomb object has become inactive, it is reused at a new random spot and
            // scale, and the bomb sound plays.
            if (bomb.activeSelf == false) {
                bomb.SetActive(true);
                pos = this.transform.position;
                pos.x += Random.Range(-sprite_size.x, sprite_size.x);
                pos.y += Random.Range(-sprite_size.y, sprite_size.y);
                var scale = Random.Range(1.2f, 2.0f);
                bomb.transform.position = pos;
                bomb.transform.localScale = new Vector3(scale, scale, 1);
				battle_manager.game_manager.OnSE(battle_manager.bomb_se);
            }
        }
    }

    /// <summary>
    /// どこかから攻撃された時
    /// </summary>
    /// <returns></returns>
    IEnumerator attackTime() {
        // The defender's hp becomes its pool in battle_hps. A neutral tower has none, so a single
        // attacker goes straight to the one-pool capture branch.
        if (owner != Owner.none) {
            battle_hps.Add (owner, hp);
        }
        is_attacked = true;
        is_capture = false;
        is_chapture_animation = false;
        float total_hp = 0;
        var defeat_owner = OwnerDatas.Owner.none;
        capturing_owner = OwnerDatas.Owner.none;
		// Set while a normal occupation is under way, so that a different attacker taking over
		// next frame flips the capture meter below.
		bool is_cpature_owner = false;
		List<OwnerDatas.Owner> remove_owner = new List<OwnerDatas.Owner>();

        // The hp text is hidden and the damage gauge is used while the battle lasts.
        this.hp_text.gameObject.SetActive(false);        

        // Damage and bomb effects start half a second after the first hit.
        yield return new WaitForSeconds(0.5f);
        StartCoroutine(_bombEffect());
        StartCoroutine(_bombEffect());
        this.damage_bar.gameObject.SetActive(true);
        while (true) {
            yield return new WaitForEndOfFrame();
            this.damage_bar.gameObject.SetActive(true);
            // Two or more pools fight. culcBattle drains them, each owner's soldiers are resized
            // to its pool, and emptied pools are removed after the loop, because the dictionary
            // cannot be changed while it is enumerated.
            if (this.battle_hps.Count > 1) { // バトル別と仮定
                if (is_chapture_animation) {
                    foreach (var eChara in enemy_characters) {
                        _setAttackAnim(eChara.Value);
                    }
                }
                is_chapture_animation = false;
                is_capture = false;
                this.hp_text.gameObject.SetActive(false);
                this.culcBattle();
                remove_owner.Clear();
                foreach (var battleHp in this.battle_hps) {
                    if (this.enemy_characters.ContainsKey(battleHp.Key)) {
                        this.characterControll(this.enemy_characters[battleHp.Key], battleHp.Value, battleHp.Key);
                    } else {
                        // タワー中に新たに攻撃された場合にはenemy_charactersないからね
                        enemy_characters.Add(battleHp.Key, new List<CharacterManager>());
                        this.characterControll(this.enemy_characters[battleHp.Key], battleHp.Value, battleHp.Key);
                    }
                    // オーナーであり、占領中にし、占領中じゃない場合は戻す
                    // オーナーであり、占領中ではないが、アタック中につきまだbattle_hpsに残ってる場合は占領中にする
                    if (battleHp.Key == this.owner) {
                        if (battleHp.Value <= 0) {
                            if (capturing_owner == this.owner || capturing_owner == OwnerDatas.Owner.none) {
                                // hp is reset to max_hp when the owner's pool empties and no other
                                // side holds capture progress; it then serves as the capture
                                // meter.
                                this.hp = this.max_hp;
                            }
                            this.is_capture = true;
                        } else {
                            this.is_capture = false;
                        }
                    }
                    // 攻撃主がremove対象に
                    if (battleHp.Value <= 0) {
                        // Pools at or below zero are dropped, so a beaten defender leaves one
                        // attacker and the next frame enters capture.
                        remove_owner.Add(battleHp.Key);
                    }
                }
                // remove_owner 攻撃主がremove対象に
                foreach (var removeKey in remove_owner) {
                    this.battle_hps.Remove(removeKey);
                }
            } else if (this.battle_hps.Count == 1) { //バトルの終了
                // If the only pool left is the owner's, the defence won and the loop ends;
                // changeOwner after the loop then keeps the same owner.
                if (this.battle_hps.ContainsKey(this.owner)) {
                    damage_bar.gameObject.SetActive(false);
                    break;
                } else {
                    is_capture = true;
					foreach (var battleHp in this.battle_hps) {
						// A remaining attacker pool under 1 is removed instead of capturing, which
						// leaves zero pools for the final branch.
						if (battleHp.Value < 1) {
							remove_owner.Clear ();
							remove_owner.Add (battleHp.Key);
							break;
						}
                        total_hp = this.hp;
                        // hp = 攻撃軍rate * 経過時間 * 攻撃軍rate * タワーhp * 範囲攻撃倍率
                        hp -= battleHp.Value / total_hp * Time.deltaTime * total_hp * 0.15f;
                        defeat_owner = battleHp.Key;
                        if (capturing_owner == OwnerDatas.Owner.none) {
                            // The first attacker to reach capture is recorded and kept until the
                            // meter below hands over.
                            capturing_owner = defeat_owner;
                        }
                        
                        this.hp_text.gameObject.SetActive(true);
                        this.hp_text.GetComponent<HP_Text>().changeColor(defeat_owner);
                        this.hp_text.GetComponent<HP_Text>().changeText(battleHp.Value);
                        // The capture animation is started once per capture phase; the fight
                        // branch clears the flag if another fight begins.
                        if (!is_chapture_animation) {
                            is_chapture_animation = true;
                            this.captureAnimation(enemy_characters[battleHp.Key]);
                        }
                    }
					if (is_cpature_owner) {
						// 別所属なら占領者だけ戻す
						if (capturing_owner != defeat_owner) {
							is_cpature_owner = false;
							// If a normal occupation by capturing_owner was under way and another
							// side now survives, the meter is flipped: max 10 with 3 left becomes
							// 7, so the newcomer must first wind back the earlier progress.
							hp = max_hp - hp;
						}
					}

					if (remove_owner.Count > 0) {
						// remove_owner
						foreach (var removeKey in remove_owner) {
							this.battle_hps.Remove (removeKey);
						}
						remove_owner.Clear ();
					}
                    
                    // An owned tower being captured loses its owner at hp 0. It becomes neutral
                    // with a full meter and the attacker as capturing_owner, and the loop goes on
                    // in the neutral branch.
                    if (this.owner != OwnerDatas.Owner.none) {
                        // 攻撃側
                        this.damage_bar.setGaugeBattleEnemyTower(hp, max_hp, owner);
                        if (hp <= 0) {
                            hp =max_hp;
                            capturing_owner = defeat_owner;
                            changeOwner (OwnerDatas.Owner.none);
                        }
                    } else {
                        // On a neutral tower the gauge shows the earlier capturer's progress being
                        // worn down. At 0 the meter refills and the current attacker becomes
                        // capturing_owner.
                        if (this.capturing_owner != defeat_owner) {
                            this.damage_bar.setGaugeBattleEnemyTower(this.hp, max_hp, capturing_owner);
                            if (hp <= 0) {
                                this.hp = max_hp;
                                this.capturing_owner = defeat_owner;
                                changeOwner (owner);
                            }
                        } else {
                            // 通常占領
                            this.damage_bar.setGaugeOccupationTower(hp, max_hp, defeat_owner);
							is_cpature_owner = true;
                            if (hp <= 0) {
                                break;
                            }
                        }
                    }
                }
            } else { //なんかしら所属したか
                // With no pools left, an owned tower ends at hp 0. A neutral tower hides its UI
                // and keeps waiting for a pool to appear.
                if (owner != Owner.none) {
                    hp = 0;
                    hp_text.GetComponent<HP_Text>().changeColor(owner);
                    hp_text.GetComponent<HP_Text>().changeText(0);
                    break;
                }
                damage_bar.gameObject.SetActive(false);
                hp_text.gameObject.SetActive(false);
            }
        }

        // Battle flags and UI are restored before the winning pool is applied.
        is_attacked = false;
        is_capture = false;
        is_chapture_animation = false;
        hp_text.gameObject.SetActive(true);
        damage_bar.gameObject.SetActive(false);

        foreach (var battleHp in battle_hps) {
            // The surviving pool's owner takes the tower and hp becomes the rounded pool. now_hps
            // absorbs the rounding, so pool 7.6 gives hp 8 and adds 0.4. Passing 0 clears that
            // pool's soldiers, and Update then respawns them from hp.
            this.changeOwner(battleHp.Key);
            this.hp = Mathf.Round(battleHp.Value);
			battle_manager.now_hps[battleHp.Key] -= battleHp.Value - this.hp;
            this.characterControll(enemy_characters[battleHp.Key], 0, battleHp.Key);
        }
        battle_hps.Clear();
        enemy_characters.Clear();
        // The tower pulses once ownership is settled.
        StartCoroutine(setTowerAnimation());

        // Experience is granted only if the player owns the tower and was also the side recorded
        // as capturing_owner during capture.
        if (owner == Owner.player && capturing_owner == Owner.player) {
            this.getExp();
        }
    }

    /// <summary>
    /// 占領成功時の経験値の取得
    /// </summary>
    private void getExp() {
        // The remainder of num modulo 1000 selects the experience added to GameData.tmp_exp;
        // remainders outside 0 to 7 add nothing.
        var num = this.GetComponent<MapChipData>().num % 1000;
        if (num == 0) {
            GameData.tmp_exp += 10;
        } else if (num == 1 || num == 5) {
            GameData.tmp_exp += 20;
        } else if (num == 2) {
            GameData.tmp_exp += 30;
        } else if (num == 3 || num == 6 || num == 7) {
            GameData.tmp_exp += 50;
        } else if (num == 4) {
            GameData.tmp_exp += 80;
        }
    }

    /// <summary>
    /// タワーのボブ
    /// </summary>
    /// <returns></returns>
    IEnumerator setTowerAnimation() {
        Sprite sprite = GetComponent<SpriteRenderer>().sprite;
        battle_manager.bloomEffect(this.gameObject.transform.position, sprite, owner);
        yield return new WaitForSeconds(0.15f);
        // Two bloom effects 0.15 s apart, using the sprite and new owner captured before the wait.
        battle_manager.bloomEffect(this.gameObject.transform.position, sprite, owner);
    }

    /// <summary>
    /// 占領中の演出
    /// </summary>
    /// <param name="list"></param>
    void captureAnimation(List<CharacterManager> list) {
        // Unlike _setAttackAnim, inactive soldiers also get the capture animation.
        foreach (var c in list) {
            c.setNextCaptureAnimation();
        }
    }

    /// <summary>
    /// Chooses one random soldier from each owner other than o whose list is not empty, then picks
    /// one of those at random, so each such owner is equally likely whatever its size. Returns null
    /// if there is none.
    /// </summary>
    public GameObject getEnemyChara(Owner o) {
        List<GameObject> list = new List<GameObject>();
        foreach (var e_chara in this.enemy_characters) {
            if (e_chara.Key != o) {
                if (e_chara.Value.Count > 0) {
                    list.Add(e_chara.Value[Random.Range(0, e_chara.Value.Count)].gameObject);
                }
            }
        }
        if (list.Count <= 0) {
            return null;
        }
        return list[Random.Range(0, list.Count)];
    }

    /// <summary>
    /// Each pool loses 0.15 × (sum of the other pools) per second: with pools 30 and 10 the first
    /// loses 1.5 and the second 4.5 per second.
    /// </summary>
    private void culcBattle() {
        float all_damage = 0;
        foreach (var battleHp in this.battle_hps) {
            all_damage += battleHp.Value;
        }
        float dec_hp = 0;
        float rem_hp = 0;
        List<Owner> keys = new List<Owner>(this.battle_hps.Keys);
        foreach (var key in keys) {
            dec_hp = 0;
            dec_hp = (all_damage - this.battle_hps[key]) / all_damage * Time.deltaTime * all_damage * 0.15f;
            // With the skill and the player in the battle, every non-player pool takes 30% more
            // damage.
            if (GameData.is_skill_attack && keys.Contains(Owner.player) && key != Owner.player) {
                dec_hp *= 1.3f;
            }
            if (this.battle_hps[key] < 1) {
                // A pool under 1 loses a flat 1 per frame so it cannot linger just above zero.
                dec_hp = 1.0f;
            }
			// now_hps drops by the damage but by no more than the pool held, so an overdrawn pool
			// does not overdraw the owner's total.
			if (this.battle_hps [key] < dec_hp) {
				this.battle_manager.now_hps [key] -= this.battle_hps [key];
			} else {
				this.battle_manager.now_hps [key] -= dec_hp;
			}
            this.battle_hps[key] -= dec_hp;
            rem_hp += dec_hp;
        }
        // The gauge receives the total left in all pools after this frame's damage.
        all_damage -= rem_hp;

        this.damage_bar.setGaugeBattleEnemy(this.battle_hps, all_damage);
    }

    /// <summary>
    /// HPのテキストを作成
    /// </summary>
    private void createHPText() {
        // hp_text is dereferenced right after setHPText, so it must be set by then.
        battle_manager.setHPText(this.gameObject);
        this.hp_text.GetComponent<HP_Text>().changeText(this.hp);
        this.hp_text.GetComponent<HP_Text>().changeColor(this.owner);
        if (this.owner != Owner.none) {
            this.hp_text.gameObject.SetActive(true);
        } else {
            this.hp_text.gameObject.SetActive(false);
        }
    }

    public void changeAimCircleEnable(bool flag) {
        // Dereferences aim_circle, which init creates only for summon and castle towers.
        aim_circle.sprite.enabled = flag;
    }

    /// <summary>
    /// タワーからタワーへ攻撃
    /// </summary>
    private void towerAttackProcessAimCircle() {
        // 城と出リンポタワーは、攻撃する
        if (GameData.game_mode != GameManager.GameMode.battle) {
            return;
        }
        if (tower_type != GameManager.TowerType.castle && tower_type != GameManager.TowerType.summon) {
            return;
        }
        // The circle is hidden each frame and shown only while the mouse or touch is held over
        // this tower on the Building layer.
        aim_circle.sprite.enabled = false;
        if (Input.GetMouseButtonDown(0) || Input.GetMouseButton(0)) {
            // タッチしたものがあるか
            var tap_target = getTapTarget(Input.mousePosition, "Building");
            if (tap_target == this.gameObject) {
                aim_circle.sprite.enabled = true;
            }
        }
        if (tower_type == GameManager.TowerType.summon) {
            // Clears the target during a dash if the soldier has been deactivated in the meantime.
            if (is_tower_attack_animation && attack_target != null && attack_target.gameObject.activeSelf == false) {
                attack_target = null;
            }
            // When idle, the summon tower picks a random soldier in the circle. The monster dashes
            // there in 0.2 s and deals 2 if the target is still active with state 1, then returns
            // to base_pos in 0.5 s before it can attack again.
            if (aim_circle.targets.Count > 0 && !is_tower_attack_animation) {
                int index = Random.Range(0, aim_circle.targets.Count);
                attack_target = aim_circle.targets[index];
                if (!is_tower_attack_animation) {
                    tween.Kill(false);
                    is_tower_attack_animation = true;
                    monster.changeAnim(attack_target.transform.position);
                    tween = monster.transform.DOMove(attack_target.transform.position, 0.2f).SetEase(Ease.Linear).OnComplete(() => {
                        battle_manager.attackMonsterEffect(monster.transform.position, owner);
                        if (attack_target != null && attack_target.gameObject.activeSelf && attack_target.state == 1) {
                            // 攻撃時のSEはここで鳴らしている
                            attack_target.decHP(2);
                            attack_target.damageCharacter();
                            battle_manager.game_manager.OnSE(battle_manager.monster_attack_se);
                        }
                        tween = monster.transform.DOLocalMove(base_pos, 0.5f).SetEase(Ease.Linear).OnComplete(() => {
                            monster.changeAnimDown();
                            is_tower_attack_animation = false;
                            attack_target = null;
                        });
                    });
                }
            }
        }
        // The castle fires only while owned and idle. An effect object flies, after 0.3 s, to 90%
        // of the way to the target along a Slerp and deals 1 on arrival if the target is still
        // active with state 1.
        if (tower_type == GameManager.TowerType.castle && owner != Owner.none && aim_circle.targets.Count > 0 && !is_tower_attack_animation) {
            // 攻撃可能状態なら
            tween.Kill(false);
            is_tower_attack_animation = true;
            int index = Random.Range(0, aim_circle.targets.Count);
            attack_target = aim_circle.targets[index];
            // こっちはタワーに攻撃を受けた時に別所属に移動してしまうから、ただのエフェクトだから良いが、モンスターは死なないからOK
            GameObject target_effect = battle_manager.attackTowerEffect(base.gameObject.transform.position);
            Vector3 new_pos = Vector3.Slerp(base.gameObject.transform.position, attack_target.transform.position, 0.9f);
            tween = target_effect.transform.DOMove(new_pos, Time.deltaTime).SetEase(Ease.Linear).SetDelay(0.3f).OnComplete(() => {

                //neutralの状態で攻撃を続けて間違えて相手のタワーの色に変わっても、血の量が同じでちゃんとそのまま消える。↑のタイミングの問題だった。
                if (attack_target.gameObject.activeSelf && attack_target.state == 1) {
                    // 攻撃時のSEはここで鳴らしている
                    attack_target.decHP(1);
                    attack_target.damageCharacter();
                    battle_manager.game_manager.OnSE(battle_manager.tower_attack_se);
                }
                is_tower_attack_animation = false;
                // The effect object is retired over two frames by trailReset.
                StartCoroutine(trailReset (target_effect));
            });
        }
    }

    /// <summary>
    /// Trailを解除しないと下の方しか線が出ない
    /// </summary>
    /// <returns></returns>
    IEnumerator trailReset(GameObject g) {
        // Zeroing the trail time a frame before deactivation clears the drawn trail first.
        yield return new WaitForEndOfFrame ();
        g.GetComponent<TrailRenderer> ().time = 0;
        yield return new WaitForEndOfFrame ();
        g.SetActive(false);
    }

    /// <summary>
    /// タワーにキャーが攻撃されないようにモンスターのレイヤー関係
    /// </summary>
    /// <param name="pos">Pos.</param>
    /// <param name="layer">Layer.</param>
    public GameObject getTapTarget(Vector2 pos, string layer) {
        // The screen point becomes a world point; an overlap test on any collider comes first,
        // then a zero-length raycast limited to the named layer returns that layer's object or
        // null.
        Vector2 worldPoint = Camera.main.ScreenToWorldPoint(pos);
        Collider2D collider2d = Physics2D.OverlapPoint(worldPoint);
        if (collider2d) {
            RaycastHit2D hitInfo = Physics2D.Raycast(worldPoint, -Vector2.up, 0.0f, 1 << LayerMask.NameToLayer(layer));
            if (hitInfo) // マスを選択した
            {
                return hitInfo.collider.gameObject;    //タップしたオブジェクトを返す。
            }
        }
        return null;
    }

    public void resetGame() {
        // Stops regeneration, battle and effect coroutines, destroys the tower's UI, restores the
        // MapChipData owner in battle_manager and removes the monster.
        StopAllCoroutines();
        if (damage_bar != null) {
            Destroy(damage_bar.gameObject);
        }
        if (hp_text != null) {
            Destroy(hp_text.gameObject);
        }
        battle_manager.changeOwner(this.gameObject, master_data.owner);
        if (monster != null) {
            Destroy(monster.gameObject);
        }
    }

    public void tapTowerAnimation() {
        // The sprite is hidden and passed to JumpEffect, which is given the current owner.
        GetComponent<SpriteRenderer>().enabled = false;
        battle_manager.JumpEffect(this.gameObject, GetComponent<SpriteRenderer>().sprite, owner);
    }


    /// <summary>
    /// This function is called when the behaviour becomes disabled or inactive.
    /// </summary>
    void OnDisable() {
        // The hp text and damage bar are destroyed together with the tower when it is disabled.
        if (this.hp_text != null && this.hp_text.gameObject != null) {
            Destroy(this.hp_text.gameObject);
        }
        if(this.damage_bar != null && this.damage_bar.gameObject != null) {
            Destroy(this.damage_bar.gameObject);
        }
    }

}
