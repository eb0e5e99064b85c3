using System;
using Ads;
using Core;
using Data.Persistence.PersistenceManagers;
using Managers;
using ObsaRio.DependencyManagement;
using TripleRoyale.Popup.InAppPurchase;
using UnityEngine;

namespace TripleRoyale.Powerup
{
    /// <summary>
    /// Decides whether a player who has run out of a power-up sees a store popup or a rewarded ad,
    /// using server-configured caps and persisted tap and surfacing counters.
    /// </summary>
    public class OutOfPowerUpManager : IDisposable
    {
        #region Private Members

        private int _storePopupVariant;

        private int _iapPopupViewThreshold;

        private int _tapsThreshold;

        private readonly GameAdsManager _gameAdsManager;

        private readonly GameStateManager _gameStateManager;

        private readonly PowerupViewManager _powerUpViewManager;

        #endregion

        #region Private Constants
        
        private const int DEFAULT_VIEW_CAP = 2;

        private const int DEFAULT_TAPS_THRESHOLD = 5;

        private const string IAP_POPUP_SURFACING_THRESHOLD_RUNTIME_KEY = "pspsc";

        private const string IAP_POPUP_TAP_INTERVAL_RUNTIME_KEY = "pspt";

        private const string IAP_POPUP_EXPERIMENT_KEY = "powerup_iap";
        
        private const string NUMBER_OF_TAPS_PERSISTENCE_KEY = "not";
        
        private const string POPUP_COUNT_PERSISTENCE_KEY = "psc";
        #endregion
        
        /// <summary>
        /// Constructor for the manager, sets up references and
        /// calls the appropriate functions to take runtimes and experiments
        /// </summary>
        /// <param name="powerUpViewManager">Provides the PowerupViewManager, this
        ///  would be the controller for the initial powerup bar</param>
        public OutOfPowerUpManager(PowerupViewManager powerUpViewManager)
        {
            _powerUpViewManager = powerUpViewManager;
            _gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            _gameAdsManager = DependencyProvider.GetInstanceAsSingle<GameAdsManager>();
            FetchRuntimesAndExperiments();
        }
        
        /// <summary>
        /// Retrieving all server-configured values. First up is IAP Popup Surfacing threshold, this is the maximum number 
        /// of popups that a player will surface and sets the cap for IAP popup surfacing. Second is the number of taps
        /// that a player needs to make before surfacing a popup, so if the value is 5, a player would need 6 taps
        /// (starts counting from 0) to surface a popup. Last is the actual IAP Popup Experiment, which
        /// would decide whether we need to show the stock popup, change content for it, or disable it entirely
        /// </summary>
        private void FetchRuntimesAndExperiments()
        {
            // Variant 0 turns the store popup off entirely; see IsStorePopupEligible.
            _storePopupVariant = (int)ExperimentWrapper.Instance.GetChosenVariant(IAP_POPUP_EXPERIMENT_KEY);
            // Defaults of 2 surfacings and 5 taps apply when the runtime supplies no value.
            _iapPopupViewThreshold = RuntimeWrapper.GetRuntimeValue(IAP_POPUP_SURFACING_THRESHOLD_RUNTIME_KEY, DEFAULT_VIEW_CAP);
            _tapsThreshold = RuntimeWrapper.GetRuntimeValue(IAP_POPUP_TAP_INTERVAL_RUNTIME_KEY, DEFAULT_TAPS_THRESHOLD);
        }

        /// <summary>
        /// Handler for whenever the player is trying to use a power up that
        /// they don't actually have, delegates functionality to individual
        /// handlers after initial checks, and fires analytics
        /// </summary>
        /// <param name="powerUpType">The type of power up the player is trying to use</param>
        /// <param name="success">Success callback for when the player watches an ad</param>
        /// <param name="failure">Failure callback, if the player does not watch an ad or doesn't deduct from iap</param>
        public string HandleOutOfPowerUp(PowerUpType powerUpType, Action success, Action failure)
        {
            // The returned string is the value PowerUpManager sends with its click tracking:
            // "iap_oop" for the store popup, "w2e" for the ad path.
            if (IsStorePopupEligible())
            {
                TriggerStorePopup(powerUpType);
                return "iap_oop";
            }

            TriggerAdForPowerUp(success, failure, powerUpType);
            return "w2e";
        }

        /// <summary>
        /// Handles check on whether the player is eligible to surface a store
        /// popup or not
        /// </summary>
        private bool IsStorePopupEligible()
        {
            int numberOfSurfacings = _gameStateManager.GetPowerUpIAPPopupSurfacingCount();
            int numberOfTaps = _gameStateManager.GetNumberOfTapsOnPowerUps();
            IAPManager iapManager = DependencyProvider.GetInstanceAsSingle<IAPManager>();
            // Any one of these blocks the popup: no connection, variant 0, IAP not initialised,
            // surfacings above the cap, or too few taps since the last popup. The first popup
            // needs no taps. With a cap of 2, counts 0, 1 and 2 still pass, so up to three popups
            // can show.
            if (!ConnectionWrapper.IsInternetConnected(false)
                || numberOfSurfacings > _iapPopupViewThreshold
                  || (_storePopupVariant == 0)
                     || (numberOfSurfacings != 0 && numberOfTaps < _tapsThreshold) || !iapManager.IsInitialized())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Public function that goes ahead and triggers the ad
        /// </summary>
        /// <param name="success">Success callback for when the player watches an ad</param>
        /// <param name="failure">Failure callback, if the player does not watch an ad or doesn't deduct from iap</param>
        /// <param name="powerUpType">The type of power up the player is trying to use</param>
        public void TriggerAdForPowerUp(Action success, Action failure, PowerUpType powerUpType)
        {
            // Counted before ad eligibility, so attempts with no ad available still move toward
            // the next store popup.
            _gameStateManager.IncrementNumberOfTapsOnPowerUps();
            
            if (_gameAdsManager.IsRewardedAdEligible())
            {
                SendWatchToEarnClickTracking(powerUpType.GetPowerUpString());
                _gameAdsManager.TrySurfaceRewardedAds(success,failure);
            }
            else
            {
                // When no ad can be shown, failure runs synchronously; a null failure is allowed.
                if (failure != null)
                {
                    failure();
                }
            }
        }
        
        /// <summary>
        /// Depending on the IAP Popup experiment chosen, triggers the appropriate
        /// popup for the player (Either a stock, single IAP, or productized sale)
        /// </summary>
        /// <param name="powerUpType">The type of power up the player is trying to use</param>
        private void TriggerStorePopup(PowerUpType powerUpType)
        {
            if (_storePopupVariant == (int)PopupStyle.Single)
            {
                PSScreenManager.ShowPopup<Variant1OutOfPowerUpStorePopup>(powerUpType, _powerUpViewManager);
            }
            else if (_storePopupVariant == (int)PopupStyle.Productized)
            {
                PSScreenManager.ShowPopup<Variant2OutOfPowerUpStorePopup>(powerUpType, _powerUpViewManager);
            }
            
            // Counters update after the popup for every variant reaching here, so the next popup
            // again has to wait for the tap threshold.
            UpdatePopupSurfacingCount();
            ResetNumberOfTaps();
        }

        /// <summary>
        /// Function to clear the number of taps that were recorded
        /// to surface an IAP popup
        /// </summary>
        private void ResetNumberOfTaps()
        {
            _gameStateManager.ResetNumberOfTapsOnPowerUps();
        }

        /// <summary>
        /// Function to increase the number of times the player has
        /// managed to surface an IAP popup
        /// </summary>
        private void UpdatePopupSurfacingCount()
        {
            _gameStateManager.IncrementPowerUpIAPPopupSurfacingCount();
        }
        
        /// <summary>
        /// Package all the analytics fields correctly and send a tracking call
        /// for when a player makes a click on trigger a watch to earn ad for power up
        /// </summary>
        /// <param name="trackG">Tracking value for this analytic</param>
        private void SendWatchToEarnClickTracking(string trackG)
        {
            Track.TrackCounter("dialog", 
                TrackingUtils.GetPackId(), 
                TrackingUtils.GetPuzzleId(), 
                "w2e", 
                "click", 
                trackG, 
                TrackingUtils.GetAdType(), 
                "", 
                "", 
                "");
        }
        
        public void Dispose()
        {
        }
    }
}
