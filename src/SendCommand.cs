/*
 * On every enable, pops the object from zero scale to full size over 0.3 seconds with an
 * overshoot.
 */
using DG.Tweening;
using UnityEngine;

public class SendCommand : MonoBehaviour
{
	private void OnEnable()
	{
		base.transform.localScale = new Vector3(0f, 0f, 0f);
		base.transform.DOScale(1f, 0.3f).SetEase(Ease.OutBack);
	}
}
