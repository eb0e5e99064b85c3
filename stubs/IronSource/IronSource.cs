// Stand-in for the ironSource (LevelPlay) Unity SDK agent: init and every call do nothing, and no ad is ever ready or available unless a test says so through IronSourceStandIn.
using System.Collections.Generic;

/// <summary>
/// The SDK's single agent. Nothing is sent anywhere: init, consent, segments, banners and shows
/// are no-ops, so no ad event ever fires from here. The ready and available checks report what
/// <see cref="IronSourceStandIn"/> was told, false by default.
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

    public void loadBanner(IronSourceBannerSize size, IronSourceBannerPosition position)
    {
    }

    public void displayBanner()
    {
    }

    public void hideBanner()
    {
    }

    public void destroyBanner()
    {
    }

    public void loadInterstitial()
    {
    }

    public bool isInterstitialReady()
    {
        return IronSourceStandIn.InterstitialReady;
    }

    /// <summary>Does nothing, even when a test made an interstitial ready: no ad opens or closes.</summary>
    public void showInterstitial()
    {
    }

    public bool isRewardedVideoAvailable()
    {
        return IronSourceStandIn.RewardedVideoAvailable;
    }

    /// <summary>Does nothing, even when a test made a rewarded video available: no ad opens, rewards or closes.</summary>
    public void showRewardedVideo()
    {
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
/// never loads one. Availability stays until the test changes it; showing an ad does not use it up.
/// </summary>
public static class IronSourceStandIn
{
    public static bool InterstitialReady { get; private set; }

    public static bool RewardedVideoAvailable { get; private set; }

    /// <summary>
    /// Sets what isInterstitialReady and isRewardedVideoAvailable report. An ad made available is
    /// announced as the SDK announces a load, with an empty ad info: onAdReadyEvent for the
    /// interstitial, onAdAvailableEvent for the rewarded video; a rewarded video taken away is
    /// announced with onAdUnavailableEvent. The events are raised on the calling thread.
    /// </summary>
    public static void MakeAdsAvailable(bool interstitial = true, bool rewardedVideo = true)
    {
        bool wasRewardedVideoAvailable = RewardedVideoAvailable;
        InterstitialReady = interstitial;
        RewardedVideoAvailable = rewardedVideo;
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
}
