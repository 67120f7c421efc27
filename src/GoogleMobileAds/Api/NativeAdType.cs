namespace GoogleMobileAds.Api
{
    // Types of native ad formats available.
    public enum NativeAdType
    {
        CustomTemplate
    }
}
