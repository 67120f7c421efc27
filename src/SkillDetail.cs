/*
 * A skill tooltip that hides itself 2 seconds after each enable. Each tap method moves it sideways
 * to one of four slots at x -180, -60, 60 or 180, keeping its y, and shows the localized text for
 * attack, speed, hp or barrier.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkillDetail : MonoBehaviour
{
	public Text text;

	private void OnEnable()
	{
		// Drops any pending hide, so each enable gets its own full 2 seconds.
		CancelInvoke();
		Invoke("_disable", 2f);
	}

	private void _disable()
	{
		base.gameObject.SetActive(value: false);
	}

	public void tapATK()
	{
		base.gameObject.GetComponent<RectTransform>().localPosition = new Vector3(-180f, base.gameObject.GetComponent<RectTransform>().localPosition.y, 0f);
		text.text = TextData.text_data[TextData.TextType.text_skill_attack][TextData.language];
	}

	public void tapSPD()
	{
		base.gameObject.GetComponent<RectTransform>().localPosition = new Vector3(-60f, base.gameObject.GetComponent<RectTransform>().localPosition.y, 0f);
		text.text = TextData.text_data[TextData.TextType.text_skill_speed][TextData.language];
	}

	public void tapHP()
	{
		base.gameObject.GetComponent<RectTransform>().localPosition = new Vector3(60f, base.gameObject.GetComponent<RectTransform>().localPosition.y, 0f);
		text.text = TextData.text_data[TextData.TextType.text_skill_hp][TextData.language];
	}

	public void tapBarrier()
	{
		base.gameObject.GetComponent<RectTransform>().localPosition = new Vector3(180f, base.gameObject.GetComponent<RectTransform>().localPosition.y, 0f);
		text.text = TextData.text_data[TextData.TextType.text_skill_barrier][TextData.language];
	}
}
