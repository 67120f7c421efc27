/*
 * Plain data holders. MapChipMaster describes one map chip and is filled in two steps: init sets
 * the id, sprite and special flag, then setHP sets the durability range. soldier_recovery is set
 * by neither step. BuildingMasterData keeps per-size minimum and maximum building values as
 * mutable statics.
 */
using UnityEngine;

public class MapChipMaster
{
  public int id; //ID
  public Sprite sprite; //画像
  public bool special_chip; //特殊なチップか
  public int min_hp; //初期耐久値
  public int max_hp;
  public bool soldier_recovery;//拠点の兵士生成が可能かどうか

  public void init(int num, Sprite s, bool flag)
  {
    id = num;
    sprite = s;
    special_chip = flag;
  }

  public void setHP(int min, int max)
  {
    min_hp = min;
    max_hp = max;
  }

  public MapChipMaster Clone()
  {
    // MemberwiseClone makes a shallow copy, so the clone shares the same Sprite object.
    return (MapChipMaster)MemberwiseClone();
  }
}

public class BuildingMasterData
{
  public static int MIN_BUILDING_S = 5;
  public static int MIN_BUILDING_M = 10;
  public static int MIN_BUILDING_L = 20;
  public static int MIN_BUILDING_LL = 50;
  public static int MIN_BUILDING_CASTLE = 50;

  public static int MAX_BUILDING_S = 50;
  public static int MAX_BUILDING_M = 100;
  public static int MAX_BUILDING_L = 200;
  public static int MAX_BUILDING_LL = 1000;
  public static int MAX_BUILDING_CASTLE = 1000;
}
