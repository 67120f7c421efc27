/*
 * Component holding the currently chosen chip: number (-1 means none), sprite and x/y footprint,
 * plus owner, hit points and tower type for breakable objects.
 */
using UnityEngine;

public class MapChipData : MonoBehaviour
{

    public int num = -1;
    public Sprite sprite;
    public int x;
    public int y;

    // 壊せる物体用
    public OwnerDatas.Owner owner;
    public int max_hp;
    public int hp;
    public GameManager.TowerType tower_type;

    /// <summary>
    /// Fills num, sprite, x and y and resets owner, but leaves max_hp, hp and tower_type unchanged.
    /// </summary>
    public void init(int n, Sprite s, int tmp_x, int tmp_y)
    {
        this.num = n;
        this.sprite = s;
        this.x = tmp_x;
        this.y = tmp_y;
        this.owner = OwnerDatas.Owner.none;
    }
}
