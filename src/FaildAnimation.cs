/*
 * When called, activates the linked next object, and does nothing if none is set.
 */
using UnityEngine;

public class FaildAnimation : MonoBehaviour
{
	public GameObject next_object;

	public void endAnimation()
	{
		if (next_object != null)
		{
			next_object.SetActive(value: true);
		}
	}
}
