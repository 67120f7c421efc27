/*
 * Returns from the stage detail view to stage selection. It hides the detail canvas and slides the
 * stage data object down with a half-second InBack tween. When the tween finishes, it reactivates
 * the stage canvas object and deactivates the stage data. The online variant does not enable the
 * stage canvas first, and it also hides the coin object when the tween ends.
 */
using UnityEngine;
using DG.Tweening;

public class BackStageSelectButton : MonoBehaviour
{
  //私はステージ選択画面。戻るときはステージ選択画面に戻って

  public CanvasGroupController stage_canvas; //ステージセレクト画面
  public CanvasGroupController detail_canvas; //詳細画面
  public GameObject stage_data;
  public GameObject CoinObject;

  public void OnButton()
  {
    detail_canvas.disableCanvas();
    stage_canvas.enableCanvas();
    // The SetActive calls sit in OnComplete so the stage data stays visible while it slides out.
    stage_data.transform.DOLocalMove(new Vector3(0.0f, -7.0f, 0.0f), 0.5f).SetEase(Ease.InBack).OnComplete(() =>
    {
      stage_canvas.gameObject.SetActive(true);
      stage_data.SetActive(false);
    });
  }

  public void OnButtonOnline()
  {
    detail_canvas.disableCanvas();
    stage_data.transform.DOLocalMove(new Vector3(0.0f, -7.0f, 0.0f), 0.5f).SetEase(Ease.InBack).OnComplete(() =>
    {
      stage_canvas.gameObject.SetActive(true);
      CoinObject.SetActive(false);
      stage_data.SetActive(false);
    });
  }
}
