namespace GoogleMobileAds.Api
{
    // Enum describing the Ad's Position on the screen.
    public enum AdPosition
    {
        Top,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Center
    }
}
