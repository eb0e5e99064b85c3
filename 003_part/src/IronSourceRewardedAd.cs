/*
 * Tracks one ironSource rewarded video slot under the 'w2e' category and decides whether a close
 * earns the reward. InitAdHandlers subscribes to SDK events and records the first request, because
 * nothing here calls a load method. Availability events are tracked as loads or load failures, and
 * show failures and unavailability count as new requests. ShowAd stamps a start time and clears
 * the completion flag, and the rewarded event sets it. The close handler combines both to report
 * the grant through OnRewardedVideoClosedEvent.
 */
using System;

public class IronSourceRewardedAd: AdUnit
{
    public Action<IronSourcePlacement, IronSourceAdInfo> OnRewardedVideoClicked;
    public Action<IronSourceAdInfo> OnRewardedVideoAdOpened;
    public Action<IronSourcePlacement, IronSourceAdInfo> OnRewardedVideoAdRewarded;
    public Action<IronSourceError, IronSourceAdInfo> OnRewardedVideoAdShowFailed;
    public Action<IronSourceAdInfo, bool> OnRewardedVideoClosedEvent;
    public Action<IronSourceAdInfo> OnRewardedVideoLoaded;
    public Action OnRewardedVideoLoadFailed;
    public Action OnRewardedAdAvailabilityBeforeShow;
    public Action OnRewardedAdViewRequest;

    /// <summary>
    /// Set by the rewarded event and read on close to decide the grant.
    /// </summary>
    private bool _videoSeenCompletely;
    /// <summary>
    /// Stamped when a show starts and again after a grant; close measures elapsed time from it.
    /// </summary>
    private long _videoStartTime;

    public override bool IsAdReadyToBeShown => IronSource.Agent.isRewardedVideoAvailable();

    /// <summary>
    /// Each call adds another subscription to the static SDK events, and each call also counts and
    /// tracks one request.
    /// </summary>
    public override void InitAdHandlers()
    {
        IronSourceRewardedVideoEvents.onAdOpenedEvent += RewardedVideoAdOpenedEvent;
        IronSourceRewardedVideoEvents.onAdClosedEvent += RewardedVideoAdClosedEvent;
        IronSourceRewardedVideoEvents.onAdAvailableEvent += RewardedVideoAdAvailable;
        IronSourceRewardedVideoEvents.onAdUnavailableEvent += RewardedVideoAdUnavailable;
        IronSourceRewardedVideoEvents.onAdShowFailedEvent += RewardedVideoAdShowFailedEvent;
        IronSourceRewardedVideoEvents.onAdRewardedEvent += RewardedVideoAdRewardedEvent;
        IronSourceRewardedVideoEvents.onAdClickedEvent += RewardedVideoAdClickedEvent;
        RequestTime = AdUtils.GetCurrentTimestamp();
        RequestCount++;
        IronSourceAdMediation.FireMediationTracking("w2e", "request", "", RequestCount.ToString());
    }
    
    private void RewardedVideoAdShowFailedEvent(IronSourceError error, IronSourceAdInfo adInfo)
    {
        OnRewardedVideoAdShowFailed?.Invoke(error, adInfo);
        var trackingValue = AdUtils.GetCurrentTimestamp() - LoadTime;
        IronSourceAdMediation.FireMediationTracking("w2e", "view_fail", "", trackingValue.ToString(), error.getDescription(), adInfo.segmentName);
        // A show failure starts a new request period, so the next load timing is measured from
        // here.
        RequestTime = AdUtils.GetCurrentTimestamp();
        RequestCount++;
    }
    
    private void RewardedVideoAdRewardedEvent(IronSourcePlacement obj, IronSourceAdInfo adInfo)
    {
        _videoSeenCompletely = true;
        OnRewardedVideoAdRewarded?.Invoke(obj, adInfo);
        IronSourceAdMediation.FireMediationTracking("w2e", "grant_approved", "", "", adInfo.adNetwork, adInfo.segmentName);
        IronSourceAdMediation.FireMediationTracking("w2e", "video_completed", "", "", adInfo.adNetwork, adInfo.segmentName);
    }
    
    private void RewardedVideoAdAvailable(IronSourceAdInfo adInfo)
    {
        OnRewardedVideoLoaded?.Invoke(adInfo);
        var timeSinceRequest = AdUtils.GetCurrentTimestamp() - RequestTime;
        var timeSinceLastLoad = LastLoadTime == 0 ? 0 : AdUtils.GetCurrentTimestamp() - LastLoadTime;
        var trackingValue = timeSinceRequest + "@" + timeSinceLastLoad + "@" + RequestCount;
        var trackingTimeAndSegment = adInfo.segmentName + "@" + adInfo.instanceId;
        IronSourceAdMediation.FireMediationTracking("w2e", "load", "", trackingValue, adInfo.adNetwork, trackingTimeAndSegment);
        IronSourceAdMediation.FireMediationTracking("w2e", "load_status", "", "", "VIDEO_1", trackingTimeAndSegment);
        Cpm = adInfo.revenue ?? 0;
        LoadTime = AdUtils.GetCurrentTimestamp();
        LastLoadTime = AdUtils.GetCurrentTimestamp();
        // A new availability resets the retry counter raised by each unavailability event.
        RetryAttempt = 0;
    }
    
    private void RewardedVideoAdUnavailable()
    {
        OnRewardedVideoLoadFailed?.Invoke();
        var trackingValue = AdUtils.GetCurrentTimestamp() - RequestTime;
        IronSourceAdMediation.FireMediationTracking("w2e", "load_fail", "", trackingValue.ToString());
        RequestTime = AdUtils.GetCurrentTimestamp();
        ++RequestCount;
        // Only counted and tracked; no retry is scheduled here.
        ++RetryAttempt;
        IronSourceAdMediation.FireMediationTracking("w2e", "retry", "", RetryAttempt.ToString());
        IronSourceAdMediation.FireMediationTracking("w2e", "request", "", RequestCount.ToString());
    }
    
    private void RewardedVideoAdClosedEvent(IronSourceAdInfo adInfo)
    {
        // Elapsed time is in GetCurrentTimestamp units. A completed video grants at 5 or more, and
        // anything over 15 grants even without a reward event: completed at 7 grants, not
        // completed at 10 does not, and 20 grants. Resetting the flag and start time after a grant
        // makes an immediate second close report false.
        var elapsedTime = AdUtils.GetCurrentTimestamp() - _videoStartTime;
        // Filter out fake Ad Close events observed in IronSource
        if ((_videoSeenCompletely && elapsedTime >= 5)
            || elapsedTime > 15)
        {
            IronSourceAdMediation.FireMediationTracking("w2e", "grant", "", "", adInfo.adNetwork, adInfo.segmentName);
            _videoSeenCompletely = false;
            _videoStartTime = AdUtils.GetCurrentTimestamp();
            OnRewardedVideoClosedEvent?.Invoke(adInfo, true);
        }
        else
        {
            OnRewardedVideoClosedEvent?.Invoke(adInfo, false);
        }
        // Cleared on every close, granted or not.
        IsAdInView = false;
        IronSourceAdMediation.FireMediationTracking("w2e", "close", "", "", adInfo.adNetwork, adInfo.segmentName);
    }
    
    private void RewardedVideoAdClickedEvent(IronSourcePlacement obj, IronSourceAdInfo adInfo)
    {
        OnRewardedVideoClicked?.Invoke(obj, adInfo);
        IronSourceAdMediation.FireMediationTracking("w2e", "click", "", "", adInfo.adNetwork, adInfo.segmentName);
    }
    
    private void RewardedVideoAdOpenedEvent(IronSourceAdInfo adInfo)
    {
        // Read once so both gaps and LastViewTime use the same instant.
        var curTime = AdUtils.GetCurrentTimestamp();
        OnRewardedVideoAdOpened?.Invoke(adInfo);
        var timeSinceLoad = curTime - LoadTime;
        var timeSinceLastShown = curTime - LastViewTime;
        var trackingValue = timeSinceLoad + "@" + timeSinceLastShown + "@" + RequestCount;
        var trackingTimeAndSegment = adInfo.segmentName + "@" + adInfo.instanceId;
        IronSourceAdMediation.FireMediationTracking("w2e", "view", "", trackingValue, adInfo.adNetwork, trackingTimeAndSegment);
        LastViewTime = curTime;
    }
    
    public override void ShowAd()
    {
        ShowRewarded();
    }
    
    private void ShowRewarded()
    {
        OnRewardedAdViewRequest?.Invoke();
        IronSourceAdMediation.FireMediationTracking("w2e", "view_request", "", "", "true");
        // Only the SDK's availability is checked; there is no local loaded flag here.
        if (IsAdReadyToBeShown)
        {
            OnRewardedAdAvailabilityBeforeShow?.Invoke();
            IronSourceAdMediation.FireMediationTracking("w2e", "available", "", "", "true");
            // Set before the SDK show call and cleared on close.
            IsAdInView = true;
            _videoSeenCompletely = false;
            _videoStartTime = AdUtils.GetCurrentTimestamp();
            IronSource.Agent.showRewardedVideo();
        }
        else
        {
            // This hook takes no argument and fires in both branches, so only the tracking event
            // tells them apart; no load is requested here.
            OnRewardedAdAvailabilityBeforeShow?.Invoke();
            IronSourceAdMediation.FireMediationTracking("w2e", "not_available", "", "", "true");
        }
    }
}
