using UnityEngine;

public class WindowAnimation : MonoBehaviour
{
	/// <summary>
	/// Hides the window this sits on; opening it again is a plain SetActive(true).
	/// </summary>
	public void closeWindow()
	{
		base.gameObject.SetActive(false);
	}
}
