/*
 * Turns touch input during battle into tower selection and unit sends, in one of two styles chosen
 * by GameData.play_style. In tap mode, each tap on an eligible tower adds it as a sender. Tapping
 * a selected tower, or any ineligible one, makes it the destination and shows send buttons that
 * end in sendSoldier. In swipe mode, towers under the dragging finger are gathered, a send
 * percentage rises while the finger is held, and lifting the finger sends through EndTap.
 * select_towers holds the senders, select_tower holds the destination, and target_circles caches
 * one marker per tower name, each with a line aimed at the destination or the finger. Lines
 * flagged is_collision by TargetLineManager are skipped when sending and also set the percentage
 * label's colour and visibility.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Core.PathCore;

public class BattleTapManager : MonoBehaviour
{
    public GameObject Character;
    public GameObject TargetCirclePrefab;
    public GameObject TargetCircleEnemyPrefab;
    /// <summary>
    /// The tower touched most recently, which a send uses as its destination and skips as a sender.
    /// checkObstacle and setTargetCircleRotateForTap read it without a null check, so they only run
    /// after it is set.
    /// </summary>
    private TowerManager select_tower;
    private TowerManager target_tower;
    public GameObject Parent;
    public Text send_per_text;
    public GameObject SendButtons;
    /// <summary>
    /// Senders in selection order: towers the player owns, or contested towers (is_attacked) where
    /// battle_hps still has a player entry. The destination may also be listed here, but the send
    /// loops skip it.
    /// </summary>
    private List<GameObject> select_towers = new List<GameObject> ();
    /// <summary>
    /// Markers keyed by tower name. They are instantiated on first selection and afterwards only
    /// hidden, so later selections reuse them. OnDisable destroys them and OnEnable empties the
    /// dictionary.
    /// </summary>
    private Dictionary<string, GameObject> target_circles = new Dictionary<string, GameObject>();
    /// <summary>
    /// One marker, reused for whichever ineligible tower is the current destination.
    /// </summary>
    private GameObject enemy_circle;
    private ButtleManager battle_manager;
    private GameObject BattleMainObject;
    /// <summary>
    /// Share of units to send, in percent. It runs from 50 up to 100 and is rounded, then divided
    /// by 100, when a swipe sends.
    /// </summary>
    private float send_per = 50f;
    /// <summary>
    /// Seconds left before the percentage starts rising. It starts at 1, but every resetSendPer
    /// sets it to 0.8.
    /// </summary>
    private float wait_send_per = 1f;
    /// <summary>
    /// Frame counter, reset to 0 while the swiping finger is over a tower.
    /// </summary>
    private int tap_select_wait = 0;
    /// <summary>
    /// Names of selected cave or warp towers that are currently not owned by the player.
    /// </summary>
    private List<string> lost_tower_names = new List<string>();

    private void Awake() {
        battle_manager = GetComponent<ButtleManager> ();
        BattleMainObject = transform.Find("BattleMain").gameObject;

        //enemyの円
        enemy_circle = Instantiate(TargetCircleEnemyPrefab, new Vector2(0, 0), Quaternion.identity);
        // Tints the marker yellow while keeping the prefab's own alpha.
        enemy_circle.GetComponent<SpriteRenderer> ().color = new Color(1, 1, 0, enemy_circle.GetComponent<SpriteRenderer> ().color.a);
        enemy_circle.transform.SetParent(Parent.transform);
    }

    /// <summary>
    /// Clears the selection state each time the component is enabled. The marker objects were
    /// destroyed in OnDisable, so emptying target_circles here makes the create methods instantiate
    /// fresh ones.
    /// </summary>
    private void OnEnable() {
        select_towers.Clear ();
        target_circles.Clear ();
        lost_tower_names.Clear();
        enemy_circle.SetActive(false);
        send_per_text.gameObject.SetActive(false);
        SendButtons.SetActive (false);
    }

    void Start() {
        
    }

    void Update() {
        // Input is handled only in battle mode. tap_select_wait rises once per frame after
        // tapProcess, so a reset to 0 inside tapProcess reads as 1 on the next frame.
        if(GameData.game_mode == GameManager.GameMode.battle) {
            tapProcess();

            tap_select_wait++;

            // Picks up a destination that was ineligible when it was touched but became eligible
            // later. For example, a tapped enemy tower that the player captures is added on the
            // next frame, and its marker and lines are refreshed.
            if(select_tower != null && !select_towers.Contains(select_tower.gameObject)) {
                if(select_tower.owner == OwnerDatas.Owner.player || (select_tower.is_attacked && select_tower.battle_hps.ContainsKey(OwnerDatas.Owner.player))) {
                    select_towers.Add(select_tower.gameObject);
                    createTargetCircleForTap();
                    setTargetCircleRotateForTap();
                }
            }

            // Cave and warp towers that change owner while selected are tracked by name in
            // lost_tower_names; when one comes back to the player the lines are recalculated so
            // its cave or warp state refreshes.
            if(select_tower != null && select_towers.Count > 0) {
                bool regained = false;
                foreach(GameObject sel_object in select_towers) {
                    if(sel_object.GetComponent<TowerManager>().tower_type == GameManager.TowerType.cave || sel_object.GetComponent<TowerManager>().tower_type == GameManager.TowerType.warp) {
                        if(sel_object.GetComponent<TowerManager>().owner != OwnerDatas.Owner.player && !lost_tower_names.Contains(sel_object.name)) {
                            lost_tower_names.Add(sel_object.name);
                        }
                        else if(sel_object.GetComponent<TowerManager>().owner == OwnerDatas.Owner.player && lost_tower_names.Contains(sel_object.name)) {
                            lost_tower_names.Remove(sel_object.name);
                            regained = true;
                        }
                    }
                }
                // regained is set once even if several tracked towers return in the same frame, so
                // the lines are recalculated only once.
                if(regained) {
                    setTargetCircleRotateForTap();
                }
            }
        }
    }

    private void tapProcess() {
        // Tap mode: each touch that begins or moves selects the tower under Input.mousePosition.
        // Touches over a UI element return early, so pressing a send button does not also select
        // the tower beneath it.
        if(GameData.play_style == 0) {
            if(Input.touchCount > 0) {
                if(EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId)) {
                    return;
                }
                Touch Finger0 = Input.GetTouch(0); 
                if(Finger0.phase == TouchPhase.Began || Finger0.phase == TouchPhase.Moved) {
                    selectTowersForTap(Input.mousePosition);
                }
            }
        }
        else if(GameData.play_style == 1) {
            // Swipe mode: Stationary counts as held, so the percentage keeps rising while the
            // finger rests. Ended triggers the send. No UI check is made in this mode.
            if(Input.touchCount > 0) {
                Touch Finger0 = Input.GetTouch(0);
                if(Finger0.phase == TouchPhase.Began || Finger0.phase == TouchPhase.Moved || Finger0.phase == TouchPhase.Stationary) {
                    selectTowersForSwipe(Input.mousePosition);
                }
                else if(Finger0.phase == TouchPhase.Ended) {
                    EndTap(Input.mousePosition);
                }
            }
        }
    }

    /// <summary>
    /// A first tap on an eligible tower adds it as a sender. Tapping a tower that is already
    /// selected makes it the destination. Tapping an ineligible tower makes it the destination and
    /// moves the enemy marker onto it.
    /// </summary>
    private void selectTowersForTap(Vector2 tap_point) {
        GameObject tap_target = getTapTarget(tap_point, "Building");
        if(tap_target != null) {
            // Moved fires every frame while the finger slides over the current destination, so
            // returning here stops the animation and the line update from repeating.
            if(select_tower != null && select_tower.gameObject == tap_target) {
                return;
            }
            if(!select_towers.Contains(tap_target)) {
                select_tower = tap_target.GetComponent<TowerManager>();
                if(select_tower.owner == OwnerDatas.Owner.player) {
                    select_towers.Add(tap_target);
                    createTargetCircleForTap();
                }
                else if(select_tower.is_attacked && select_tower.battle_hps.ContainsKey(OwnerDatas.Owner.player)) {
                    select_towers.Add(tap_target);
                    createTargetCircleForTap();
                }
                else {
                    createTargetCircleForTap(true);
                }
                
            }
            else {
                select_tower = tap_target.GetComponent<TowerManager>();
                if(select_tower.owner == OwnerDatas.Owner.player) {
                    enemy_circle.SetActive(false);
                }
                // A count above 1 means the destination plus at least one other sender. With only
                // the destination selected, there is nothing to send, so the buttons are hidden.
                if(select_towers.Count > 1) {
                    onSendButton();
                }
                else {
                    SendButtons.SetActive(false);
                }
            }
            select_tower.tapTowerAnimation();
            setTargetCircleRotateForTap();
        }
    }

    private void selectTowersForSwipe(Vector2 tap_point) {
        GameObject tap_target = getTapTarget(tap_point, "Building");
        // The percentage ramps only once something is selected. addSendPer also waits until the
        // label is visible.
        if(select_towers.Count > 0) {
            addSendPer();
        }

        if(tap_target != null) {
            tap_select_wait = 0;
            if(!select_towers.Contains(tap_target)) {
                select_tower = tap_target.GetComponent<TowerManager>();
                if(select_tower.owner == OwnerDatas.Owner.player) {
                    select_towers.Add(tap_target);
                    createTargetCircleForSwipe();
                }
                else if(select_tower.is_attacked && select_tower.battle_hps.ContainsKey(OwnerDatas.Owner.player)) {
                    select_towers.Add(tap_target);
                    createTargetCircleForSwipe();
                }
                else {
                    createTargetCircleForSwipe(true);
                }
            }
            else {
                // Moving onto a different selected tower changes the destination and restarts the
                // percentage at 50. Staying on the same tower keeps it ramping.
                if(select_tower == null || select_tower.gameObject != tap_target) {
                    resetSendPer();
                    select_tower = tap_target.GetComponent<TowerManager>();
                }
                if(select_towers.Count > 1) {
                    _setSendPerPos(select_tower.transform.position);
                }
            }
        }
        else if(tap_select_wait > 5) {
            resetTap();
        }

        // Runs every frame, so the lines follow the finger whenever there is no destination.
        setTargetCircleRotateForSwipe(tap_point);
    }

    private void EndTap(Vector2 tap_point) {
        GameObject target_tower;
        // Uses the destination set during the swipe, or otherwise the tower under the release
        // point.
        if(select_tower != null) {
            target_tower = select_tower.gameObject;
        }
        else {
            target_tower = getTapTarget(tap_point, "Building");
        }
        select_tower = null;
        // For example, 73.6 rounds to 74 and gives 0.74, while an untouched 50 gives 0.5. The
        // value is kept on battle_manager and also passed to each move call.
        battle_manager.send_chara_per = Mathf.Round(send_per) / 100;
        if(target_tower != null) {
            TowerManager sel_tower = target_tower.GetComponent<TowerManager>();
            
            foreach (GameObject sel_object in select_towers) {
                // A sender is used only if it is not the destination, has a marker, and its line
                // is not is_collision. Player-owned senders attack, while contested senders that
                // still have player hit points go through moveCharacterForBack.
                if(sel_tower.gameObject != sel_object && target_circles.ContainsKey(sel_object.name) && !target_circles[sel_object.name].transform.Find("line").GetComponent<TargetLineManager>().is_collision) {
                    if(sel_object.GetComponent<TowerManager>().owner == OwnerDatas.Owner.player) {
                        sel_object.GetComponent<TowerManager>().moveCharacterForAttack(target_tower, battle_manager.send_chara_per);
                    }
                    else if(sel_object.GetComponent<TowerManager>().is_attacked && sel_object.GetComponent<TowerManager>().battle_hps.ContainsKey(OwnerDatas.Owner.player)) {
                        sel_object.GetComponent<TowerManager>().moveCharacterForBack(target_tower, OwnerDatas.Owner.player, battle_manager.send_chara_per);
                    }
                }
            }
        }
        // resetTap clears the destination and percentage, and resetTargetCircle then hides the
        // markers and empties the selection.
        resetTap();
        resetTargetCircle();
    }

    //ButtonでSend
    public void sendSoldier(float per) {
        // Takes a percentage directly, so 100 gives a ratio of 1.0. It filters senders the same
        // way EndTap does, but it sends only if a destination is already set. The selection is
        // cleared either way.
        battle_manager.send_chara_per = Mathf.Round(per) / 100;

        if(select_tower != null) {
            foreach (GameObject sel_object in select_towers) {
                if(select_tower.gameObject != sel_object && target_circles.ContainsKey(sel_object.name) && !target_circles[sel_object.name].transform.Find("line").GetComponent<TargetLineManager>().is_collision) {
                    if(sel_object.GetComponent<TowerManager>().owner == OwnerDatas.Owner.player) {
                        sel_object.GetComponent<TowerManager>().moveCharacterForAttack(select_tower.gameObject, battle_manager.send_chara_per);
                    }
                    else if(sel_object.GetComponent<TowerManager>().is_attacked && sel_object.GetComponent<TowerManager>().battle_hps.ContainsKey(OwnerDatas.Owner.player)) {
                        sel_object.GetComponent<TowerManager>().moveCharacterForBack(select_tower.gameObject, OwnerDatas.Owner.player, battle_manager.send_chara_per);
                    }
                }
            }
        }
        resetSelected();
    }

    /// <summary>
    /// Full reset. Unlike EndTap, it also hides the send buttons.
    /// </summary>
    public void resetSelected() {
        select_tower = null;
        resetTap();
        resetTargetCircle();
        SendButtons.SetActive(false);
    }

    /// <summary>
    /// Clears only the destination and the percentage display. The senders and their markers stay,
    /// so a swipe can continue from them.
    /// </summary>
    private void resetTap() {
        select_tower = null;
        enemy_circle.SetActive(false);
        send_per_text.gameObject.SetActive(false);
        resetSendPer();
    }

    /// <summary>
    /// Markers are hidden rather than destroyed, so a later selection of the same tower name
    /// reactivates them.
    /// </summary>
    public void resetTargetCircle() {
        foreach (KeyValuePair<string, GameObject> kvp in target_circles) {
            kvp.Value.SetActive(false);
        }
        enemy_circle.SetActive(false);
        send_per_text.gameObject.SetActive(false);
        select_towers.Clear();
        lost_tower_names.Clear();
    }

    /// <summary>
    /// Shows a marker for select_tower, sized from the width of its sprite. A new line gets a
    /// placeholder y scale of 100 until setTargetCircleRotateForTap sets its real length.
    /// </summary>
    private void createTargetCircleForTap(bool is_enemy = false) {

        float object_x = select_tower.GetComponent<SpriteRenderer>().sprite.bounds.size.x;
        if(!is_enemy) {
            enemy_circle.SetActive(false);
            if(target_circles.ContainsKey(select_tower.name)) {
                target_circles[select_tower.name].SetActive(true);
            }
            else {
                GameObject t_circle = Instantiate(TargetCirclePrefab, select_tower.transform.position, Quaternion.identity);
                t_circle.transform.SetParent(Parent.transform);
                t_circle.transform.localScale = new Vector3(1, 1, 1);
                t_circle.transform.Find("circle").localScale = new Vector3(object_x, object_x, 1);
                // Starts the line just outside the circle. For a sprite width of 2, the offset is
                // 2 × 1.25 / 2 = 1.25.
                t_circle.transform.Find("line").localPosition = new Vector3(0, object_x * 1.25f / 2, 0);
                t_circle.transform.Find("line").localScale = new Vector3(1, 100, 1);
                target_circles.Add(select_tower.name, t_circle);
            }
            if(select_towers.Count > 1) {
                onSendButton();
            }
        }
        else {
            enemy_circle.SetActive(true);
            enemy_circle.transform.localPosition = select_tower.transform.localPosition;
            enemy_circle.transform.localScale = new Vector3(object_x, object_x, 1);
            // An ineligible destination is not in select_towers itself, so one sender is enough to
            // offer a send.
            if(select_towers.Count > 0) {
                onSendButton();
            }
        }
    }

    /// <summary>
    /// Switching off and then on makes Unity run OnDisable and OnEnable on the buttons again even
    /// when they are already shown. The buttons are then moved to the destination.
    /// </summary>
    private void onSendButton() {
        SendButtons.SetActive(false);
        SendButtons.SetActive(true);
        SendButtons.GetComponent<RectTransform>().position = select_tower.transform.position;
    }

    /// <summary>
    /// Swipe counterpart of createTargetCircleForTap. It positions the percentage label instead of
    /// the buttons and leaves the enemy marker as it is for eligible towers.
    /// </summary>
    private void createTargetCircleForSwipe(bool is_enemy = false) {

        float object_x = select_tower.GetComponent<SpriteRenderer>().sprite.bounds.size.x;
        if(!is_enemy) {
            if(target_circles.ContainsKey(select_tower.name)) {
                target_circles[select_tower.name].SetActive(true);
            }
            else {
                GameObject t_circle = Instantiate(TargetCirclePrefab, select_tower.transform.position, Quaternion.identity);
                t_circle.transform.SetParent(Parent.transform);

                t_circle.transform.localScale = new Vector3(1, 1, 1);
                t_circle.transform.Find("circle").localScale = new Vector3(object_x, object_x, 1);
                t_circle.transform.Find("line").localPosition = new Vector3(0, object_x * 1.25f / 2, 0);
                t_circle.transform.Find("line").localScale = new Vector3(1, 100, 1);
                target_circles.Add(select_tower.name, t_circle);
            }
            if(select_towers.Count > 1) {
                _setSendPerPos(select_tower.transform.position);
            }
        }
        else {
            enemy_circle.SetActive(true);
            enemy_circle.transform.localPosition = select_tower.transform.localPosition;
            enemy_circle.transform.localScale = new Vector3(object_x, object_x, 1);
            if(select_towers.Count > 0) {
                _setSendPerPos(enemy_circle.transform.position);
            }
        }
    }

    private void _setSendPerPos(Vector3 position) {
        // If every other visible line is blocked, checkObstacle has already hidden the label, so
        // it is not moved or shown.
        bool is_obstacle = checkObstacle();
        if(is_obstacle) {
            return;
        }

        send_per_text.gameObject.SetActive(true);
        Vector2 screenpos = RectTransformUtility.WorldToScreenPoint(Camera.main ,position);
        Vector2 pos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(send_per_text.transform.parent.GetComponent<RectTransform>(), screenpos, Camera.main, out pos);
        // The label is raised 120 units and capped at 460. For example, a local y of 400 becomes
        // 520 and is then clamped to 460.
        pos.y = pos.y + 120f;
        if(pos.y >= 460f) {
            pos.y = 460f;
        }
        send_per_text.GetComponent<RectTransform>().localPosition = pos;
    }

    /// <summary>
    /// Aims every marker at the destination in three passes: colours and line visibility, then the
    /// warp and cave flags, then angle and length. Inactive markers are updated too but stay hidden
    /// under their inactive root.
    /// </summary>
    private void setTargetCircleRotateForTap() {
        foreach (KeyValuePair<string, GameObject> kvp in target_circles) {
            GameObject line_obj = kvp.Value.transform.Find("line").gameObject;
            line_obj.SetActive(false);
            if(select_tower.name == kvp.Key) {
                line_obj.SetActive(false);
                kvp.Value.transform.Find("circle").GetComponent<SpriteRenderer>().color = new Color(1, 1, 0, 1);
            }
            else {
                line_obj.SetActive(true);
                kvp.Value.transform.Find("circle").GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
            }
        }

        foreach(GameObject sel_object in select_towers) {
            // is_warp is updated only for senders listed in battle_manager.warp_towers. It is true
            // only while such a tower is a player-owned warp tower.
            if(battle_manager.warp_towers.Contains(sel_object)) {
                if(sel_object.GetComponent<TowerManager>().owner == OwnerDatas.Owner.player && sel_object.GetComponent<TowerManager>().tower_type == GameManager.TowerType.warp) {
                    target_circles[sel_object.name].transform.Find("line").GetComponent<TargetLineManager>().is_warp = true;
                }
                else {
                    target_circles[sel_object.name].transform.Find("line").GetComponent<TargetLineManager>().is_warp = false;
                }
            }
        }

        float size_per = BattleMainObject.transform.localScale.x;

        foreach (KeyValuePair<string, GameObject> kvp in target_circles) {
            GameObject line_obj = kvp.Value.transform.Find("line").gameObject;
            
            // When the destination is a cave, the lines of player-owned cave senders get is_cave
            // set. This method never sets it back to false.
            if(select_tower.GetComponent<TowerManager>().tower_type == GameManager.TowerType.cave) {
                foreach(GameObject sel_object in select_towers) {
                    if(sel_object.GetComponent<TowerManager>().owner == OwnerDatas.Owner.player && sel_object.GetComponent<TowerManager>().tower_type == GameManager.TowerType.cave && kvp.Key == sel_object.name) {
                        line_obj.GetComponent<TargetLineManager>().is_cave = true;
                        break;
                    }
                }
            }

            float dx, dy;

            dx = select_tower.transform.position.x - kvp.Value.transform.position.x;
            dy = select_tower.transform.position.y - kvp.Value.transform.position.y;
                
            // Atan2 gives the direction from the marker to the destination, which is folded into
            // 0–360 and then reduced by 90 because the line extends along local +y. A destination
            // to the right gives 0, so −90, which turns +y to +x. A destination straight above
            // gives 90, so 0.
            float angle = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
            if(angle < 0) { angle += 360f; }
            angle -= 90;
            kvp.Value.transform.localRotation = Quaternion.Euler(0, 0, angle);

            Vector2 line_obj_pos = line_obj.transform.position;
            // The length is measured from the line's world start point to the centre of the
            // destination.
            float distance_x = Vector2.Distance(line_obj_pos, select_tower.transform.position);

            float fitter_x = select_tower.GetComponent<SpriteRenderer>().sprite.bounds.size.x * size_per;

            // The destination's scaled width is subtracted so the line stops before its sprite,
            // and the result is divided by BattleMain's x scale. Example: distance 3, width 1,
            // scale 1 gives 100 − 21 = 79. With scale 0.5, the same distance gives (100 − 10.5) /
            // 0.5 = 179.
            distance_x = distance_x * 33.3333f;
            fitter_x = fitter_x * 21f;
            line_obj.transform.localScale = new Vector3(1, (distance_x - fitter_x) / size_per, 1);
        }
    }

    /// <summary>
    /// Runs every frame of a swipe. Lines point at the destination if one is set, or else at the
    /// finger's world point without the width shortening.
    /// </summary>
    private void setTargetCircleRotateForSwipe(Vector2 pos) {
        Vector2 mouseWorldPosition = Camera.main.ScreenToWorldPoint(pos);
        float fitter_x = 0f;

        foreach(GameObject sel_object in select_towers) {
            if(battle_manager.warp_towers.Contains(sel_object)) {
                if(sel_object.GetComponent<TowerManager>().owner == OwnerDatas.Owner.player && sel_object.GetComponent<TowerManager>().tower_type == GameManager.TowerType.warp) {
                    target_circles[sel_object.name].transform.Find("line").GetComponent<TargetLineManager>().is_warp = true;
                }
                else {
                    target_circles[sel_object.name].transform.Find("line").GetComponent<TargetLineManager>().is_warp = false;
                }
            }
        }

        float size_per = BattleMainObject.transform.localScale.x;

        foreach (KeyValuePair<string, GameObject> kvp in target_circles) {
            if(select_tower != null) {
                // The destination's own marker turns yellow with its line hidden, and it is
                // skipped for aiming.
                if(select_tower.name == kvp.Key) {
                    kvp.Value.transform.Find("line").gameObject.SetActive(false);
                    kvp.Value.transform.Find("circle").GetComponent<SpriteRenderer>().color = new Color(1, 1, 0, 1);
                    continue;
                }
                kvp.Value.transform.Find("circle").GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);

                if(select_tower.GetComponent<TowerManager>().tower_type == GameManager.TowerType.cave) {
                    foreach(GameObject sel_object in select_towers) {
                        if(sel_object.GetComponent<TowerManager>().owner == OwnerDatas.Owner.player && sel_object.GetComponent<TowerManager>().tower_type == GameManager.TowerType.cave && kvp.Key == sel_object.name) {
                            kvp.Value.transform.Find("line").GetComponent<TargetLineManager>().is_cave = true;
                            break;
                        }
                    }
                }
            }

            GameObject line_obj = kvp.Value.transform.Find("line").gameObject;
            line_obj.SetActive(true);
            Vector2 line_obj_pos = line_obj.transform.position;
            
            float dx, dy, distance_x;
            if(select_tower != null) {
                dx = select_tower.transform.position.x - kvp.Value.transform.position.x;
                dy = select_tower.transform.position.y - kvp.Value.transform.position.y;
                distance_x = Vector2.Distance(line_obj_pos, select_tower.transform.position);
                fitter_x = select_tower.GetComponent<SpriteRenderer>().sprite.bounds.size.x * size_per;
            }
            else {
                // No destination: each line is aimed at the finger and stretched to reach it.
                dx = mouseWorldPosition.x - kvp.Value.transform.position.x;
                dy = mouseWorldPosition.y - kvp.Value.transform.position.y;
                distance_x = Vector2.Distance(line_obj_pos, mouseWorldPosition);
                fitter_x = 0;
            }

            float angle = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
            if(angle < 0) { angle += 360f; }
            angle -= 90;
            kvp.Value.transform.localRotation = Quaternion.Euler(0, 0, angle);

            distance_x = distance_x * 33.33333f;
            fitter_x = fitter_x * 21f;
            line_obj.transform.localScale = new Vector3(1, (distance_x - fitter_x) / size_per, 1);
        }
    }

    //ゲーム実行中にタップで攻撃ユニット選択
    public GameObject getTapTarget(Vector2 pos, string layer) {
        // OverlapPoint checks whether any collider is under the point. The zero-length raycast
        // filtered by the layer mask then returns only a collider on the named layer, so a point
        // over other colliders alone gives null.
        Vector2 mouseWorldPosition = Camera.main.ScreenToWorldPoint(pos);
        Collider2D collider2d = Physics2D.OverlapPoint(mouseWorldPosition);

        if(collider2d) {
            int layerMask = 1 << LayerMask.NameToLayer(layer);
            RaycastHit2D raycastHit2d = Physics2D.Raycast(mouseWorldPosition, - Vector2.up, 0f, layerMask);
            if(raycastHit2d) {
                return raycastHit2d.collider.gameObject;
            }
        }
        return null;
    }

    private void resetSendPer() {
        // Restarts at 50% with a 0.8 s delay and hides child 0, which addSendPer shows on reaching
        // 100. The label text is refreshed too.
        send_per = 50f;
        wait_send_per = 0.8f;
        send_per_text.transform.GetChild(0).gameObject.SetActive(false);
        send_per_text.text = Mathf.RoundToInt(send_per).ToString() + " %";
    }

    /// <summary>
    /// Called each frame of a swipe. After the delay, the percentage rises by 38 per second, so
    /// going from 50 to 100 takes about 1.3 s, or about 2.1 s of holding from a reset. It does
    /// nothing while the label is hidden or every line is blocked.
    /// </summary>
    private void addSendPer() {
        if(!send_per_text.gameObject.activeSelf) {
            return;
        }
        bool is_obstacle = checkObstacle();
        if(is_obstacle) {
            return;
        }

        if(wait_send_per >= 0) {
            wait_send_per -= Time.deltaTime;
            return;
        }
        send_per += Time.deltaTime * 38;
        if(send_per >= 100f) {
            send_per_text.transform.GetChild(0).gameObject.SetActive(true);
            send_per = 100f;
        }
        send_per_text.text = Mathf.RoundToInt(send_per).ToString() + " %";
    }

    /// <summary>
    /// Checks the visible markers other than the destination's. If at least one exists and all of
    /// them are blocked, the label is hidden and the method returns true. If some but not all are
    /// blocked, the text turns red. If none are blocked, or there are no such markers, the text is
    /// white; in both of those cases it returns false.
    /// </summary>
    private bool checkObstacle() {
        bool is_not_obstacle = false;
        bool is_obstacle = false;
        foreach (KeyValuePair<string, GameObject> kvp in target_circles) {
            if(kvp.Value.activeSelf && select_tower.name != kvp.Key) {
                if(kvp.Value.transform.Find("line").GetComponent<TargetLineManager>().is_collision) {
                    is_obstacle = true;
                }
                else {
                    is_not_obstacle = true;
                }
            }
        }

        if(is_obstacle && !is_not_obstacle) {
            send_per_text.gameObject.SetActive(false);
            return true;
        }
        
        if(is_obstacle) {
            send_per_text.color = new Color(1, 0, 0, 1);
        }
        else {
            send_per_text.color = new Color(1, 1, 1, 1);
        }

        return false;
    }

    /// <summary>
    /// Destroys the marker instances. enemy_circle is kept and reused after the component is
    /// enabled again.
    /// </summary>
    private void OnDisable() {
        foreach (KeyValuePair<string, GameObject> kvp in target_circles) {
            Destroy(kvp.Value);
        }
    }
}
