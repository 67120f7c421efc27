/*
 * Fades the sibling CanvasGroup's alpha in or out over half a second in a coroutine, blocking
 * input while it runs. Awake must run before any call, since every method uses the cached group.
 */
using System.Collections;
using UnityEngine;

public class CanvasGroupController : MonoBehaviour
{
	private CanvasGroup canvas;

	private void Awake()
	{
		canvas = GetComponent<CanvasGroup>();
	}

	public void init()
	{
		canvas.alpha = 1f;
		canvas.interactable = true;
	}

	public void enableCanvas()
	{
		StartCoroutine(animation(0f, 1f, 0.5f));
	}

	public void disableCanvas()
	{
		StartCoroutine(animation(1f, 0f, 0.5f));
	}

	private IEnumerator animation(float start, float end, float time)
	{
		canvas.interactable = false;
		while (true)
		{
			if (start > end)
			{
				canvas.alpha -= Time.deltaTime / time;
				if (canvas.alpha <= end)
				{
					break;
				}
			}
			else
			{
				canvas.alpha += Time.deltaTime / time;
				if (canvas.alpha >= end)
				{
					break;
				}
			}
			yield return new WaitForEndOfFrame();
		}
		canvas.alpha = end;
		// Only a fade that ends visible turns input back on, so a fade out to 0 stays
		// non-interactive until init or a fade in.
		if (end >= 0.1f)
		{
			canvas.interactable = true;
		}
	}
}
