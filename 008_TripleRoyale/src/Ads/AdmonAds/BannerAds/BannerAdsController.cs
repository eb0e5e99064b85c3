/*
 * Shows the banner ad when the ad layer reports that a banner has loaded. The banner appears only
 * if the top screen is not the daily challenge and the player's latest normal level has reached an
 * unlock level read from runtime config. That unlock level is read at construction and again on
 * every runtime refresh. Dispose removes both the banner-loaded subscription and the refresh
 * callback.
 */
using Ads.AdmonAds.Mediation;
using Managers;
using ObsaRio;
using ObsaRio.DependencyManagement;
using System;
using TripleRoyale.DailyChallenge;
using UnityEngine;

namespace Ads.AdmonAds.BannerAds
{
    public class BannerAdsController :IDisposable
    {
        /// <summary>
        /// This runtime key holds the unlock level, and DEFAULT_UNLOCK_LEVEL of 10 is the fallback
        /// passed to the runtime lookup.
        /// </summary>
        private const string UNLOCK_LEVEL_RUNTIME_KEY = "bul";
        private const int DEFAULT_UNLOCK_LEVEL = 10;

        private int _unlockLevel;

        private LevelManager _levelManager;
        private AdListeners _adListeners;

        public BannerAdsController()
        {
            FetchRuntime();
            FetchDependencies();
            // Must follow FetchDependencies, because subscribing uses the _adListeners that it
            // assigns.
            RegisterToEvents();
        }

        private void RegisterToEvents()
        {
            _adListeners.OnBannerAdsLoadedEvent += OnBannerAdsLoaded;
            RuntimeWrapper.RegisterForRuntimeRefresh(FetchRuntime);
        }

        private void FetchDependencies()
        {
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _adListeners = AdsController.Instance.GetAdListenersInstance();
        }

        private void FetchRuntime()
        {
            _unlockLevel = RuntimeWrapper.GetRuntimeValue(UNLOCK_LEVEL_RUNTIME_KEY, DEFAULT_UNLOCK_LEVEL);
        }

        private void OnBannerAdsLoaded()
        {
            TryShowBannerAds();
            Debug.Log("Ads : Banner ads loaded");
        }

        public bool IsBannerAdsEligible()
        {
            WellaLor.TweenedScreen screen = PSScreenManager.GetTopMostTweenedScreen();
            Debug.Log("Ads : Banner Ads Eligibility - Screen " + screen.name + " ");
            if (screen is DailyChallengeScreen)
            {
                return false;
            }

            int latestLevel = _levelManager.GetLatestLevelForNormalChallenge();
            // With the default unlock level of 10, a player whose latest level is 9 gets no banner
            // and a player at level 10 does.
            if (latestLevel < _unlockLevel)
            {
                Debug.Log($"Ads : Banner Ads Eligibility - Latest Level {latestLevel} Unlock Level {_unlockLevel}");
                return false;
            }

            return true;
        }

        public void TryShowBannerAds()
        {
            if (IsBannerAdsEligible())
            {
                Debug.Log("Ads : Showing Banner Ads");
                AdsController.Instance.ShowBannerAd();
            }
        }

        /// <summary>
        /// Hides the banner with no eligibility check.
        /// </summary>
        public void TryHideBannerAd()
        {
            Debug.Log("Ads : Hiding Banner Ads");
            AdsController.Instance.HideBannerAd();
        }

        public void Dispose()
        {
            _adListeners.OnBannerAdsLoadedEvent -= OnBannerAdsLoaded;
            RuntimeWrapper.UnregisterForRuntimeRefresh(FetchRuntime);
        }
    }
}
