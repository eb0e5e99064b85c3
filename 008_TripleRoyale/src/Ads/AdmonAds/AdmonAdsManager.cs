/*
 * Turns ad requests on or off based on the "ads" experiment and on whether the mediation SDK has
 * reported that it is ready. The constructor reads the variant once. Only for variant 1 does it
 * create the banner, interstitial and rewarded controllers, subscribe to the shared AdListeners
 * init event, and start the SDK through AdsController. Each public method checks AreAdsEligible
 * before passing the call to a controller. Methods that take a failure callback call it instead of
 * failing silently. When the variant is 1, AdsController.Instance must already be set by that
 * component's Start, or construction throws.
 */
using System;
using Ads.AdmonAds.BannerAds;
using Ads.AdmonAds.InterstitialAds;
using Ads.AdmonAds.Mediation;
using Ads.AdmonAds.RewardedAds;
using UnityEngine;
using AdsController = Ads.AdmonAds.Mediation.AdsController;

namespace Ads.AdmonAds {
	public class AdmonAdsManager : IDisposable {
		private const string EXPERIMENT_KEY = "ads";
		
		/// <summary>
		/// Set only by OnSDKInitialised and never cleared, so every public method acts as if ads
		/// are off until the SDK reports in.
		/// </summary>
		private bool _isSDKInitialised;
		
		/// <summary>
		/// Read once in the constructor and not refreshed, so a later experiment change has no
		/// effect on this instance.
		/// </summary>
		private int _experimentVariant;
        
		private AdListeners _adListeners;
        
		private BannerAdsController _bannerAdsController;
        
		private InterstitialAdsController _interstitialAdsController;
        
		private RewardedAdsController _rewardedAdsController;

        public AdmonAdsManager() {
            // Must run before TryInitialiseAdmonAds, because the eligibility check reads
            // _experimentVariant.
            FetchExperiment();
            TryInitialiseAdmonAds();
        }

        private void TryInitialiseAdmonAds() {
	        if (IsSDKEligibleForInitialisation()) {
		        CreateInstances();
                // The init handler is attached before Initialise is called, so an init report can
                // never arrive with nobody listening.
                RegisterForSDKInitialisation();
                InitialiseAdmonSDK();
            }
        }

        private void RegisterForSDKInitialisation() {
            // This is the same AdListeners object that AdsController later passes to
            // MediationHandler, so SDK callbacks reach this subscription.
            _adListeners = AdsController.Instance.GetAdListenersInstance();
            _adListeners.OnSDKInitialisedEvent += OnSDKInitialised;
        }

        private void InitialiseAdmonSDK() {
            AdsController.Instance.Initialise();
        }
        
        private void CreateInstances() {
            _bannerAdsController = new BannerAdsController();
            _interstitialAdsController = new InterstitialAdsController();
            _rewardedAdsController = new RewardedAdsController();
        }

        private void FetchExperiment() {
            _experimentVariant = ExperimentWrapper.Instance.GetChosenVariant(EXPERIMENT_KEY);
        }

        private bool AreAdsEligible() {
            return IsExperimentVariantCorrect() && _isSDKInitialised;
        }

        /// <summary>
        /// Only variant 1 turns ads on. Any other value, including a default 0, leaves the
        /// controllers null.
        /// </summary>
        private bool IsExperimentVariantCorrect() {
            return _experimentVariant == 1;
        }
        
        private bool IsSDKEligibleForInitialisation() {
	        return IsExperimentVariantCorrect();
        }
        
        private void OnSDKInitialised() {
            _isSDKInitialised = true;
            Debug.Log("Ads : SDK Initialised");
        }

        public bool IsBannerAdsEligible() {
            if (!AreAdsEligible()) {
                return false;
            }
            return _bannerAdsController.IsBannerAdsEligible();
        }

        public void TryShowBannerAds() {
            if (!AreAdsEligible()) {
                return;
            }
            _bannerAdsController.TryShowBannerAds();
        }

        public void TryHideBannerAd() {
	        if (!AreAdsEligible()) {
		        return;
	        }
            _bannerAdsController.TryHideBannerAd();
        }

        public bool IsInterstitialAdEligible(InterstitialAdsTransition interstitialAdsTransition) {
            if (!AreAdsEligible()) {
                return false;
            }
            return _interstitialAdsController.IsInterstitialAdEligible(interstitialAdsTransition);
        }

        public void TrySurfaceInterstitialAd(InterstitialAdsTransition interstitialAdsTransition, Action onInterstitialAdShowFailed,
            Action onInterstitialAdClosed) {
                // The failure callback still runs when ads are off, so the caller's flow continues
                // as if the show had failed.
                if (!AreAdsEligible()) {
                    onInterstitialAdShowFailed?.Invoke();
                    return;
                }
                _interstitialAdsController.TrySurfaceInterstitialAd(interstitialAdsTransition, onInterstitialAdShowFailed, onInterstitialAdClosed);
		}

        public bool IsRewardedAdEligible() {
            if (!AreAdsEligible()) {
                return false;
            }
            return _rewardedAdsController.IsRewardedAdEligible();
        }

        public void TrySurfaceRewardedAds(Action onAdWatchSuccessful, Action onAdWatchFailed) {
            if (!AreAdsEligible()) {
                onAdWatchFailed?.Invoke();
                return;
            }
            _rewardedAdsController.TrySurfaceRewardedAds(onAdWatchSuccessful, onAdWatchFailed);
        }

        public void RegisterForRewardedVideoAdLoaded(Action onRewardedVideoAdAvailableEvent) {
	        // While ads are ineligible, the handler is dropped rather than queued, so it must be
	        // registered again after SDK init to take effect.
	        if (!AreAdsEligible()) {
		        return;
	        }
	        _rewardedAdsController.RegisterForRewardedVideoAdLoaded(onRewardedVideoAdAvailableEvent);
        }
        
        public void UnregisterForRewardedVideoAdLoaded(Action onRewardedVideoAdAvailableEvent) {
	        if (!AreAdsEligible()) {
		        return;
	        }
	        _rewardedAdsController.UnregisterForRewardedVideoAdLoaded(onRewardedVideoAdAvailableEvent);
        }
        
        public void Dispose() {
	        // Uses the same variant test that decided creation, so null controllers are never
	        // disposed.
	        if (IsSDKEligibleForInitialisation()) {
		        _bannerAdsController.Dispose();
		        _interstitialAdsController.Dispose();
		        _rewardedAdsController.Dispose();
	        }
        }
	}
}
