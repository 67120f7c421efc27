using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps target_slider's maximum equal to check_slider's rounded value. It updates only when that
/// rounded value changes.
/// </summary>
public class InitSlider : MonoBehaviour
{

    private int old_value;

    public Slider check_slider;
    public Slider target_slider;

    // Start is called before the first frame update
    void Start()
    {
        old_value = Mathf.RoundToInt(check_slider.value);
    }

    // Update is called once per frame
    void Update()
    {
        if (old_value != Mathf.RoundToInt(check_slider.value)) {
            old_value = Mathf.RoundToInt(check_slider.value);
            target_slider.maxValue = old_value;
        }
    }
}
