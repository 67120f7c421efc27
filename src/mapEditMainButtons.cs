/*
 * Marks the selected editor tab. Each button whose MapEditMenuButton type matches gets
 * spriteData.tab[0], and every other button gets tab[1]. Every entry in buttons needs a
 * MapEditMenuButton and an Image.
 */
using UnityEngine;
using UnityEngine.UI;

public class mapEditMainButtons : MonoBehaviour
{
  public GameObject[] buttons;

  public SpriteData spriteData;

  public void ChangeButtons(MapManager.EditorType type)
  {
    for (int i = 0; i < buttons.Length; i++)
    {
      if(buttons[i].GetComponent<MapEditMenuButton>().type == type)
      {
        buttons[i].GetComponent<Image>().sprite = spriteData.tab[0];
      }
      else
      {
        buttons[i].GetComponent<Image>().sprite = spriteData.tab[1];
      }
    }
  }
}
