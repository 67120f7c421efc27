/*
 * On press, activates the FadeOut object and passes it the element to close and the element to
 * open through its changeScene method.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ChangeSceneButton : MonoBehaviour
{
  //現在開いている要素
  public GameObject CloseObject;

  //開きたい要素
  public GameObject OpenObject;
 
  //FadeOutObject
  public FadeOut fade;
  
  // Use this for initialization
  void Awake()
  {
    
  }
  
  public void OnButton()
  {
    fade.gameObject.SetActive(true);
    fade.changeScene(CloseObject, OpenObject);
  }
}
