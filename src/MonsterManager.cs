/*
 * Handles a monster's visuals. Awake caches the child SpriteRenderer, the shared SpriteData found
 * by the "Sprites" tag and the Animator. setOwner picks which owner's sprite set changeAnimation
 * reads from, and changeAnim fires a direction trigger toward a target.
 */
using UnityEngine;
using UnityEngine.UI;

public class MonsterManager : MonoBehaviour {

    SpriteRenderer sprite;
    SpriteData spriteData;
    Animator animator;
    OwnerDatas.Owner owner;
    private void Awake () {
        sprite = transform.GetChild (0).GetComponent<SpriteRenderer> ();
        spriteData = GameObject.FindGameObjectWithTag ("Sprites").GetComponent<SpriteData> ();
        animator = this.GetComponent<Animator> ();
    }

    /// <summary>
    /// Until setOwner is called, owner holds the enum's default value, and that value's sprites are
    /// used.
    /// </summary>
    public void changeAnimation (int num) {
        sprite.sprite = spriteData.monster[owner][num];
    }
    public void setOwner (OwnerDatas.Owner o) {
        owner = o;
    }
    // Use this for initialization
    private void Start () {

    }

    // Update is called once per frame
    private void Update () {
    }
    public void changeAnimDown () {
        animator.SetTrigger ("DOWN");
    }
    public void changeAnim (Vector2 target) {
        if (!gameObject.activeSelf) {
            return;
        }
        var vecX = target.x - gameObject.transform.position.x;
        var vecY = target.y - gameObject.transform.position.y;
        // Atan2 returns -180..180 degrees; adding 360 to negative values maps it to 0..360. For
        // example, a target straight below gives -90, which becomes 270 and selects DOWN. A
        // boundary angle such as 45 takes the first branch that matches, so it gives RIGHT.
        var angle = Mathf.Atan2 (vecY, vecX) * Mathf.Rad2Deg;
        if (angle < 0) {
            angle += 360;
        }
        string anim = "DOWN";
        if (angle >= 315 || angle <= 45) {
            anim = "RIGHT";
        } else if (angle >= 45 && angle <= 135) {
            anim = "UP";
        } else if (angle >= 135 && angle <= 225) {
            anim = "LEFT";
        } else if (angle >= 225 && angle <= 315) {
            anim = "DOWN";
        }

        animator.SetTrigger (anim);

    }
}
