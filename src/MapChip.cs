/*
 * Component storing a chip number that defaults to -1, a sprite, and two integers; init is empty.
 */
using UnityEngine;

public class MapChip : MonoBehaviour {

    public int num = -1;    //マップチップの中身
    public Sprite sprite;   //画像データ（タワーとかの種類も確認するために使ってる）
	public int x;				//大きさ（未使用）
	public int y;				//大きさ（未使用）

    public void init()
    {

    }
	
}
