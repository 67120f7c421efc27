/*
 * Mirrors a Slider's value, rounded to an integer, into a Text label. Update rewrites the label
 * only when the rounded value changes, and init clamps a starting value into a new range before
 * applying it.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderManager : MonoBehaviour {
    public Text value_text;
    private int old_value = 0;
    Slider slider;
    // Use this for initialization
    void Awake () {
        this.slider = this.GetComponent<Slider> ();
    }
    void Start () {
        this.old_value = Mathf.RoundToInt (this.slider.value);
        this.value_text.text = this.old_value.ToString ();
    }
    void Update () {
        if (old_value != Mathf.RoundToInt (this.slider.value)) {
            this.old_value = Mathf.RoundToInt (this.slider.value);
            this.value_text.text = this.old_value.ToString ();
        }
    }
    public void init (int num, int min, int max) {
        // The value is clamped first; for example, init(15, 0, 10) sets the range to 0..10 and the
        // value to 10.
        if (num < min) {
            num = min;
        }
        if (num > max) {
            num = max;
        }
        slider.maxValue = max;
        slider.minValue = min;
        slider.value = num;
        // Syncing old_value here stops the next Update from writing the same text again.
        this.old_value = num;
        this.value_text.text = this.old_value.ToString ();
    }
}
