/*
 * Keeps the player's persisted attributes (level starts, wins and fails, login streak, powerup
 * counts, zen points, daily reward, force-update and per-day puzzle counters) behind properties
 * that read and write straight through to AttributesDataManager, holding no copies of their own.
 * The constructor resolves its collaborators from DependencyProvider and subscribes to two feeds.
 * InventoryDataManager's PowerUpQuantity event mirrors powerup counts into the undo, magic and
 * shuffle fields. The SignalLevelWon signal refreshes the completed-level and completed-chapter
 * totals from ProgressionBlobManager. SetLastLogin compares each new login timestamp with the
 * stored one before overwriting it, which is how the consecutive-days streak is kept.
 */
using Data.Persistence.PersistenceManagers;
using static Signals.GameBoardSignals;
using ObsaRio.DependencyManagement;
using TripleRoyale.Powerup;

namespace Managers
{
    public class AttributesManager : System.IDisposable
    {
        #region EXTERNAL REFERENCES

        private readonly SignalBus.SignalBus _signalBus;
        /// <summary>
        /// Every getter and setter below delegates to this object; nothing is cached, so each read
        /// reflects whatever is persisted at that moment.
        /// </summary>
        private  AttributesDataManager _attributesPersistence;
        private ProgressionBlobManager _progressionBlobManager;
        private readonly InventoryDataManager _inventoryDataManager;

        #endregion


        #region CONSTRUCTOR

        public AttributesManager()
        {

             _attributesPersistence = DependencyProvider.GetInstanceAsSingle<AttributesDataManager>();
             _progressionBlobManager = DependencyProvider.GetInstanceAsSingle<ProgressionBlobManager>();
             _inventoryDataManager = DependencyProvider.GetInstanceAsSingle<InventoryDataManager>();
             // Each quantity change is routed to SetPowerUpInventory, so the attribute fields
             // follow the inventory without any caller having to copy them.
             _inventoryDataManager.PowerUpQuantity += SetPowerUpInventory;

            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            // The handler stays registered for the life of this object, and each win triggers a
            // recount.
            _signalBus.Register<SignalLevelWon>(LevelCompleteHandler);
        }

        /// <summary>
        /// The totals are recomputed from progression data rather than incremented here, so they
        /// always equal what ProgressionBlobManager reports after the win.
        /// </summary>
        void LevelCompleteHandler(SignalLevelWon obj)
        {
            LevelsCompleted = _progressionBlobManager.GetTotalLevelsCleared();
            ChaptersCompleted = _progressionBlobManager.GetTotalChaptersCleared();
        }
        #endregion

        #region Getter and Setters
        /// <summary>
        /// The level counters have getters only; this class never changes them.
        /// </summary>
        public int TotalLevelStarts
        {
            get
            {
                return _attributesPersistence.GetTotalLevelStarts();
            }
        }

        public int TotalLevelWins
        {
            get
            {
                return _attributesPersistence.GetTotalLevelWins();
            }
        }

        public int TotalLevelFails
        {
            get
            {
                return _attributesPersistence.GetTotalLevelFails();
            }
        }

        /// <summary>
        /// Normally maintained by SetLastLogin, but the public setter lets callers overwrite the
        /// streak directly.
        /// </summary>
        public int ConsecutiveDaysPlayed {
            get
            {
                return _attributesPersistence.GetConsecutiveDaysPlayed();
            }

            set
            {
                _attributesPersistence.SetConsecutiveDaysPlayed(value);
            }
        }

        public long LastLogin
        {
            get
            {
                return _attributesPersistence.GetLastLogin();
            }
        }

        /// <summary>
        /// Write-only here: the index is stored but never read back through this class.
        /// </summary>
        public int CurrentLevel
        {
            set
            {
                _attributesPersistence.SetCurrentLevelIndex(value);
            }
        }

        /// <summary>
        /// Writes the persisted world index, so chapter and world are the same stored value.
        /// </summary>
        public int CurrentChapter
        {
            set
            {
                 _attributesPersistence.SetCurrentWorldIndex(value);
            }
        }

        public int LevelsCompleted
        {
            get
            {
                return _attributesPersistence.GetLevelsCompleted();
            }
            set
            {
                _attributesPersistence.SetLevelsCompleted(value);
            }
        }

        public int ChaptersCompleted
        {
            get
            {
                return _attributesPersistence.GetChaptersCompleted();
            }
            set
            {
                _attributesPersistence.SetChaptersCompleted(value);
            }
        }

        /// <summary>
        /// Updates the streak from the whole-day difference between the new timestamp and the
        /// stored one, then saves the new timestamp. A difference of exactly 1 extends the streak,
        /// e.g. 4 becomes 5. More than 1 restarts it at 1. A difference of 0 or below leaves it
        /// unchanged, so several logins on the same day count once.
        /// </summary>
        public void SetLastLogin(long timestamp)
        {
            // A stored value of 0 is treated as no previous login: the streak is left at its
            // persisted value and only the timestamp is saved.
            if (LastLogin != 0)
            {
                long daysBetweenLogins = PSUtil.GetDaysDiffBetweenTimestamps(timestamp, LastLogin,false);
                
                if (daysBetweenLogins == 1)
                {
                    // Read-modify-write through the persistence getter and setter, which adds one
                    // to the stored count.
                    ConsecutiveDaysPlayed++;
                }
                else if (daysBetweenLogins > 1)
                {
                    ConsecutiveDaysPlayed = 1;
                }
            }

            // Saved last and on every call, so the comparison above always sees the previous login
            // and never the one being recorded.
            _attributesPersistence.SetLastLogin(timestamp);
        }

        public int UndoInventory
        {
            get
            {
                return _attributesPersistence.GetUndoInventory();
            }
            set
            {
                _attributesPersistence.SetUndoInventory(value);
            }
        }

        public int MagicInventory
        {
            get
            {
                return _attributesPersistence.GetMagicInventory();
            }
            set
            {
                _attributesPersistence.SetMagicInventory(value);
            }
        }

        public int ShuffleInventory
        {
            get
            {
                return _attributesPersistence.GetShuffleInventory();
            }
            set
            {
                _attributesPersistence.SetShuffleInventory(value);
            }
        }

        /// <summary>
        /// The quantity replaces the stored count rather than being added to it. Wand maps to the
        /// magic field, and any other powerup type is ignored.
        /// </summary>
        private void SetPowerUpInventory(PowerUpType powerUpType, int quantity)
        {
            switch (powerUpType)
            {
                case PowerUpType.Wand:
                    MagicInventory = quantity;
                    break;
                case PowerUpType.Shuffle:
                    ShuffleInventory = quantity;
                    break;
                case PowerUpType.Undo:
                    UndoInventory = quantity;
                    break;
            }
        }

        public int ZenPoints
        {
            get
            {
                return _attributesPersistence.GetTotalZenPoints();
            }
            set
            {
                _attributesPersistence.SetTotalZenPoints(value);
            }
        }

        public long DailyRewardCollectedDay
        {
            get
            {
                return _attributesPersistence.GetLastDailyRewardCollectedDay();
            }
            set
            {
                _attributesPersistence.SetLastDailyRewardCollectedDay(value);
            }
        }

        public int DailyRewardCollectedStreak
        {
            get
            {
                return _attributesPersistence.GetDailyRewardCollectedStreak();
            }
            set
            {
                _attributesPersistence.SetDailyRewardCollectedStreak(value);
            }
        }
        public int ForceUpdatePopupSurfacingCount
        {
            get
            {
                return _attributesPersistence.GetForceUpdatePopupSurfacingCount();
            }
            set
            {
                _attributesPersistence.SetForceUpdatePopupSurfacingCount(value);
            }
        }
        public long LastSeenForceUpdatePopup
        {
            get
            {
                return _attributesPersistence.GetLastSeenForceUpdatePopup();
            }
            set
            {
                _attributesPersistence.SetLastSeenForceUpdatePopup(value);
            }
        }

        public int SoftForceUpdateSavedRuntimeValue
        {
            get
            {
                return _attributesPersistence.GetSoftForceUpdateSavedRuntimeValue();
            }
            set
            {
                _attributesPersistence.SetSoftForceUpdateSavedRuntimeValue(value);
            }
        }

        /// <summary>
        /// The per-day counters are incremented and reset inside the persistence layer; nothing in
        /// this class resets them when a day changes.
        /// </summary>
        public int GetPuzzleStartsPerDay()
        {
            return _attributesPersistence.GetPuzzleStartsPerDay();
        }
        
        public void IncrementPuzzleStartsPerDay()
        {
            _attributesPersistence.IncrementPuzzleStartsPerDay();
        }
        
        public void ResetPuzzleStartsPerDay()
        {
            _attributesPersistence.ResetPuzzleStartsPerDay();
        }
        
        public int GetPuzzleClearsPerDay()
        {
            return _attributesPersistence.GetPuzzleClearsPerDay();
        }
        
        public void IncrementPuzzleClearsPerDay()
        {
            _attributesPersistence.IncrementPuzzleClearsPerDay();
        }
        
        public void ResetPuzzleClearsPerDay()
        {
            _attributesPersistence.ResetPuzzleClearsPerDay();
        }
        #endregion

        public void Dispose()
        {
        }


    }
}
