/*
 * Swaps a character's sprite for a frame picked by number from SpriteData's per-owner table, using
 * the child renderer and owner cached in Awake.
 */
using UnityEngine;

public class CharacterAnimationManager : MonoBehaviour {

	private SpriteRenderer sprite;
	private CharacterManager chara_manager;
	private SpriteData spriteData;

	private void Awake()
	{
		sprite = transform.GetChild(0).GetComponent<SpriteRenderer>();
		chara_manager = GetComponent<CharacterManager>();
		spriteData = GameObject.FindGameObjectWithTag("Sprites").GetComponent<SpriteData>();
	}

	public void changeAnimation(int num)
	{
		sprite.sprite = spriteData.chara[chara_manager.owner ][num];
	}
}
