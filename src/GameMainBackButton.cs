/*
 * Returns from the main game screen to the screen chosen by GameData.old_game_mode. Stage select
 * goes back to StageSelect, everyone_map or map_editor go to EveryOneMap, and test_play goes to
 * MapEditor. Any other mode activates the fade object but starts no change.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameMainBackButton : MonoBehaviour
{
  //現在開いているObject
  public GameObject Main;

  //開きたいObject
  public GameObject StageSelect;
  public GameObject EveryOneMap;
  public GameObject MapEditor;
  public FadeOut fade;

  public void OnButton()
  {
    fade.gameObject.SetActive(true);

    if(GameData.old_game_mode == GameManager.GameMode.stage_select)
    {
      GameData.game_mode = GameManager.GameMode.stage_select;
      fade.changeScene(Main, StageSelect);
    }
    else if(GameData.old_game_mode == GameManager.GameMode.everyone_map || GameData.old_game_mode == GameManager.GameMode.map_editor)
    {
      // Unlike the other branches, this one leaves GameData.game_mode unchanged.
      fade.changeScene(Main, EveryOneMap);
    }
    else if (GameData.old_game_mode == GameManager.GameMode.test_play)
    {
      GameData.game_mode = GameManager.GameMode.map_editor;
      fade.changeScene(Main, MapEditor);
    }
  }
}
