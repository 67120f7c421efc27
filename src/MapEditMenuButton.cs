/*
 * On press, switches the edit window to this button's editor type and has the parent
 * mapEditMainButtons recolor its tabs to match.
 */
using UnityEngine;

public class MapEditMenuButton : MonoBehaviour
{
  public MapManager.EditorType type;

  public MapEditWindow window;

  public void OnButton()
  {
    window.changeMode(type);
    transform.parent.gameObject.GetComponent<mapEditMainButtons>().ChangeButtons(type);
  }
}
