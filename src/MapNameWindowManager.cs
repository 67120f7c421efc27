/*
 * A name-entry window for saving a map. Init stores the map JSON and clears the input. onButton
 * checks the typed name against GameData.ng_words, passes the name and JSON to
 * MapManager.saveMapToSerever and closes the window. A rejected name shows the error text and
 * fires the SHAKE trigger instead.
 */
using UnityEngine;
using UnityEngine.UI;
using Amazon.CognitoIdentity;
using Amazon;

public class MapNameWindowManager : MonoBehaviour {
    public InputField input;
    public MapManager map_manager;
    public Text error_text;
    string json;
    Animator animator;
    // Use this for initialization
    private void Awake () {
        this.animator = this.GetComponent<Animator> ();
    }
    public void Init (string j) {
        this.json = j;
        this.input.text = string.Empty;
    }
    public void onButton () {
        var s = this.input.text;
        var has_ng_word = false;
        //NGワードは入力できない
        foreach (string ng_word in GameData.ng_words) {
            // The match is case-insensitive and finds substrings, so a listed word anywhere inside
            // the name rejects it.
            var index = s.IndexOf (ng_word, System.StringComparison.OrdinalIgnoreCase);
            if (index >= 0) {
                has_ng_word = true;
                break;
            }

        }
        if (!has_ng_word) {
            //一度jsonデータ内に再度名前を入れる
            if (json != string.Empty) {
                map_manager.saveMapToSerever (s, json);
            }
            this.GetComponent<WindowAnimation> ().closeWindow ();
        } else {
            error_text.gameObject.SetActive (true);
            animator.SetTrigger ("SHAKE");
            return;
        }
    }
}
