using Data.Persistence.Blob.BlobData.Player;
using DataManagers.DataPersistence;
using UnityEngine;
using System.Collections.Generic;

namespace Data.Persistence.GoldenTile
{
    /// <summary>
    /// Holds golden tile event progress: tier, tile counts, start time, toaster flag, reward flags
    /// and an event counter.
    /// </summary>
    public class GoldenTileEventProgressionBlobManager : IDataPersistenceManager
    {
        private const string TAG = "[GoldenTileEventProgressionBlobManager]";

        private readonly Game _gameManager;
        private GoldenTileProgressionData _goldenTileProgressionData;

        public GoldenTileEventProgressionBlobManager(Game gameManager)
        {
            _gameManager = gameManager;
        }

        /// <inheritdoc />
        public void SetContent(params object[] arguments)
        {
            _goldenTileProgressionData = (GoldenTileProgressionData)arguments[0];
        }

        /// <inheritdoc />
        public bool IsContentLoaded()
        {
            return _goldenTileProgressionData != null;
        }

        /// <inheritdoc />
        public void ContentUpdate()
        {
            _gameManager.RequestDataSave();
        }

        /// <summary>
        /// Returns the GT Event Active Tier id.
        /// </summary>
        /// <returns>GT Event Active Tier id</returns>
        public int GetActiveTierId()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return 0;
            }
            return _goldenTileProgressionData.ActiveTierId;
        }


        /// <summary>
        /// Returns the number of GTs collected in a GT Event.
        /// </summary>
        /// <returns>The number of GTs collected in a GT Event.</returns>
        public int GetGoldenTilesCollected()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return 0;
            }
            return _goldenTileProgressionData.GoldenTilesCollected;
        }

        /// <summary>
        /// Returns the timestamp when Golden Tile Event was started.
        /// </summary>
        /// <returns>Timestamp for start of current Golden Tile Event</returns>
        public long GetGoldenTileStartTimestamp()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return 0;
            }
            return _goldenTileProgressionData.GoldenTilesEventStartTimeStamp;
        }

        /// <summary>
        /// Returns whether the golden tile toaster has been shown or not.
        /// </summary>
        /// <returns>Whether the golden tile toaster has been shown or not</returns>
        public bool IsGoldenTileToasterShown()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return false;
            }
            return _goldenTileProgressionData.IsGoldenTileToasterShown;
        }

        /// <summary>
        /// Returns whether the reward has been granted for the GT Event or not.
        /// </summary>
        /// <param name="tierId">The tier id to check for.</param>
        /// <returns>Whether the reward has been granted for the GT Event or not</returns>
        public bool GetRewardGrantedForTier(int tierId)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return false;
            }
            // A missing tier reads as not granted.
            return (_goldenTileProgressionData.TierRewardGranted.ContainsKey(tierId) && _goldenTileProgressionData.TierRewardGranted[tierId]);
        }

        /// <summary>
        /// Increments the tier for the GT Event.
        /// </summary>
        public void IncrementGoldenTilesEventTier()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }
            _goldenTileProgressionData.ActiveTierId++;

            ContentUpdate();
        }

        /// <summary>
        /// Resets the GTEvent progress data.
        /// </summary>
        public void ResetGoldenTilesEvent()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }

            ResetGoldenTileProgressionData();
            ContentUpdate();
        }
        
        /// <summary>
        /// Resets the GTEvent progress data.
        /// </summary>
        private void ResetGoldenTileProgressionData()
        {
            // The tier restarts at 1, not 0. IsGoldenTileToasterShown and GoldenTileEventNum are
            // kept across resets.
            _goldenTileProgressionData.ActiveTierId = 1;
            _goldenTileProgressionData.GoldenTilesCollected = 0;
            _goldenTileProgressionData.GoldenTilesEventStartTimeStamp = 0;
            _goldenTileProgressionData.TotalGoldenTilesCollectedInEvent = 0;
            // A new dictionary replaces the old one, so references taken earlier to the previous
            // map are not cleared.
            _goldenTileProgressionData.TierRewardGranted = new Dictionary<int, bool>();
        }


        /// <summary>
        /// Sets the GT event start timestamp.
        /// </summary>
        /// <param name="timeStamp">UTCTimeStamp at GT event start time.</param>
        public void SetGoldenTileStartTimeStamp(long timeStamp)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }
            _goldenTileProgressionData.GoldenTilesEventStartTimeStamp = timeStamp;
            ContentUpdate();
        }

        /// <summary>
        /// Sets whether the GT toaster has been shown or not.
        /// </summary>
        public void SetGoldenTileToasterShown()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }
            _goldenTileProgressionData.IsGoldenTileToasterShown = true;
            ContentUpdate();
        }

        /// <summary>
        /// Adds goldenTilesCollected to the golden tile count for the current Golden Tile Event.
        /// </summary>
        public void AddGoldenTilesCollected(int goldenTilesCollected)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }
            _goldenTileProgressionData.GoldenTilesCollected += goldenTilesCollected;

            ContentUpdate();
        }

        /// <summary>
        /// Sets the Golden tile reward as granted.
        /// </summary>
        public void UpdateRewardGrantedForTier(int tierId)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }
            if (!_goldenTileProgressionData.TierRewardGranted.ContainsKey(tierId))
            {
                // Granting is one-way and idempotent: an existing entry, even a false one, is left
                // unchanged, but a save is still requested.
                _goldenTileProgressionData.TierRewardGranted.Add(tierId, true);
            }
            ContentUpdate();
        }

        /// <summary>
        /// Returns the Golden Tile event number.
        /// </summary>
        /// <returns>The Golden Tile event number.</returns>
        public int GetGoldenTileEventNum()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return 0;
            }

            return _goldenTileProgressionData.GoldenTileEventNum;
        }

        /// <summary>
        /// Increments the GTEventNum value.
        /// </summary>
        public void IncGoldenTileEventNum()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }

            // Unlike the other setters, this does not call ContentUpdate, so the new value is
            // saved only when some later change requests a save.
            _goldenTileProgressionData.GoldenTileEventNum++;
        }

        /// <summary>
        /// Returns the total number of GTs collected in the ongoing GTEvent.
        /// (Does not decrese until the GT event ends or is reset.)
        /// </summary>
        /// <returns>The total number of GTs collected in the ongoing GTEvent.</returns>
        public int GetTotalGoldenTilesCollectedInEvent()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return 0;
            }

            return _goldenTileProgressionData.TotalGoldenTilesCollectedInEvent;
        }

        /// <summary>
        /// Adds the tilesAdded number of GTs to the count of 
        /// total GTs collected in the ongoing GT Event.
        /// </summary>
        public void AddTotalGoldenTilesCollectedInEvent(int tilesAdded)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }

            // Kept separately from GoldenTilesCollected, which can be overwritten on tier change,
            // so this running total only grows until ResetGoldenTilesEvent sets it back to 0.
            _goldenTileProgressionData.TotalGoldenTilesCollectedInEvent += tilesAdded;
            ContentUpdate();
        }


        public void Dispose() { }

        /// <summary>
        /// Sets the number of GTs collected in the ongoing GT Event.
        /// </summary>
        public void SetGoldenTilesCollectedOnTierUpdate(int value)
        {
            if(!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }

            // Overwrites rather than adds, so that the per-tier count can be set again when the
            // tier changes.
            _goldenTileProgressionData.GoldenTilesCollected = value;
            ContentUpdate();
        }
    }
}
