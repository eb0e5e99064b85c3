/*
 * Implements every IronSource listener interface on one object. It logs each SDK callback and
 * forwards only selected ones to public Action fields that the ad controllers subscribe to. Those
 * are the SDK init, banner load, interstitial ready, show-failed and close, and rewarded
 * available, show-failed, close and grant callbacks. Load failures, clicks, opens, impressions and
 * rewarded-unavailable are only logged. Because the fields are plain public delegates rather than
 * events, any holder can overwrite or null them. RewardedAdsController relies on this to clear its
 * per-show handlers.
 */
using System;
using UnityEngine;

namespace Ads.AdmonAds.Mediation
{
    public class AdListeners : IronSourceListener, IronSourceTrackerListener,
        IronSourceBannerAdListener, IronSourceInterstitialAdListener, IronSourceRewardedAdListener
    {
        
        /// <summary>
        /// AdmonAdsManager adds its handler here with +=. The ?.Invoke calls below make an
        /// unsubscribed field a no-op.
        /// </summary>
        public Action OnSDKInitialisedEvent;
        
        public Action OnBannerAdsLoadedEvent;
        
        public Action OnInterstitialAdsLoadedEvent;
        public Action OnInterstitialAdShowFailedEvent;
        public Action OnInterstitialAdClosedEvent;
        
        public Action OnRewardedVideoAdLoadedEvent;
        public Action OnRewardedVideoAdShowFailedEvent;
        public Action OnRewardedVideoAdClosedEvent;
        public Action OnGrantRewardForVideoEvent;

        public void OnSDKInitialised() {
            Debug.Log("mediation log: OnSDKInitialised");
            OnSDKInitialisedEvent?.Invoke();
        }

        public void OnImpressionReceived(IronSourceImpressionData obj) {
            Debug.Log("mediation log: OnImpressionReceived " + obj.adUnit);
        }

        /// <summary>
        /// Forwards the seven tracking strings unchanged to Track.TrackCounter. Any argument the
        /// SDK omits becomes an empty string.
        /// </summary>
        public void OnSendAdTracking(string trackK = "", string trackP = "", string trackC = "", string trackO = "", string trackF = "", string trackG = "", string trackS = "") {
            Track.TrackCounter(trackK,trackP,trackC,trackO,trackF,trackG,trackS);
        }
        public void OnBannerAdLoaded(IronSourceAdInfo adInfo) {
            Debug.Log("mediation log: OnBannerAdLoaded");
            OnBannerAdsLoadedEvent?.Invoke();
        }

        public void OnBannerAdLoadFailed(IronSourceError obj) {
            Debug.Log("mediation log: OnBannerAdLoadFailed");
        }

        public void OnBannerAdClicked(IronSourceAdInfo adInfo) {
            Debug.Log("mediation log: OnBannerAdClicked");
        }

        /// <summary>
        /// "Ready" is exposed as the loaded event, so subscribers learn of availability, not of the
        /// raw network load.
        /// </summary>
        public void OnInterstitialAdReady(IronSourceAdInfo adInfo) {
            Debug.Log("mediation log: OnInterstitialAdReady");
            OnInterstitialAdsLoadedEvent?.Invoke();
        }

        public void OnInterstitialAdLoadFailed(IronSourceError error) {
            Debug.Log("mediation log: OnInterstitialAdLoadFailed");
        }

        public void OnInterstitialAdOpened(IronSourceAdInfo adInfo) {
            Debug.Log("mediation log: OnInterstitialAdOpened");
        }

        /// <summary>
        /// Both show-failure and close are forwarded, so a controller can end a pending show on
        /// either outcome.
        /// </summary>
        public void OnInterstitialAdShowFailed(IronSourceError error, IronSourceAdInfo adInfo) {
            Debug.Log("mediation log: OnInterstitialAdShowFailed");
            OnInterstitialAdShowFailedEvent?.Invoke();
        }

        public void OnInterstitialAdClicked(IronSourceAdInfo adInfo) {
            Debug.Log("mediation log: OnInterstitialAdClicked");
        }

        public void OnInterstitialAdClosed(IronSourceAdInfo adInfo) {
            Debug.Log("mediation log: OnInterstitialAdClosed");
            OnInterstitialAdClosedEvent?.Invoke();
        }

        public void OnRewardedVideoAdAvailable(IronSourceAdInfo adInfo)
        {
            Debug.Log($"mediation log: OnRewardedVideoAdAvailable {adInfo.adUnit}");
            OnRewardedVideoAdLoadedEvent?.Invoke();
        }

        /// <summary>
        /// Not forwarded, so code waiting on OnRewardedVideoAdLoadedEvent gets no signal when
        /// availability is lost.
        /// </summary>
        public void OnRewardedVideoAdUnavailable() {
            Debug.Log("mediation log: OnRewardedVideoAdUnavailable");
        }

        public void OnRewardedVideoAdOpened(IronSourceAdInfo adInfo) {
            Debug.Log($"mediation log: OnRewardedVideoAdOpened {adInfo.adUnit}");
        }

        public void OnRewardedVideoAdShowFailed(IronSourceError error, IronSourceAdInfo adInfo) {
            Debug.Log($"mediation log: OnRewardedVideoAdShowFailed {adInfo.adUnit}");
            OnRewardedVideoAdShowFailedEvent?.Invoke();
        }

        public void OnRewardedVideoAdClicked(IronSourceAdInfo adInfo) {
            Debug.Log($"mediation log: OnRewardedVideoAdClicked {adInfo.adUnit}");
        }

        public void OnRewardedVideoAdClosed(IronSourceAdInfo adInfo) {
            Debug.Log($"mediation log: OnRewardedVideoAdClosed {adInfo.adUnit}");
            OnRewardedVideoAdClosedEvent?.Invoke();
        }

        /// <summary>
        /// RewardedAdsController treats this as the only success signal for a rewarded show and
        /// clears its other handlers here.
        /// </summary>
        public void OnGrantRewardForVideo() {
            Debug.Log("mediation log: OnGrantRewardForVideo");
            OnGrantRewardForVideoEvent?.Invoke();
        }
    }
}
