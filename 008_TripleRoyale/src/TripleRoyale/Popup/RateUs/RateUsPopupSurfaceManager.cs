/*
 * Decides whether the rate-us popup may surface now. It combines an experiment variant, a runtime
 * unlock level, the saved rating and appearance state, and progress in the current session. Hard
 * gates are checked first. After that, the second showing needs the player to be at least on
 * cohort day 1, and later showings need a growing number of days since the previous showing.
 */
using System.Collections.Generic;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using Managers;

namespace TripleRoyale.Popup.RateUs
{
    public class RateUsPopupSurfaceManager
    {
        private const string RATE_US_RUNTIME_KEY = "rtul";
        private const string EXPERIMENT_NAME = "rateUs";
        private const int UNLOCK_LEVEL = 12;
        private const int LEVELS_TO_IN_CURRENT_SESSION = 3;
        
        private readonly GameStateManager _gameStateManager;
        private readonly LevelManager _levelManager;
        
        private readonly int _variant;
        private readonly int _unlockLevel;
        
        /// <summary>
        /// Each entry is the number of days that must be exceeded, indexed by appearance count
        /// minus one.
        /// </summary>
        private readonly List<long> DAYS_TO_SHOW_RATE_US = new List<long>()
        {
            0,
            2,
            4,
            8,
            12
        };

        /// <summary>
        /// The unlock level defaults to 12 when the runtime supplies no value.
        /// </summary>
        public RateUsPopupSurfaceManager()
        {
            _gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _variant = ExperimentWrapper.Instance.GetChosenVariant(EXPERIMENT_NAME);
            _unlockLevel = RuntimeWrapper.GetRuntimeValue(RATE_US_RUNTIME_KEY, UNLOCK_LEVEL);
        }
        
        /// <summary>
        /// It returns false for variant 0, a player who has already rated, no connection, fewer
        /// than 3 levels won this session, or a latest level below the unlock level.
        /// </summary>
        public bool ShouldShowRateUsPopup()
        {
            if (_variant == 0 ||
                _gameStateManager.HasPlayerRated() ||
                !ConnectionWrapper.IsInternetConnected(false) ||
                GetLevelsPlayedToday() < LEVELS_TO_IN_CURRENT_SESSION ||
                !IsUnlockLevelReached()
            )
            {
                return false;
            }

            if (_gameStateManager.GetAppearanceCount() == 1)
            {
                return IsPlayerAtLeastD1();
            }

            return HasDaysPassedSinceLastAppearance();
        }

        private int GetLevelsPlayedToday()
        {
            return _levelManager.GetLevelsWonInCurrentSession();
        }
        
        private bool IsUnlockLevelReached()
        {
            return _levelManager.GetLatestLevel() >= _unlockLevel;
        }

        private bool IsPlayerAtLeastD1()
        {
            return _gameStateManager.GetCohortDay() >= 1;
        }

        /// <summary>
        /// For example, with an appearance count of 3, entry 2 applies (4 days), so at least 5
        /// whole days must have passed. Once the count goes past 5, this always returns false and
        /// the popup stops surfacing.
        /// </summary>
        private bool HasDaysPassedSinceLastAppearance()
        {
            long daysSinceLastAppearance = CalculateDaysSinceLastAppearance();
            int appearanceCount = _gameStateManager.GetAppearanceCount();

            if (appearanceCount <= DAYS_TO_SHOW_RATE_US.Count)
            {
                long daysDiffRequired = DAYS_TO_SHOW_RATE_US[appearanceCount - 1];
                return daysSinceLastAppearance > daysDiffRequired;
            }

            return false;
        }

        /// <summary>
        /// With no stored timestamp this yields 0 days, which never exceeds any threshold in the
        /// list.
        /// </summary>
        private long CalculateDaysSinceLastAppearance()
        {
            var lastAppearanceTimestamp = _gameStateManager.GetRateUsAppearanceTimeStamp();
            
            if (lastAppearanceTimestamp == 0)
            {
                return 0;
            }
            
            return PSUtil.GetDaysDiffBetweenTimestamps(
                       PSUtil.GetCurrentTimestamp(), 
                       lastAppearanceTimestamp,
                       false
                   );
        }
        
        public void Dispose()
        {
            // No resources to dispose in this implementation
        }
    }
}
