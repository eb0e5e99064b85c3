using System;
using System.Collections.Generic;
using Ads;
using Core;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using TripleRoyale.GameBoard;
using UnityEngine;

namespace TripleRoyale.Powerup
{
    /// <summary>
    /// Entry point for power-up use: deducts inventory, counts uses, and routes out-of-stock taps
    /// to OutOfPowerUpManager with the callbacks registered per type.
    /// </summary>
    public class PowerUpManager : IDisposable
    {
        #region Private Variables

        private readonly InventoryDataManager _inventoryDataManager;

        private readonly GameAdsManager _gameAdsManager;

        private readonly OutOfPowerUpManager _outOfPowerUpManager;

        /// <summary>
        /// Each list holds exactly two entries, read by position: index 0 is the ad success
        /// callback and index 1 the failure callback.
        /// </summary>
        private Dictionary<PowerUpType, List<Action>> _callbacks;

        private readonly PowerupViewManager _powerUpViewManager;

        #endregion

        #region Public Variables

        /// <summary>
        /// Counts successful deductions made through this instance only; they start at zero for
        /// each new manager.
        /// </summary>
        public int UndoUsedCount { get; private set;}
        
        public int ShuffleUsedCount { get; private set;}
        
        public int WandUsedCount { get; private set;}

        #endregion

        #region Constructor

        public PowerUpManager(PowerupViewManager powerUpViewManager)
        {
            _powerUpViewManager = powerUpViewManager;
            _callbacks = new Dictionary<PowerUpType, List<Action>>();
            UndoUsedCount = 0;
            ShuffleUsedCount = 0;
            WandUsedCount = 0;
            _inventoryDataManager = DependencyProvider.GetInstanceAsSingle<InventoryDataManager>();
            _gameAdsManager = DependencyProvider.GetInstanceAsSingle<GameAdsManager>();
            _outOfPowerUpManager = new OutOfPowerUpManager(powerUpViewManager);
        }

        #endregion
        
        /// <summary>
        /// Gets how many of a particular power up type the user has
        /// </summary>
        /// <param name="powerUpType">Type of power up</param>
        /// <returns>Count</returns>
        public int GetInventoryCountForPowerUp(PowerUpType powerUpType)
        {
            return _inventoryDataManager.GetInventoryCountForPowerUp(powerUpType);
        }

        /// <summary>
        /// Tries to deduct the powerup from the player's inventory
        /// </summary>
        /// <param name="powerUpType">Type of power up</param>
        /// <returns>Whether the deduction was successful or not</returns>
        public bool TryDeductPowerUp(PowerUpType powerUpType)
        {
            bool success = _inventoryDataManager.TryDeductPowerUp(powerUpType, TrackingUtils.GetPuzzleKingdomTracking());
            if (success)
            {
                // Counted only when the inventory deduction succeeded, so failed attempts never
                // raise the used counts.
                IncreasePowerUpUsedCount(powerUpType);
            }
            return success;
        }

        /// <summary>
        /// Update the power up used count based on powerup type
        /// </summary>
        /// <param name="powerUpType">Power up type</param>
        private void IncreasePowerUpUsedCount(PowerUpType powerUpType)
        {
            // Types other than these three leave every count unchanged.
            switch (powerUpType)
            {
                case PowerUpType.Undo:
                    UndoUsedCount++;
                    break;
                case PowerUpType.Shuffle:
                    ShuffleUsedCount++;
                    break;
                case PowerUpType.Wand:
                    WandUsedCount++;
                    break;
            }
        }
        
        /// <summary>
        /// Register for Ad callbacks based on the powerup type
        /// </summary>
        /// <param name="powerUpType">Power up type</param>
        /// <param name="onAdWatchSuccess">If ad watch succeeded</param>
        /// <param name="onAdWatchFailure">If ad watch failed</param>
        public void RegisterForCallbacks(PowerUpType powerUpType, Action onAdWatchSuccess, Action onAdWatchFailure)
        {
            // A type can be registered once; later registrations are logged and dropped, keeping
            // the first callbacks.
            if (_callbacks.ContainsKey(powerUpType))
            {
                Debug.LogError("The powerUp already exists");
                return;
            }
            
            _callbacks.Add(powerUpType, new List<Action>()
            {
                onAdWatchSuccess,
                onAdWatchFailure
            });
        }

        /// <summary>
        /// Sets ui in loading mode and trigger ad
        /// </summary>
        /// <param name="powerUpType">Power up type</param>
        public void TriggerAdOnPowerUp(PowerUpType powerUpType)
        {
            if (!_callbacks.ContainsKey(powerUpType))
            {
                Debug.LogError("Please register the success and failure callbacks");
                return;
            }
            
            // Goes straight to the ad path, skipping the store popup check, but still adds to the
            // tap count that check uses.
            _outOfPowerUpManager.TriggerAdForPowerUp(_callbacks[powerUpType][0], _callbacks[powerUpType][1], powerUpType);
        }

        /// <summary>
        /// Handle out of power ups
        /// </summary>
        /// <param name="powerUpType">Power up type</param>
        public void HandleOutOfPowerUp(PowerUpType powerUpType)
        {
            //If the callbacks don't contain the powerup, return
            if (!_callbacks.ContainsKey(powerUpType))
            {
                Debug.LogError("Please register the success and failure callbacks");
                return;
            }
            // trackG comes back as "iap_oop" or "w2e" depending on which path was taken.
            string trackG = _outOfPowerUpManager.HandleOutOfPowerUp(powerUpType, _callbacks[powerUpType][0], _callbacks[powerUpType][1]);
            SendPowerUpClickTracking(powerUpType, trackG);
        }

        /// <summary>
        /// Return true if adds are available - used in universal power up view
        /// </summary>
        public bool IsAdsAvailable()
        {
            return _gameAdsManager.IsRewardedAdEligible();
        }

        /// <summary>
        /// Refresh the power up bar
        /// </summary>
        public void RefreshPowerUpViews()
        {
            _powerUpViewManager.RefreshPowerUpView();
        }
        
        #region Tracking Functions

        /// <summary>
        /// Send power up click tracking
        /// </summary>
        /// <param name="powerUpType">Power up type</param>
        /// <param name="trackG">metadata for the analytic</param>
        public void SendPowerUpClickTracking(PowerUpType powerUpType, string trackG)
        {
            TileRegistry tileRegistry = DependencyProvider.GetInstanceAsSingle<TileRegistry>();
            // Rack count then play-area count, e.g. 3 rack tiles and 40 board tiles give "3_40".
            string grids = $"{tileRegistry.GetTilesOfTileRack().Count}_{tileRegistry.GetPlayAreaTiles().Count}";
            Track.TrackCounter(TrackingUtils.GetPuzzleKingdomTracking(),
                TrackingUtils.GetPackPuzzleId(),
                TrackingUtils.GetSeedIdAttemptNumber(),
                powerUpType.GetPowerUpString(),
                "click",
                trackG,
                grids,
                "",
                "",
                "");
        }
        #endregion

        public void Dispose()
        {
            // Only the OutOfPowerUpManager is disposed here; the other managers come from
            // DependencyProvider.
            _outOfPowerUpManager.Dispose();
        }
    }
}
