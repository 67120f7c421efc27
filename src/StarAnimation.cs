/*
 * Finds the SpriteData on the object tagged Sprites at Awake. changeStar swaps the parent Image to
 * the lit star sprite, and onSE plays the star sound through the game manager.
 */
using UnityEngine;
using UnityEngine.UI;

public class StarAnimation : MonoBehaviour
{
	private SpriteData spriteData;

	public GameManager game_manager;

	public AudioClip get_star_se;

	private void Awake()
	{
		spriteData = GameObject.FindGameObjectWithTag("Sprites").GetComponent<SpriteData>();
	}

	public void changeStar()
	{
		base.transform.parent.GetComponent<Image>().sprite = spriteData.star_on;
	}

	public void onSE()
	{
		game_manager.OnSE(get_star_se);
	}
}
