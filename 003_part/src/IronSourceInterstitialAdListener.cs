/// <summary>
/// Callbacks for the interstitial lifecycle: ready, load failure, open, show failure, click and
/// close. Show failures get the error and the ad info.
/// </summary>
public interface IronSourceInterstitialAdListener
{
    void OnInterstitialAdReady(IronSourceAdInfo adInfo);
    void OnInterstitialAdLoadFailed(IronSourceError error);
    void OnInterstitialAdOpened(IronSourceAdInfo adInfo);
    void OnInterstitialAdShowFailed(IronSourceError error, IronSourceAdInfo adInfo);
    void OnInterstitialAdClicked(IronSourceAdInfo adInfo);
    void OnInterstitialAdClosed(IronSourceAdInfo adInfo);
}
