/*
 * Keeps the player's daily challenge progress in a blob object passed in through SetContent, and
 * offers reads and writes over it for stickers, rewards, level play statistics, last selections
 * and popup flags. Progress is stored per week (or group) number in WeeklyDetails. Each week holds
 * per-level LevelData plus sticker and reward dictionaries keyed by level number. Most accessors
 * first check that content is loaded, then create the missing week or level entry on demand, so
 * even reads can add entries. Every write and every on-demand creation ends in ContentUpdate,
 * which asks the Game instance to save. SetContent must run before the other members, because
 * until then the blob is null.
 */
using System;
using System.Collections.Generic;
using Data.Persistence.Blob.BlobData;
using Data.Persistence.Blob.BlobData.Progression;
using DataManagers.DataPersistence;
using UnityEngine;

namespace Data.Persistence.PersistenceManagers
{
    public class DailyChallengeProgressionManager : IDataPersistenceManager, IDisposable
    {
        /// <summary>
        /// Prefix for every error this class logs.
        /// </summary>
        private const string TAG = "[DailyChallengeProgressionManager]";

        private readonly Game _gameManager;
        /// <summary>
        /// Null until SetContent assigns it; IsContentLoaded checks this field, and the guarded
        /// methods rely on that check.
        /// </summary>
        private DailyChallengeProgressionBlobData _progressionBlobData;

        public DailyChallengeProgressionManager(Game game) => _gameManager = game;

        /// <summary>
        /// Only the first argument is used, and it must be a DailyChallengeProgressionBlobData. A
        /// missing argument throws IndexOutOfRangeException and a wrong type throws
        /// InvalidCastException.
        /// </summary>
        public void SetContent(params object[] arguments) => _progressionBlobData = (DailyChallengeProgressionBlobData) arguments[0];

        public bool IsContentLoaded() => _progressionBlobData != null;

        /// <summary>
        /// Every mutation in this class ends here, so each change asks the game to save the blob.
        /// </summary>
        public void ContentUpdate() => _gameManager.RequestDataSave();

        /// <summary>
        /// Marks a sticker for every recorded level that has a first win (nonzero
        /// LevelAttemptsToFirstWin) and has no sticker entry yet. The week key already exists, so
        /// SetStickerCollected never adds to WeeklyDetails while it is being enumerated. It only
        /// adds to that week's StickerCollected dictionary, which is not the one being iterated.
        /// </summary>
        public void AutoClaimStickers()
        {
            foreach (KeyValuePair<int, WeekData> weekData in _progressionBlobData.WeeklyDetails)
            {
                foreach (KeyValuePair<int, LevelData> levelData in weekData.Value.LevelDetails)
                {
                    if(levelData.Value.LevelAttemptsToFirstWin != 0 && !weekData.Value.StickerCollected.ContainsKey(levelData.Key))
                    {
                        SetStickerCollected(weekData.Key, levelData.Key);    
                    }                    
                }
            }
        }

        /// <summary>
        /// Adds an empty WeekData when the week is missing and returns the stored entry. It
        /// requests a save even when nothing was added, so any caller that reaches it triggers a
        /// save.
        /// </summary>
        private WeekData TryCreateWeekData(int weekNum)
        {
            if (!_progressionBlobData.WeeklyDetails.ContainsKey(weekNum))
            {
                _progressionBlobData.WeeklyDetails.Add(weekNum, new WeekData());
            }
            
            ContentUpdate();
            return _progressionBlobData.WeeklyDetails[weekNum];
        }

        /// <summary>
        /// A missing week is created first, so this read can add an entry and request a save.
        /// </summary>
        public bool GetWeekRewardCollected(int weekNum)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
            }
            
            if (!_progressionBlobData.WeeklyDetails.ContainsKey(weekNum))
            {
                TryCreateWeekData(weekNum);
            }
           // Reads the count of entries in the week's RewardsCollected dictionary, which
           // UpdateLevelRewardCollected fills.
           return _progressionBlobData.WeeklyDetails[weekNum].RewardsCollected.Count > 1;
        }
        
        /// <summary>
        /// Ensures both the week and the level entry exist under that week, creating each only if
        /// absent, then requests a save.
        /// </summary>
        private void TryCreateLevelData(int weekNum, int currentLevel)
        {
            if (!_progressionBlobData.WeeklyDetails.ContainsKey(weekNum))
            {
                TryCreateWeekData(weekNum);
            }
            
            if (!_progressionBlobData.WeeklyDetails[weekNum].LevelDetails.ContainsKey(currentLevel))
            {
                _progressionBlobData.WeeklyDetails[weekNum].LevelDetails.Add(currentLevel, new LevelData());
            }

            ContentUpdate();
        }

        /// <summary>
        /// Records the sticker as true only on the first call for a level. Later calls leave the
        /// entry unchanged but still request a save.
        /// </summary>
        public void SetStickerCollected(int groupNumber, int levelNumber)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }

            if (!_progressionBlobData.WeeklyDetails.ContainsKey(groupNumber))
            {
                TryCreateWeekData(groupNumber);
            }

            WeekData _weekData = _progressionBlobData.WeeklyDetails[groupNumber];
    
            if (!_weekData.StickerCollected.ContainsKey(levelNumber))
            {
                _weekData.StickerCollected.Add(levelNumber, true);
            }
            ContentUpdate();
        }

        /// <summary>
        /// A level counts as collected only when its key exists and its stored value is true. A
        /// missing week is created as a side effect.
        /// </summary>
        public bool GetStickerCollected(int groupNumber, int levelNumber)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return false;
            }

            if (!_progressionBlobData.WeeklyDetails.ContainsKey(groupNumber))
            {
                TryCreateWeekData(groupNumber);
            }

            WeekData _weekData = _progressionBlobData.WeeklyDetails[groupNumber];
    
            return _weekData.StickerCollected.ContainsKey(levelNumber) && _weekData.StickerCollected[levelNumber];
        }

        /// <summary>
        /// Returns the stored value without touching WeeklyDetails. If content is not loaded, 0 is
        /// returned after logging.
        /// </summary>
        public int GetLastSelectedWeek()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return 0;
            }
            return _progressionBlobData.LastSelectedWeek;
        }

        /// <summary>
        /// A week that was never seen is created with a default WeekData, so its LastSelectedLevel
        /// is whatever that default holds.
        /// </summary>
        public int GetLastSelectedLevel(int groupNum)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return 0;
            }
            
            if (!_progressionBlobData.WeeklyDetails.ContainsKey(groupNum))
            {
                TryCreateWeekData(groupNum);
            }
            return _progressionBlobData.WeeklyDetails[groupNum].LastSelectedLevel;
        }

        /// <summary>
        /// Creates the week entry before storing the index, so a later GetLastSelectedLevel for
        /// this week finds an entry.
        /// </summary>
        public void SetLastSelectedWeek(int weekIndex)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }
            
            if (!_progressionBlobData.WeeklyDetails.ContainsKey(weekIndex))
            {
                TryCreateWeekData(weekIndex);
            }
            _progressionBlobData.LastSelectedWeek = weekIndex;
            
            ContentUpdate();
        }

        /// <summary>
        /// Creates the week if needed, then overwrites its last selected level.
        /// </summary>
        public void SetLastSelectedLevel(int groupNum, int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }
            
            if (!_progressionBlobData.WeeklyDetails.ContainsKey(groupNum))
            {
                TryCreateWeekData(groupNum);
            }
            
            _progressionBlobData.WeeklyDetails[groupNum].LastSelectedLevel = level;    
            
            ContentUpdate();
        }

        /// <summary>
        /// A level is won once LevelAttemptsToFirstWin is nonzero. Asking about an unknown week or
        /// level creates both entries and requests a save, so this check is not read-only.
        /// </summary>
        public bool IsLevelWon(int weekNum, int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return false;
            }
            
            // When WeeklyDetails is null the method returns false without creating anything.
            if (_progressionBlobData.WeeklyDetails != null)
            {
                if (!_progressionBlobData.WeeklyDetails.ContainsKey(weekNum) || !_progressionBlobData.WeeklyDetails[weekNum].LevelDetails.ContainsKey(level))
                {
                    TryCreateLevelData(weekNum, level);
                }
                return _progressionBlobData.WeeklyDetails[weekNum].LevelDetails[level].LevelAttemptsToFirstWin != 0;
            }
            return false;
        }

        /// <summary>
        /// Counts one play of the level, creating the week and level entries first if needed.
        /// SetLevelAttemptsToFirstWin copies this count, so this call should come first for the
        /// winning attempt.
        /// </summary>
        public void IncreaseLevelPlayCount(int weekNum, int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }
            
            if (_progressionBlobData.WeeklyDetails != null)
            {
                if (!_progressionBlobData.WeeklyDetails.ContainsKey(weekNum) || !_progressionBlobData.WeeklyDetails[weekNum].LevelDetails.ContainsKey(level))
                {
                    TryCreateLevelData(weekNum, level);
                }
                _progressionBlobData.WeeklyDetails[weekNum].LevelDetails[level].LevelPlayCount++;
                ContentUpdate();
            }
        }

        /// <summary>
        /// Counts one failed play. GetLevelClears subtracts this total from the play count.
        /// </summary>
        public void IncreaseTotalCountFail(int weekNum, int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }
            
            if (_progressionBlobData.WeeklyDetails != null)
            {
                if (!_progressionBlobData.WeeklyDetails.ContainsKey(weekNum) || !_progressionBlobData.WeeklyDetails[weekNum].LevelDetails.ContainsKey(level))
                {
                    TryCreateLevelData(weekNum, level);
                }
                _progressionBlobData.WeeklyDetails[weekNum].LevelDetails[level].TotalCountFail++;
                ContentUpdate();
            }
        }

        /// <summary>
        /// Freezes the play count at the first win. For example, after three IncreaseLevelPlayCount
        /// calls this stores 3, and later calls leave it at 3 because the value is no longer 0.
        /// </summary>
        public void SetLevelAttemptsToFirstWin(int weekNum, int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }

            if (_progressionBlobData.WeeklyDetails != null)
            {
                if (!_progressionBlobData.WeeklyDetails.ContainsKey(weekNum) || !_progressionBlobData.WeeklyDetails[weekNum].LevelDetails.ContainsKey(level))
                {
                    TryCreateLevelData(weekNum, level);
                }
                
                // Zero means not yet won. If the play count is still 0 when this runs, the stored
                // value stays 0 and the level remains unwon.
                if (_progressionBlobData.WeeklyDetails[weekNum].LevelDetails[level].LevelAttemptsToFirstWin == 0)
                {
                    _progressionBlobData.WeeklyDetails[weekNum].LevelDetails[level].LevelAttemptsToFirstWin = _progressionBlobData.WeeklyDetails[weekNum].LevelDetails[level].LevelPlayCount;
                }
                ContentUpdate();
            }
        }

        /// <summary>
        /// Returns the raw play count, not the attempts to first win, creating the entries on
        /// demand.
        /// </summary>
        public int GetLevelAttempts(int weekNum, int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return 0;
            }

            if (_progressionBlobData.WeeklyDetails != null)
            {
                if (!_progressionBlobData.WeeklyDetails.ContainsKey(weekNum) || !_progressionBlobData.WeeklyDetails[weekNum].LevelDetails.ContainsKey(level))
                {
                    TryCreateLevelData(weekNum, level);
                }
           
                return _progressionBlobData.WeeklyDetails[weekNum].LevelDetails[level].LevelPlayCount;
            }
            return 0;
        }
        
        /// <summary>
        /// Returns 0 for levels never won. Unknown levels are created first, so the read can
        /// request a save.
        /// </summary>
        public int GetLevelAttemptsToFirstWin(int weekNum, int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return 0;
            }
            
            if (_progressionBlobData.WeeklyDetails != null)
            {
                if (!_progressionBlobData.WeeklyDetails.ContainsKey(weekNum) || !_progressionBlobData.WeeklyDetails[weekNum].LevelDetails.ContainsKey(level))
                {
                    TryCreateLevelData(weekNum, level);
                }
                return _progressionBlobData.WeeklyDetails[weekNum].LevelDetails[level].LevelAttemptsToFirstWin;
            }
            return 0;
        }

        /// <summary>
        /// Clears are derived as plays minus fails. For example, 5 plays and 2 fails give 3.
        /// </summary>
        public int GetLevelClears(int weekNum, int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return 0;
            }
            
            if (_progressionBlobData.WeeklyDetails != null)
            {
                if (!_progressionBlobData.WeeklyDetails.ContainsKey(weekNum) || !_progressionBlobData.WeeklyDetails[weekNum].LevelDetails.ContainsKey(level))
                {
                    TryCreateLevelData(weekNum, level);
                }
                return _progressionBlobData.WeeklyDetails[weekNum].LevelDetails[level].LevelPlayCount - _progressionBlobData.WeeklyDetails[weekNum].LevelDetails[level].TotalCountFail;
            }
            return 0;
        }

        /// <summary>
        /// Counts, across all weeks, the levels whose LevelAttemptsToFirstWin is nonzero. It
        /// creates no entries and requests no save.
        /// </summary>
        public int GetTotalLevelsCleared()
        {
            int totalCleared = 0;
            foreach (WeekData weekData in _progressionBlobData.WeeklyDetails.Values)
            {
                foreach (LevelData levelData in weekData.LevelDetails.Values)
                {
                    if (levelData.LevelAttemptsToFirstWin != 0)
                    {
                        totalCleared++;
                    }
                }
            }
            return totalCleared;
        }

        /// <summary>
        /// A week with no entry yields 0 and is not created, unlike most week lookups in this
        /// class.
        /// </summary>
        public int GetTotalLevelsClearedForWeek(int week)
        {
            int totalCleared = 0;
            if (_progressionBlobData.WeeklyDetails.ContainsKey(week))
            {
                foreach (LevelData levelData in _progressionBlobData.WeeklyDetails[week].LevelDetails.Values)
                {
                    if (levelData.LevelAttemptsToFirstWin != 0)
                    {
                        totalCleared++;
                    }
                }
            }
            return totalCleared;
        }

        /// <summary>
        /// Counts only stickers stored as true for the week. A missing week yields 0 without
        /// creating it.
        /// </summary>
        public int GetTotalSticketsCollectedForWeek(int week)
        {
            int totalCleared = 0;
            if (_progressionBlobData.WeeklyDetails.ContainsKey(week))
            {
                foreach (bool stickerCollected in _progressionBlobData.WeeklyDetails[week].StickerCollected.Values)
                {
                    if (stickerCollected)
                    {
                        totalCleared++;
                    }
                }
            }
            return totalCleared;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Writes only while the stored value is 0, so the first recorded day is kept. The value is
        /// the PSUtil day difference between the current timestamp and timestamp 0.
        /// </summary>
        public void SetDailyChallengeFirstOpened()
        {
            if (_progressionBlobData.DailyChallengeFirstOpenedDayNum == 0)
            {
                _progressionBlobData.DailyChallengeFirstOpenedDayNum = PSUtil.GetDaysDiffBetweenTimestamps(PSUtil.GetCurrentTimestamp(), 0, true);
                ContentUpdate();
            }
        }

        /// <summary>
        /// Returns 0 both when content is not loaded and when the first-open day was never set.
        /// </summary>
        public long GetDailyChallengeFirstOpened()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return 0;
            }
            
            return _progressionBlobData.DailyChallengeFirstOpenedDayNum;
        }
        
        /// <summary>
        /// Returns how many times the intro popup has been counted;
        /// IncDailyChallengeIntroPopupShowCount adds to it.
        /// </summary>
        public int GetDailyChallengeIntroPopupShowCount()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return 0;
            }
            
            return _progressionBlobData.DailyChallengeIntroPopupShownCount;
        }

        /// <summary>
        /// Adds one to the intro popup count and requests a save.
        /// </summary>
        public void IncDailyChallengeIntroPopupShowCount()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }
            
            _progressionBlobData.DailyChallengeIntroPopupShownCount++;
            ContentUpdate();
        }

        /// <summary>
        /// Returns 0 after logging if content is not loaded, the same value as an unset field.
        /// </summary>
        public int GetLastDailyChallengePlayed()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return 0;
            }
            
            return _progressionBlobData.LastDailyChallengePlayed;
        }

        /// <summary>
        /// Overwrites the stored value with the argument as given and requests a save.
        /// </summary>
        public void SetLastDailyChallengePlayed(int lastDailyChallengePlayed)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }
            
            _progressionBlobData.LastDailyChallengePlayed = lastDailyChallengePlayed;
            ContentUpdate();
        }

        /// <summary>
        /// Returns false after logging if content is not loaded.
        /// </summary>
        public bool GetDailyChallengeIntroPopupOnLevelOutroShown()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return false;
            }
            
            return _progressionBlobData.DailyChallengeIntroPopupOnLevelOutroShown;
        }

        /// <summary>
        /// Stores the flag as given, whether true or false, and requests a save.
        /// </summary>
        public void SetDailyChallengeIntroPopupOnLevelOutroShown(bool dailyChallengeIntroPopupOnLevelOutroShown)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }
            
            _progressionBlobData.DailyChallengeIntroPopupOnLevelOutroShown = dailyChallengeIntroPopupOnLevelOutroShown;
            ContentUpdate();
        }

        /// <summary>
        /// Returns the stored flag unchanged; the value is only what the setter last stored.
        /// </summary>
        public bool GetDailyChallengeStickerPopupShownToday()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return false;
            }
            
            return _progressionBlobData.StickerIntroPopupShownToday;
        }

        /// <summary>
        /// Stores the flag as given and requests a save.
        /// </summary>
        public void SetDailyChallengeStickerPopupShownToday(bool stickerIntroPopupShownToday)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }
            
            _progressionBlobData.StickerIntroPopupShownToday = stickerIntroPopupShownToday;
            ContentUpdate();
        }

        /// <summary>
        /// Returns false after logging if content is not loaded.
        /// </summary>
        public bool GetDailyChallengeHowToPlayShow()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return false;
            }
            
            return _progressionBlobData.HowToPlayShown;
        }

        /// <summary>
        /// Stores the flag as given and requests a save.
        /// </summary>
        public void SetDailyChallengeHowToPlayShow(bool howToPlayShown)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return;
            }
            
            _progressionBlobData.HowToPlayShown = howToPlayShown;
            ContentUpdate();
        }
        /// <summary>
        /// True only when the level's reward entry exists and is true. An unknown group is created
        /// on demand, which requests a save.
        /// </summary>
        public bool GetGroupRewardCollected(int groupNum, int levelNum)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
                return false;
            }
            
            if (!_progressionBlobData.WeeklyDetails.ContainsKey(groupNum))
            {
                TryCreateWeekData(groupNum);
            }

            WeekData _weekData = _progressionBlobData.WeeklyDetails[groupNum];

            return _weekData.RewardsCollected.ContainsKey(levelNum) && _weekData.RewardsCollected[levelNum];
        }

        /// <summary>
        /// Adds a true reward entry for the level on the first call only. A repeat call logs an
        /// error and leaves the entry as it was.
        /// </summary>
        public void UpdateLevelRewardCollected(int weekNum, int levelNum)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError($"{TAG} content is not loaded");
            }
            
            if (!_progressionBlobData.WeeklyDetails.ContainsKey(weekNum))
            {
                TryCreateWeekData(weekNum);
            }
            
            if (!_progressionBlobData.WeeklyDetails[weekNum].RewardsCollected.ContainsKey(levelNum))
            {
                _progressionBlobData.WeeklyDetails[weekNum].RewardsCollected.Add(levelNum,true);
            }
            else
            {
                Debug.LogError("trying to grant reward for level which is already granted");
            }
            // The save is requested whether or not a new entry was added.
            ContentUpdate();
        }
    }
}
