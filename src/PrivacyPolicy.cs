/*
 * On each enable, shows the Japanese panel when the language code is jp and the English panel for
 * any other code.
 */
using UnityEngine;

public class PrivacyPolicy : MonoBehaviour
{
	public GameObject Japanese;

	public GameObject English;

	private void OnEnable()
	{
		if (TextData.language == "jp")
		{
			Japanese.SetActive(value: true);
			English.SetActive(value: false);
		}
		else
		{
			Japanese.SetActive(value: false);
			English.SetActive(value: true);
		}
	}
}
