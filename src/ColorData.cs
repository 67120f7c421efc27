using UnityEngine;

/// <summary>
/// Owner colours for buildings, effects and the map preview, indexed by (int)OwnerDatas.Owner, so
/// the order follows the enum: none, player, enemy1 to enemy4.
/// </summary>
public class ColorData : MonoBehaviour
{
	public Color[] character_color = new Color[]
	{
		new Color(1, 1, 1, 1),	//none
		new Color(0, 0, 1, 1),	//player
		new Color(1, 0, 0, 1),	//enemy1
		new Color(0, 1, 0, 1),	//enemy2
		new Color(1, 1, 0, 1),	//enemy3
		new Color(1, 0, 1, 1)	//enemy4
	};
}
