/*
 * Decides whether an interstitial ad may be shown at a screen transition and shows it through
 * AdsController. The latest normal level must first reach an unlock level. After the first show in
 * this controller's life, two cooldowns taken from cohort-day runtime lists also apply: a count of
 * gameplay starts and a time gap since the last show. A per-transition on/off toggle and ad
 * availability come last. Each show resets the counters, gameplay-start signals count them up
 * again, and each runtime refresh re-reads every setting.
 */
using Ads.AdmonAds.Mediation;
using Data.Persistence.PersistenceManagers;
using Managers;
using ObsaRio;
using ObsaRio.DependencyManagement;
using Signals;
using static Signals.GameBoardSignals;
using SignalBus;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Ads.AdmonAds.InterstitialAds
{
    public class InterstitialAdsController : IDisposable
    {
        private const string AD_UNLOCK_LEVEL_RUNTIME = "inul";
        private const int DEFAULT_UNLOCK_LEVEL = 10;

        private const string AD_COOLDOWN_TIME_RUNTIME = "iacool";
        private const int DEFAULT_AD_COOLDOWN_TIME = 180;

        private const string AD_COOLDOWN_LEVELS_RUNTIME = "ialcool";
        private const int DEFAULT_AD_COOLDOWN_LEVELS = 2;

        private const string AD_SCREEN_CONTROL_RUNTIME = "iasc";
        /// <summary>
        /// The default toggle list has four entries, all 1, so transition indexes 0 to 3 are all
        /// enabled; a 0 at an index turns that transition off.
        /// </summary>
        private const string DEFAULT_AD_SCREEN_CONTROL = "1:1:1:1";

        private int _unlockLevel;
        private int _adCooldownTimeInSeconds;
        private int _adCooldownLevels;
        private List<int> _adScreenSurfacingToggle;

        /// <summary>
        /// Stays zero until the first show in this instance, and while it is zero
        /// CheckForGameSideEligibility skips both cooldown checks.
        /// </summary>
        private long _lastInterstitialTimeStamp;
        /// <summary>
        /// Counts SignalGamePlayStarted signals since the last show and is compared with
        /// _adCooldownLevels.
        /// </summary>
        private int _viewsSinceLastAd;

        private LevelManager _levelManager;
        private SignalBus.SignalBus _signalBus;
        private AdListeners _adListeners;

        public InterstitialAdsController()
        {
            // Dependencies come first because RegisterEvents uses _signalBus.
            GetDependencies();
            RegisterEvents();
            FetchRuntimes();
        }

        private void FetchRuntimes()
        {
            _unlockLevel = RuntimeWrapper.GetRuntimeValue(AD_UNLOCK_LEVEL_RUNTIME, DEFAULT_UNLOCK_LEVEL);
            _adScreenSurfacingToggle = RuntimeWrapper.GetRuntimeAsList<int>(AD_SCREEN_CONTROL_RUNTIME, DEFAULT_AD_SCREEN_CONTROL);
            FetchCooldownRuntimesCohortWise();
        }

        private void GetDependencies()
        {
            _adListeners = AdsController.Instance.GetAdListenersInstance();
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
        }

        private void RegisterEvents()
        {
            _signalBus.Register<SignalGamePlayStarted>(OnGameplayStarted);
            RuntimeWrapper.RegisterForRuntimeRefresh(FetchRuntimes);
        }

        private void FetchCooldownRuntimesCohortWise()
        {
            long cohortDay = DependencyProvider.GetInstanceAsSingle<GameStateManager>().GetCohortDay();
            int runtimeIndex = GetRuntimeIndexFromCohort(cohortDay);

            // Each list holds one value per cohort bucket; when a list has no entry at
            // runtimeIndex, the default of 180 seconds or 2 levels is used instead.
            List<int> cooldownTimeRuntimes = RuntimeWrapper.GetRuntimeAsList<int>(AD_COOLDOWN_TIME_RUNTIME, "");
            _adCooldownTimeInSeconds = runtimeIndex < cooldownTimeRuntimes.Count
                ? cooldownTimeRuntimes[runtimeIndex]
                : DEFAULT_AD_COOLDOWN_TIME;

            List<int> cooldownLevelRuntimes = RuntimeWrapper.GetRuntimeAsList<int>(AD_COOLDOWN_LEVELS_RUNTIME, "");
            _adCooldownLevels = runtimeIndex < cooldownLevelRuntimes.Count
                ? cooldownLevelRuntimes[runtimeIndex]
                : DEFAULT_AD_COOLDOWN_LEVELS;
        }

        private int GetRuntimeIndexFromCohort(long cohortDay)
        {
            // Day 0 gives 0 and day 1 gives 1; day 10 falls in 8 to 14 and gives 3; day 200 passes
            // every range and gives 7; a negative day gives 0.
            switch (cohortDay)
            {
                case 0:
                    return 0;
                case 1:
                    return 1;
                case var _ when cohortDay >= 2 && cohortDay <= 7:
                    return 2;
                case var _ when cohortDay >= 8 && cohortDay <= 14:
                    return 3;
                case var _ when cohortDay >= 15 && cohortDay <= 30:
                    return 4;
                case var _ when cohortDay >= 31 && cohortDay <= 60:
                    return 5;
                case var _ when cohortDay >= 61 && cohortDay <= 120:
                    return 6;
                case var _ when cohortDay < 0:
                    return 0;
                default:
                    return 7;
            }
        }

        private bool CheckForGameSideEligibility(InterstitialAdsTransition interstitialAdsTransition)
        {
            int latestLevel = _levelManager.GetLatestLevelForNormalChallenge();
            if (latestLevel < _unlockLevel)
            {
                Debug.Log($"Ads : Interstitial Ads Eligibility - Latest Level {latestLevel} Unlock Level {_unlockLevel}");
                return false;
            }

            // With the default values, the next ad needs at least 2 gameplay starts since the last
            // show and an elapsed time of at least 180 against the seconds setting; the level gap
            // is checked first.
            if (_lastInterstitialTimeStamp != 0)
            {
                if (_viewsSinceLastAd < _adCooldownLevels)
                {
                    Debug.Log($"Ads : Interstitial Ads Eligibility - Views till now {_viewsSinceLastAd} Views required {_adCooldownLevels}");
                    return false;
                }

                if (GetTimeElapsedSinceLastAdSurfacing() < _adCooldownTimeInSeconds)
                {
                    Debug.Log($"Ads : Interstitial Ads Eligibility - Time Elapsed  {GetTimeElapsedSinceLastAdSurfacing()} Time elapsed required {_adCooldownTimeInSeconds}");
                    return false;
                }
            }

            // The enum value is used as a list index; an index past the end of the toggle list is
            // not blocked, and only an explicit 0 blocks a transition.
            int transitionIndex = (int)interstitialAdsTransition;
            if (transitionIndex < _adScreenSurfacingToggle.Count
                && _adScreenSurfacingToggle[transitionIndex] == 0)
            {
                Debug.Log($"Ads : Interstitial Ads Eligibility - Toggle ${_adScreenSurfacingToggle[transitionIndex]}");
                return false;
            }

            return true;
        }

        private long GetTimeElapsedSinceLastAdSurfacing()
        {
            // The difference is compared directly with _adCooldownTimeInSeconds, so the timestamp
            // must count in seconds for the cooldown to mean seconds.
            return PSUtil.GetCurrentTimestamp() - _lastInterstitialTimeStamp;
        }

        private void ResetSurfacingParameters()
        {
            _viewsSinceLastAd = 0;
            _lastInterstitialTimeStamp = PSUtil.GetCurrentTimestamp();
        }

        private void OnGameplayStarted(SignalGamePlayStarted obj)
        {
            _viewsSinceLastAd++;
        }

        public bool IsInterstitialAdEligible(InterstitialAdsTransition interstitialAdsTransition)
        {
            if (!CheckForGameSideEligibility(interstitialAdsTransition))
            {
                Debug.Log($"Ads : Interstitial Ads Eligibility - Game logic false");
                return false;
            }

            // Game-side checks run first, so the ad layer is asked about availability only after
            // level, cooldowns and toggle all pass.
            bool availability = AdsController.Instance.IsInterstitialAdAvailable();
            Debug.Log($"Ads : Interstitial Ads Eligibility - ${availability}");
            return availability;
        }

        public void TrySurfaceInterstitialAd(InterstitialAdsTransition interstitialAdsTransition,
            Action onInterstitialAdShowFailed,
            Action onInterstitialAdClosed)
        {
            if (IsInterstitialAdEligible(interstitialAdsTransition))
            {
                // The counters reset as soon as the show is requested, so a show that then fails
                // still starts a new cooldown.
                ResetSurfacingParameters();
                RegisterCallbacks(onInterstitialAdShowFailed, onInterstitialAdClosed);

                Debug.Log("Ads : Showing Interstitial Ads");
                AdsController.Instance.ShowInterstitialAd();
            }
            else
            {
                // When the ad is not eligible, the failure callback runs at once and the closed
                // callback is never invoked.
                onInterstitialAdShowFailed?.Invoke();
            }
        }

        private void RegisterCallbacks(Action onInterstitialAdShowFailed, Action onInterstitialAdClosed)
        {
            // Clearing first leaves only the newest pair of callbacks attached, so callbacks from
            // an earlier request cannot fire for this ad.
            ResetListeners();
            _adListeners.OnInterstitialAdShowFailedEvent += onInterstitialAdShowFailed;
            _adListeners.OnInterstitialAdClosedEvent += onInterstitialAdClosed;
        }

        private void ResetListeners()
        {
            _adListeners.OnInterstitialAdShowFailedEvent = null;
            _adListeners.OnInterstitialAdClosedEvent = null;
        }

        public void Dispose()
        {
            // Undoes both registrations made in RegisterEvents.
            _signalBus.Unregister<SignalGamePlayStarted>(OnGameplayStarted);
            RuntimeWrapper.UnregisterForRuntimeRefresh(FetchRuntimes);
        }
    }
}
