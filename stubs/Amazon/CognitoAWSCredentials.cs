// Stand-in written for this project: a plain sign-in in place of Amazon Cognito. It hands the
// real package fixed dummy keys; the local DynamoDB replacement accepts any keys.
using Amazon.Runtime;

namespace Amazon.CognitoIdentity
{
    public class CognitoAWSCredentials : BasicAWSCredentials
    {
        public CognitoAWSCredentials(string identityPoolId, RegionEndpoint region)
            : base("LOCALACCESSKEY", "LOCALSECRETKEY")
        {
        }
    }
}
