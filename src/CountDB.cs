using Amazon.DynamoDBv2.DataModel;

/// <summary>
/// One row per table name, holding a running count for that table.
/// </summary>
[DynamoDBTable("TableCount")]
public class CountDB

{
    /// <summary>
    /// テーブル名
    /// </summary>
    [DynamoDBHashKey]
    public string name { get; set; }

    /// <summary>
    /// count
    /// </summary>
    [DynamoDBProperty]

    public long count { get; set; }
}
