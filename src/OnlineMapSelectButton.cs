/*
 * Holds one online map's name, good count, JSON and stage id. On press, it passes them with its
 * own GameObject to EveryOneMapManager.viewDetail and plays the button sound.
 */
using UnityEngine;

public class OnlineMapSelectButton : MonoBehaviour
{
  public EveryOneMapManager every_manager;

  public string name;
  public int good_num;
  public string json;
  public long stage_id;
  GameManager game_manager;

  void Awake()
  {
    game_manager = GameObject.FindGameObjectWithTag("Manager").GetComponent<GameManager>();
  }

  public void OnButtn()
  {
    every_manager.viewDetail(gameObject, json, name, good_num, stage_id);
    game_manager.OnButtonSE();
  }
}
