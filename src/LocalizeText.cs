/*
 * At Awake, fills the sibling Text from the localized table for text_type unless that is none, and
 * applies the shared font in every case.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizeText : MonoBehaviour
{
	public TextData.TextType text_type;

	private void Awake()
	{
		if (text_type != TextData.TextType.none)
		{
			GetComponent<Text>().text = TextData.text_data[text_type][TextData.language];
		}
		GetComponent<Text>().font = TextData.font;
	}
}
