/*
 * Turns the lightning object off whenever this component is enabled, and back on in OnLightning,
 * playing each sound clip through the game manager's OnSE.
 */
using UnityEngine;

public class BattleEffect : MonoBehaviour
{
	public GameObject Lightning;

	public GameManager game_manager;

	public AudioClip don_se;

	public AudioClip thander_se;

	private void OnEnable()
	{
		Lightning.SetActive(value: false);
	}

	public void OnDon()
	{
		game_manager.OnSE(don_se);
	}

	private void OnLightning()
	{
		Lightning.SetActive(value: true);
		game_manager.OnSE(thander_se);
	}
}
