/*
 * Drives one ironSource interstitial slot. InitAdHandlers subscribes to the SDK events, and each
 * handler forwards to a public hook, updates the load and view flags and timestamps from AdUnit,
 * and fires 'interstitial' tracking. Loading goes through RequestInterstitial, which runs
 * LoadAdAfterDelay as a coroutine and then LoadAd. Every close, show failure and load failure
 * requests again. ShowAd records whether the ad is shown as rewarded, and OnInterstitialDismissed
 * reports that flag back.
 */
using System;
using System.Collections;

public class IronSourceInterstitialAd : AdUnit
{
    /// <summary>
    /// In the SDK event handlers below, each hook runs before this class updates its own flags, and
    /// a null hook is skipped.
    /// </summary>
    public Action OnInterstitialRequested;
    public Action<IronSourceAdInfo> OnInterstitialLoaded;
    public Action<IronSourceAdInfo> OnInterstitialShown;
    public Action<IronSourceError> OnInterstitialAdLoadFailed;
    public Action<IronSourceAdInfo, bool> OnInterstitialDismissed;
    public Action<IronSourceAdInfo> OnInterstitialClicked;
    public Action<IronSourceError, IronSourceAdInfo> OnInterstitialAdShowFailed;
    public Action<IronSourceAdInfo> OnInterstitialAdOpened;
    public Action<bool> OnInterstitialAdAvailabilityBeforeShow;
    public Action OnInterstitialViewRequest;
    public Action LoadAmazonVideoInterstitialBids;
    /// <summary>
    /// Set by ShowAd and passed to OnInterstitialDismissed; it keeps its value until the next
    /// ShowAd.
    /// </summary>
    private bool _adPlayedAsRewarded;

    /// <summary>
    /// Asks the SDK directly, so it can differ from IsAdLoaded; ShowInterstitial requires both.
    /// </summary>
    public override bool IsAdReadyToBeShown => IronSource.Agent.isInterstitialReady();

    public bool interstitialShownAsRv { get; set; }

    public bool isInterstitialShownAsRvBackFill { get; set; }
        
    /// <summary>
    /// Each call adds another subscription to the static SDK events, so calling it twice makes
    /// every handler run twice per event.
    /// </summary>
    public override void InitAdHandlers()
    {
        IronSourceInterstitialEvents.onAdReadyEvent += InterstitialAdReadyEvent;
        IronSourceInterstitialEvents.onAdLoadFailedEvent += InterstitialAdLoadFailedEvent;
        IronSourceInterstitialEvents.onAdOpenedEvent += InterstitialAdOpenedEvent;
        IronSourceInterstitialEvents.onAdClickedEvent += InterstitialAdClickedEvent;
        IronSourceInterstitialEvents.onAdShowSucceededEvent += InterstitialAdShowSucceededEvent;
        IronSourceInterstitialEvents.onAdShowFailedEvent += InterstitialAdShowFailedEvent;
        IronSourceInterstitialEvents.onAdClosedEvent += InterstitialAdClosedEvent;
    }

    private void InterstitialAdClosedEvent(IronSourceAdInfo adInfo)
    {
        OnInterstitialDismissed?.Invoke(adInfo, _adPlayedAsRewarded);
        // Clearing the loaded and in-progress flags lets the re-request below pass the guard in
        // LoadAdAfterDelay, so a fresh load starts at once after every close.
        IsAdInView = false;
        IsAdFetchInProgress = false;
        IsAdLoaded = false;
        IronSourceAdMediation.FireMediationTracking("interstitial", "close", "", "", adInfo.adNetwork, adInfo.segmentName);
        interstitialShownAsRv = false;
        isInterstitialShownAsRvBackFill = false;

        RequestInterstitial(false);
    }

    private void InterstitialAdOpenedEvent(IronSourceAdInfo adInfo)
    {
        OnInterstitialAdOpened?.Invoke(adInfo);
        IsAdInView = true;
        var timeSinceLoaded = AdUtils.GetCurrentTimestamp() - LoadTime;
        var timeSinceLastShown = AdUtils.GetCurrentTimestamp() - LastViewTime;
        // Sent as three '@'-joined parts, for example 12@340@3 for 12 since load, 340 since the
        // previous view and the third request.
        var trackingValue = timeSinceLoaded + "@" + timeSinceLastShown + "@" + RequestCount;
        var timeDetails = adInfo.segmentName + "@" + adInfo.instanceId;
        IronSourceAdMediation.FireMediationTracking("interstitial", "view", "", trackingValue, adInfo.adNetwork, timeDetails);
        LastViewTime = AdUtils.GetCurrentTimestamp();
    }
    
    private void InterstitialAdClickedEvent(IronSourceAdInfo adInfo)
    {
        OnInterstitialClicked?.Invoke(adInfo);
        IronSourceAdMediation.FireMediationTracking("interstitial", "click", "", "", "", adInfo.segmentName);
    }
    
    private void InterstitialAdShowFailedEvent(IronSourceError error, IronSourceAdInfo adInfo)
    {
        OnInterstitialAdShowFailed?.Invoke(error, adInfo);
        var trackingValue = AdUtils.GetCurrentTimestamp() - LoadTime;
        IronSourceAdMediation.FireMediationTracking("interstitial", "view_fail", "", trackingValue.ToString(), error.getDescription());
        // Only IsAdLoaded is cleared, so if a fetch is still marked in progress the re-request
        // below returns without loading.
        IsAdLoaded = false;
        RequestInterstitial(false);
    }

    private void InterstitialAdShowSucceededEvent(IronSourceAdInfo adInfo)
    {
        OnInterstitialShown?.Invoke(adInfo);
        IsAdInView = true;
    }

    private void InterstitialAdLoadFailedEvent(IronSourceError error)
    {
        OnInterstitialAdLoadFailed?.Invoke(error);
        IsAdFetchInProgress = false;
        IsAdLoaded = false;
        var trackingValue = AdUtils.GetCurrentTimestamp() - RequestTime;
        IronSourceAdMediation.FireMediationTracking("interstitial", "load_fail", "", trackingValue.ToString(), error.getDescription());
        
        // RetryAttempt grows with each consecutive load failure and is reset to 0 only by a ready
        // event; it sets the backoff of the delayed request below.
        ++RetryAttempt;
        IronSourceAdMediation.FireMediationTracking("interstitial", "retry", "", RetryAttempt.ToString());
        RequestInterstitial(true);
    }

    private void InterstitialAdReadyEvent(IronSourceAdInfo adInfo)
    {
        OnInterstitialLoaded?.Invoke(adInfo);
        IsAdLoaded = true;
        IsAdFetchInProgress = false;
        var timeSinceRequest = AdUtils.GetCurrentTimestamp() - RequestTime;
        // A LastLoadTime of 0 means no earlier load, so the first load reports 0 rather than the
        // raw timestamp.
        var timeSinceLastLoad = LastLoadTime == 0 ? 0 : AdUtils.GetCurrentTimestamp() - LastLoadTime;
        var trackingValue = timeSinceRequest + "@" + timeSinceLastLoad + "@" + RequestCount;
        var timeDetails = adInfo.segmentName + "@" + adInfo.instanceId;
        IronSourceAdMediation.FireMediationTracking("interstitial", "load", "", trackingValue, adInfo.adNetwork, timeDetails);
        Cpm = adInfo.revenue ?? 0;
        LoadTime = AdUtils.GetCurrentTimestamp();
        LastLoadTime = AdUtils.GetCurrentTimestamp();
        RetryAttempt = 0;
    }

    private void LoadAd()
    {
        // The Amazon bid hook runs before the SDK load call; RequestTime is stamped after it and
        // is what load and load-fail timings measure from.
        if (IronSourceSegmentConfig.AmazonAdNetworkEnabled)
        {
            LoadAmazonVideoInterstitialBids?.Invoke();
        }
        
        IronSource.Agent.loadInterstitial();
        RequestTime = AdUtils.GetCurrentTimestamp();
        ++RequestCount;
        IronSourceAdMediation.FireMediationTracking("interstitial", "request", "", RequestCount.ToString());
    }

    public override IEnumerator LoadAdAfterDelay(bool withDelay)
    {
        // Nothing is requested while a fetch is running or while a loaded ad has not expired; this
        // check runs once, before any delay.
        if (IsAdFetchInProgress || (IsAdLoaded && !IsAdExpired()))
        {
            yield break;
        }
        if (withDelay)
        {
            // Backoff is 2 to the power of RetryAttempt, capped at 64 seconds: 0 gives 1 s, 3
            // gives 8 s, and 6 or more gives 64 s.
            var delayToLoadAd = (int) Math.Pow(2, Math.Min(6, RetryAttempt));
            yield return new UnityEngine.WaitForSeconds(delayToLoadAd);
        }
        OnInterstitialRequested?.Invoke();
        // Set before LoadAd; the ready, load-failed and closed handlers clear it.
        IsAdFetchInProgress = true;
        LoadAd();
    }

    public void RequestInterstitial(bool withDelay)
    {
        MediationHandler.RunOnMainThread(LoadAdAfterDelay(withDelay));
    }

    public override void ShowAd(bool asRewarded)
    {
        _adPlayedAsRewarded = asRewarded;
        ShowInterstitial();
    }
    
    private void ShowInterstitial()
    {
        OnInterstitialViewRequest?.Invoke();
        IronSourceAdMediation.FireMediationTracking("interstitial", "view_request", "", "", "true");
        // Both the local loaded flag and the SDK's own readiness must hold; otherwise the show is
        // reported unavailable and an immediate load is requested instead.
        if (IsAdLoaded && IsAdReadyToBeShown)
        {
            OnInterstitialAdAvailabilityBeforeShow?.Invoke(true);
            IronSourceAdMediation.FireMediationTracking("interstitial", "available", "", "", "true");
            IronSource.Agent.showInterstitial();
        }
        else
        {
            OnInterstitialAdAvailabilityBeforeShow?.Invoke(false);
            IronSourceAdMediation.FireMediationTracking("interstitial", "not_available", "", "", "true");
            RequestInterstitial(false);
        }
    }
}
