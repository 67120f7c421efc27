/*
 * At Awake, gives the sibling Image the jp sprite when the language is jp, and the en sprite
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitleController : MonoBehaviour
{
	public Sprite jp;

	public Sprite en;

	private void Awake()
	{
		if (TextData.language == "jp")
		{
			GetComponent<Image>().sprite = jp;
		}
		else
		{
			GetComponent<Image>().sprite = en;
		}
	}

	private void Update()
	{
	}
}
