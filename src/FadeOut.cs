/*
 * Runs a full-screen white fade on a sprite: alpha rises from 0 to 1 at one unit per second, the
 * change happens while the screen is covered, then alpha falls back to 0 and this object
 * deactivates itself. changeScene and changeSceneWithObjects hide the listed objects and show one;
 * resetGameFade instead calls the battle manager's ResetGame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FadeOut : MonoBehaviour
{
	public SpriteRenderer sprite;

	public ButtleManager battle_manager;

	private List<GameObject> close_objects = new List<GameObject>();

	public void changeScene(GameObject close, GameObject open)
	{
		close_objects.Clear();
		close_objects.Add(close);
		StartCoroutine(fadeout(open));
	}

	public void changeSceneWithObjects(List<GameObject> close, GameObject open)
	{
		close_objects.Clear();
		// Copies the caller's list, so a later call or change to it does not alter this fade.
		close_objects.AddRange(close);
		StartCoroutine(fadeout(open));
	}

	private IEnumerator fadeout(GameObject open)
	{
		sprite.color = new Color(1f, 1f, 1f, 0f);
		float alpha = 0f;
		while (true)
		{
			if (alpha >= 1f)
			{
				break;
			}
			alpha += Time.deltaTime;
			sprite.color = new Color(1f, 1f, 1f, alpha);
			yield return new WaitForEndOfFrame();
		}
		// Alpha can overshoot 1 by one frame's delta, and the fade back starts from that value, so
		// it can take slightly longer than one second.
		foreach (GameObject close_object in close_objects)
		{
			close_object.SetActive(value: false);
		}
		open.SetActive(value: true);
		while (true)
		{
			if (alpha <= 0f)
			{
				break;
			}
			alpha -= Time.deltaTime;
			sprite.color = new Color(1f, 1f, 1f, alpha);
			yield return new WaitForEndOfFrame();
		}
		base.gameObject.SetActive(value: false);
	}

	public void resetGameFade()
	{
		StartCoroutine(resetFadeout());
	}

	private IEnumerator resetFadeout()
	{
		sprite.color = new Color(1f, 1f, 1f, 0f);
		float alpha = 0f;
		while (true)
		{
			if (alpha >= 1f)
			{
				break;
			}
			alpha += Time.deltaTime;
			sprite.color = new Color(1f, 1f, 1f, alpha);
			yield return new WaitForEndOfFrame();
		}
		battle_manager.ResetGame();
		while (true)
		{
			if (alpha <= 0f)
			{
				break;
			}
			alpha -= Time.deltaTime;
			sprite.color = new Color(1f, 1f, 1f, alpha);
			yield return new WaitForEndOfFrame();
		}
		// Set only once the screen is clear again, after the fade back.
		GameData.game_mode = GameManager.GameMode.battle_start;
		base.gameObject.SetActive(value: false);
	}
}
