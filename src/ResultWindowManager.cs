/*
 * Runs the end-of-game result screen. startResult, given a win or a loss, sets up the Good button,
 * awards experience and possibly a coin, and shows difficulty stars in stage mode. It also records
 * clear progress, animates the panel in and saves through GameManager. The canvas stays
 * non-interactive until the entry tween completes. The addExp coroutine fills the slider one point
 * per frame, and OnGoodButton sends a like through DBManager while waitSave watches the server
 * state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ResultWindowManager : MonoBehaviour  {
    public GameObject Flash;
    public CanvasGroup canvas;
    public GameObject canvas_parent;
    public Button GoodButton;
		public DBManager db_manager;
		public GameObject Stars;
		public GameObject Star_Easy;
		public GameObject Star_Normal;
		public GameObject Star_Hard;
		public SpriteData spriteData;
		public GameObject Loading;
		Color default_good_color;
		Color change_good_color = new Color(0.5f,0.5f,0.5f,1f);
		GameManager game_manager;
    public GameObject TweetButton;
    public Slider exp_slider;
    public GameObject get_coin_object;
    public AudioClip win_bgm;
    public AudioClip lose_bgm;
    public AudioClip coin_se;
		public admob ad;
		bool result_win;
  private void Awake () {
			// The Good button's colour from the inspector is kept so it can be restored whenever
			// the button is not greyed out.
			default_good_color = GoodButton.GetComponent<Image> ().color;
			game_manager = GameObject.FindGameObjectWithTag ("Manager").GetComponent<GameManager> ();
  }

    private void OnEnable () {
        // The slider is seeded from GameData.exp each time the window is enabled; addExp counts up
        // from whatever value it holds.
        exp_slider.value = GameData.exp;

        this.get_coin_object.SetActive (false);
    }

    public void startResult (bool is_win) {
				result_win = is_win;
        this.canvas.interactable = false;
        //もしプレイモードがステージセレクトかつ、初回開始ステージ以外の場合のみGoodボタンを表示
        if (GameData.old_game_mode == GameManager.GameMode.everyone_map && GameData.play_stage_id != 1) {
            GoodButton.gameObject.SetActive (true);
            // A stage already in good_stage_ids shows the grey colour with the button disabled, so
            // each stage can be liked once locally.
            if (!GameData.good_stage_ids.Contains (GameData.play_stage_id)) {
                GoodButton.GetComponent<Image> ().color = default_good_color;
                GoodButton.interactable = true;
            } else {
                GoodButton.GetComponent<Image> ().color = change_good_color;
                GoodButton.interactable = false;
            }
        } else {
            GoodButton.gameObject.SetActive (false);
        }

        //経験値を追加する
        if (GameData.old_game_mode == GameManager.GameMode.test_play) {
            exp_slider.gameObject.SetActive (false);
            TweetButton.SetActive (false);
        } else {
            exp_slider.gameObject.SetActive (true);
            TweetButton.SetActive (true);
            // tmp_exp is added to, not reset, so any value already in it is kept. For example, 15
            // plus a normal game becomes 35.
            if (GameData.difficulty == GameManager.Difficulty.easy) {
                GameData.tmp_exp += 10;
            } else if (GameData.difficulty == GameManager.Difficulty.normal) {
                GameData.tmp_exp += 20;
            } else {
                GameData.tmp_exp += 30;
            }

            GameData.exp += GameData.tmp_exp;
            //もしも経験値が最大値を超えていたら、コインを増やす
            if (GameData.exp >= exp_slider.maxValue) {
                GameData.exp -= (int) exp_slider.maxValue;
                GameData.coin++;
            }
            // addExp replays the same tmp_exp on the slider, so the slider's own rollover matches
            // the coin granted above.
            StartCoroutine (this.addExp ());
        }

				if (GameData.old_game_mode == GameManager.GameMode.stage_select) {
					Stars.SetActive (true);
					// stage_state maps difficulty names to cleared flags, and any key other than
					// "Easy" or "Normal" is treated as Hard. Each star's first child is hidden
					// here and is shown again only for a newly earned star after the win tween.
					foreach(KeyValuePair<string,bool> pair in GameData.stage_state[(int) GameData.play_stage_id]){
						Image star_image;
						if(pair.Key == "Easy"){
							star_image = Star_Easy.GetComponent<Image>();
							Star_Easy.transform.GetChild(0).gameObject.SetActive(false);
						}else if(pair.Key == "Normal"){
							star_image = Star_Normal.GetComponent<Image>();
							Star_Normal.transform.GetChild(0).gameObject.SetActive(false);
						}else{
							star_image = Star_Hard.GetComponent<Image>();
							Star_Hard.transform.GetChild(0).gameObject.SetActive(false);
						}
						if (pair.Value == true) {
							star_image.sprite = spriteData.star_on;
						}else{
							star_image.sprite = spriteData.star_none;
						}
					}
				} else {
					Stars.SetActive (false);
				}

        

        if (is_win) {
            game_manager.OnBGM (win_bgm);
            
            GameObject new_star = null;
            if (GameData.old_game_mode == GameManager.GameMode.stage_select) {
                //クリアしたステージの次を開くようにする
                if (GameData.clear_stage <= GameData.play_stage_id) {
                    GameData.clear_stage = (int) GameData.play_stage_id + 1;
                }
                // addStar runs after the star sprites were set above, so a newly earned difficulty
                // keeps the sprite drawn for its old state; only its first child is turned on when
                // the tween ends.
                new_star = addStar ();
            } else if (GameData.old_game_mode == GameManager.GameMode.test_play) {
                GameData.is_test_play_clear = true;
            }

            this.transform.Find ("Failed").gameObject.SetActive (false);
            this.transform.Find ("Clear").gameObject.SetActive (true);
            Flash.SetActive (true);
            // The panel starts at double scale and shrinks to 1 over 0.5 s with an overshooting
            // ease; input is enabled only on completion.
            canvas_parent.transform.localScale = new Vector3 (2, 2, 2);
            canvas_parent.transform.DOScale (new Vector3 (1, 1, 1), 0.5f)
                    .SetEase(Ease.OutBack)
                    .OnComplete (() => {
                        this.canvas.interactable = true;
                       
                        if (GameData.old_game_mode == GameManager.GameMode.stage_select && new_star != null) {
                            if(new_star.transform.GetChild(0)){
                                new_star.transform.GetChild (0).gameObject.SetActive (true);
                            }
                        }
                    });
        } else {
            game_manager.OnBGM (lose_bgm);
            this.transform.Find ("Failed").gameObject.SetActive (true);
            this.transform.Find ("Clear").gameObject.SetActive (false);
            // On a loss the panel instead drops in from 600 units above over one second.
            canvas_parent.GetComponent<RectTransform> ().localPosition = new Vector3 (0, 600, 0);
            canvas_parent.GetComponent<RectTransform> ().DOLocalMove (new Vector3 (0, 0, 0), 1f, false)
            .SetEase (Ease.OutBack)
            .OnComplete (() => {
                this.canvas.interactable = true;
            });
        }
        // Saving happens right away, before the tweens and the exp animation finish, because
        // GameData already holds the final values.
        game_manager.saveData ();

    }

		/// <summary>
		/// Marks the current difficulty as cleared for the played stage and returns its star
		/// object. It returns null when that difficulty was already cleared, so no star is
		/// animated. Indexing by mode needs "Easy", "Normal" and "Hard" keys for the stage.
		/// </summary>
		GameObject addStar(){
			var mode = "Easy";
			GameObject star = Star_Easy;
			switch (GameData.difficulty) {
			case GameManager.Difficulty.easy:
				mode = "Easy";
				star = Star_Easy;
				break;
			case GameManager.Difficulty.normal:
				mode = "Normal";
				star = Star_Normal;
				break;
			case GameManager.Difficulty.hard:
				mode = "Hard";
				star = Star_Hard;
				break;
			default:
				break;
			}
			if (GameData.stage_state [(int) GameData.play_stage_id][mode]){
				return null;
			}
			GameData.stage_state [(int) GameData.play_stage_id][mode] = true;
			return star;
		}
	public void OnGoodButton(){
		// The stage id is added to good_stage_ids only after waitSave sees success, so this check
		// blocks repeat sends of a like that has already succeeded.
		if (GameData.old_game_mode == GameManager.GameMode.everyone_map && !GameData.good_stage_ids.Contains (GameData.play_stage_id)) {
            Loading.SetActive (true);
			db_manager.sendGood (GameData.play_stage_id);
			StartCoroutine (waitSave());
		}
	}

		public void OnAdButton(){
			if (this.result_win) {
				//ランダムで広告を表示する
				float random = Random.Range (0f, 100f);
				// Random.Range over floats gives 0 to 100, so this shows an interstitial ad about
				// one time in five, and only after a win.
				if (random < 20) {
						ad.interstitialShow ();
				}
			}
		}

		/// <summary>
		/// Checks once per frame with no timeout and ends only when the server state becomes
		/// send_good or back_title, so the Loading overlay stays visible until then. Resetting the
		/// state to none afterwards lets the next request be detected.
		/// </summary>
		IEnumerator waitSave() {
		while (true) {
			if (GameData.server_save_state == GameManager.ServerStatus.send_good) {
				GameData.good_stage_ids.Add (GameData.play_stage_id);
				game_manager.saveData ();
                GoodButton.GetComponent<RectTransform> ().DOScale (new Vector3 (1.5f, 1.5f, 1), 0.3f)
                .SetEase (Ease.Linear)
                    .OnComplete (() => {
                    GoodButton.GetComponent<RectTransform>().localScale = new Vector3 (1f, 1f, 1f);
                    GoodButton.GetComponent<Image> ().color = change_good_color;
                    GoodButton.interactable = false;
				});
				break;
			}
			if (GameData.server_save_state == GameManager.ServerStatus.back_title) {
				//送信失敗
				break;
			}
			yield return new WaitForEndOfFrame ();
		}
			Loading.SetActive (false);
			GameData.server_save_state = GameManager.ServerStatus.none;
	}

    /// <summary>
    /// Moves the slider one point per frame, so 30 exp takes 30 frames. When the slider reaches its
    /// maximum it resets to 0, shows the coin object, plays the coin sound and refreshes the coin
    /// text. Only a local copy of tmp_exp is used up; GameData.tmp_exp is left as it is.
    /// </summary>
    IEnumerator addExp () {
        int add_exp = GameData.tmp_exp;
        while (true) {
            if (add_exp > 0) {
                exp_slider.value++;
                add_exp--;
                if (exp_slider.value >= exp_slider.maxValue) {
                    this.get_coin_object.SetActive(true);
                    exp_slider.value = 0;
                    game_manager.OnSE(this.coin_se);
                    game_manager.changeCoinText();
                }
            } else {
                break;
            }
            yield return new WaitForEndOfFrame ();
        }
    }
}
