/*
 * Stores and retrieves player-made maps and player records in DynamoDB through a
 * Cognito-authenticated client built in Awake, reporting request outcomes by setting
 * GameData.server_save_state and opening ErrorWindow on failure. Saving a map first atomically
 * increments a shared counter item and uses the new count as the map's stage id, and player
 * registration gets its user id the same way from a separate counter. Map listing pages through a
 * query with a cursor kept between calls, and loaded maps are handed to every_map. Each request
 * keeps its arguments in fields so Retry can reissue the failed step chosen by the current failure
 * status.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;
using Amazon;
using Amazon.Runtime;
using Amazon.DynamoDBv2;
using Amazon.DynamoDBv2.DataModel;
using Amazon.DynamoDBv2.Model;
using Amazon.CognitoIdentity;
using UnityEngine.SceneManagement;

public class DBManager : MonoBehaviour
{
    /// <summary>
    /// Read only in Awake, so values set in the inspector take effect but later changes do not
    /// rebuild the client.
    /// </summary>
    public string IdentityPoolId = "";
    public string CognitoPoolRegion = RegionEndpoint.USEast1.SystemName;
    public string DynamoRegion = RegionEndpoint.USEast1.SystemName;

    /// <summary>
    /// Name of the map table, also used as the key of its id counter row in the TableCount table.
    /// </summary>
    private string MapTable = "EncampmentGame";
    private string TableCount = "TableCount";
    private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
    private AWSCredentials _credentials;
    private IAmazonDynamoDB _client;
    private DynamoDBContext _context;
    
    public GameManager.RetryStatus is_retry = GameManager.RetryStatus.none;
    public GameObject ErrorWindow;

    // retry用変数
    private string save_name_text;
    /// <summary>
    /// The save_* and *_sort fields hold the last request's arguments so the Retry* methods can
    /// resend it unchanged.
    /// </summary>
    private string save_json_text;
    private long save_map_id;
    public EveryOneMapManager every_map;
    private int limit_max_sort; 
    private string index_name_sort;
    private bool user_only_sort;
    private long save_stage_id;
    private long save_user_id_count;
    /// <summary>
    /// Hex HMAC string identifying this device's player; it becomes UserData.unique_id only after
    /// the server record is saved or loaded.
    /// </summary>
    private string unique_id;


    /// <summary>
    /// Paging cursor for loadMapBySort: the last response's key, passed back as ExclusiveStartKey
    /// so the next call continues after the previous page.
    /// </summary>
    private Dictionary<string, AttributeValue> LastEvaluatedKey = new Dictionary<string, AttributeValue>();

    void Awake ()
    {
        // The AWS Unity SDK must be attached to a GameObject before clients are created; the HTTP
        // option routes requests through UnityWebRequest.
        UnityInitializer.AttachToGameObject(this.gameObject);
        AWSConfigs.HttpClient = AWSConfigs.HttpClientOption.UnityWebRequest;
        
        _credentials = new CognitoAWSCredentials(
            IdentityPoolId,
            RegionEndpoint.GetBySystemName(CognitoPoolRegion)
        );
        _client = new AmazonDynamoDBClient(
            _credentials,
            RegionEndpoint.GetBySystemName(DynamoRegion)
        );
        _context = new DynamoDBContext(_client);

        

    }

    // Use this for initialization
    void Start () {
      
    }

    // Update is called once per frame
    void Update () {
    }


    /// <summary>
    /// Step one of saving a map: the new stage id comes from the counter, and _saveMap is only
    /// called once that id is known.
    /// </summary>
    public void saveMap(string name_text, string json_text){

        GameData.server_save_state = GameManager.ServerStatus.start;

        save_name_text = name_text;
        save_json_text = json_text;

        Dictionary<string,AttributeValueUpdate> counter = new Dictionary<string,AttributeValueUpdate>();
        AttributeValueUpdate adder = new AttributeValueUpdate();
        adder.Action = AttributeAction.ADD;
        adder.Value = new AttributeValue();
        // ADD atomically adds 1 to the stored number, so concurrent saves each get a distinct
        // count; if the counter row has no count yet DynamoDB starts from 0, giving 1.
        adder.Value.N = "1";
        counter.Add("count",adder);


        _client.UpdateItemAsync (
             TableCount,new Dictionary<string,AttributeValue>(){ 
                 { "name", new AttributeValue{S=MapTable}}
             },
             counter,
             ReturnValue.UPDATED_NEW,
             delegate (AmazonServiceResult<UpdateItemRequest,UpdateItemResponse> result) {
                 if(result.Exception == null) {

                    // UPDATED_NEW returns the value after the add, e.g. a stored count of 41
                    // yields 42, which becomes this map's stage_id.
                    long cnt = long.Parse(result.Response.Attributes["count"].N);
                    GameData.server_save_state = GameManager.ServerStatus.count;
                     _saveMap(cnt,name_text,json_text);

                 }else{
                    GameData.server_save_state = GameManager.ServerStatus.failed_count;
                    ErrorWindow.SetActive(true);
                 }
             }
        );
    }

   /// <summary>
   /// Step two of saving a map; also called directly by RetrySaveMap with the stored id, so a retry
   /// reuses the id instead of consuming another count.
   /// </summary>
   public void _saveMap (long id, string name_text, string json_text) {
        string createTime = getISOTime();
        save_map_id = id;
       // del = 0 together with stage_id forms the key that sendGood and loadMapByID use to find
       // this map; createTime and lastUpdate start equal.
       MapDB m = new MapDB {
           del = 0,
           stage_id = id,
           user_id = UserData.user_id,
           name = name_text,
           json = json_text,
           good = 0,
           createTime = createTime,
           lastUpdate = createTime,
       };

       _context.SaveAsync(m, delegate (AmazonDynamoDBResult res) {
           if (res.Exception == null) {
                GameData.share_id = id;
                GameData.server_save_state = GameManager.ServerStatus.map_save;
           }else{
                GameData.server_save_state = GameManager.ServerStatus.failed_map_save;
                ErrorWindow.SetActive(true);
           }
       });
    }

    /// <summary>
    /// Writes a StageDB row with the given id and creation time; the callback ignores the result,
    /// so no status is set either way.
    /// </summary>
    void _saveStageDB(long id,string create_time){
        StageDB st = new StageDB {
            ID = id,
            createTime = create_time
        };

        _context.SaveAsync(st, delegate (AmazonDynamoDBResult res) {
        });
    }

    /// <summary>
    /// Sends a good for stage id 1.
    /// </summary>
    public void _sendGood(){
        sendGood(1);
    }

    /// <summary>
    /// Increments the good counter of the map keyed by del 0 and stage_id; the id is kept so
    /// RetrySendGood can resend it.
    /// </summary>
    public void sendGood(long stage_id){
        GameData.server_save_state = GameManager.ServerStatus.start;

        save_stage_id = stage_id;

        Dictionary<string,AttributeValueUpdate> counter = new Dictionary<string,AttributeValueUpdate>();
        AttributeValueUpdate adder = new AttributeValueUpdate();
        adder.Action = AttributeAction.ADD;
        adder.Value = new AttributeValue();
        adder.Value.N = "1";
        counter.Add("good",adder);

        AttributeValue s_id = new AttributeValue();
        s_id.N = stage_id.ToString();
        

        _client.UpdateItemAsync (
             MapTable,new Dictionary<string,AttributeValue>(){ 
                 { "del", new AttributeValue{N="0"}},
                 { "stage_id", s_id}
             },
             counter,
             ReturnValue.UPDATED_NEW,
                delegate (AmazonServiceResult<UpdateItemRequest,UpdateItemResponse> result) {
                    if(result.Exception == null) {
                        GameData.server_save_state = GameManager.ServerStatus.send_good;
                        // Records GameData.play_stage_id, not the stage_id argument, in the list
                        // of stages given a good.
                        GameData.good_stage_ids.Add(GameData.play_stage_id);
                    }else{
                        GameData.server_save_state = GameManager.ServerStatus.failed_send_good;
                        ErrorWindow.SetActive(true);
                    }
                }
        );
    }

    /// <summary>
    /// Fetches up to limit_max maps with del = 0, newest sort key first, appending them to
    /// every_map and advancing the paging cursor; call resetLastEvaluatedKey first to start again
    /// from the top.
    /// </summary>
    public void loadMapBySort (int limit_max, string index_name = null, bool user_only=false) {
        GameData.server_save_state = GameManager.ServerStatus.start;

        limit_max_sort = limit_max;
        index_name_sort = index_name;
        user_only_sort = user_only;

        
        QueryRequest request = new QueryRequest {
            TableName = MapTable,
            IndexName = index_name,
            Limit = limit_max,
            ExpressionAttributeNames=new Dictionary<string,string>(){
                {"#name","name"}
            },
            KeyConditionExpression = "del = :del",
            ExpressionAttributeValues =new Dictionary<string, AttributeValue>(){
                {":del",new AttributeValue{N="0" }} 	
            },
            ScanIndexForward = false,
            ProjectionExpression = "stage_id,createTime,clear_num,#name,json,good,play_num"
        };

        if(user_only){
            // DynamoDB only accepts key attributes in a key condition, so user_only needs an index
            // whose key includes user_id.
            request.KeyConditionExpression += " and user_id = :user_id";
            request.ExpressionAttributeValues.Add(":user_id",new AttributeValue{S=UserData.user_id});
        }

        if (LastEvaluatedKey != null) {
            request.ExclusiveStartKey = LastEvaluatedKey;
        }
        
        _client.QueryAsync(request, delegate (AmazonServiceResult<QueryRequest,QueryResponse> result) {
            if(result.Exception == null) {

                // Items carry only the projected attributes, so transformMapDB fills just those
                // fields.
                foreach (var attributeListItem in result.Response.Items) {
                    every_map.addMapData(transformMapDB(attributeListItem));
                }
                LastEvaluatedKey = result.Response.LastEvaluatedKey;


                    GameData.server_save_state = GameManager.ServerStatus.load_map;
            }else{
                GameData.server_save_state = GameManager.ServerStatus.failed_load_map_sort;
                ErrorWindow.SetActive(true);
            }
        });
    }

    /// <summary>
    /// Loads one map by its full key (del 0, stage id); a missing map sets notfound without opening
    /// ErrorWindow.
    /// </summary>
    public void loadMapByID(long id){

        save_stage_id = id;
        _context.LoadAsync<MapDB>(0L, id, delegate(AmazonDynamoDBResult<MapDB> res) {
            if(res.Exception == null){
                 if (res.Result == null) {
                    GameData.server_save_state = GameManager.ServerStatus.notfound;
                }else{

                    every_map.addMapData(res.Result);
                    GameData.server_save_state = GameManager.ServerStatus.load_map;
                }
            }else{
                GameData.server_save_state = GameManager.ServerStatus.failed_load_map_id;
                ErrorWindow.SetActive(true);

            }
        });
    }


    public void resetLastEvaluatedKey(){
        LastEvaluatedKey.Clear();
    }

    /// <summary>
    /// Callers can read a nonzero count as another page being available from loadMapBySort.
    /// </summary>
    public int getLastEvaluatedKeyCount(){
        return LastEvaluatedKey.Count;
    }

    void PrintItem(Dictionary<string, AttributeValue> attributeList) {
       foreach (KeyValuePair<string, AttributeValue> kvp in attributeList) {
           string attributeName = kvp.Key;
           AttributeValue value = kvp.Value;
       }
   }


    /// <summary>
    /// Copies known attributes into a new MapDB, ignoring other keys; absent attributes keep
    /// MapDB's defaults. For example, stage_id N "42" and good N "3" give stage_id 42 and good 3.
    /// </summary>
    MapDB transformMapDB(Dictionary<string, AttributeValue> attributeList) {
        MapDB map = new MapDB();
       foreach (KeyValuePair<string, AttributeValue> kvp in attributeList) {
            AttributeValue value = kvp.Value;


            switch(kvp.Key){
                case "createTime":
                    map.createTime = value.S;
                    break;
                case "stage_id":
                    map.stage_id = long.Parse(value.N);
                    break;
                case "json":
                    map.json = value.S;
                    break;
                case "clear_num":
                    map.clear_num = int.Parse(value.N);
                    break;
                case "good":
                    map.good = int.Parse(value.N);
                    break;
                case "play_num":
                    map.play_num = int.Parse(value.N);
                    break;
                case "name":
                    map.name = value.S;
                    break;
            }
       }
       return map;
    }

    /// <summary>
    /// Takes the next user number from the counter row named user_id, keeps it for retry, then
    /// registers the player with saveUser.
    /// </summary>
    public void saveUserCount(){
        GameData.server_save_state = GameManager.ServerStatus.start;

        Dictionary<string,AttributeValueUpdate> counter = new Dictionary<string,AttributeValueUpdate>();
        AttributeValueUpdate adder = new AttributeValueUpdate();
        adder.Action = AttributeAction.ADD;
        adder.Value = new AttributeValue();
        adder.Value.N = "1";
        counter.Add("count",adder);
        
        _client.UpdateItemAsync (
             TableCount,new Dictionary<string,AttributeValue>(){ 
                 { "name", new AttributeValue{S="user_id"}}
             },
             counter,
             ReturnValue.UPDATED_NEW,
             delegate (AmazonServiceResult<UpdateItemRequest,UpdateItemResponse> result) {
                 if(result.Exception == null) {

                    save_user_id_count = long.Parse(result.Response.Attributes["count"].N);
                    GameData.server_save_state = GameManager.ServerStatus.count;

                    saveUser(save_user_id_count);
                 }else{
                    GameData.server_save_state = GameManager.ServerStatus.faild_user_count;
                    ErrorWindow.SetActive(true);
                 }
             }
        );
    }

    /// <summary>
    /// Saves the player's server record; the local id is stored only after the save succeeds, so a
    /// failed save leaves no stored id and a later getUniqueID generates a fresh one.
    /// </summary>
    void saveUser(long count){
        string createTime = getISOTime();
       UserDB user = new UserDB {
           ID = unique_id,
           user_name = "name",
           user_id = count.ToString(),
           createTime = createTime,
       };

       _context.SaveAsync(user, delegate (AmazonDynamoDBResult res) {
           if (res.Exception == null) {
                // Persists the id under this tag so getUniqueID finds it on the next launch.
                ES2.Save(unique_id,"DATAS?tag=unique_id");
                UserData.unique_id = unique_id;
                UserData.user_name = "name";
                UserData.user_id = count.ToString();
                GameData.server_save_state = GameManager.ServerStatus.loaded;
           }else{
                GameData.server_save_state = GameManager.ServerStatus.faild_save_user;
                ErrorWindow.SetActive(true);

           }
       });
    }

    /// <summary>
    /// Looks up the stored id on the server; if no record exists the player is registered anew with
    /// a freshly generated id.
    /// </summary>
    void loadUser(){
        _context.LoadAsync<UserDB>(unique_id, delegate(AmazonDynamoDBResult<UserDB> res) {
            if(res.Exception == null){
                 if (res.Result == null) {
                    unique_id = getSha256(Guid.NewGuid().ToString(),getUnixTime().ToString());

                    saveUserCount();
                }else{
                   UserDB user = res.Result;
                   UserData.unique_id = user.ID;
                   UserData.user_name = user.user_name;
                   UserData.user_id = user.user_id;
                   GameData.server_save_state = GameManager.ServerStatus.loaded;
                }
            }else{
                GameData.server_save_state = GameManager.ServerStatus.faild_load_user;
                ErrorWindow.SetActive(true);

            }
        });
    }



    /// <summary>
    /// Entry point for player setup: reuses the locally stored id when present, otherwise creates
    /// one and registers it, ending in loaded status on success.
    /// </summary>
    public void getUniqueID(){
        is_retry = GameManager.RetryStatus.none;

        if(ES2.Exists("DATAS?tag=unique_id")){
            unique_id = ES2.Load<string>("DATAS?tag=unique_id");
            loadUser();
        }else{
            unique_id = getSha256(Guid.NewGuid().ToString(),getUnixTime().ToString());
            saveUserCount();
        }
    }

    /// <summary>
    /// Reissues only the step whose failure status is current; any other status does nothing. A
    /// failed count reruns all of saveMap and takes a new count, while a failed map save reuses the
    /// id already obtained.
    /// </summary>
    public void Retry(){
        switch(GameData.server_save_state){
            case GameManager.ServerStatus.faild_user_count:
                saveUserCount();
                break;
            case GameManager.ServerStatus.faild_save_user:
                saveUser(save_user_id_count);
                break;
            case GameManager.ServerStatus.faild_load_user:
                loadUser();
                break;
            case GameManager.ServerStatus.failed_count:
                RetryTableCount();
                break;
            case GameManager.ServerStatus.failed_map_save:
                RetrySaveMap();
                break;
            case GameManager.ServerStatus.failed_load_map_id:
                RetryLoadMapByID();
                break;
            case GameManager.ServerStatus.failed_load_map_sort:
                RetryLoadMapBySort();
                break;
            case GameManager.ServerStatus.failed_send_good:
                RetrySendGood();
                break;
        }
    }

    public void RetryLoadMapByID(){
        loadMapByID(save_stage_id);
    }

    public void RetryLoadMapBySort(){
        loadMapBySort(limit_max_sort,index_name_sort,user_only_sort);
    }

    public void RetrySendGood(){
        sendGood(save_stage_id);
    }

    public void RetryTableCount(){
        saveMap(save_name_text,save_json_text);
    }

    public void RetrySaveMap(){
        _saveMap(save_map_id,save_name_text,save_json_text);
    }

    /// <summary>
    /// UTC timestamp in ISO 8601 form with second precision and a literal Z suffix.
    /// </summary>
    string getISOTime(){
        string isoTime = System.DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
        return isoTime;
    }
    
    long getUnixTime(){
        System.DateTime dateTime = System.DateTime.Now;
        long unixTime = GetUnixTime(dateTime);
        return unixTime;
    }

    /// <summary>
    /// Seconds since UNIX_EPOCH after converting to UTC; the cast drops fractions, so 90.7 seconds
    /// after the epoch returns 90.
    /// </summary>
    public static long GetUnixTime(System.DateTime targetTime)
    {
        // UTC時間に変換
        targetTime = targetTime.ToUniversalTime();
        // UNIXエポックからの経過時間を取得
        return (long)(targetTime - UNIX_EPOCH).TotalSeconds;
    }

    /// <summary>
    /// HMAC-SHA256 of planeStr keyed by key, returned as lowercase hex; 32 hash bytes give a
    /// 64-character string, used with a new GUID and the current Unix time to build unique ids.
    /// </summary>
    string getSha256(string planeStr, string key) {
        UTF8Encoding enc = new UTF8Encoding();
        byte[] textBytes = enc.GetBytes(planeStr);
        byte[] keyBytes = enc.GetBytes(key);

        using HMACSHA256 hmac = new HMACSHA256(keyBytes);
        byte[] hashBytes = hmac.ComputeHash(textBytes);

        string hash = String.Empty;
        foreach (byte hashByte in hashBytes) {
            // x2 writes each byte as two hex digits, so 0x0a becomes "0a" and the length stays
            // fixed.
            hash += String.Format("{0,0:x2}", hashByte);
        }
        return hash;
   }
}
