/*
 * Handles rewarded video on top of the shared AdListeners and AdsController. It checks
 * availability, and for each show it attaches the caller's success and failure callbacks to the
 * listener delegates, first clearing any left from an earlier show. A grant clears the per-show
 * delegates and then reports success. A show failure or a close without a grant reports failure.
 * Load subscriptions use a separate delegate that is never cleared here.
 */
using System;
using Ads.AdmonAds.Mediation;
using UnityEngine;

namespace Ads.AdmonAds.RewardedAds {
     public class RewardedAdsController : IDisposable {
        private readonly AdListeners _adListeners;

        public RewardedAdsController() {
            // Requires AdsController.Instance to exist, so this must not be constructed before
            // that component's Start.
            _adListeners = AdsController.Instance.GetAdListenersInstance();
        }

        public void RegisterForRewardedVideoAdLoaded(Action onRewardedVideoAdAvailableEvent) {
            _adListeners.OnRewardedVideoAdLoadedEvent += onRewardedVideoAdAvailableEvent;
        }
        
        public void UnregisterForRewardedVideoAdLoaded(Action onRewardedVideoAdAvailableEvent) {
            _adListeners.OnRewardedVideoAdLoadedEvent -= onRewardedVideoAdAvailableEvent;
        }
        
        public bool IsRewardedAdEligible() {
            Debug.Log($"Ads : Rewarded Ads Eligibility - {AdsController.Instance.IsRewardedAdAvailable()}");
            return AdsController.Instance.IsRewardedAdAvailable();
        }

        public void TrySurfaceRewardedAds(Action onAdWatchSuccessful, Action onAdWatchFailed) {
            if (IsRewardedAdEligible()) {
                RegisterCallbacks(onAdWatchSuccessful, onAdWatchFailed);
                Debug.Log("Ads : Rewarded Ads Showing ");
                AdsController.Instance.ShowRewardedAd();
            } else {
                onAdWatchFailed?.Invoke();
            }
        }

        private void RegisterCallbacks(Action onAdWatchSuccessful, Action onAdWatchFailed) {
            // Clearing first stops callbacks from an earlier show from firing for this one. It
            // also removes any other subscriber to these three delegates.
            ResetListeners();
            _adListeners.OnRewardedVideoAdShowFailedEvent += onAdWatchFailed;
            // A close without a grant is a failed watch. The mediation grants before it reports
            // the close, and a grant clears these handlers, so a finished watch is only a success.
            _adListeners.OnRewardedVideoAdClosedEvent += onAdWatchFailed;
            // Invoke captures the delegate list before it runs, so nulling the field in
            // ResetListeners does not stop onAdWatchSuccessful from running in the same grant.
            _adListeners.OnGrantRewardForVideoEvent += ResetListeners;
            _adListeners.OnGrantRewardForVideoEvent += onAdWatchSuccessful;
        }

        private void ResetListeners() {
            _adListeners.OnRewardedVideoAdShowFailedEvent = null;
            _adListeners.OnRewardedVideoAdClosedEvent = null;
            _adListeners.OnGrantRewardForVideoEvent = null;
        }
        
        public void Dispose() {
        }
     }
}
