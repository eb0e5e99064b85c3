/// <summary>
/// Ad formats. None comes first, so it is the enum's default value.
/// </summary>
public enum AdType
{
    None,
    Banner,
    Interstitial,
    Rewarded
}
