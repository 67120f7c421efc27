/*
 * Shows a message by copying the given string into its Text component.
 */
using UnityEngine;
using UnityEngine.UI;

public class MessageWindowManager : MonoBehaviour {
    public Text text;

    public void init (string s) {
        text.text = s;
    }
}
