/*
 * Represents one stage button in stage selection. Awake makes sure GameData.stage_state has an
 * entry for the stage. On enable, the button is unlocked when GameData.clear_stage is at least
 * stage_number; it then shows a one-based label and each difficulty's star sprite. Otherwise it
 * shows a lock sprite and becomes non-interactable. Pressing it opens the StageDetailManager with
 * this stage's master data and screen position, then disables the CanvasGroupController two levels
 * up.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SelectStageButton : MonoBehaviour
{
  public int stage_number;
  StageDetailManager stage_detail;
  SpriteData spriteData;

  void Awake()
  {
    stage_detail = GameObject.FindGameObjectWithTag("Manager").GetComponent<GameManager>().stageDtailManager;
    spriteData = GameObject.FindGameObjectWithTag("Sprites").GetComponent<SpriteData>();

    // The key check keeps progress that is already loaded or added, rather than overwriting it
    // with false flags.
    if(!GameData.stage_state.ContainsKey(stage_number))
    {
      GameData.stage_state.Add(stage_number, new Dictionary<string, bool> { });
      GameData.stage_state[stage_number].Add("Easy", false);
      GameData.stage_state[stage_number].Add("Normal", false);
      GameData.stage_state[stage_number].Add("Hard", false);
    }
  }

  void OnEnable()
  {
    //ClearStageが使用できるかどうかの判定後
    if (GameData.clear_stage >= stage_number)
    {
      GetComponent<Image>().sprite = spriteData.stage_select_button;
      GetComponent<Button>().interactable = true;

      transform.Find("Text").gameObject.SetActive(true);
      transform.Find("Text").GetComponent<Text>().text = (stage_number + 1).ToString(); //全ゲーム統一版
      //⚪︎をtrueにしていく

      transform.Find("Stars").gameObject.SetActive(true);

      // Each key must match a child of "Stars" by name, so the star children must be named Easy,
      // Normal and Hard.
      foreach(KeyValuePair<string, bool> star in GameData.stage_state[stage_number])
      {
        //星の獲得状況
        if (star.Value)
        {
          transform.Find("Stars").Find(star.Key).GetComponent<Image>().sprite = spriteData.star_on;
        }
        else
        {
          transform.Find("Stars").Find(star.Key).GetComponent<Image>().sprite = spriteData.star_none;
          
        }
      }

    }
    else
    {
      transform.Find("Text").gameObject.SetActive(false);
      transform.Find("Stars").gameObject.SetActive(false);
      GetComponent<Image>().sprite = spriteData.stage_select_lock;
      GetComponent<Button>().interactable = false;

    }
  }

  //ボタンを押したとき
  public void OnButton()
  {
    string stage_name = "Stage " + (stage_number+1).ToString();
    stage_detail.gameObject.SetActive(true);
    stage_detail.setMapLocal(StageMasterData.stage_data[stage_number], gameObject.transform.position, stage_name, stage_number);
    // This step depends on the hierarchy: the grandparent must hold a CanvasGroupController.
    transform.parent.parent.GetComponent<CanvasGroupController>().disableCanvas();  //親の親に親canvasがいるので参照。やっつけ
  }
}
