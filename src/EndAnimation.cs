/*
 * Public hooks that hide either this object or its parent when called.
 */
using UnityEngine;

public class EndAnimation : MonoBehaviour
{
	public void endAnimation()
	{
		base.gameObject.SetActive(value: false);
	}

	public void endAnimationParent()
	{
		base.transform.parent.gameObject.SetActive(value: false);
	}
}
