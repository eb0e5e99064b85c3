/*
 * Keeps the player's power-up count per PowerUpType and a free-revive count in a data object
 * supplied by SetContent. Spend and grant methods check that the object is loaded, change a count
 * and notify PowerUpQuantity for power-ups. They then ask the Game to save through ContentUpdate
 * and send an inventory counter through Track.TrackCounter. They return false when the data is
 * absent or, for spends, when nothing is left.
 */
using System;
using DataManagers.DataPersistence;
using TripleRoyale;
using TripleRoyale.Powerup;
using Core;
using UnityEngine;

namespace Data.Persistence.PersistenceManagers
{
    /// <summary>
    /// Content Data is having
    ///     - Powerups inventry
    ///     - free revives
    /// </summary>
    public class InventoryDataManager : IDataPersistenceManager, IDisposable
    {
        private const string TAG = "[InventoryDataManager]";
        private readonly Game _gameManager;
        /// <summary>
        /// Optional listener called with the power-up type and its new count after each successful
        /// power-up spend or grant; revive changes do not raise it.
        /// </summary>
        public Action<PowerUpType, int> PowerUpQuantity;

        private Data.Persistence.Blob.BlobData.Player.InventoryData _inventoryData;
        
        public InventoryDataManager(Game game) => _gameManager = game;
        public void SetContent(params object[] arguments)
        {
            // Only arguments[0] is read. An empty array or an argument of another type throws, and
            // null leaves the manager unloaded.
            _inventoryData = (Data.Persistence.Blob.BlobData.Player.InventoryData)arguments[0];
        }

        public bool IsContentLoaded() => _inventoryData != null;
        public void ContentUpdate() { _gameManager.RequestDataSave(); }

        public void Dispose() { }
        
        public bool TryDeductPowerUp(PowerUpType powerUpType, string trackC)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[InventoryDataManager] content is not loaded");
                return false;
            }
            
            // Spends one only when the type has an entry above zero. A missing entry or a count of
            // 0 returns false without raising the event, saving or tracking. Example: a count of 3
            // becomes 2, listeners receive 2, and tracking records 2 with a delta of -1.
            if (_inventoryData.PowerUpInventory.ContainsKey(powerUpType) && _inventoryData.PowerUpInventory[powerUpType] > 0)
            {
                _inventoryData.PowerUpInventory[powerUpType] = Mathf.Clamp(_inventoryData.PowerUpInventory[powerUpType] - 1, 0, 
                    int.MaxValue);
                
                PowerUpQuantity?.Invoke(powerUpType, _inventoryData.PowerUpInventory[powerUpType]);
                
                ContentUpdate();
                
                Track.TrackCounter("inventory", "spend", trackC, powerUpType.GetPowerUpString(),
                    _inventoryData.PowerUpInventory[powerUpType].ToString(), "-1", TrackingUtils.GetPackPuzzleId());
                return true;
            }
            
            return false;
        }
        
        public bool TryGrantPowerUp(PowerUpType powerUpType, int quantity, string trackP, string trackC)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[InventoryDataManager] content is not loaded");
                return false;
            }
            
            try
            {
                // An existing count is clamped to at least 0 after quantity is added, so 2 plus -5
                // stores 0. A new entry stores quantity as given, without clamping.
                if (_inventoryData.PowerUpInventory.ContainsKey(powerUpType))
                {
                    _inventoryData.PowerUpInventory[powerUpType] = Mathf.Clamp(_inventoryData.PowerUpInventory[powerUpType] + quantity,
                        0,  int.MaxValue);
                }
                else
                {
                    _inventoryData.PowerUpInventory[powerUpType] = quantity;
                }
                
                PowerUpQuantity?.Invoke(powerUpType, _inventoryData.PowerUpInventory[powerUpType]);
            
                ContentUpdate();
            
                Track.TrackCounter("inventory", trackP, trackC, powerUpType.GetPowerUpString(), 
                    _inventoryData.PowerUpInventory[powerUpType].ToString(), quantity.ToString(), TrackingUtils.GetPackPuzzleId());
                
                return true;
            }
            catch (Exception e)
            {
                // Any exception from the update, the listeners, the save request or tracking is
                // logged and reported as false; changes made before the throw stay in place.
                Debug.LogException(e);
                return false;
            }
        }
        
        public int GetInventoryCountForPowerUp(PowerUpType powerUpType)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[InventoryDataManager] content is not loaded");
                return 0;
            }
            
            // A type with no entry counts as 0 instead of throwing KeyNotFoundException.
            if (!_inventoryData.PowerUpInventory.ContainsKey(powerUpType))
            {
                return 0;
            }
            
            return _inventoryData.PowerUpInventory[powerUpType];
        }
        
        public int GetInventoryCountForRevive()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[InventoryDataManager] content is not loaded");
                return 0;
            }
            return _inventoryData.FreeRevive;
        }

        public bool TryDeductFreeRevive()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[InventoryDataManager] content is not loaded");
                return false;
            }
            
            // Spends one revive only when the count is positive. The tracking context comes from
            // TrackingUtils rather than from a caller argument.
            if (_inventoryData.FreeRevive > 0)
            {
                _inventoryData.FreeRevive--;
                
                ContentUpdate();
                
                Track.TrackCounter("inventory", "spend", TrackingUtils.GetPuzzleKingdomTracking(), "free_revive",
                    _inventoryData.FreeRevive.ToString(), "-1", TrackingUtils.GetPackPuzzleId());
                return true;
            }
            return false;
        }
        
        public bool TryGrantFreeRevive(int quantity, string trackC)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"[InventoryDataManager] content is not loaded");
                return false;
            }
            
            // Adds quantity with no bound and always returns true once data is loaded; tracking
            // records the action as earn.
            _inventoryData.FreeRevive +=  quantity;
                
            ContentUpdate();

            Track.TrackCounter("inventory", "earn", trackC, 
                "free_revive", _inventoryData.FreeRevive.ToString(), quantity.ToString(), TrackingUtils.GetPackPuzzleId());
            
            return true;
        }
    }
}
