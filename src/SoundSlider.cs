/*
 * Mirrors an AudioSource volume on a 0 to 100 slider and label: a volume of 0.35 shows as 35. Each
 * frame, a changed slider value is clamped to 0 to 100 and written back divided by 100.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundSlider : MonoBehaviour
{
	public Slider slider;

	public AudioSource sound;

	public Text text;

	private float value;

	private void OnEnable()
	{
		value = sound.volume;
		value = Mathf.RoundToInt(value * 100f);
		slider.value = value;
		text.text = Mathf.RoundToInt(value).ToString();
	}

	private void Update()
	{
		if (value != slider.value)
		{
			value = slider.value;
			if (value >= 100f)
			{
				value = 100f;
			}
			else if (value <= 0f)
			{
				value = 0f;
			}
			sound.volume = value / 100f;
			text.text = Mathf.RoundToInt(value).ToString();
		}
	}
}
