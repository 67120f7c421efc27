using Amazon.DynamoDBv2.DataModel;

/// <summary>
/// Maps are keyed by the numeric del property; each map also holds its stage_id and counters for
/// likes, plays and clears.
/// </summary>
[DynamoDBTable("EncampmentGame")]
public class MapDB

{
    /// <summary>
    /// ID
    /// </summary>
    [DynamoDBHashKey]
    public long del { get; set; }

    /// <summary>
    /// user_id
    /// </summary>
    [DynamoDBProperty]
    public string user_id { get; set; }


    /// <summary>
    /// name
    /// </summary>
    [DynamoDBProperty]
    public string name { get; set; }

    /// <summary>
    /// json
    /// </summary>
    [DynamoDBProperty]
    public string json { get; set; }

    /// <summary>
    /// good
    /// </summary>
    [DynamoDBProperty]
    public int good { get; set; }

    /// <summary>
    /// Play
    /// </summary>
    [DynamoDBProperty]
    public int play_num { get; set; }

    /// <summary>
    /// Clear
    /// </summary>
    [DynamoDBProperty]
    public int clear_num { get; set; }

    /// <summary>
    /// createTime
    /// </summary>
    [DynamoDBProperty]
    public string createTime { get; set; }

    /// <summary>
    /// lastUpdate
    /// </summary>
    [DynamoDBProperty]
    public string lastUpdate { get; set; }

    /// <summary>
    /// stage_id
    /// </summary>
    [DynamoDBProperty]
    public long stage_id { get; set; }
}
