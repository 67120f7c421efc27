// Stand-in written for this project: the global-namespace AWSConfigs of the Unity build of the AWS
// SDK, which DBManager reaches before its usings. Only the HTTP client choice exists here; the real
// package's settings are Amazon.AWSConfigs. The choice changes nothing.
public static class AWSConfigs
{
    public enum HttpClientOption
    {
        UnityWebRequest
    }

    public static HttpClientOption HttpClient
    {
        set { }
    }
}
