/*
 * Each frame a finger touches the screen, one particle from tapEffect is emitted at the pointer's
 * world position. getTapTarget returns the object under a screen point on a named layer, or null.
 */
using UnityEngine;

public class TapManager : MonoBehaviour
{
	public ParticleSystem tapEffect;	//ロゴをタップした時の演出用
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        tapProcess();
    }

    //マウス押された場所を判定とエフェクトを起こす処理
    private void tapProcess(){
        if (Input.touchCount > 0) { // タッチされている指の総数を取得
           Touch touch = Input.GetTouch(0);
			// A held or dragging finger emits one particle every frame; Ended and Canceled phases
			// emit nothing.
			if(touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary) {
				tapOnProcess (Input.mousePosition); // タッチ(クリック)の時
			}
        }
    }

    
    // マウスを押した時の処理
	void tapOnProcess(Vector2 tap_point){

		// Converting the result to Vector2 drops z, so the effect is placed at z 0.
		Vector2 touchPos= Camera.main.ScreenToWorldPoint( tap_point ); // タッチ(クリックした)座標をワールド座標に変換

		tapEffect.transform.position = touchPos;
        tapEffect.Emit(1);
	}

    //マウス押された場所を判定する処理
    GameObject getTapTarget(Vector2 pos, string layer)
    {
        Vector2 tapPos = Camera.main.ScreenToWorldPoint(pos);
        Collider2D touched = Physics2D.OverlapPoint(tapPos);

        // OverlapPoint first checks for any collider; the zero-length raycast then keeps only a
        // hit on the named layer.
        if (touched)
        {
            RaycastHit2D hit = Physics2D.Raycast(tapPos, -Vector2.up,0,1 << LayerMask.NameToLayer(layer));
            if (hit)
            {
                return hit.collider.gameObject;
            }
        }
        return null;
    }
}
