namespace GoogleMobileAds.Common
{
    // Client API to the MobileAds interface. The implementation of this will perform
    // the actual interaction with the device through platform specific calls.
    public interface IMobileAdsClient
    {
        void Initialize(string appId);

        void SetApplicationVolume(float volume);

        void SetApplicationMuted(bool muted);

        void SetiOSAppPauseOnBackground(bool pause);
    }
}
