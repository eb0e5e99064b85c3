/// <summary>
/// Callbacks for rewarded video availability, open, show failure, click and close, with reward
/// grant as a separate parameterless event.
/// </summary>
public interface IronSourceRewardedAdListener
{
    void OnRewardedVideoAdAvailable(IronSourceAdInfo adInfo);
    void OnRewardedVideoAdUnavailable();
    void OnRewardedVideoAdOpened(IronSourceAdInfo adInfo);
    void OnRewardedVideoAdShowFailed(IronSourceError error, IronSourceAdInfo adInfo);
    void OnRewardedVideoAdClicked(IronSourceAdInfo adInfo);
    void OnRewardedVideoAdClosed(IronSourceAdInfo adInfo);
    void OnGrantRewardForVideo();
}
