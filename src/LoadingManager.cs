/*
 * While this object is active, every listed canvas group is made non-interactive and the black
 * overlay is shown. Disabling the object makes the groups interactive again and hides the overlay.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingManager : MonoBehaviour {

    public CanvasGroup[] canvas;
    public GameObject black;
    void OnEnable () {
        if (black != null) {
            black.SetActive (true);
        }
        for (int i = 0; i < canvas.Length; i++) {
            canvas[i].interactable = false;
        }
    }
    /// <summary>
    /// The lock is applied again each frame, so any code that turns a group back on during loading
    /// is overridden until OnDisable.
    /// </summary>
    void Update () {
        for (int i = 0; i < canvas.Length; i++) {
            canvas[i].interactable = false;
        }
    }
    void OnDisable () {
        for (int i = 0; i < canvas.Length; i++) {
            if (canvas[i] != null) {
                canvas[i].interactable = true;
            }
        }
        if (black != null) {
            black.SetActive (false);
        }
    }
}
