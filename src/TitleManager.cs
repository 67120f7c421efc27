/*
 * Prepares the title screen: it hides the coin display, clears the stored everyone-map browsing
 * state, plays the title music and unlocks the everyone and editor buttons after 10 clears. On
 * first start the start window opens only when no stage has been cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TitleManager : MonoBehaviour
{
    public GameObject CoinObject;   // コインオブジェクト
    public GameManager game_manager;    // ゲームマネージャー
    public AudioClip title_bgm; // BGM
    public Button every_one_button;
    public Button map_editor_button;
    public GameObject GameStartWindow;

    void Start()
    {
        if(GameData.clear_stage == 0){
            GameStartWindow.SetActive(true);
        }
    }

    void OnEnable()
    {
        CoinObject.SetActive(false);
        GameData.old_game_mode = GameManager.GameMode.title;
        // This clears the list data and page that playStage saves, so the everyone-map list starts
        // fresh after returning to the title.
        GameData.map_datas.Clear();
        GameData.every_map_page = 0;
        game_manager.OnBGM(title_bgm);
        if(GameData.clear_stage>=10){
            every_one_button.interactable=true;
            map_editor_button.interactable=true;
        }else{
            every_one_button.interactable=false;
            map_editor_button.interactable=false;
        }

    }
}
