/*
 * Places a button on a circle of radius 64 around its parent's origin, keeping the angle it was
 * laid out at. Each time the button is enabled, it resets to that spot. After the frame ends, it
 * pulls the button inward if it lies near the camera's edges.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RotateButton : MonoBehaviour
{
  //Objectの角度
  float default_rad;

  Vector3 pos;

  RectTransform rect;
  // Use this for initialization
  void Awake()
  {
    Vector2 center_pos = new Vector2(0, 0);//（x座標,y座標）

    rect = GetComponent<RectTransform>();

    float width = rect.localPosition.x - center_pos.x;
    float height = (rect.localPosition.y - center_pos.y);

    //中心点からの角度
    default_rad = -(Mathf.Atan2(height, width) * 180 / Mathf.PI - 90);
    if (default_rad < 0) default_rad += 360;

    //座標変換
    pos.x = Mathf.Sin(default_rad * Mathf.Deg2Rad) * 64;
    pos.y = Mathf.Cos(default_rad * Mathf.Deg2Rad) * 64;
    rect.localPosition = pos;
  }

  //オブジェクトが描画されたら
  void OnEnable()
  {
    //角度を戻す
    rect.localPosition = pos;
    StartCoroutine(_OnEnable());
  }

  IEnumerator _OnEnable()
  {
    // Waiting for the end of the frame lets the layout settle before world positions are read.
    yield return new WaitForEndOfFrame();
    Vector3 tmp = rect.position + (pos / 100);
    //もしカメラから外れかけていた場合
    if (tmp.x <= -2.9f)
    {
      rect.localPosition = new Vector2(-30, pos.y);
    }
    if (tmp.x >= 2.9f)
    {
      rect.localPosition = new Vector2(30, pos.y);
    }

    if (rect.position.y <= -4.55f)
    {
      rect.localPosition = new Vector2(pos.x, -4.55f);
    }
    if (rect.position.y >= 4.55f)
    {
      rect.localPosition = new Vector2(pos.x, 4.55f);
    }
  }


  IEnumerator rotateButton()
  {
    float rad = default_rad - 360;
    float time = 0.25f;

    while (time > 0)
    {
      Vector2 next_pos;

      next_pos.x = Mathf.Sin(rad * Mathf.Deg2Rad) * 64;
      next_pos.y = Mathf.Cos(rad * Mathf.Deg2Rad) * 64;

      transform.localPosition = next_pos;
      // Turning 1440 degrees per second for 0.25 seconds gives one full turn. Starting 360 degrees
      // behind the rest angle makes the turn end there, and the final assignment removes any
      // overshoot from frame timing.
      rad += 360 * Time.deltaTime * 4;
      time -= Time.deltaTime;

      yield return new WaitForEndOfFrame();
    }

    Vector2 pos;

    pos.x = Mathf.Sin(default_rad * Mathf.Deg2Rad) * 64;
    pos.y = Mathf.Cos(default_rad * Mathf.Deg2Rad) * 64;
    transform.localPosition = pos;
  }
}
