using UnityEngine;
using UnityEngine.UI;

public class ChangeSliderButton : MonoBehaviour
{
  public Slider slider; //変更するスライダーのオブジェクト
  public int num; //スライダーを変更する数

  bool is_onbutton; //ボタンを押したかどうか

  // Update is called once per frame
  void Update()
  {
    // Cleared every frame, so the slider moves by num at most once per frame, even if the button
    // fires twice.
    is_onbutton = false;
  }

  public void onButton()
  {
    if (!is_onbutton)
    {
      is_onbutton = true;
      slider.value += num;
    }
  }
}
