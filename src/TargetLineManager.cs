using UnityEngine;

/// <summary>
/// Placement marker; blocking_count counts overlapping map chips whose type code is 1, and any
/// such overlap marks the spot as blocked.
/// </summary>
public class TargetLineManager : MonoBehaviour
{
    int blocking_count;
    BattleTapManager battle_tap_manager;
    public bool is_collision = false;       // マップと当たり判定が発生しているか
    public bool is_cave = false;            // 洞窟の中にいるか
    public bool is_warp = false;            // ワープ装置の上にいるか
    Vector3 old_scale;
    private void Awake()
    {
        battle_tap_manager = GameObject.FindGameObjectWithTag("GameMain").GetComponent<BattleTapManager>();
    }


    void OnEnable()
    {
        blocking_count = 0;
        is_collision = false;
        is_cave = false;
        is_warp = false;
        // blocking_count restarts at zero on each enable, since trigger exits during disable may not
        // arrive to balance earlier enters.
        old_scale = this.transform.localScale;
    }


    protected void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.layer != LayerMask.NameToLayer("Maps"))
        {
            return;
        }
        // While on a warp, enters and exits are ignored on both sides, so the count can drift if
        // the warp flag changes during an overlap.
        if (is_warp)
        {
            return;
        }
        var data = collider.GetComponent<MapChipData>();
        // Only the last three digits select the chip type; e.g. 2001 and 1 both count as type 1.
        int num = data.num % 1000;
        if (num == 1)
        {
            blocking_count++;
        }
    }

    protected void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.gameObject.layer != LayerMask.NameToLayer("Maps"))
        {
            return;
        }
        if (is_warp)
        {
            return;
        }
        var data = collider.GetComponent<MapChipData>();
        int num = data.num % 1000;
        if (num == 1)
        {
            blocking_count--;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Cave or warp overrides blocking: the marker stays white and is_collision false even
        // while overlapping.
        if (blocking_count > 0 && !is_cave && !is_warp)
        {
            this.GetComponent<SpriteRenderer>().color = new Color(1, 0, 0, 1);
            is_collision = true;
        }
        else
        {
            this.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
            is_collision = false;
        }
    }
}
