/*
 * Activates a target object. The second handler also sets Time.timeScale to 0 first, which stops
 * time-scaled updates.
 */
using UnityEngine;

public class OpenButton : MonoBehaviour
{
  public GameObject OpenObject;

  public void onButton()
  {
    OpenObject.SetActive(true);
  }

  public void onButtonWithTimeScale()
  {
    Time.timeScale = 0;
    OpenObject.SetActive(true);
  }
}
