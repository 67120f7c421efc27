/*
 * A component whose Start and Update are both empty, so it does nothing at run time.
 */
using UnityEngine;

public class ParticleController : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}
