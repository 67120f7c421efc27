/*
 * Fires the Animator's TAP trigger on each enable; endAnimation then shows the tower's sprite
 * renderer and hides this object.
 */
using UnityEngine;

public class JampAnimation : MonoBehaviour
{
	public GameObject tower;

	private Animator anim;

	private void Awake()
	{
		anim = GetComponent<Animator>();
	}

	private void OnEnable()
	{
		anim.SetTrigger("TAP");
	}

	public void endAnimation()
	{
		tower.GetComponent<SpriteRenderer>().enabled = true;
		base.gameObject.SetActive(value: false);
	}
}
