/*
 * Spins the object around z forever, one full turn every 10 seconds at constant speed.
 */
using DG.Tweening;
using UnityEngine;

public class Rotate : MonoBehaviour
{
	private void Start()
	{
		base.transform.DORotate(new Vector3(0f, 0f, 360f), 10f, RotateMode.FastBeyond360).SetEase(Ease.Linear).SetLoops(-1);
	}

	private void Update()
	{
	}
}
