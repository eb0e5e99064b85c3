/*
 * Wraps one AttributesData object, bound through SetContent, and gives typed getters and setters
 * for player counters, item inventories, timestamps, daily-reward data and force-update popup
 * bookkeeping. Every getter, setter, incrementer and reset first checks IsContentLoaded; if
 * nothing is bound it logs an error, getters return zero and writers return without changing
 * anything. Each successful write then calls ContentUpdate, which asks the Game instance for a
 * data save, so every single-field change produces its own save request. Most integer setters
 * clamp to zero or above, while the zen points, daily-reward, popup and runtime-value setters
 * store what they are given.
 */
namespace Data.Persistence.PersistenceManagers
{
    using DataManagers.DataPersistence;
    using Data.Persistence.Blob.BlobData.Player;
    using UnityEngine;

    /// <summary>
    /// Meets IDataPersistenceManager through SetContent, IsContentLoaded and ContentUpdate; Dispose
    /// has nothing to release.
    /// </summary>
    public class AttributesDataManager : IDataPersistenceManager, System.IDisposable
    {
        /// <summary>
        /// Prefix on every error log, so messages from this manager can be told apart from those of
        /// other managers.
        /// </summary>
        private const string TAG = "[AttributesDataManager]";
        /// <summary>
        /// Set once in the constructor and used only by ContentUpdate to ask for a save.
        /// </summary>
        private readonly Game _gameManager;
        /// <summary>
        /// Stays null until SetContent runs, and null is exactly what IsContentLoaded tests, so all
        /// accessors do nothing before binding; because the null check only compiles for a
        /// reference type, writes here change the same object the caller passed in.
        /// </summary>
        private AttributesData _attributesData;

        public AttributesDataManager(Game game)
        {
            _gameManager = game;
        }

        public void SetContent(params object[] arguments)
        {
            // Only the first argument is read and cast directly: an empty array throws
            // IndexOutOfRangeException, an argument of another type throws InvalidCastException,
            // and a null first argument leaves the manager unloaded.
            _attributesData = (AttributesData) arguments[0];
        }

        public int GetTotalLevelStarts()
        {
            if (!IsContentLoaded())
            {
                // Getters return 0 when unloaded instead of throwing, so callers cannot tell this
                // from a real zero count.
                Debug.LogError(TAG + " content is not loaded");
                return 0;
            }

            return _attributesData.TotalLevelStarts;
        }

        public void IncrementTotalLevelStarts()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Under C#'s default unchecked arithmetic, a count of int.MaxValue plus one wraps to
            // int.MinValue and the clamp turns it into 0; for any smaller count the clamp leaves
            // the incremented value as it is.
            _attributesData.TotalLevelStarts = Mathf.Clamp(_attributesData.TotalLevelStarts + 1, 0, int.MaxValue);
            // A save is requested on every increment, so each level start brings its own save
            // request.
            ContentUpdate();
        }

        public int GetTotalLevelWins()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0;
            }

            return _attributesData.TotalLevelWins;
        }

        public void IncrementTotalLevelWins()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Same increment-then-clamp rule as the level-start counter above.
            _attributesData.TotalLevelWins = Mathf.Clamp(_attributesData.TotalLevelWins + 1, 0, int.MaxValue);
            ContentUpdate();
        }

        public int GetTotalLevelFails()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0;
            }

            return _attributesData.TotalLevelFails;
        }

        public void IncrementTotalLevelFails()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Same increment-then-clamp rule as the level-start counter above.
            _attributesData.TotalLevelFails = Mathf.Clamp(_attributesData.TotalLevelFails + 1, 0, int.MaxValue);
            ContentUpdate();
        }

        public int GetConsecutiveDaysPlayed()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0;
            }

            return _attributesData.ConsecutiveDaysPlayed;
        }

        public void SetConsecutiveDaysPlayed(int count)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Negative input is stored as 0, for example -3 becomes 0; any value of zero or more
            // is kept.
            _attributesData.ConsecutiveDaysPlayed = Mathf.Clamp(count, 0, int.MaxValue);
            ContentUpdate();
        }

        public long GetLastLogin()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0L;
            }

            return _attributesData.LastLogin;
        }

        public void SetLastLogin(long ts)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Stored as given with no clamp, unlike the counters, so whatever unit the caller uses
            // is kept.
            _attributesData.LastLogin = ts;
            ContentUpdate();
        }

        public void SetCurrentLevelIndex(int level)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Negative level indices are clamped to 0 before storing.
            _attributesData.CurrentLevel = Mathf.Clamp(level, 0, int.MaxValue);
            ContentUpdate();
        }

        public void SetCurrentWorldIndex(int chapter)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // The world index is written into the CurrentChapter field, clamped to 0 or above.
            _attributesData.CurrentChapter = Mathf.Clamp(chapter, 0, int.MaxValue);
            ContentUpdate();
        }

        public void SetLevelsCompleted(int levels)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Stored clamped to 0 or above; GetLevelsCompleted reads the same field back.
            _attributesData.LevelsCompleted = Mathf.Clamp(levels, 0, int.MaxValue);
            ContentUpdate();
        }

        public int GetChaptersCompleted()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0;
            }

            return _attributesData.ChaptersCompleted;
        }

        public void SetChaptersCompleted(int chapters)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Negative chapter counts are stored as 0.
            _attributesData.ChaptersCompleted = Mathf.Clamp(chapters, 0, int.MaxValue);
            ContentUpdate();
        }

        public int GetLevelsCompleted()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0;
            }

            return _attributesData.LevelsCompleted;
        }

        public int GetUndoInventory()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0;
            }

            return _attributesData.UndoInventory;
        }

        public void SetUndoInventory(int undoInventory)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // MagicInventory, ShuffleInventory and UndoInventory are summed when OutOfSyncManager
            // compares local and server play blobs, so these values can decide which copy is kept.
            _attributesData.UndoInventory = Mathf.Clamp(undoInventory, 0, int.MaxValue);
            ContentUpdate();
        }

        public int GetMagicInventory()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0;
            }

            return _attributesData.MagicInventory;
        }

        public void SetMagicInventory(int magicInventory)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Clamped like the undo inventory; this value also counts towards the out-of-sync
            // comparison total.
            _attributesData.MagicInventory = Mathf.Clamp(magicInventory, 0, int.MaxValue);
            ContentUpdate();
        }

        public int GetShuffleInventory()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0;
            }

            return _attributesData.ShuffleInventory;
        }

        public void SetShuffleInventory(int shuffleInventory)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Clamped like the other two inventories, for example -1 is stored as 0.
            _attributesData.ShuffleInventory = Mathf.Clamp(shuffleInventory, 0, int.MaxValue);
            ContentUpdate();
        }

        public int GetTotalZenPoints()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0;
            }

            return _attributesData.ZenPoints;
        }

        public void SetTotalZenPoints(int zenPoints)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // No clamp here, so a negative value is stored unchanged.
            _attributesData.ZenPoints = zenPoints;
            ContentUpdate();
        }

        public long GetLastDailyRewardCollectedDay()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0L;
            }

            return _attributesData.DailyRewardCollectedDay;
        }

        public void SetLastDailyRewardCollectedDay(long dailyRewardCollectedDay)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Stored unchanged; the getter returns 0L when unloaded, which also matches an unset
            // field.
            _attributesData.DailyRewardCollectedDay = dailyRewardCollectedDay;
            ContentUpdate();
        }

        public int GetDailyRewardCollectedStreak()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0;
            }

            return _attributesData.DailyRewardStreak;
        }

        public void SetDailyRewardCollectedStreak(int dailyRewardCollectedStreak)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Streak is stored without a clamp, unlike the other counters.
            _attributesData.DailyRewardStreak = dailyRewardCollectedStreak;
            ContentUpdate();
        }

        public bool IsContentLoaded()
        {
            // Checks only that an object is bound; it does not look at any field values.
            return _attributesData != null;
        }

        public void ContentUpdate()
        {
            // Persistence is handed off to Game.RequestDataSave; this manager writes nothing
            // itself.
            _gameManager.RequestDataSave();
        }

        public long GetLastSeenForceUpdatePopup()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0L;
            }

            return _attributesData.LastSeenForceUpdatePopup;
        }

        public void SetLastSeenForceUpdatePopup(long day)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Stored unchanged and followed by a save request, like the other setters.
            _attributesData.LastSeenForceUpdatePopup = day;
            ContentUpdate();
        }

        public int GetForceUpdatePopupSurfacingCount()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0;
            }

            return _attributesData.ForceUpdatePopupSurfacingCount;
        }

        public void SetForceUpdatePopupSurfacingCount(int day)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // The argument is stored unclamped as the surfacing count.
            _attributesData.ForceUpdatePopupSurfacingCount = day;
            ContentUpdate();
        }

        public int GetSoftForceUpdateSavedRuntimeValue()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0;
            }

            return _attributesData.SoftForceUpdateSavedRuntimeValue;
        }

        public void SetSoftForceUpdateSavedRuntimeValue(int version)
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // The argument is stored unclamped as the runtime value.
            _attributesData.SoftForceUpdateSavedRuntimeValue = version;
            ContentUpdate();
        }

        public int GetPuzzleStartsPerDay()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0;
            }

            return _attributesData.NormalPuzzleStartsPerDay;
        }

        public void IncrementPuzzleStartsPerDay()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Plain increment without the clamp the total counters use.
            _attributesData.NormalPuzzleStartsPerDay++;
            ContentUpdate();
        }

        public void ResetPuzzleStartsPerDay()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Reset writes zero and still asks for a save; when to reset is up to callers.
            _attributesData.NormalPuzzleStartsPerDay = 0;
            ContentUpdate();
        }

        public int GetPuzzleClearsPerDay()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return 0;
            }

            return _attributesData.NormalPuzzleClearsPerDay;
        }

        public void IncrementPuzzleClearsPerDay()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Plain increment, matching the per-day starts counter.
            _attributesData.NormalPuzzleClearsPerDay++;
            ContentUpdate();
        }

        public void ResetPuzzleClearsPerDay()
        {
            if (!IsContentLoaded())
            {
                Debug.LogError(TAG + " content is not loaded");
                return;
            }

            // Sets the per-day clears counter back to zero and asks for a save.
            _attributesData.NormalPuzzleClearsPerDay = 0;
            ContentUpdate();
        }
        
        /// <summary>
        /// Nothing to release: no subscriptions, handles or owned resources.
        /// </summary>
        public void Dispose()
        {
            // do nothing
        }
    }
}
