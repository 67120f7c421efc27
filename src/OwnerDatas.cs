/*
 * Holds only the Owner enum: none, the player and four enemies.
 */
using UnityEngine;

public class OwnerDatas : MonoBehaviour
{
	public enum Owner
	{
		none,
		player,
		enemy1,
		enemy2,
		enemy3,
		enemy4
	}
}
