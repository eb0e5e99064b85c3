/// <summary>
/// Callbacks for banner load success, load failure and clicks.
/// </summary>
public interface IronSourceBannerAdListener
{
    void OnBannerAdLoaded(IronSourceAdInfo adInfo);
    void OnBannerAdLoadFailed(IronSourceError obj);
    void OnBannerAdClicked(IronSourceAdInfo adInfo);
}
