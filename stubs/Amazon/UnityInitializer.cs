// Stand-in written for this project: the Unity build of the AWS SDK's UnityInitializer. It makes
// the real package (AWSSDK.DynamoDBv2) behave as the Unity build did: empty collections, not
// null (DBManager reads LastEvaluatedKey.Count). The endpoint comes from the environment variable
// AWS_ENDPOINT_URL_DYNAMODB, which the package reads itself.
namespace Amazon
{
    public class UnityInitializer
    {
        public static void AttachToGameObject(UnityEngine.GameObject gameObject)
        {
            AWSConfigs.InitializeCollections = true;
        }
    }
}
