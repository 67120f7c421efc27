/*
 * Runs the two-page stage select screen. On enable it chooses the starting page from
 * GameData.clear_stage and shows the map-editor unlock and review prompts at most once each,
 * saving the flag right away. The visible page sits at x 0 and the other at ±640. nextPage and
 * prevPage slide both pages over 0.5 s, with both pages and both buttons disabled during the
 * slide. Only the arriving page and its return button are re-enabled when the tween completes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class StageSelectManager : MonoBehaviour
{
    public CanvasGroup canvas; // キャンバスの透明度
    public GameObject StageDetail; // ステージの詳細情報の画面
    public GameObject CoinObject; // コインのオブジェクト
    public GameManager game_manager; // ゲームマネージャー
    public AudioClip title_se; // BGM
    public GameObject page1; // ステージ画面１ページ目（１０ステージ）
    public GameObject page2; // ステージ画面２ページ目（１０ステージ）
    public GameObject prev_button;  // 前のページに行くボタン
    public GameObject next_button;  // 次のページに行くボタン
    public GameObject open_map_editor_window; // マップエディター解放時表示ウィンドウ
    public GameObject open_review_window; // 評価をお願いするウィンドウ

    private void OnEnable() {
        canvas.alpha = 1;
        canvas.interactable = true;
        // Both pages start non-interactive, and only the page chosen below is re-enabled.
        page1.GetComponent<CanvasGroup>().interactable=false;
        page2.GetComponent<CanvasGroup>().interactable=false;
        game_manager.OnBGM(title_se);
        CoinObject.SetActive(true);
        open_map_editor_window.SetActive(false);
        // Shown once clear_stage reaches 10; is_map_editor_on is saved immediately so the window
        // is not shown again.
        if(!GameData.is_map_editor_on && GameData.clear_stage>=10){
            open_map_editor_window.SetActive(true);
            GameData.is_map_editor_on=true;
            game_manager.saveData();
        }
        // With 20 or more clears the screen opens on page 2 (page1 at -640, page2 at 0) with only
        // the back button; both pages take page1's y.
        if(GameData.clear_stage>=20){
            page1.GetComponent<RectTransform>().localPosition = new Vector3(-640,page1.GetComponent<RectTransform>().localPosition.y,0);
            page2.GetComponent<RectTransform>().localPosition = new Vector3(0,page1.GetComponent<RectTransform>().localPosition.y,0);
            prev_button.SetActive(true);
            next_button.SetActive(false);
            page2.GetComponent<CanvasGroup>().interactable=true;
        }else{
            page1.GetComponent<RectTransform>().localPosition = new Vector3(0,page1.GetComponent<RectTransform>().localPosition.y,0);
            page2.GetComponent<RectTransform>().localPosition = new Vector3(640,page1.GetComponent<RectTransform>().localPosition.y,0);
            prev_button.SetActive(false);
            next_button.SetActive(true);
            page1.GetComponent<CanvasGroup>().interactable=true;
        }
        // The review request appears once, after 40 clears.
        if(GameData.clear_stage >=40 && !GameData.is_review){
            open_review_window.SetActive(true);
            GameData.is_review = true;
            game_manager.saveData();
        }
    }

    bool is_app_end=false;

    void OnApplicationQuit()
    {
        is_app_end=true;
    }

    /// <summary>
    /// Closing stage select also closes the stage detail screen, which runs its cleanup; this is
    /// skipped while the app quits.
    /// </summary>
    private void OnDisable() {
        if(!is_app_end){
            StageDetail.SetActive(false);
        }
    }

    // 次のページに遷移
    public void nextPage(){
        // page2 is snapped to 640 first so it always slides in from the right edge.
        page2.GetComponent<RectTransform>().localPosition = new Vector3(640,page1.GetComponent<RectTransform>().localPosition.y,0);
        prev_button.SetActive(false);
        next_button.SetActive(false);
        page1.GetComponent<CanvasGroup>().interactable=false;
        page2.GetComponent<CanvasGroup>().interactable=false;
        page1.GetComponent<RectTransform>().DOLocalMoveX(-640, 0.5f).SetEase(Ease.Linear);
        // Both tweens last 0.5 s; only page2's completion re-enables input and the back button.
        page2.GetComponent<RectTransform>().DOLocalMoveX(0, 0.5f).SetEase(Ease.Linear).OnComplete(() => {
            page2.GetComponent<CanvasGroup>().interactable=true;
            prev_button.SetActive(true);
        });
    }

    // 前のページに遷移
    public void prevPage(){
        // page1 is snapped to -640 so it slides in from the left while page2 returns to 640.
        page1.GetComponent<RectTransform>().localPosition = new Vector3(-640,page1.GetComponent<RectTransform>().localPosition.y,0);
        page1.GetComponent<CanvasGroup>().interactable=false;
        page2.GetComponent<CanvasGroup>().interactable=false;
        prev_button.SetActive(false);
        next_button.SetActive(false);
        page1.GetComponent<RectTransform>().DOLocalMoveX(0, 0.5f).SetEase(Ease.Linear).OnComplete(() => {
            page1.GetComponent<CanvasGroup>().interactable=true;
            next_button.SetActive(true);
        });
        page2.GetComponent<RectTransform>().DOLocalMoveX(640, 0.5f).SetEase(Ease.Linear);
    }
}
