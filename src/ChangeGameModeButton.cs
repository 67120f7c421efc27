/*
 * Copies the game mode chosen in the inspector into the shared GameData.game_mode when pressed.
 */
using UnityEngine;

public class ChangeGameModeButton : MonoBehaviour
{
  public GameManager.GameMode game_mode;

  public void OnButton()
  {
    GameData.game_mode = game_mode;
  }
}
