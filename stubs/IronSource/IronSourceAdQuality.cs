// Stand-in for the ironSource Ad Quality Unity SDK: initialising it does nothing.

public class ISAdQualityConfig
{
    public string UserId { get; set; }
}

public static class IronSourceAdQuality
{
    public static void Initialize(string appKey, ISAdQualityConfig config)
    {
    }
}

namespace IronSourceAdQualitySDK
{
    /// <summary>
    /// Placeholder so that <c>using IronSourceAdQualitySDK;</c> resolves; the game imports the
    /// namespace but uses nothing from it.
    /// </summary>
    public static class IronSourceAdQualitySDKNamespacePlaceholder
    {
    }
}
