/*
 * Puts two ad providers behind one facade. Banner and interstitial calls pass straight to the
 * Admon manager. Rewarded-ad eligibility and display check Admon first and fall back to the SYTEZO
 * manager. The constructor builds both provider managers and subscribes to each one's
 * rewarded-load notification, and either notification raises the single _onRewardVideoLoaded
 * delegate that callers join through RegisterForRewardedVideoAdLoaded. Dispose removes those
 * subscriptions and then disposes both providers, so it belongs at the end of an instance's use.
 */
using System;
using Ads.AdmonAds;
using Ads.AdmonAds.InterstitialAds;
using Ads.SYTEZOAds;

namespace Ads
{
    /// <summary>
    /// Sends banner and interstitial ads only to the Admon provider. Rewarded ads try Admon first
    /// and fall back to SYTEZO.
    /// </summary>
    public class GameAdsManager : IDisposable
    {
        private readonly SYTEZOAdsManager _sytezoAdsManager;
        private readonly AdmonAdsManager _admonAdsManager;

        /// <summary>
        /// This is a multicast delegate fed by both providers' load callbacks. It stays null until
        /// a listener registers, which is why it is raised with ?.Invoke.
        /// </summary>
        private Action _onRewardVideoLoaded;

        public GameAdsManager()
        {
            _sytezoAdsManager = new SYTEZOAdsManager();
            _admonAdsManager = new AdmonAdsManager();
            
            // Subscription happens here, so a load event from either provider can arrive before
            // any listener registers; such an event reaches no one, because _onRewardVideoLoaded
            // is still null.
            RegisterForRewardedAdsLoad();
        }

        private void RegisterForRewardedAdsLoad()
        {
            _sytezoAdsManager.OnAdLoadSuccessful += OnSYTEZORewardedVideoAdLoaded;
            _admonAdsManager.RegisterForRewardedVideoAdLoaded(OnAdmonRewardedVideoAdLoaded);
        }

        public void TryShowBannerAds()
        {
            _admonAdsManager.TryShowBannerAds();
        }

        public void TryHideBannerAd()
        {
            _admonAdsManager.TryHideBannerAd();
        }

        public bool IsInterstitialAdEligible(InterstitialAdsTransition interstitialAdsTransition)
        {
            return _admonAdsManager.IsInterstitialAdEligible(interstitialAdsTransition);
        }

        public void TrySurfaceInterstitialAd(InterstitialAdsTransition interstitialAdsTransition, Action onInterstitialAdShowFailed, Action onInterstitialAdClosed)
        {
            _admonAdsManager.TrySurfaceInterstitialAd(interstitialAdsTransition, onInterstitialAdShowFailed, onInterstitialAdClosed);
        }

        /// <summary>
        /// Returns true when at least one provider can show a rewarded ad. SYTEZO's CanWatchVideo
        /// is queried only when Admon reports not eligible.
        /// </summary>
        public bool IsRewardedAdEligible()
        {
            if (_admonAdsManager.IsRewardedAdEligible())
            {
                return true;
            }

            return _sytezoAdsManager.CanWatchVideo();
        }

        /// <summary>
        /// Uses the same Admon-then-SYTEZO order as IsRewardedAdEligible, so a true result there
        /// matches the provider tried here. When neither provider is ready, onAdWatchFailed runs
        /// synchronously before this method returns, and a null callback is skipped.
        /// </summary>
        public void TrySurfaceRewardedAds(Action onAdWatchSuccessful, Action onAdWatchFailed)
        {
            if (_admonAdsManager.IsRewardedAdEligible())
            {
                _admonAdsManager.TrySurfaceRewardedAds(onAdWatchSuccessful, onAdWatchFailed);
                return;
            }

            if (_sytezoAdsManager.CanWatchVideo())
            {
                _sytezoAdsManager.PlayRewardedVideo(onAdWatchSuccessful, onAdWatchFailed);
                return;
            }

            onAdWatchFailed?.Invoke();
        }
        
        /// <summary>
        /// Adding the same handler twice makes it run twice per load event, because delegate
        /// combination keeps duplicates; each Unregister call removes one copy.
        /// </summary>
        public void RegisterForRewardedVideoAdLoaded(Action onRewardedVideoAdAvailableEvent)
        {
            _onRewardVideoLoaded += onRewardedVideoAdAvailableEvent;
        }

        public void UnregisterForRewardedVideoAdLoaded(Action onRewardedVideoAdAvailableEvent)
        {
            _onRewardVideoLoaded -= onRewardedVideoAdAvailableEvent;
        }
        
        /// <summary>
        /// Both provider handlers forward to the same delegate, so listeners cannot tell which
        /// provider loaded an ad.
        /// </summary>
        private void OnSYTEZORewardedVideoAdLoaded()
        {
            _onRewardVideoLoaded?.Invoke();
        }
        
        private void OnAdmonRewardedVideoAdLoaded()
        {
            _onRewardVideoLoaded?.Invoke();
        }

        public void Dispose()
        {
            // Handlers are removed from both providers before those providers are disposed, so no
            // load notification reaches this instance once disposal starts.
            UnregisterForRewardedAdsLoad();
            _sytezoAdsManager.Dispose();
            _admonAdsManager.Dispose();
        }
        
        private void UnregisterForRewardedAdsLoad()
        {
            _admonAdsManager.UnregisterForRewardedVideoAdLoaded(OnAdmonRewardedVideoAdLoaded);
            _sytezoAdsManager.OnAdLoadSuccessful -= OnSYTEZORewardedVideoAdLoaded;
        }
    }
}
