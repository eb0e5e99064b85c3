/*
 * Tracks bonus-level progress inside a BonusLevelProgressionBlobData bound by SetContent: the last
 * played bonus level and per-level LevelData records keyed by integer level number. Getters return
 * 0 when nothing is bound or the level has no record, and they never add records. The three
 * per-level writers create an empty LevelData on first use and then change it, and every write
 * ends with ContentUpdate asking Game for a save. Because the first-win count is copied from the
 * play count, IncreaseLevelPlayCount must run for the winning attempt before
 * SetLevelAttemptsToFirstWin.
 */
#region
using System;
using System.Collections.Generic;
using DataManagers.DataPersistence;

namespace Data.Persistence.PersistenceManagers
{
    using Blob.BlobData;
    using Blob.BlobData.Progression;
    using UnityEngine;

    #endregion

    public class BonusLevelProgressionManager : IDataPersistenceManager, IDisposable
    {
        private const string TAG = "[BonusLevelProgressionManager]";
        private readonly Game _gameManager;
        /// <summary>
        /// Null until SetContent binds it; IsContentLoaded tests exactly this field.
        /// </summary>
        private BonusLevelProgressionBlobData _progressionBlobData;
        
        public BonusLevelProgressionManager(Game game)
        {
            _gameManager = game;
        }

        public void SetContent(params object[] arguments)
        {
            // Cast of the first argument only; a null argument leaves the manager unloaded.
            _progressionBlobData = (BonusLevelProgressionBlobData)arguments[0];
        }

        public bool IsContentLoaded()
        {
            return _progressionBlobData != null;
        }

        public void ContentUpdate()
        {
            _gameManager.RequestDataSave();
        }
        

        public int GetCurrentLevel()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG+" content is not loaded");
                return 0;
            }

            return _progressionBlobData.LastPlayedBonusLevel;
        }

        public int GetTotalLevelsCleared()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG+" content is not loaded");
                return 0;
            }

            int totalLevels = 0;
            
            // Counts only records whose first-win count is above zero, for example records holding
            // 3, 0 and 1 give 2.
            foreach (KeyValuePair<int, LevelData> levelData in _progressionBlobData.LevelDetails)
            {
                if (levelData.Value.LevelAttemptsToFirstWin > 0)
                {
                    totalLevels++;
                }
            }

            return totalLevels;
        }

        public int GetAttemptNumberForLevel(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG+" content is not loaded");
                return 0;
            }

            // An unknown level returns 0 without adding a record, so reads never grow the
            // dictionary.
            if (!_progressionBlobData.LevelDetails.ContainsKey(level))
            {
                return 0;
            }

            return _progressionBlobData.LevelDetails[level].LevelPlayCount;
        }

        public int GetAttemptNumberForFirstWin(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG+" content is not loaded");
                return 0;
            }

            if (!_progressionBlobData.LevelDetails.ContainsKey(level))
            {
                return 0;

            }

            return _progressionBlobData.LevelDetails[level].LevelAttemptsToFirstWin;
        }

        public int GetLevelClearsForLevel(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG+" content is not loaded");
                return 0;
            }

            if (!_progressionBlobData.LevelDetails.ContainsKey(level))
            {
                return 0;
            }

            // Clears are play count minus fail count, for example 5 plays and 2 fails give 3.
            return _progressionBlobData.LevelDetails[level].LevelPlayCount -
                   _progressionBlobData.LevelDetails[level].TotalCountFail;
        }

        public void SetSelectedLevelIndex(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG+" content is not loaded");
                return;
            }

            // Stored without a range check, then a save is requested.
            _progressionBlobData.LastPlayedBonusLevel = level;

            ContentUpdate();
        }

        public void IncreaseLevelPlayCount(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG+" content is not loaded");
                return;
            }

            if (!_progressionBlobData.LevelDetails.ContainsKey(level))
            {
                // The record starts from LevelData's default values before the counter is raised.
                _progressionBlobData.LevelDetails.Add(level, new LevelData());
            }

            _progressionBlobData.LevelDetails[level].LevelPlayCount += 1;

            ContentUpdate();
        }

        public void IncreaseTotalCountFail(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG+" content is not loaded");
                return;
            }

            if (!_progressionBlobData.LevelDetails.ContainsKey(level))
            {
                // Same lazy creation as IncreaseLevelPlayCount, so a fail can be recorded for a
                // level never counted as played.
                _progressionBlobData.LevelDetails.Add(level, new LevelData());
            }

            _progressionBlobData.LevelDetails[level].TotalCountFail += 1;

            ContentUpdate();
        }

        public void SetLevelAttemptsToFirstWin(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG+" content is not loaded");
                return;
            }

            if (!_progressionBlobData.LevelDetails.ContainsKey(level))
            {
                _progressionBlobData.LevelDetails.Add(level, new LevelData());
            }

            // Fills only while no first win is recorded (value below 1), so later wins keep the
            // first count: 4 plays at the first win stores 4, and a later call at 7 plays leaves
            // 4. If the play count is still 0, 0 is stored and a later call can overwrite it.
            if(_progressionBlobData.LevelDetails[level].LevelAttemptsToFirstWin < 1)
            {
                _progressionBlobData.LevelDetails[level].LevelAttemptsToFirstWin =
                    _progressionBlobData.LevelDetails[level].LevelPlayCount;
            }
            
            // A save is requested even when the first-win count was already set and nothing
            // changed.
            ContentUpdate();
        }

        /// <summary>
        /// Nothing to release; the method is empty.
        /// </summary>
        public void Dispose()
        {
            //do nothing
        }
    }
}
