namespace GoogleMobileAds.Api
{
    // Gender provided for ad targeting.
    public enum Gender
    {
        Unknown,
        Male,
        Female
    }
}
