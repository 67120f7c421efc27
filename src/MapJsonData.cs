/// <summary>
/// Holds one map as parallel arrays: type and ID for each chip, and for each building its type, ID,
/// owner, maximum HP and HP, all at the same index.
/// </summary>
[System.Serializable]
public class MapJsonData {
    public GameManager.MapType map_type;

    public string[] m_t; //マップチップのタイプ
    public int[] m_i;    //マップチップのID

    public string[] b_t; //建物のタイプ
    public int[] b_i;    //建物のID

    public OwnerDatas.Owner[] o;  //持ち主
    public int[] b_mh;            //最大HP
    public int[] b_h;             //HP

    /// <summary>
    /// Replaces both arrays and drops their earlier contents.
    /// </summary>
    public void setMapchipArrayNum(int num)
    {
        m_t = new string[num];
        m_i = new int[num];
    }

    public void setBuildingArrayNum(int num)
    {
        b_t = new string[num];
        b_i = new int[num];

        o = new OwnerDatas.Owner[num];
        b_mh = new int[num];
        b_h = new int[num];
    }
}
