/*
 * On enable, places the selector button over the entry for the stored difficulty, with any value
 * other than easy or normal using the third entry; changeButton then slides the button to a given
 * position in 0.2 seconds.
 */
using DG.Tweening;
using UnityEngine;

public class DifficultyBarController : MonoBehaviour
{
	public GameObject button;

	public GameObject[] diff_buttons;

	private void OnEnable()
	{
		int button_index = 0;
		if (GameData.difficulty == GameManager.Difficulty.easy)
		{
			button_index = 0;
		}
		else if (GameData.difficulty == GameManager.Difficulty.normal)
		{
			button_index = 1;
		}
		else
		{
			button_index = 2;
		}
		button.transform.localPosition = diff_buttons[button_index].transform.localPosition;
	}

	public void changeButton(Vector2 pos)
	{
		button.transform.DOLocalMove(pos, 0.2f).SetEase(Ease.Linear);
	}
}
