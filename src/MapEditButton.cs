/*
 * Sends a map editor button press to the MapEditWindow on the object tagged "EditWindow", using
 * this GameObject's name as the key. It also plays the button sound through the GameManager on the
 * object tagged "Manager". drawSelectWindow shows or hides this button's Image as a selection
 * frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapEditButton : MonoBehaviour
{
  MapEditWindow editWindow;
  GameManager game_manager;

  void Awake()
  {
    editWindow = GameObject.FindGameObjectWithTag("EditWindow").GetComponent<MapEditWindow>();
    game_manager = GameObject.FindGameObjectWithTag("Manager").GetComponent<GameManager>();
  }

  /*ボタンを押したとき*/
  public void OnButton()
  {
    editWindow.OnButton(gameObject.name);

    game_manager.OnButtonSE();
  }

  /*処理中なら選択枠を表示する*/
  public void drawSelectWindow(bool flag)
  {
    if (flag)
    {
      GetComponent<Image>().enabled = true;
    }
    else
    {
      GetComponent<Image>().enabled = false;
    }
  }
}
