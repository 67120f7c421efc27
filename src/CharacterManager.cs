/*
 * Drives one battle unit with DOTween: while idle it wanders around, fights at, or circles its
 * current tower, and when sent off it marches along a curved path to a target tower, hands itself
 * to that tower there and starts the next idle loop. init picks between wandering and fighting;
 * setTargetTower starts the march (state 1) and reachTower ends it (state 0), called either by the
 * path tween's completion or by Update's stall check. Only one movement tween is held in the tween
 * field, so each routine kills the previous one before starting its own. Map type and owner select
 * terrain effects (slower or faster marches, periodic damage, forest slowdown, snow slips), and
 * decHP keeps the battle manager's per-owner HP totals in step with the unit's own hp.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class CharacterManager : OwnerDatas
{
    /// <summary>
    /// Tower the unit currently stays at; reachTower replaces it with the tower it arrived at.
    /// </summary>
    public GameObject main_tower;
    /// <summary>
    /// Set only while marching; reachTower and init clear it, and the stall check in Update needs
    /// it to be non-null.
    /// </summary>
    public GameObject target_tower;

    /// <summary>
    /// Last direction trigger sent to the Animator; changeAnim and changeAnimOldPos set it, and the
    /// march tween and the end of a snow slip fire it again.
    /// </summary>
    private string now_anim_name = "DOWN";
    private Animator anim;
    private SpriteRenderer sprite;
    /// <summary>
    /// 0 while idle at main_tower, 1 while marching; Update, workEffect and the trigger handlers
    /// act only in state 1, and the wander loop keeps going only in state 0.
    /// </summary>
    public int state;

    /// <summary>
    /// Single movement tween for this unit; workEffect changes its timeScale during a march.
    /// </summary>
    private Tweener tween;

    /// <summary>
    /// Enemy unit being fought at main_tower; nextAttackAnimation replaces it once it is null or
    /// inactive.
    /// </summary>
    private GameObject target_chara;

    public float hp = 10;

    public Owner owner = Owner.player;

    private ButtleManager battle_manager;

    /// <summary>
    /// Seconds left in a snow slip, counted down by workEffect; -1 or any value at or below zero
    /// means no slip is running.
    /// </summary>
    private float special_time = -1;
    /// <summary>
    /// Raised by a special tile on snow maps; workEffect consumes it on its next run to start a
    /// slip.
    /// </summary>
    private bool is_special_floor = false;

    private Collider2D col;

    /// <summary>
    /// True during a march between two cave towers of this unit's owner; it dims the sprite and
    /// turns off terrain timing, tile effects and terrain damage for that march.
    /// </summary>
    public bool is_cave_move = false;

    private GameObject BattleMainObject;

    /// <summary>
    /// Position from the previous frame and, below, the number of frames in a row without movement,
    /// both used by Update's stall check.
    /// </summary>
    Vector3 old_pos;
    int same_pos;

    /// <summary>
    /// Point 0.1 units from the attack target on this unit's side, where the unit steps back after
    /// each strike.
    /// </summary>
    Vector2 back_pos;

    /// <summary>
    /// Number of overlapped tiles whose MapChipData num modulo 1000 is 0; OnTriggerExit2D keeps it
    /// from going below zero.
    /// </summary>
    int col_num_forest = 0;

    /// <summary>
    /// True while a snow slip is under way, so workEffect counts special_time down and then ends
    /// the slip.
    /// </summary>
    bool is_sp = false;

    // Use this for initialization
    void Awake()
    {
        // Components are cached once; the battle manager must sit on an object tagged GameMain
        // that has a child named BattleMain, whose x scale later turns world distances into map
        // units.
        anim = GetComponent<Animator>();
        battle_manager = GameObject.FindGameObjectWithTag("GameMain").GetComponent<ButtleManager>();
        sprite = transform.GetChild(0).GetComponent<SpriteRenderer>();
        col = GetComponent<BoxCollider2D>();

        BattleMainObject = battle_manager.transform.Find("BattleMain").gameObject;
    }

    private void OnEnable()
    {
        // A re-enabled unit starts idle with full colour, no target tower and no pending slip or
        // cave march.
        tween.Kill();
        sprite.color = new Color(1f, 1f, 1f, 1f);
        is_special_floor = false;
        target_tower = null;
        is_cave_move = false;
        state = 0;
        same_pos = 0;
    }

    // Update is called once per frame
    void Update()
    {
        workEffect();

        // Everything below applies only to a unit that is marching.
        if (state == 1)
        {
            if (hp <= 0)
            {
                state = 0;
                // OnDisable then kills the march tween.
                gameObject.SetActive(false);
            }
            // A unit whose position has not changed across frames while marching is treated as
            // arrived; after 10 still frames in a row it lands on the target tower even if the
            // path tween never completed.
            if (old_pos == transform.position)
            {
                same_pos++;
                if (same_pos >= 10 && target_tower != null)
                {
                    reachTower();
                }
            }
            else
            {
                old_pos = transform.position;
                same_pos = 0;
            }
        }
    }

    /// <summary>
    /// Sets up a unit at a tower with the collider off and state 0; it wanders if the tower is not
    /// under attack and otherwise joins the fight there.
    /// </summary>
    public void init(GameObject main, float get_hp, Owner get_owner)
    {
        hp = get_hp;
        owner = get_owner;
        target_chara = null;
        main_tower = main;
        target_tower = null;
        state = 0;
        col_num_forest = 0;
        // While idle the collider stays off so map tiles trigger nothing; setTargetTower turns it
        // on for the march.
        col.enabled = false;
        if (!main_tower.GetComponent<TowerManager>().is_attacked)
        {
            nextRandomPosition();
        }
        else
        {
            nextAttackAnimation();
        }
    }

    /// <summary>
    /// Sets hp directly, without the battle manager total update that decHP performs.
    /// </summary>
    public void changeHP(float get_hp)
    {
        hp = get_hp;
    }

    /// <summary>
    /// Starts a march along a CatmullRom curve through a control point 30% of the way toward a
    /// jittered target point, lasting two seconds per map unit before terrain, skill and warp
    /// changes. Example: with BattleMain scale 2 and towers 4 world units apart, dist is 2 and the
    /// base time is 4 s; on a snow map a unit that is not enemy2 takes 6 s, or 3.6 s with the
    /// player's speed skill.
    /// </summary>
    public void setTargetTower(GameObject target)
    {
        state = 1;
        target_tower = target;
        tween.Kill();
        old_pos = transform.position;
        same_pos = 0;
        float mag = BattleMainObject.transform.localScale.x;

        Vector3 target_pos = target.transform.position;
        // Up to 0.16 units of offset on each axis, so units sent together end at different points.
        target_pos.x += Random.Range(-0.16f, 0.16f);
        target_pos.y += Random.Range(-0.16f, 0.16f);

        Vector3 control_pos = Vector3.Lerp(gameObject.transform.position, target_pos,0.3f);
        // The control point is offset too, so each unit's curve bends differently.
        control_pos.x += Random.Range(-0.2f, 0.2f);
        control_pos.y += Random.Range(-0.2f, 0.2f);

        Vector3[] paths =
        {
            control_pos,
            target_pos,
        };

        // Distance is measured to the tower's own position, not the offset point, and divided by
        // BattleMain's x scale to get unscaled map units.
        float dist = Vector2.Distance(gameObject.transform.position, target.transform.position) / mag;
        float speed_time = dist * 2;
        float rand_damage_time = 0.0f;

        // A march from one of this owner's cave towers to another cave tower becomes a dimmed cave
        // march.
        if (main_tower.GetComponent<TowerManager>().owner == owner
            && main_tower.GetComponent<TowerManager>().tower_type == GameManager.TowerType.cave
            && target.GetComponent<TowerManager>().tower_type == GameManager.TowerType.cave)
        {
            sprite.color = new Color(0.3f, 0.3f, 0.3f, 0.5f);
            is_cave_move = true;
        }

        // With the effect skill, player units get none of the terrain timing below and keep the
        // base time.
        if (GameData.is_skill_effect && owner == Owner.player)
        {
 
        }
        else if(is_cave_move)     
        {
            // On a cave march only the dark-map speedup for enemy4 still applies.
            if (battle_manager.map_type == GameManager.MapType.dark)
            {
                if(owner == Owner.enemy4)
                {
                    speed_time = dist * 1.5f;
                }
            }
        }
        else
        {
            // Only one map type applies at a time; each map spares one enemy owner: volcano and
            // sand set a first damage delay, snow and sand lengthen the march, and dark shortens
            // enemy4's.
            if (battle_manager.map_type == GameManager.MapType.volc)
            {
                //キャラクター
                if(owner != Owner.enemy1)
                {
                    rand_damage_time = Random.Range(2f, 4f);
                }
            }
            if (battle_manager.map_type == GameManager.MapType.snow)
            {
                if (owner != Owner.enemy2)
                {
                    speed_time = dist * 3;
                }
            }
            if (battle_manager.map_type == GameManager.MapType.sand)
            {
                if (owner != Owner.enemy3)
                {
                    speed_time = dist * 2.5f;
                    rand_damage_time = Random.Range(3f, 6f);
                }
            }
            if (battle_manager.map_type == GameManager.MapType.dark)
            {
                if (owner == Owner.enemy4)
                {
                    speed_time = dist * 1.5f;
                }
            }
        }

        // The speed skill multiplies whatever time the terrain rules left.
        if (GameData.is_skill_spd && owner == Owner.player)
        {
            speed_time = speed_time * 0.6f;
        }

        // Leaving from a warp tower of the same owner overrides every earlier timing with a
        // near-instant 0.05 s march.
        if (main_tower.GetComponent<TowerManager>().tower_type == GameManager.TowerType.warp
            && main_tower.GetComponent<TowerManager>().owner == owner)
        {
            speed_time = 0.05f;
            battle_manager.game_manager.OnSE(battle_manager.warp_se);
        }

        // The facing is chosen once, toward the tower's real position, and play_anim keeps it for
        // the tween callback.
        changeAnim(target.transform.position);
        string play_anim = now_anim_name;
        // With the collider on, map tiles reach OnTriggerEnter2D and OnTriggerExit2D during the
        // march.
        col.enabled = true;
        // Each update re-fires the direction trigger chosen at launch whenever another call has
        // changed now_anim_name, so the march keeps one facing for the whole path. A tween keeps
        // one update callback, so this and the terrain damage share it.
        tween = transform.DOPath(paths, speed_time, PathType.CatmullRom).SetEase(Ease.Linear).OnUpdate(()=> { if (play_anim != now_anim_name) { anim.SetTrigger(play_anim); now_anim_name = play_anim; }
            if (gameObject.activeSelf && battle_manager.map_type == GameManager.MapType.volc && owner != Owner.enemy1
                || battle_manager.map_type == GameManager.MapType.sand && owner != Owner.enemy3)
            {
                if ((!GameData.is_skill_effect || owner != Owner.player) && !is_cave_move)
                {
                    // rand_damage_time counts down by frame time; at zero the unit loses 1 hp,
                    // flashes red and draws a new delay. Example: on sand with a first delay of
                    // 4.2 s, the first hit comes about 4.2 s into the march and later ones every 3
                    // to 6 s.
                    if (rand_damage_time > 0)
                    {
                        rand_damage_time -= Time.deltaTime;
                    }

                    if (rand_damage_time <= 0)
                    {
                        if (battle_manager.map_type == GameManager.MapType.volc)
                        {
                            rand_damage_time = Random.Range(2f, 4f);
                        }
                        else if (battle_manager.map_type == GameManager.MapType.sand)
                        {
                            rand_damage_time = Random.Range(3f, 6f);
                        }
                        decHP(1);
                        damageCharacter();
                    }
                }
            }
        }).OnComplete (() => {
            // Normal arrival; the stall check in Update can also end the march through reachTower.
            reachTower();
        });
    }

    /// <summary>
    /// Ends a march by telling the target tower of the arrival, moving the unit to that tower, and
    /// starting either the circling loop, when the tower is playing its capture animation, or the
    /// fight loop there.
    /// </summary>
    void reachTower()
    {
        target_tower.GetComponent<TowerManager>().attacked(gameObject);
        target_chara = null;
        col.enabled = false;
        main_tower = target_tower;
        target_tower = null;
        is_cave_move = false;
        // Stops the path tween when arrival came from the stall check rather than from completion.
        tween.Kill();
        if (main_tower.GetComponent<TowerManager>().is_chapture_animation) {
            nextCaptureAnimation();
        }
        else
        {
            nextAttackAnimation();
        }
        // Restores the full colour that a cave march dimmed.
        sprite.color = new Color(1f, 1f, 1f, 1f);
        state = 0;
        same_pos = 0;
    }

    /// <summary>
    /// Idle wander: after a random 0.5 to 5 s wait the unit steps 0.16 scaled units in one of four
    /// directions, 25% each, clamped to the tower sprite's half-size box, and repeats while state
    /// stays 0.
    /// </summary>
    void nextRandomPosition()
    {
        tween.Kill();
        Vector2 tower_size = main_tower.GetComponent<SpriteRenderer>().bounds.size / 2;

        float plus_y = 0.0f;
        float mag = BattleMainObject.gameObject.transform.localScale.x;
        // Tall towers (half height at least 0.47 scaled units) get a box of half height 0.32
        // shifted down by 0.16. Example: at scale 1 a tower 1.2 tall has half height 0.6, so units
        // wander from 0.48 below to 0.16 above its centre.
        if (tower_size.y >= 0.47f*mag)
        {
            tower_size.y = 0.32f*mag;
            plus_y = -0.16f*mag;
        }
        float random = Random.Range(0f, 100f);

        float x;
        float y;
        float step = 0.16f*mag;

        if (random >= 0f && random < 25f)
        {
            x = step;
            y = 0f;
        }
        else if (random >= 25f && random < 50f)
        {
            x = -step;
            y = 0f;
        }
        else if (random >= 50f && random < 75f)
        {
            x = 0;
            y = step;
        }
        else
        {
            x = 0;
            y = -step;
        }

        Vector2 new_pos = new Vector2(gameObject.transform.position.x + x, gameObject.transform.position.y + y);

        // The step is clamped into the box on each axis, so a unit at an edge may not move at all.
        if (-tower_size.x + main_tower.transform.position.x > new_pos.x)
        {
            new_pos.x = -tower_size.x + main_tower.transform.position.x;
        }
        else if (new_pos.x > tower_size.x + main_tower.transform.position.x)
        {
            new_pos.x = tower_size.x + main_tower.transform.position.x;
        }

        if (-tower_size.y + main_tower.transform.position.y + plus_y > new_pos.y)
        {
            new_pos.y = -tower_size.y + main_tower.transform.position.y + plus_y;
        }
        else if (new_pos.y > tower_size.y + main_tower.transform.position.y + plus_y)
        {
            new_pos.y = tower_size.y + main_tower.transform.position.y + plus_y;
        }

        float time = Random.Range(0.5f, 5f);
        changeAnim(new_pos);
        // Each step takes 1 s; setTargetTower kills this tween, and the state check stops the loop
        // in any case.
        tween = transform.DOMove(new_pos, 1f).SetEase(Ease.Linear).SetDelay(time).OnComplete(() => {
            if (state == 0)
            {
                nextRandomPosition();
            }
        });
    }

    /// <summary>
    /// Fight loop at main_tower: pick an enemy unit through the tower, walk to it at 1.5 s per map
    /// unit after a 0.5 to 1 s delay, show an attack effect on arrival, step back to back_pos in
    /// 0.5 s, and repeat. When the tower returns no enemy, it returns with the tween killed and the
    /// unit stays still until another routine starts it.
    /// </summary>
    void nextAttackAnimation()
    {
        tween.Kill();

        // The current target is kept for as long as it stays active.
        if (target_chara == null || !target_chara.activeSelf)
        {
            target_chara = main_tower.GetComponent<TowerManager>().getEnemyChara(owner);
            if (target_chara == null)
            {
                return;
            }
        }

        float dx = target_chara.transform.position.x - gameObject.transform.position.x;
        float dy = target_chara.transform.position.y - gameObject.transform.position.y;
        // Adding 180 degrees to the angle toward the target gives the direction from the target
        // back toward this unit.
        float rad = (Mathf.Atan2(dy, dx) * Mathf.Rad2Deg + 180) * Mathf.Deg2Rad;

        back_pos.x = target_chara.transform.position.x + Mathf.Cos(rad) * 0.1f;
        back_pos.y = target_chara.transform.position.y + Mathf.Sin(rad) * 0.1f;

        float mag = BattleMainObject.transform.localScale.x;
        float dist = Vector2.Distance(gameObject.transform.position, target_chara.transform.position) / mag;
        float delay = Random.Range(0.5f,1);
        changeAnim(target_chara.transform.position);
        tween = transform.DOMove(target_chara.transform.position, dist * 1.5f).SetEase(Ease.Linear).SetDelay(delay).OnUpdate(()=> {
            // If the target goes inactive or is no longer at this tower during the approach, the
            // routine restarts with a new target, and that restart kills this tween from inside
            // its own update.
            if (target_chara == null || !target_chara.activeSelf || target_chara.GetComponent<CharacterManager>().main_tower != main_tower) {
                target_chara = null;
                if (gameObject.activeSelf)
                {
                    nextAttackAnimation();
                }
            }
        }).OnComplete(()=> {
            if (gameObject.activeSelf)
            {
                // The effect is placed at this unit's position on arrival, which is the target's
                // position from when the approach started.
                battle_manager.attackEffect(gameObject.transform.position, owner);

                tween = transform.DOMove(back_pos, 0.5f).SetEase(Ease.Linear).OnComplete(() =>
                {
                    if (gameObject.activeSelf)
                    {
                        nextAttackAnimation();
                    }
                });
            }
        });
    }

    public void setNextAttackAnimation()
    {
        // Clearing the target makes nextAttackAnimation ask the tower for a new enemy.
        target_chara = null;
        nextAttackAnimation();
    }

    /// <summary>
    /// Circling loop at a tower being captured: six points around the tower's box, moved by one
    /// random shift of up to 0.1 units, form a closed loop that the unit follows as a 3.5 s
    /// CatmullRom path, facing its direction of travel, lap after lap.
    /// </summary>
    void nextCaptureAnimation(Vector3[] paths=null)
    {
        tween.Kill();

        Vector2 tower_size = main_tower.GetComponent<SpriteRenderer>().bounds.size / 2;
        float plus_y = 0.0f;

        float mag = BattleMainObject.gameObject.transform.localScale.x;
        // Tall towers get the same shortened, lowered box as in nextRandomPosition.
        if (tower_size.y >= 0.47f*mag)
        {
            tower_size.y = 0.32f*mag;
            plus_y = -0.16f*mag;
        }

        float range= Random.Range(-0.1f,0.1f);

        // The four corner points sit at half of the half width, and the shift moves their x and y,
        // while left and right points shift only in x.
        Vector3 down_left = new Vector3(main_tower.transform.position.x - tower_size.x / 2+ range, main_tower.transform.position.y - tower_size.y + plus_y+ range, 0);
        Vector3 down_right = new Vector3(main_tower.transform.position.x + tower_size.x / 2+ range, main_tower.transform.position.y - tower_size.y + plus_y + range, 0);
        Vector3 right = new Vector3(main_tower.transform.position.x + tower_size.x+ range, main_tower.transform.position.y+ plus_y, 0);
        Vector3 up_right = new Vector3(main_tower.transform.position.x + tower_size.x / 2+ range, main_tower.transform.position.y + tower_size.y + plus_y + range, 0);
        Vector3 up_left = new Vector3(main_tower.transform.position.x - tower_size.x / 2+ range, main_tower.transform.position.y + tower_size.y + plus_y + range, 0);
        Vector3 left = new Vector3(main_tower.transform.position.x - tower_size.x+ range, main_tower.transform.position.y + plus_y, 0);

        if (paths == null) {
            // Random.Range with ints excludes 6, so one of cases 0 to 5 is picked, each giving the
            // same anticlockwise order starting from a different point.
            switch (Random.Range(0, 6))
            {
                case 0:
                    paths = new Vector3[]
{
                down_left,
                down_right,
                right,
                up_right,
                up_left,
                left,
};
                    break;
                case 1:
                    paths = new Vector3[]
{
                down_right,
                right,
                up_right,
                up_left,
                left,
                down_left,
};
                    break;
                case 2:
                    paths = new Vector3[]
{
                right,
                up_right,
                up_left,
                left,
                down_left,
                down_right,
};
                    break;
                case 3:
                    paths = new Vector3[]
{
                up_right,
                up_left,
                left,
                down_left,
                down_right,
                right,
};
                    break;
                case 4:
                    paths = new Vector3[]
{
                up_left,
                left,
                down_left,
                down_right,
                right,
                up_right,
};
                    break;
                case 5:
                    paths = new Vector3[]
{
                left,
                down_left,
                down_right,
                right,
                up_right,
                up_left,
};
                    break;
                default:
                    paths = new Vector3[]
{
                down_left,
                down_right,
                right,
                up_right,
                up_left,
                left,
};
                    break;
            }
        }

        // prev_pos and old_anim are captured by the callback, so they carry over from frame to
        // frame for this lap.
        Vector2 prev_pos = transform.position;
        string old_anim = null;
        tween = transform.DOPath(paths, 3.5f, PathType.CatmullRom).SetEase(Ease.Linear).OnUpdate(()=> {
            if (gameObject.activeSelf)
            {
                changeAnimOldPos(prev_pos, ref old_anim);
                prev_pos = transform.position;
            }
        }).OnComplete(()=> {
            if (gameObject.activeSelf)
            {
                // Passing the same points back keeps the start and shift for every later lap; only
                // a new call draws them again.
                nextCaptureAnimation(paths);
            }
        });
    }

    public void setNextCaptureAnimation() {
        target_chara = null;
        nextCaptureAnimation();
    }

    /// <summary>
    /// Turns the direction to a target into one of four 90-degree sectors around right, up, left
    /// and down, and fires that trigger on every call. Exact boundaries go to the first branch that
    /// matches: 45 and 315 give RIGHT, 135 gives UP, 225 gives LEFT. Example: a target 1 to the
    /// left and 2 up gives about 116.6 degrees, so UP.
    /// </summary>
    void changeAnim(Vector2 target)
    {
        // An inactive unit changes neither its facing nor now_anim_name.
        if (!gameObject.activeSelf)
        {
            return;
        }
        // なす角を求める
        float dx = target.x - gameObject.transform.position.x;
        float dy = target.y - gameObject.transform.position.y;
        float rad = Mathf.Atan2(dy, dx);
        float angle = rad * Mathf.Rad2Deg;
        // Atan2 returns -180 to 180 degrees; adding 360 to negative values gives a range of 0 to
        // 360.
        if (angle < 0) angle += 360;
        if (angle >= 315f || angle <= 45f)
        {
            //右
            now_anim_name = "RIGHT";
        }
        else if (angle >= 45f && angle <= 135f)
        {
            //上
            now_anim_name = "UP";
        }
        else if (angle >= 135f && angle <= 225f)
        {
            //左
            now_anim_name = "LEFT";
        } else if (angle >= 225f && angle <= 315f)
        {
            //下
            now_anim_name = "DOWN";
        }
        anim.SetTrigger(now_anim_name);
    }

    /// <summary>
    /// Uses the same sectors but takes the direction from the movement since the last frame, and
    /// fires a trigger only when the sector differs from old_anim, which the caller keeps between
    /// frames.
    /// </summary>
    void changeAnimOldPos(Vector2 old, ref string old_anim)
    {
        // なす角を求める
        float dx = gameObject.transform.position.x - old.x;
        float dy = gameObject.transform.position.y - old.y;
        float rad = Mathf.Atan2(dy, dx);
        float angle = rad * Mathf.Rad2Deg;
        if (angle < 0) angle += 360;
        if ((old_anim != "RIGHT" && (angle >= 315f || angle <= 45f)))
        {
            old_anim = "RIGHT";
            now_anim_name = "RIGHT";
            anim.SetTrigger("RIGHT");
        }
        else if (old_anim != "UP" && (angle >= 45f && angle <= 135f))
        {
            old_anim = "UP";
            now_anim_name = "UP";
            anim.SetTrigger("UP");
        }
        else if (old_anim != "LEFT" && (angle >= 135f && angle <= 225f))
        {
            old_anim = "LEFT";
            now_anim_name = "LEFT";
            anim.SetTrigger("LEFT");
        }
        else if (old_anim != "DOWN" && (angle >= 225f && angle <= 315f))
        {
            old_anim = "DOWN";
            now_anim_name = "DOWN";
            anim.SetTrigger("DOWN");
        }
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        // Tiles count only during a march and only for colliders on the Maps layer.
        if (state != 1 || collider.gameObject.layer != LayerMask.NameToLayer("Maps"))
        {
            return;
        }
        // Player units under the effect skill and cave marches ignore tile effects.
        if (GameData.is_skill_effect && owner == Owner.player || is_cave_move)
        {
            return;
        }
        // The tile code is num modulo 1000: 0 counts a forest overlap and 100 is a special tile.
        // Example: num 2100 gives 100.
        int file_num = collider.GetComponent<MapChipData>().num % 1000; //マップ記号

        if (file_num == 0)
        {
            col_num_forest++;
        }
        //特殊な動作
        else if (file_num == 100)
        {
            // One roll per entry: on snow a roll under 7 (7%) starts a slip; on volcano a roll
            // under 12 (12%) costs 1 hp with a red flash.
            float random = Random.Range(0f, 100f);
            if (battle_manager.map_type == GameManager.MapType.snow)
            {
                //雪上
                if (random < 7)
                {
                    is_special_floor = true;
                }
            }

            if (battle_manager.map_type == GameManager.MapType.volc)
            {
                if (random < 12)
                {
                    decHP(1);
                    StartCoroutine(_damageCharacter());
                }
            }
        }
    }

    public void damageCharacter()
    {
        StartCoroutine(_damageCharacter());
    }

    /// <summary>
    /// Flashes red for 0.1 s and then restores the previous colour; if the sprite is already pure
    /// red from an overlapping flash, it restores white so that stacked flashes do not leave it
    /// red.
    /// </summary>
    IEnumerator _damageCharacter()
    {
        Color restore_color = new Color(1f, 1f, 1f, 1f);
        if (sprite.color != (new Color(1f, 0f, 0f, 1f)))
        {
            restore_color = sprite.color;
        }
        sprite.color = new Color(1f, 0f, 0f, 1f);
        yield return new WaitForSeconds(0.1f);
        sprite.color = restore_color;
        yield return new WaitForSeconds(0.1f);
    }

    /// <summary>
    /// Undoes forest counts for tiles the unit leaves during a march.
    /// </summary>
    void OnTriggerExit2D(Collider2D collider)
    {
        if (state != 1 || collider.gameObject.layer != LayerMask.NameToLayer("Maps"))
        {
            return;
        }
        int file_num = collider.GetComponent<MapChipData>().num % 1000; //マップ記号

        if (file_num == 0)
        {
            col_num_forest--;
            // The floor at zero covers exits without a counted entry, such as tiles whose entry
            // was ignored during a cave march or under the effect skill.
            if(col_num_forest < 0)
            {
                col_num_forest = 0;
            }
        }
    }

    /// <summary>
    /// Sets march speed each frame: forest slowdown and, on snow maps, the slip, which plays SRIP
    /// and runs the path backward at double speed for 0.2 to 0.4 s before speed 1 and the direction
    /// trigger come back. Example: a 0.3 s slip rewinds about 0.6 s of march time.
    /// </summary>
    void workEffect()
    {
        if (GameData.is_skill_effect && owner == Owner.player || is_cave_move)
        {
            return;
        }

        if (state == 1)
        {
            // Forest slows the march to 0.7 speed and speed returns to 1 only when no slip is
            // running, so a slip in progress keeps its reversed scale.
            if (col_num_forest > 0 && special_time <= 0)
            {
                tween.timeScale = 0.7f;
            }
            else if (special_time <= 0)
            {
                tween.timeScale = 1f;
            }
            //特殊なアニメーション
            if (battle_manager.map_type == GameManager.MapType.snow)
            {
                // The countdown comes before the start check, so a slip started this frame begins
                // counting down on the next frame.
                if (is_sp)
                {
                    if (special_time > 0)
                    {
                        special_time -= Time.deltaTime;
                    }
                    else
                    {
                        tween.timeScale = 1;
                        special_time = -1;
                        anim.SetTrigger(now_anim_name);
                        is_sp = false;
                    }
                }
                if (is_special_floor == true)
                {
                    float time = Random.Range(0.2f, 0.4f);
                    tween.timeScale = -2;
                    special_time = time;
                    is_special_floor = false;
                    is_sp = true;
                    anim.SetTrigger("SRIP");
                }
            }
        }
    }

    /// <summary>
    /// Takes num from hp without going below zero and subtracts the amount actually lost from the
    /// battle manager's total for this owner. Example: with hp 0.5 and num 1, both lose 0.5 and hp
    /// ends at 0.
    /// </summary>
    public void decHP(int num)
    {
        if (hp <= num)
        {
            battle_manager.now_hps[owner] -= hp;
            hp = 0;
        }
        else
        {
            battle_manager.now_hps[owner] -= num;
            hp -= num;
        }
    }

    private void OnDisable()
    {
        // Killing the tween keeps any path or loop from moving the unit while it is inactive.
        tween.Kill();
    }
}
