/*
 * Deactivates the assigned window GameObject when the button is pressed.
 */
using UnityEngine;

public class CloseButton : MonoBehaviour
{
  public GameObject CloseWindow;

  public void OnButton()
  {
    CloseWindow.SetActive(false);
  }
}
