// Stand-in written for this project: the global-namespace AWSConfigs of the Unity build of the AWS
// SDK, which DBManager reaches before its usings. Only the HTTP client choice exists here; the real
// package's settings are Amazon.AWSConfigs. The choice is recorded and changes nothing.
public static class AWSConfigs
{
    public enum HttpClientOption
    {
        UnityWWW,
        UnityWebRequest
    }

    public static HttpClientOption HttpClient { get; set; }
}
