/*
 * On press, has the parent's DifficultyBarController move to this button's local position, then
 * stores this button's difficulty in GameData.
 */
using UnityEngine;
using UnityEngine.UI;

public class DifficultyButton : MonoBehaviour
{
  public GameManager.Difficulty diff;

  public void OnButton()
  {
    transform.parent.GetComponent<DifficultyBarController>().changeButton(transform.localPosition);
    GameData.difficulty = diff;
  }
}
