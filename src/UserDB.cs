using Amazon.DynamoDBv2.DataModel;

/// <summary>
/// Users are keyed by the string ID, which is separate from the user_id property.
/// </summary>
[DynamoDBTable("User")]
public class UserDB
{
    /// <summary>
    /// ID
    /// </summary>
    [DynamoDBHashKey]
    public string ID { get; set; }

    /// <summary>
    /// user_name
    /// </summary>
    [DynamoDBProperty]
    public string user_name { get; set; }

    /// <summary>
    /// user_id
    /// </summary>
    [DynamoDBProperty]
    public string user_id { get; set; }

    /// <summary>
    /// createTime
    /// </summary>
    [DynamoDBProperty]
    public string createTime { get; set; }



}
