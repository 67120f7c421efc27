/*
 * Each frame, finds a child named Dropdown List and turns off its Canvas overrideSorting, so the
 * list draws in its parent canvas's sort order.
 */
using UnityEngine;

public class DropDownController : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
		if (base.transform.Find("Dropdown List") != null && base.transform.Find("Dropdown List").GetComponent<Canvas>().overrideSorting)
		{
			base.transform.Find("Dropdown List").GetComponent<Canvas>().overrideSorting = false;
		}
	}
}
