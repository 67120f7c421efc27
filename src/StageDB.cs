using Amazon.DynamoDBv2.DataModel;

/// <summary>
/// Stages are keyed by a numeric ID that MapDB.stage_id refers to.
/// </summary>
[DynamoDBTable("Stage")]
public class StageDB
{
    /// <summary>
    /// ステージID
    /// </summary>
    [DynamoDBHashKey]
    public long ID { get; set; }

    /// <summary>
    /// createTime
    /// </summary>
    [DynamoDBProperty]
    public string createTime { get; set; }

}
