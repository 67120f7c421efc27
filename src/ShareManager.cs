/*
 * Builds share text from the previous game mode and localized TextData entries, then hands it with
 * a screenshot to SocialConnector.Share. Each public share method starts the share coroutine,
 * which waits one second before reading screenshot.png from persistentDataPath. That wait gives
 * the capture or the GameManager screenshot time to be written. The store links that are added
 * depend on TextData.language.
 */
using System.Collections;
using SocialConnector;
using UnityEngine;

public class ShareManager : MonoBehaviour {
	GameManager game_manager;
	void Awake () {
		// GameManager must sit on the same GameObject, since it is fetched with GetComponent
		// rather than by tag.
		game_manager = this.GetComponent<GameManager> ();
	}

    /// <summary>
    //プレイヤーがゲームをしたとき
    /// </summary>
    public void OnShare () {
			var text = string.Empty;
			if (GameData.old_game_mode == GameManager.GameMode.test_play || GameData.old_game_mode == GameManager.GameMode.map_editor) {
				// Test play and editor shares add the stage id, so stage 42 adds a line "
				// stage_id[42]" after the localized text.
				text = TextData.text_data [TextData.TextType.share_text_new_stage] [TextData.language] + "\r\n stage_id[" + GameData.play_stage_id.ToString () + "]\r\n";
			}else if(GameData.old_game_mode == GameManager.GameMode.everyone_map){
				text = TextData.text_data [TextData.TextType.share_text_everyone] [TextData.language] + "\r\n stage_id[" + GameData.play_stage_id.ToString () + "]\r\n";
			}else{
				text = TextData.text_data [TextData.TextType.share_text_local] [TextData.language] + "\r\n";
			}
		
        StartCoroutine (this.share (text));
    }
    /// <summary>
    //エディタでマップを作ったとき
    /// </summary>
    public void OnShareCreateMap () {

        // GameManager.createScreenshotTexture is given the shared map JSON; the share text is
        // empty, so only the image and the links are posted.
        this.game_manager.createScreenshotTexture (GameData.share_json);
        StartCoroutine (this.share (string.Empty));
    }

    /// <summary>
    /// ゲーム中
    /// </summary>
    public void OnShareWithScreenShot () {
        // On mobile, CaptureScreenshot saves a relative file name under persistentDataPath, which
        // is the path share reads.
        ScreenCapture.CaptureScreenshot ("screenshot.png");
        StartCoroutine (this.share (string.Empty));
    }

    IEnumerator share (string text) {
            yield return new WaitForSeconds (1f);
            var imagePath = Application.persistentDataPath + "/screenshot.png";
			var android = "https://store.example/android";
			var ios = string.Empty;
			if (TextData.language == "jp") {
				ios = "https://store.example/ios-jp";
			} else {
				ios = "https://store.example/ios";
			}
        SocialConnector.SocialConnector.Share (text, "[iOS]"+ios + "\r\n[android]" +android+"\r\n#jintori_yusha", imagePath);
    }
}
