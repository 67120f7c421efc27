/*
 * Runs computer-controlled opponents for battle mode. Each opponent owns towers and periodically
 * sends characters from them to other towers. `init` starts `_init`, which waits until
 * `GameData.game_mode` is battle. It then collects the active towers under `BuildParent` and
 * starts one `_AI` coroutine per owner that is neither player nor none. Each `_AI` cycle sorts
 * towers into own, battle, unowned and enemy lists. It picks a destination for every eligible own
 * tower, then reinforces other own towers or launches a joint attack with the towers left over.
 * `Update` stops every coroutine once no opponent owns a tower and none has characters remaining.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Expects a `ButtleManager` on the same GameObject; it supplies map type, warp towers and
/// character queries.
/// </summary>
public class AIManager : MonoBehaviour {
    /// <summary>
    /// Shared by every `_AI` coroutine; each one overwrites it when it starts, so all owners think
    /// at the same speed.
    /// </summary>
    public GameManager.Difficulty difficulty = GameManager.Difficulty.hard;
    List<TowerManager> tower_list = new List<TowerManager>();
    /// <summary>
    /// Minimum and maximum seconds between decisions for each difficulty. On hard, for example, an
    /// owner acts every 0.3 to 0.5 seconds.
    /// </summary>
    Dictionary<GameManager.Difficulty, float[]> think_time = new Dictionary<GameManager.Difficulty, float[]>() {
        { GameManager.Difficulty.easy, new float[] { 5.0f, 10.0f } },
        { GameManager.Difficulty.normal, new float[] { 3.0f, 7.0f } },
        { GameManager.Difficulty.hard, new float[] { 0.3f, 0.5f } }
    };
    /// <summary>
    /// Distinct non-player, non-none tower owners found by `_init`; one `_AI` coroutine is started
    /// for each entry.
    /// </summary>
    List<OwnerDatas.Owner> owners = new List<OwnerDatas.Owner>();
    private ButtleManager battle_manager;

    /// <summary>
    /// Owners whose `_AI` coroutine is running. `Update` checks it for remaining characters before
    /// declaring the opponents finished.
    /// </summary>
    public List<OwnerDatas.Owner> battle_ai = new List<OwnerDatas.Owner>();

    /// <summary>
    /// True from `init` until `_init` sees battle mode; while set, the `_AI` loop yields one frame
    /// before its wait.
    /// </summary>
    bool is_init = false;

    private void Awake() {
        battle_manager = GetComponent<ButtleManager>();
    }

    /// <summary>
    /// 外から初期化
    /// </summary>
    public void init(GameObject MapDataParent) {
        // Set before the coroutine starts so running `_AI` loops see it immediately; `battle_ai`
        // is rebuilt as new `_AI` coroutines register.
        is_init = true;
        battle_ai.Clear();
        StartCoroutine(_init(MapDataParent));
    }
    IEnumerator _init(GameObject MapDataParent) {
        // バトルモードになるまでは何もしない
        while (GameData.game_mode != GameManager.GameMode.battle) {
            // Polls once per frame; nothing else in this coroutine runs until the mode changes.
            yield return new WaitForEndOfFrame();
        }

        is_init = false;

        // マップ内のタワーから敵AIの持ってるタワーリストを作成して保持しておく
        tower_list.Clear();
        // Only active towers are tracked. Both lists are built from this single pass, so towers
        // activated later are never considered.
        foreach (Transform tower in MapDataParent.transform.Find("BuildParent")) {
            if (tower.gameObject.activeSelf) {
                tower_list.Add(tower.GetComponent<TowerManager>());
                // Player-owned and unowned towers are tracked in `tower_list` but do not produce
                // an opponent.
                if (tower.GetComponent<TowerManager>().owner != OwnerDatas.Owner.none && tower.GetComponent<TowerManager>().owner != OwnerDatas.Owner.player) {
                    if (!owners.Contains(tower.GetComponent<TowerManager>().owner)) {
                        owners.Add(tower.GetComponent<TowerManager>().owner);
                    }
                }
            }
        }

        // 保持してるタワーリストから、所属プレイヤーをリストに保持
        // オーナー別にコルーチン実行
        foreach (OwnerDatas.Owner tmp_owner in owners) {
            // One independent coroutine per owner; they share `tower_list`, `battle_ai` and
            // `difficulty`.
            StartCoroutine(_AI(tmp_owner));
        }
    }

    /// <summary>
    /// End check: first looks for any tower held by an opponent, then for any registered opponent
    /// with characters left.
    /// </summary>
    void Update () {
        if (GameData.game_mode == GameManager.GameMode.battle) {
            // 戦闘員が全部いなくなったら終了
            bool is_finish_ai = true;
            foreach (TowerManager tmp_tower in tower_list) {
                // One opponent-held tower is enough to keep the battle going, so the scan stops at
                // the first one.
                if (tmp_tower.owner != OwnerDatas.Owner.player && tmp_tower.owner != OwnerDatas.Owner.none) {
                    is_finish_ai = false;
                    break;
                }
            }
            if (is_finish_ai) {
                foreach (OwnerDatas.Owner tmp_ai in battle_ai) {
                    // Opponents with no towers but characters still in the field keep the battle
                    // alive.
                    if (battle_manager.allCharacterRemain(tmp_ai)) {
                        is_finish_ai = false;
                        break;
                    }
                }
            }
            if (is_finish_ai) {
                battle_ai.Clear();
                // Halts every `_AI` coroutine and a pending `_init`.
                StopAllCoroutines();
            }
        }
    }

    /// <summary>
    /// Decision loop for one owner. Each cycle waits a random think time and rebuilds the tower
    /// lists. Every eligible own tower gets a destination: a fight it can join, then an unowned
    /// tower, then a weaker enemy tower, then an own warp tower, then an own cave. Towers with none
    /// of these are queued for reinforcement or a combined attack. The loop ends when the owner has
    /// no towers and no characters.
    /// </summary>
    IEnumerator _AI(OwnerDatas.Owner ai_owner) {
        // AIの強さを取得
        if (GameData.old_game_mode == GameManager.GameMode.test_play) {
            // テストプレイの村に来た場合は強さを弱くしておく
            difficulty = GameManager.Difficulty.easy;
        } else {
            // A match reached from test play is forced to easy; otherwise the global difficulty
            // applies.
            difficulty = GameData.difficulty;
        }
        
        // 主に行動の判断をするために使うリストとディクショナリ
        List<TowerManager> my_tower = new List<TowerManager>();                                         // AIプレイヤーの所持しているタワーリスト
        // Holds own towers under attack plus any captured tower whose battle still includes this
        // owner.
        List<TowerManager> my_battle_tower = new List<TowerManager>();                                  // 戦闘中のタワーのリスト
        List<TowerManager> enemy_tower = new List<TowerManager>();                                      // AIプレイヤー以外の所持しているタワーリスト
        List<TowerManager> none_tower = new List<TowerManager>();                                       // 誰も所持していないタワーリスト
        // Keyed by own towers that found no destination this cycle; each value lists the other own
        // towers reachable without a blocking wall.
        Dictionary<TowerManager, List<TowerManager>> no_target_tower_to_mine = new Dictionary<TowerManager, List<TowerManager>>();    // 自分に送る対象がいないタワーと、そのタワーから指定できる自タワーのリスト
        // Same keys as the previous map, listing the enemy-owned towers reachable without a
        // blocking wall.
        Dictionary<TowerManager, List<TowerManager>> no_target_tower_to_enemy = new Dictionary<TowerManager, List<TowerManager>>();   // 自分に送る対象がいないタワーと、そのタワーから指定できる相手タワーのリスト
        // Reverse of the enemy map: each enemy tower maps to the stranded own towers that can
        // reach it. Used to pick a joint attack.
        Dictionary<TowerManager, List<TowerManager>> no_target_tower_from_enemy = new Dictionary<TowerManager, List<TowerManager>>(); // 攻撃目標が決まってない相手タワーから、そのタワーに指定できる自タワーリスト

        // Registered before the first wait so `Update` cannot finish the battle while this owner
        // is still starting.
        battle_ai.Add(ai_owner);

        TowerManager target_tower = null;
        float target_dis = 0;
        float tmp_dis = 0;
        float enemy_hp = 0.0f;
        float send_chara_per = 1.0f;
        float warp_dis = 0;   // ワープ地点から目標タワーへの距離
        TowerManager warp_target = null;  // 送れるタワーを送り終わった後、ワープでキャラを目標地点に送る用のタワー

        float send_min_hp = 10.0f;
        if (battle_manager.map_type == GameManager.MapType.volc) {
            send_min_hp = 20.0f;
        } else if (battle_manager.map_type == GameManager.MapType.sand) {
            send_min_hp = 15.0f;
        }

        // Grace period before the first decision of the battle.
        yield return new WaitForSeconds(5.0f);
        while (true) {
            if (is_init) {
                yield return null;
            }

            // ある頻度で考える処理を実行する
            float rand = Random.Range(think_time[difficulty][0], think_time[difficulty][1]);
            // Think time is drawn from `think_time`; on normal, for example, between 3 and 7
            // seconds.
            yield return new WaitForSeconds(rand);

            // All working collections are rebuilt from scratch every cycle from the current tower
            // owners.
            my_tower.Clear();
            my_battle_tower.Clear();
            enemy_tower.Clear();
            none_tower.Clear();
            no_target_tower_to_mine.Clear();
            no_target_tower_to_enemy.Clear();
            no_target_tower_from_enemy.Clear();

            foreach (TowerManager tmp_tower in tower_list) {
                // まず自分と敵タワーだけ判定していく。誰も所持してないタワーは条件に応じて最終的に判定
                if (tmp_tower.owner == ai_owner) {
                    // このインスタンスが所持しているタワーの場合、自分のタワーとして判断
                    my_tower.Add(tmp_tower);

                    // 戦闘中のタワーにも判定
                    if (tmp_tower.is_attacked) {
                        // A tower the owner holds counts as a battle tower while it is under
                        // attack.
                        my_battle_tower.Add(tmp_tower);
                    }
                } else if (tmp_tower.owner == OwnerDatas.Owner.none) {
                    // Unowned towers are capture candidates, and also battle towers if this owner
                    // is fighting over one already.
                    none_tower.Add(tmp_tower);

                    // 他の人のタワーだが、戦闘値として自分が所持していないかの判定
                    if (tmp_tower.is_capture && tmp_tower.battle_hps.ContainsKey(ai_owner)) {
                        // 占領中のタワーが、自分も戦闘に参加している場合は判定
                        my_battle_tower.Add(tmp_tower);
                    }
                } else {
                    // Any other owner, including the player, counts as enemy.
                    enemy_tower.Add(tmp_tower);

                    // 他の人のタワーだが、戦闘値として自分が所持していないかの判定
                    if (tmp_tower.is_capture && tmp_tower.battle_hps.ContainsKey(ai_owner)) {
                        // 占領中のタワーが、自分も戦闘に参加している場合は判定
                        my_battle_tower.Add(tmp_tower);
                    }
                }
            }

            // 占領タワー０、合計戦士数０だったらこのオーナーはすでに負けてるはずなので、ループを抜ける
            if (my_tower.Count <= 0
                && !battle_manager.allCharacterRemain(ai_owner)) {
                // 次の処理で判定に消えないように念の為消しておく
                if (battle_ai.Contains(ai_owner)) {
                    // Removed so `Update` no longer waits on this owner; `break` then ends this
                    // coroutine.
                    battle_ai.Remove(ai_owner);
                }
                // Leaving the loop ends this owner's AI permanently; nothing restarts it except
                // another `init`.
                break;
            }

            // ぼくが所有者のタワーリスト分だけ処理を実行する
            if (my_tower.Count > 0) {
                // Per-tower state is reset below, so one tower's choice never carries into the
                // next.
                foreach (TowerManager from_tower in my_tower) {
                    target_tower = null;
                    send_chara_per = 1.0f;
                    target_dis = 0;
                    warp_dis = 0;
                    warp_target = null;

                    // 判定のタワーのHPが足りていない場合は判定しない（タワー内に居とくキャラが少なすぎるとバグで自滅の恐れに遭遇）
                    if (from_tower.hp < 10.0f && from_tower.hp < from_tower.max_hp || from_tower.is_capture) {
                        continue;
                    }

                    // 戦闘で被ダメージ状態のタワーから送れるキャラクターはない
                    if (from_tower.is_attacked) {
                        // A tower under attack keeps its characters.
                        continue;
                    }

                    // 今そのタワー位置に送っているキャラがいる場合は、送らない
                    if (battle_manager.allCharacterTargets(from_tower.gameObject, ai_owner)) {
                        continue;
                    }

                    // まず、自分の違うタワーにワープタワーがあるかを確認する
                    foreach (TowerManager tmp_tower in my_tower) {
                        // Registers the nearest usable own warp tower as a shortcut. The candidate
                        // must be another tower and a warp listed in `battle_manager.warp_towers`,
                        // and the sender must not itself be a warp.
                        if (from_tower != tmp_tower && from_tower.tower_type != GameManager.TowerType.warp && tmp_tower.tower_type == GameManager.TowerType.warp && battle_manager.warp_towers.Contains(tmp_tower.gameObject)) {
                            // ワープタワーとこのタワーの間に壁がある場合は判定対象から外す
                            if (checkRaycast(from_tower, tmp_tower, ai_owner)) {
                                // `checkRaycast` returns true when a wall blocks the path.
                                continue;
                            }

                            // 攻撃した場合、どうせ避ける建物になるんだと分かってる場合は判定対象から外す
                            if (tmp_tower.is_attacked) {
                                // A warp under attack is not used as a shortcut.
                                continue;
                            }

                            // とにかく、自分のタワーでワープが設置されている場合は、そこに向かう
                            // 候補が複数ある場合は、近いタワーを対象にする
                            tmp_dis = Vector2.Distance(tmp_tower.transform.position, from_tower.transform.position);
                            // Zero means no candidate yet; afterwards only strictly closer warps
                            // replace it.
                            if (warp_dis == 0 || warp_dis > tmp_dis) {
                                warp_dis = tmp_dis;
                                warp_target = tmp_tower;
                                send_chara_per = 1.0f;
                            }
                        }
                    }

                    // 自分のタワーが戦闘中の場合
                    if (my_battle_tower.Count > 0) {
                        // First choice: join the nearest fight this owner is part of, provided the
                        // odds are acceptable.
                        foreach (TowerManager tmp_tower in my_battle_tower) {
                            if (from_tower != tmp_tower) {
                                // タワーの間に壁がある場合は判定対象から外す
                                if (checkRaycast(from_tower, tmp_tower, ai_owner)) {
                                    continue;
                                }

                                tmp_dis = Vector2.Distance(tmp_tower.transform.position, from_tower.transform.position);

                                // `target_dis` is 0 until a target is chosen, so the first usable
                                // tower is taken and later ones only if strictly closer.
                                if (target_dis == 0 || target_dis > tmp_dis) {
                                    // 違うオーナーのキャラの戦闘値を取得し、戦闘値が足りてないことが分かったら判定や送る対象外とする
                                    enemy_hp = checkBattleHP(tmp_tower.battle_hps, from_tower, tmp_tower);
                                    // When the tower is being captured and this owner is in the
                                    // fight, the enemy strength is fixed at half the sender's hp,
                                    // overriding `checkBattleHP`. A sender with hp 40 gets 20.
                                    if (tmp_tower.is_capture && tmp_tower.battle_hps.ContainsKey(ai_owner)) {
                                        // 占領中タワーへの攻撃は、相手不利として設定
                                        enemy_hp = from_tower.hp / 2;
                                    }
                                    
                                    if (enemy_hp <= 0) {
                                        // -1 from `checkBattleHP` means the fight is judged
                                        // unwinnable or not worth joining, so this candidate is
                                        // dropped.
                                        continue;
                                    }

                                    send_chara_per = getSendCharaPer(from_tower.hp, enemy_hp);
                                    target_dis = tmp_dis;
                                    target_tower = tmp_tower;
                                }
                            }
                        }

                        // 判定できるタワーがある場合は、移動命令して次のタワーへ
                        if (target_tower != null) {
                            // ワープが近い場合は、ワープに設定したターゲットでは、より遠いオーナーのタワーの判定は行わない
                            if (warp_target != null && target_dis > warp_dis) {
                                // If the warp is nearer than the chosen target, characters go to
                                // the warp instead. With a target 8 units away and a warp 5 away,
                                // the warp wins.
                                from_tower.moveCharacterForAttack(warp_target.gameObject, send_chara_per);
                                continue;
                            }
                            from_tower.moveCharacterForAttack(target_tower.gameObject, send_chara_per);
                            // Each sender gives one order per cycle, then moves on to the next own
                            // tower.
                            continue;
                        }
                    }

                    // これでターゲットが決まらない場合は、攻撃が空いているタワーを確認する
                    if (none_tower.Count > 0) {
                        // Second choice: the nearest unowned tower, with the same strength check
                        // and warp override.
                        foreach (TowerManager tmp_tower in none_tower) {
                            // タワーの間に壁がある場合は判定対象から外す
                            if (checkRaycast(from_tower, tmp_tower, ai_owner)) {
                                continue;
                            }

                            tmp_dis = Vector2.Distance(tmp_tower.transform.position, from_tower.transform.position);

                            if (target_dis == 0 || target_dis > tmp_dis) {
                                enemy_hp = checkBattleHP(tmp_tower.battle_hps, from_tower, tmp_tower);
                                if (enemy_hp <= 0) {
                                    continue;
                                }

                                send_chara_per = getSendCharaPer(from_tower.hp, enemy_hp);
                                target_dis = tmp_dis;
                                target_tower = tmp_tower;
                            }
                        }
                        
                        // 判定できるタワーがある場合は、移動命令して次のタワーへ
                        if (target_tower != null) {
                            // ワープが近い場合は、ワープに設定したターゲットでは、より遠いオーナーのタワーの判定は行わない
                            if (warp_target != null && target_dis > warp_dis) {
                                from_tower.moveCharacterForAttack(warp_target.gameObject, send_chara_per);
                                continue;
                            }
                            from_tower.moveCharacterForAttack(target_tower.gameObject, send_chara_per);
                            continue;
                        }
                    }

                    // これでターゲットが決まらない場合は、相手のタワーを確認する
                    if (enemy_tower.Count > 0) {
                        // Third choice: the nearest enemy tower that is beatable.
                        foreach (TowerManager tmp_tower in enemy_tower) {
                            // タワーの間に壁がある場合は判定対象から外す
                            if (checkRaycast(from_tower, tmp_tower, ai_owner)) {
                                continue;
                            }

                            tmp_dis = Vector2.Distance(tmp_tower.transform.position, from_tower.transform.position);

                            if (target_dis == 0 || target_dis > tmp_dis) {
                                enemy_hp = checkBattleHP(tmp_tower.battle_hps, from_tower, tmp_tower);

                                // 戦っているオーナーとうまい具合に戦っているときは、戦闘に参加しない
                                if (enemy_hp <= 0) {
                                    continue;
                                }

                                // Only enemy towers with less hp than the sender are chosen.
                                // Distance and hp are checked together, so a nearer but stronger
                                // tower is passed over.
                                if (tmp_tower.hp < from_tower.hp) {
                                    target_dis = tmp_dis;
                                    target_tower = tmp_tower;
                                    send_chara_per = getSendCharaPer(from_tower.hp, tmp_tower.hp);
                                }
                            }
                        }

                        // 判定できるタワーがある場合は、移動命令して次のタワーへ
                        if (target_tower != null) {
                            // ワープが近い場合は、ワープに設定したターゲットでは、より遠いオーナーのタワーの判定は行わない
                            if (warp_target != null && target_dis > warp_dis) {
                                from_tower.moveCharacterForAttack(warp_target.gameObject, send_chara_per);
                                continue;
                            }
                            from_tower.moveCharacterForAttack(target_tower.gameObject, send_chara_per);
                            continue;
                        }
                    }

                    // 送るキャラ先がない際は、自分のワープタワーに送る
                    target_tower = null;
                    foreach (TowerManager tmp_tower in my_tower) {
                        if (from_tower != tmp_tower && from_tower.tower_type != GameManager.TowerType.warp && tmp_tower.tower_type == GameManager.TowerType.warp && battle_manager.warp_towers.Contains(tmp_tower.gameObject)) {
                            // タワーの間に壁がある場合は判定対象から外す
                            if (checkRaycast(from_tower, tmp_tower, ai_owner)) {
                                continue;
                            }

                            tmp_dis = Vector2.Distance(tmp_tower.transform.position, from_tower.transform.position);

                            if (target_dis == 0 || target_dis > tmp_dis) {
                                // A sender with 20 hp or less stays put at this step.
                                if (from_tower.hp > 20.0f) {
                                    target_dis = tmp_dis;
                                    target_tower = tmp_tower;
                                    send_chara_per = 1.0f;
                                }
                            }
                        }
                    }
                    if (target_tower != null) {
                        from_tower.moveCharacterForAttack(target_tower.gameObject, send_chara_per);
                        continue;
                    }

                    // ワープタワーにも送れない場合は、自分の檻に送る
                    foreach (TowerManager tmp_tower in my_tower) {
                        // Next fallback: the nearest own cave. This also requires more than 20 hp,
                        // and the sender must not be a warp tower.
                        if (from_tower != tmp_tower && from_tower.tower_type != GameManager.TowerType.warp && tmp_tower.tower_type == GameManager.TowerType.cave) {
                            // タワーの間に壁がある場合は判定対象から外す
                            if (checkRaycast(from_tower, tmp_tower, ai_owner)) {
                                continue;
                            }

                            tmp_dis = Vector2.Distance(tmp_tower.transform.position, from_tower.transform.position);

                            if (target_dis == 0 || target_dis > tmp_dis) {
                                if (from_tower.hp > 20.0f) {
                                    target_dis = tmp_dis;
                                    target_tower = tmp_tower;
                                    send_chara_per = 1.0f;
                                }
                            }
                        }
                    }
                    if (target_tower != null) {
                        from_tower.moveCharacterForAttack(target_tower.gameObject, send_chara_per);
                        continue;
                    }

                    // ここまでで送る対象がない場合は、自分が持っているタワーから自分を除いたタワー全てを送る対象に設定
                    if (target_tower == null) {
                        // Stranded tower: it records every own and enemy tower with a clear path.
                        // Each sender is visited once per cycle and the maps are cleared at the
                        // top of the loop, so `Add` never sees a duplicate key.
                        no_target_tower_to_mine.Add(from_tower, new List<TowerManager>());
                        no_target_tower_to_enemy.Add(from_tower, new List<TowerManager>());

                        foreach (TowerManager tmp_tower in my_tower) {
                            if (from_tower != tmp_tower) {
                                // タワーの間に壁がある場合は判定対象から外す
                                if (checkRaycast(from_tower, tmp_tower, ai_owner)) {
                                    continue;
                                }
                                no_target_tower_to_mine[from_tower].Add(tmp_tower);
                            }
                        }
                        foreach (TowerManager tmp_tower in enemy_tower) {
                            // タワーの間に壁がある場合は判定対象から外す
                            if (checkRaycast(from_tower, tmp_tower, ai_owner)) {
                                continue;
                            }
                            no_target_tower_to_enemy[from_tower].Add(tmp_tower);
                        }
                    }
                }

                // これで送るところが決まっていないキャラクターは、行き先をどこにすればいいか判定
                // 上から順にタワーを確認していき、送る優先順位を分けていく
                // ・敵にしか送り先がないタワー（侵略）
                // ・敵と自分タワー、もしくは自分タワーにしか送り先がないタワー（増援）
                // ・どこにも送り先がないタワー（集結）

                // 敵にしか送れないキャラは、なるべく判定しとく
                foreach (KeyValuePair<TowerManager, List<TowerManager>> tmp_tower in no_target_tower_to_enemy) {
                    target_tower = null;
                    target_dis = 0;
                    // Reinforcement case: the tower can reach no enemy but can reach at least one
                    // own tower.
                    if (tmp_tower.Value.Count <= 0 && no_target_tower_to_mine[tmp_tower.Key].Count > 0) {
                        foreach (TowerManager to_tower in no_target_tower_to_mine[tmp_tower.Key]) {
                            // タワーの間に壁がある場合は判定対象から外す
                            if (checkRaycast(tmp_tower.Key, to_tower, ai_owner)) {
                                continue;
                            }

                            tmp_dis = Vector2.Distance(to_tower.transform.position, tmp_tower.Key.transform.position);

                            if (target_dis == 0 || target_dis > tmp_dis) {
                                // 侵略の場合は、自分タワーの方がキャラ数が多い場合に限り、移動する
                                if (to_tower.hp > tmp_tower.Key.hp) {
                                    target_dis = tmp_dis;
                                    target_tower = to_tower;
                                    send_chara_per = getSendCharaPer(tmp_tower.Key.hp, to_tower.hp);
                                }
                            }
                        }
                        if (target_tower != null) {
                            tmp_tower.Key.moveCharacterForAttack(target_tower.gameObject, send_chara_per);
                            // A reinforcing tower is not also entered for the joint attack below.
                            continue;
                        }
                    }

                    // 敵に送る予定のキャラクター対応
                    // 侵略対象がない場合は、増援に回される可能性がでてくるので、そうならないようにリストに格納
                    if (tmp_tower.Value.Count > 0) {
                        foreach (TowerManager to_tower in tmp_tower.Value) {
                            // Builds the reverse map so attackers sharing a reachable enemy tower
                            // can be grouped.
                            if (!no_target_tower_from_enemy.ContainsKey(to_tower)) {
                                no_target_tower_from_enemy.Add(to_tower, new List<TowerManager>());
                            }
                            no_target_tower_from_enemy[to_tower].Add(tmp_tower.Key);
                        }
                    }
                }

                // Picks at most one enemy tower per cycle for a combined attack by all stranded
                // towers that can reach it.
                int count = 0;
                float total_hp = 0;
                float chosen_total_hp = 0;
                float own_battle_hp = 0;
                target_tower = null;
                foreach (var tmp_tower in no_target_tower_from_enemy) {
                    count = tmp_tower.Value.Count;
                    // At least two senders are needed for a joint attack.
                    if (count <= 1) {
                        continue;
                    }
                    // The enemy's strength is its tower hp unless a fight is in progress there.
                    enemy_hp = tmp_tower.Key.hp;
                    own_battle_hp = 0;
                    total_hp = 0;
                    string tower_names = string.Empty;
                    foreach (TowerManager to_tower in tmp_tower.Value) {
                        total_hp = total_hp + to_tower.hp;
                        tower_names = tower_names + to_tower.name + " ";
                    }

                    // まだ該当タワー内に自分の戦闘値が残ってる場合は、戦闘値から相手の合計を求める
                    if (tmp_tower.Key.is_attacked) {
                        // 再設定
                        if (tmp_tower.Key.battle_hps.ContainsKey(ai_owner)) {
                            // Own fighters already at the tower are subtracted from the enemy
                            // strength.
                            own_battle_hp = tmp_tower.Key.battle_hps[ai_owner];
                        }

                        // 相手の合計HPを考える
                        enemy_hp = 0;
                        // During a fight, the enemy strength becomes the summed battle values of
                        // every other owner.
                        foreach (var owner_hp in tmp_tower.Key.battle_hps) {
                            if (owner_hp.Key != ai_owner) {
                                enemy_hp += owner_hp.Value;
                            }
                        }
                    }

                    // AIの送る対象数の合計値で、総合力を判定、自分の戦闘値値は相手にカウントしない
                    if (enemy_hp - own_battle_hp < total_hp - 30 && chosen_total_hp < total_hp - 30) {
                        // Chosen when the senders' total exceeds the net enemy strength by more
                        // than 30. A later candidate replaces it only if its total exceeds the
                        // current choice by more than 30. Senders with 40 and 35 (total 75)
                        // against a tower of 30 qualify, since 30 < 45. A later total of 100 does
                        // not replace it (75 < 70 is false), but 110 would (75 < 80).
                        target_tower = tmp_tower.Key;
                        chosen_total_hp = total_hp;
                        send_chara_per = getSendCharaPer(chosen_total_hp, tmp_tower.Key.hp);
                    }
                }
                if (target_tower != null) {
                    foreach (TowerManager from_tower in no_target_tower_from_enemy[target_tower]) {
                        // Every sender mapped to the chosen tower attacks it in the same cycle.
                        from_tower.moveCharacterForAttack(target_tower.gameObject, send_chara_per);
                    }
                    // Ends this cycle and returns to the top of the `while` loop.
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// main_object と target_object の間にボックスキャストを飛ばして衝突判定を行い、
    /// 間にブロックするマップチップがあるかどうかを判定する
    /// ブロックしていたらtrue、ブロックしていなかったらfalseを返す
    /// </summary>
    bool checkRaycast(TowerManager main_object, TowerManager target_object, OwnerDatas.Owner owner) {
        // 自分のワープタワーから檻やワープタワーへはブロックしているとみなす
        if (main_object.owner == owner && main_object.tower_type == GameManager.TowerType.warp) {
            // An owner's own warp tower never reaches caves or warps, and always reaches any other
            // tower without a physics test.
            if (target_object.tower_type == GameManager.TowerType.cave || target_object.tower_type == GameManager.TowerType.warp) {
                return true;
            }
            return false;
        }

        // 両者檻の場合は、ブロックしないと判定する
        if (main_object.owner == owner && main_object.tower_type == GameManager.TowerType.cave && target_object.tower_type == GameManager.TowerType.cave) {
            // Two caves are treated as connected whenever the source cave belongs to the owner,
            // regardless of walls.
            return false;
        }

        Vector2 main_object_pos = main_object.transform.position;
        Vector2 target_object_pos = target_object.transform.position;

        // 座標の途中でマップオブジェクトが無いか判定させる
        Vector2 dir = target_object_pos - main_object_pos;
        // Angle of the path in degrees, shifted into 0 to 360 so the 0.05 square box is rotated to
        // face the target.
        float deg_angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        Vector2 dir_nm = dir.normalized;
        if (deg_angle < 0f) {
            deg_angle += 360f;
        }
        // Sweeps the box from source to target over exactly their distance, hitting only colliders
        // on the "Maps" layer.
        RaycastHit2D[] hits = Physics2D.BoxCastAll(main_object_pos, Vector2.one * 0.05f, deg_angle, dir_nm, Vector2.Distance(target_object_pos, main_object_pos), 1 << LayerMask.NameToLayer("Maps"));

        // 途中に番号1のマップチップがある場合は、ブロックしていると判定
        foreach (RaycastHit2D hit in hits) {
            if (hit) {
                // Only the last three digits of the chip number matter; 3001 and 1 both give 1 and
                // block.
                int chip_code = hit.collider.gameObject.GetComponent<MapChipData>().num % 1000;
                switch (chip_code) {
                    case 1:
                        return true;
                    default:
                        break;
                }
            }
        }
        // No blocking chip along the path, or no hits at all, means the path is open.
        return false;
    }

    /// <summary>
    /// ターゲットタワーに張り付いている、自分以外のオーナーの戦闘値の合計を求める。
    /// 勝てる見込みがない場合は-1を返す。
    /// 相手の戦闘値がない場合は1を返す。
    /// </summary>
    float checkBattleHP(Dictionary<OwnerDatas.Owner, float> battle_hps, TowerManager my_tower, TowerManager target_tower) {
        // Returns the strength the sender must overcome at the target, or -1 to refuse.
        float enemy_hp = 0;
        float my_hp = 0;
        // The sender's own battle value at the target, if any, offsets the enemy total below.
        if (battle_hps.ContainsKey(my_tower.owner)) {
            my_hp = battle_hps[my_tower.owner];
        }
        foreach (KeyValuePair<OwnerDatas.Owner, float> owner_hp in battle_hps) {
            if (owner_hp.Key != my_tower.owner) {
                enemy_hp += owner_hp.Value;
            }
        }

        if (my_tower.owner != target_tower.owner) {
            if (target_tower.tower_type == GameManager.TowerType.castle || target_tower.tower_type == GameManager.TowerType.summon) {
                // Attacking a castle or summon tower of another owner adds 30 to the required
                // strength.
                enemy_hp += 30;
            }
        }

        // 特殊地形（マグネマの場合は重要防御タワー判定追加）
        if (battle_manager.map_type == GameManager.MapType.volc || battle_manager.map_type == GameManager.MapType.sand) {
            // The volc and sand map types add a further 10 to every target.
            enemy_hp += 10;
        }

        // 勝てる挙動ができてない場合は、負の値で返す
        if (enemy_hp - my_hp <= -1
            || enemy_hp - my_hp > my_tower.hp - 10) {
            // Refused when the sender already leads by at least 1, or when the net enemy exceeds
            // the sender's hp minus 10. Against a castle with enemy 20 and own 5, enemy becomes 50
            // and the net is 45. A sender with hp 60 passes (45 ≤ 50); hp 40 is refused (45 > 30).
            return -1;
        }

        // 相手の戦闘値がない場合は1にしておく
        if (enemy_hp <= 0) {
            // A target with no enemy strength yields 1 rather than 0, so callers testing `<= 0`
            // still accept it.
            enemy_hp = 1;
        }
        return enemy_hp;
    }

    /// <summary>
    /// AIが送るキャラの割合を求める
    /// 相手HPに余裕ができるように、一律 100%を送る方式に変更。
    /// </summary>
    float getSendCharaPer(float my_hp, float enemy_hp) {
        // Ignores both inputs and returns 1.0 for every call, so each order sends the full share.
        float per = 1.0f;
        return per;
    }

    public void reset_coroutin() {
        // Stops `_init` and every `_AI` coroutine on this component.
        StopAllCoroutines();
    }
}
