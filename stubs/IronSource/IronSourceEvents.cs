// Stand-in for the ironSource (LevelPlay) Unity SDK callbacks and their data: the static events exist to be subscribed to; the stand-in SDK raises them only when a test asks through IronSourceStandIn (loads, and the events of a shown ad).
using System;

/// <summary>Details of one ad as the callbacks report it; every field is empty unless set.</summary>
public class IronSourceAdInfo
{
    public string adUnit;
    public string adNetwork;
    public string instanceId;
    public string segmentName;
    public double? revenue;
}

/// <summary>Revenue data of one impression; every field is empty unless set.</summary>
public class IronSourceImpressionData
{
    public string auctionId;
    public string adUnit;
    public string adNetwork;
    public string instanceName;
    public string instanceId;
    public string segmentName;
    public double? revenue;
    public string encryptedCPM;
}

/// <summary>
/// Holds only a description in this stub, while the SDK's error also reports a numeric code through
/// getCode.
/// </summary>
public class IronSourceError
{
    private readonly string _description;

    public IronSourceError(string description)
    {
        _description = description;
    }

    public string getDescription()
    {
        return _description;
    }
}

/// <summary>
/// Empty in this stub, while the SDK's placement reports its placement name and its reward name and
/// amount.
/// </summary>
public class IronSourcePlacement
{
}

public static class IronSourceEvents
{
    public static event Action<IronSourceImpressionData> onImpressionDataReadyEvent;

    internal static void RaiseImpressionDataReady(IronSourceImpressionData impressionData)
    {
        onImpressionDataReadyEvent?.Invoke(impressionData);
    }

    internal static void ClearSubscribers()
    {
        onImpressionDataReadyEvent = null;
    }
}

public static class IronSourceBannerEvents
{
    public static event Action<IronSourceAdInfo> onAdLoadedEvent;
    /// <summary>
    /// Only the load event has a raiser in this stub, so this event and the click and screen events
    /// below never fire, unlike the SDK, which raises them from its native callbacks.
    /// </summary>
    public static event Action<IronSourceError> onAdLoadFailedEvent;
    public static event Action<IronSourceAdInfo> onAdClickedEvent;
    public static event Action<IronSourceAdInfo> onAdScreenPresentedEvent;
    public static event Action<IronSourceAdInfo> onAdScreenDismissedEvent;
    public static event Action<IronSourceAdInfo> onAdLeftApplicationEvent;

    internal static void RaiseAdLoaded(IronSourceAdInfo adInfo)
    {
        onAdLoadedEvent?.Invoke(adInfo);
    }

    internal static void ClearSubscribers()
    {
        onAdLoadedEvent = null;
        onAdLoadFailedEvent = null;
        onAdClickedEvent = null;
        onAdScreenPresentedEvent = null;
        onAdScreenDismissedEvent = null;
        onAdLeftApplicationEvent = null;
    }
}

public static class IronSourceInterstitialEvents
{
    public static event Action<IronSourceAdInfo> onAdReadyEvent;
    /// <summary>
    /// No raiser exists for this event or for onAdClickedEvent, so neither ever fires in this stub.
    /// </summary>
    public static event Action<IronSourceError> onAdLoadFailedEvent;
    public static event Action<IronSourceAdInfo> onAdOpenedEvent;
    public static event Action<IronSourceAdInfo> onAdClickedEvent;
    public static event Action<IronSourceAdInfo> onAdShowSucceededEvent;
    public static event Action<IronSourceError, IronSourceAdInfo> onAdShowFailedEvent;
    public static event Action<IronSourceAdInfo> onAdClosedEvent;

    internal static void RaiseAdReady(IronSourceAdInfo adInfo)
    {
        onAdReadyEvent?.Invoke(adInfo);
    }

    internal static void RaiseAdOpened(IronSourceAdInfo adInfo)
    {
        onAdOpenedEvent?.Invoke(adInfo);
    }

    internal static void RaiseAdShowSucceeded(IronSourceAdInfo adInfo)
    {
        onAdShowSucceededEvent?.Invoke(adInfo);
    }

    internal static void RaiseAdShowFailed(IronSourceError error, IronSourceAdInfo adInfo)
    {
        onAdShowFailedEvent?.Invoke(error, adInfo);
    }

    internal static void RaiseAdClosed(IronSourceAdInfo adInfo)
    {
        onAdClosedEvent?.Invoke(adInfo);
    }

    internal static void ClearSubscribers()
    {
        onAdReadyEvent = null;
        onAdLoadFailedEvent = null;
        onAdOpenedEvent = null;
        onAdClickedEvent = null;
        onAdShowSucceededEvent = null;
        onAdShowFailedEvent = null;
        onAdClosedEvent = null;
    }
}

public static class IronSourceRewardedVideoEvents
{
    public static event Action<IronSourceAdInfo> onAdOpenedEvent;
    public static event Action<IronSourceAdInfo> onAdClosedEvent;
    public static event Action<IronSourceAdInfo> onAdAvailableEvent;
    public static event Action onAdUnavailableEvent;
    public static event Action<IronSourceError, IronSourceAdInfo> onAdShowFailedEvent;
    public static event Action<IronSourcePlacement, IronSourceAdInfo> onAdRewardedEvent;
    public static event Action<IronSourcePlacement, IronSourceAdInfo> onAdClickedEvent;

    internal static void RaiseAdAvailable(IronSourceAdInfo adInfo)
    {
        onAdAvailableEvent?.Invoke(adInfo);
    }

    internal static void RaiseAdUnavailable()
    {
        onAdUnavailableEvent?.Invoke();
    }

    internal static void RaiseAdOpened(IronSourceAdInfo adInfo)
    {
        onAdOpenedEvent?.Invoke(adInfo);
    }

    internal static void RaiseAdShowFailed(IronSourceError error, IronSourceAdInfo adInfo)
    {
        onAdShowFailedEvent?.Invoke(error, adInfo);
    }

    internal static void RaiseAdRewarded(IronSourcePlacement placement, IronSourceAdInfo adInfo)
    {
        onAdRewardedEvent?.Invoke(placement, adInfo);
    }

    internal static void RaiseAdClosed(IronSourceAdInfo adInfo)
    {
        onAdClosedEvent?.Invoke(adInfo);
    }

    internal static void ClearSubscribers()
    {
        onAdOpenedEvent = null;
        onAdClosedEvent = null;
        onAdAvailableEvent = null;
        onAdUnavailableEvent = null;
        onAdShowFailedEvent = null;
        onAdRewardedEvent = null;
        onAdClickedEvent = null;
    }
}
