// Stand-in for the ironSource (LevelPlay) Unity SDK agent: init and every call do nothing, and no ad is ever ready or available unless a test says so through IronSourceStandIn, which also ends a shown ad.
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// The SDK's single agent. Nothing is sent anywhere: init, consent and segments are no-ops. The
/// ready and available checks report what <see cref="IronSourceStandIn"/> was told, false by
/// default; a show or a banner load of an available ad puts it on screen, where it stays until
/// the test ends it through <see cref="IronSourceStandIn"/>.
/// </summary>
public class IronSource
{
    private static readonly IronSource AgentInstance = new IronSource();

    private IronSource()
    {
    }

    public static IronSource Agent
    {
        get { return AgentInstance; }
    }

    public void init(string appKey, params string[] adUnits)
    {
    }

    public void setUserId(string userId)
    {
    }

    public void setConsent(bool consent)
    {
    }

    public void setMetaData(string key, params string[] values)
    {
    }

    public void setSegment(IronSourceSegment segment)
    {
    }

    public void setNetworkData(string networkKey, string networkData)
    {
    }

    public void shouldTrackNetworkState(bool track)
    {
    }

    public void setAdaptersDebug(bool enabled)
    {
    }

    public void validateIntegration()
    {
    }

    public void onApplicationPause(bool isPaused)
    {
    }

    /// <summary>
    /// An available banner shows, and its load is announced with onAdLoadedEvent as the SDK calls
    /// back: later, through the SynchronizationContext current here (at once without one). With no
    /// banner available nothing happens.
    /// </summary>
    public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position)
    {
        if (!IronSourceStandIn.BannerAvailable)
        {
            return;
        }
        IronSourceStandIn.BannerShown = true;
        void Loaded() => IronSourceBannerEvents.RaiseAdLoaded(new IronSourceAdInfo { adUnit = IronSourceAdUnits.BANNER });
        if (SynchronizationContext.Current != null)
        {
            SynchronizationContext.Current.Post(_ => Loaded(), null);
        }
        else
        {
            Loaded();
        }
    }

    public void displayBanner()
    {
        IronSourceStandIn.BannerShown = IronSourceStandIn.BannerAvailable;
    }

    public void hideBanner()
    {
        IronSourceStandIn.BannerShown = false;
    }

    public void destroyBanner()
    {
        IronSourceStandIn.BannerShown = false;
    }

    public void loadInterstitial()
    {
    }

    public bool isInterstitialReady()
    {
        return IronSourceStandIn.InterstitialReady;
    }

    /// <summary>A ready interstitial goes on screen; its events come when the test ends it.</summary>
    public void showInterstitial()
    {
        if (IronSourceStandIn.InterstitialReady)
        {
            IronSourceStandIn.ShownAd = IronSourceAdUnits.INTERSTITIAL;
        }
    }

    public bool isRewardedVideoAvailable()
    {
        return IronSourceStandIn.RewardedVideoAvailable;
    }

    /// <summary>An available rewarded video goes on screen; its events come when the test ends it.</summary>
    public void showRewardedVideo()
    {
        if (IronSourceStandIn.RewardedVideoAvailable)
        {
            IronSourceStandIn.ShownAd = IronSourceAdUnits.REWARDED_VIDEO;
        }
    }
}

/// <summary>The ad unit names passed to <see cref="IronSource.init"/>.</summary>
public static class IronSourceAdUnits
{
    public const string REWARDED_VIDEO = "rewardedvideo";
    public const string INTERSTITIAL = "interstitial";
    public const string BANNER = "banner";
}

public class IronSourceBannerSize
{
    public static readonly IronSourceBannerSize SMART = new IronSourceBannerSize();

    private IronSourceBannerSize()
    {
    }
}

public enum IronSourceBannerPosition
{
    TOP,
    BOTTOM
}

/// <summary>Custom segment values; the agent's setSegment keeps nothing.</summary>
public class IronSourceSegment
{
    public Dictionary<string, string> customs = new Dictionary<string, string>();
}

/// <summary>
/// Stand-in only (not an ironSource API): lets a test make ads available, since the stand-in SDK
/// never loads one, and end the ad it shows. Availability stays until the test changes it; showing
/// an ad does not use it up.
/// </summary>
public static class IronSourceStandIn
{
    public static bool InterstitialReady { get; private set; }

    public static bool RewardedVideoAvailable { get; private set; }

    public static bool BannerAvailable { get; private set; }

    /// <summary>True while a banner is on screen.</summary>
    public static bool BannerShown { get; internal set; }

    /// <summary>The ad unit of the full-screen ad on screen (interstitial or rewardedvideo), null when none.</summary>
    public static string ShownAd { get; internal set; }

    /// <summary>A fresh SDK, as in a new process: no ad available or on screen, and no one subscribed to its events.</summary>
    public static void Reset()
    {
        InterstitialReady = false;
        RewardedVideoAvailable = false;
        BannerAvailable = false;
        BannerShown = false;
        ShownAd = null;
        IronSourceEvents.ClearSubscribers();
        IronSourceBannerEvents.ClearSubscribers();
        IronSourceInterstitialEvents.ClearSubscribers();
        IronSourceRewardedVideoEvents.ClearSubscribers();
    }

    /// <summary>
    /// Sets what isInterstitialReady and isRewardedVideoAvailable report, and whether a banner
    /// load finds a banner. An ad made available is
    /// announced as the SDK announces a load, with an empty ad info: onAdReadyEvent for the
    /// interstitial, onAdAvailableEvent for the rewarded video; a rewarded video taken away is
    /// announced with onAdUnavailableEvent. The events are raised on the calling thread.
    /// </summary>
    public static void MakeAdsAvailable(bool interstitial = true, bool rewardedVideo = true, bool banner = false)
    {
        bool wasRewardedVideoAvailable = RewardedVideoAvailable;
        InterstitialReady = interstitial;
        RewardedVideoAvailable = rewardedVideo;
        BannerAvailable = banner;
        if (interstitial)
        {
            IronSourceInterstitialEvents.RaiseAdReady(new IronSourceAdInfo());
        }
        if (rewardedVideo)
        {
            IronSourceRewardedVideoEvents.RaiseAdAvailable(new IronSourceAdInfo());
        }
        else if (wasRewardedVideoAvailable)
        {
            IronSourceRewardedVideoEvents.RaiseAdUnavailable();
        }
    }

    /// <summary>
    /// Ends the full-screen ad on screen as the SDK reports it, on the calling thread: opened,
    /// then an impression, then (for a rewarded video watched to the end) rewarded, then closed;
    /// or, with showFailed, only show failed. Returns false when no ad is on screen.
    /// </summary>
    public static bool EndShownAd(bool watchedToTheEnd = true, bool showFailed = false)
    {
        string adUnit = ShownAd;
        ShownAd = null;
        var adInfo = new IronSourceAdInfo { adUnit = adUnit };
        if (adUnit == IronSourceAdUnits.INTERSTITIAL)
        {
            if (showFailed)
            {
                IronSourceInterstitialEvents.RaiseAdShowFailed(new IronSourceError("Show failed"), adInfo);
                return true;
            }
            IronSourceInterstitialEvents.RaiseAdOpened(adInfo);
            IronSourceInterstitialEvents.RaiseAdShowSucceeded(adInfo);
            IronSourceEvents.RaiseImpressionDataReady(new IronSourceImpressionData { adUnit = adUnit });
            IronSourceInterstitialEvents.RaiseAdClosed(adInfo);
            return true;
        }
        if (adUnit == IronSourceAdUnits.REWARDED_VIDEO)
        {
            if (showFailed)
            {
                IronSourceRewardedVideoEvents.RaiseAdShowFailed(new IronSourceError("Show failed"), adInfo);
                return true;
            }
            IronSourceRewardedVideoEvents.RaiseAdOpened(adInfo);
            IronSourceEvents.RaiseImpressionDataReady(new IronSourceImpressionData { adUnit = adUnit });
            if (watchedToTheEnd)
            {
                IronSourceRewardedVideoEvents.RaiseAdRewarded(new IronSourcePlacement(), adInfo);
            }
            IronSourceRewardedVideoEvents.RaiseAdClosed(adInfo);
            return true;
        }
        return false;
    }

    /// <summary>An impression of the banner on screen, with the revenue the SDK reports for it; false when no banner is shown.</summary>
    public static bool RecordBannerImpression(double revenue)
    {
        if (!BannerShown)
        {
            return false;
        }
        IronSourceEvents.RaiseImpressionDataReady(new IronSourceImpressionData { adUnit = IronSourceAdUnits.BANNER, revenue = revenue });
        return true;
    }
}
