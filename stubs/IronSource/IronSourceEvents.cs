// Stand-in for the ironSource (LevelPlay) Unity SDK callbacks and their data: the static events exist to be subscribed to, but the stand-in SDK raises none of them, except the load announcements that IronSourceStandIn makes when a test asks.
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

public class IronSourcePlacement
{
}

public static class IronSourceEvents
{
    public static event Action<IronSourceImpressionData> onImpressionDataReadyEvent;
}

public static class IronSourceBannerEvents
{
    public static event Action<IronSourceAdInfo> onAdLoadedEvent;
    public static event Action<IronSourceError> onAdLoadFailedEvent;
    public static event Action<IronSourceAdInfo> onAdClickedEvent;
    public static event Action<IronSourceAdInfo> onAdScreenPresentedEvent;
    public static event Action<IronSourceAdInfo> onAdScreenDismissedEvent;
    public static event Action<IronSourceAdInfo> onAdLeftApplicationEvent;
}

public static class IronSourceInterstitialEvents
{
    public static event Action<IronSourceAdInfo> onAdReadyEvent;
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
}
