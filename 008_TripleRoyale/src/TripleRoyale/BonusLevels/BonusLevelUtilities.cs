/*
 * Turns the bonus-level feature on only when the "bonus_levels" experiment reports variant 1, and
 * wraps the managers that feature needs. The constructor resolves the shared singletons, listens
 * for level wins and asks to hear about experiment syncs. InitializeAsync creates and binds the
 * game data manager, awaits its setup, then builds the config manager from it. The flags
 * _isInitializing and _isInitialized stop a sync callback from starting a second setup. Most
 * public getters and queries read the config manager directly, so they need a finished setup,
 * while IsLevelEligibleToSurfaceBonusLevel and OnLevelWin check the unlock first.
 */
using System;
using System.Threading.Tasks;
using Data.ConfigData.BaseClasses;
using Data.ConfigData.BonusLevelsConfigData;
using Managers;
using ObsaRio.DependencyManagement;
using static Signals.GameBoardSignals;
using SignalBus;
using TripleRoyale.GameBoard;

namespace TripleRoyale.BonusLevels
{
    public class BonusLevelUtilities : IDisposable
    {
        #region private_members
        
        /// <summary>
        /// Both managers stay null until InitializeAsync runs with variant 1 and its awaited setup
        /// completes.
        /// </summary>
        private BonusLevelsGameDataManager _bonusLevelGameDataManager;
        private BonusLevelsLevelConfigDataManager _bonusLevelConfigDataManager;
        
        private readonly LevelManager _levelManager;
        private readonly SignalBus.SignalBus _signalBus;
        private readonly GameModeManager _gameModeManager;
        /// <summary>
        /// Re-read on each InitializeAsync call; only the value 1 enables the feature.
        /// </summary>
        private int _variant;
        private bool _isInitialized;
        private bool _isInitializing;
        
        private const string EXPERIMENT_KEY = "bonus_levels";
        

        #endregion

        public BonusLevelUtilities()
        {
            _levelManager = DependencyProvider.GetInstanceAsSingle<LevelManager>();
            _signalBus = DependencyProvider.GetInstanceAsSingle<SignalBus.SignalBus>();
            _signalBus.Register<SignalLevelWon>(OnLevelWin);
            _gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();
            // A sync callback starts InitializeAsync only when no setup has finished and none is
            // in progress.
            ExperimentWrapper.Instance.RegisterForExperimentSyncCallback(OnExperimentRefreshed);
        }

        #region public_methods

        /// <summary>
        /// Experiment sync may arrive before or after the first InitializeAsync call; this retries
        /// until the variant becomes 1. The task is awaited, so its exceptions surface.
        /// </summary>
        private async void OnExperimentRefreshed(object[] args)
        {
            if (!_isInitialized && !_isInitializing)
            {
                await InitializeAsync();
            }
        }
        
        public async Task InitializeAsync()
        {
            // Any variant other than 1 leaves the managers unset and both flags unchanged, so the
            // feature stays locked.
            _variant = ExperimentWrapper.Instance.GetChosenVariant(EXPERIMENT_KEY);
            
            if (_variant == 1)
            {
                // Set before the first await so that an experiment sync arriving while setup is
                // suspended does not start a second one.
                _isInitializing = true;
                try
                {
                    // The game data manager is bound as a singleton and fully initialized before
                    // the config manager is built from it.
                    _bonusLevelGameDataManager = DependencyProvider.BindInstanceAsSingle(new BonusLevelsGameDataManager(this));
                    await _bonusLevelGameDataManager.Initialize();
                    _bonusLevelConfigDataManager = new BonusLevelsLevelConfigDataManager(_bonusLevelGameDataManager);
                    // Set only after both managers exist; if Initialize throws, finally clears
                    // _isInitializing and this stays false, so a later sync can try again.
                    _isInitialized = true;
                }
                finally
                {
                    _isInitializing = false;
                }
            }
        }

        /// <summary>
        /// Requires a finished setup, otherwise the config manager is still null.
        /// </summary>
        public async Task LoadEntireConfig()
        {
            await _bonusLevelConfigDataManager.LoadEntireConfig();
        }
        
        public BonusLevelsGameDataManager GetBonusLevelGameDataManager()
        {
            return _bonusLevelGameDataManager;
        }
        
        public BonusLevelsLevelConfigDataManager GetBonusLevelsLevelConfigDataManager()
        {
            return _bonusLevelConfigDataManager;
        }

        /// <summary>
        /// Returns false while locked; once unlocked, all three must hold: normal gameplay mode,
        /// the first clear of this level, and the config's rule given the player's current bonus
        /// level.
        /// </summary>
        public bool IsLevelEligibleToSurfaceBonusLevel(int normalLevelNumber)
        {
            if (!IsFeatureUnlocked())
                return false;
            
            return _gameModeManager.GetGameMode() == GameplayModes.NormalGamePlay &&
                   _levelManager.IsFirstClearForLevel(normalLevelNumber) &&
                   _bonusLevelConfigDataManager.IsLevelEligibleToSurfaceBonusLevel(normalLevelNumber, _bonusLevelGameDataManager.GetCurrentLevel());
        }

        /// <summary>
        /// Returns the configured Time for Timed and TimedHiddenTiles objectives, and 0 for a null
        /// config or any other objective.
        /// </summary>
        public int GetTimeValueForBonusLevel(BaseLevelConfigData baseLevelConfigData)
        {
            if (baseLevelConfigData == null)
                return 0;
            
            var bonusLevelConfigData = baseLevelConfigData as BonusLevelConfigData;
            var bonusLevelObjectiveType = bonusLevelConfigData.LevelObjectiveParameter.LevelObjective;
            switch (bonusLevelObjectiveType)
            {
                case BonusLevelObjectives.Timed:
                    var timedBonusLevelObjectiveParameter = bonusLevelConfigData.LevelObjectiveParameter as TimedBonusLevelObjectiveParameter;
                    return timedBonusLevelObjectiveParameter.Time;
                case BonusLevelObjectives.TimedHiddenTiles:
                    var timedHiddenTileBonusLevelConfigData = bonusLevelConfigData.LevelObjectiveParameter as TimedHiddenTileBonusLevelObjectiveParameter;
                    return timedHiddenTileBonusLevelConfigData.Time;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// True only for the two timed objectives, the same cases in which
        /// GetTimeValueForBonusLevel returns a time.
        /// </summary>
        public bool IsTimerEligibleInBonusLevel(BaseLevelConfigData levelConfigData)
        {
            if (levelConfigData == null)
                return false;
            
            var bonusLevelConfigData = levelConfigData as BonusLevelConfigData;
            var bonusLevelObjectiveType = bonusLevelConfigData.LevelObjectiveParameter.LevelObjective;
            switch (bonusLevelObjectiveType)
            {
                case BonusLevelObjectives.Timed:
                case BonusLevelObjectives.TimedHiddenTiles:
                    return true;
                default:
                    return false;
            }
        }

        public int GetTotalLevels()
        {
            return _bonusLevelConfigDataManager.TotalLevels;
        }

        /// <summary>
        /// Maps the count of normal levels cleared to the next bonus level through the config
        /// manager.
        /// </summary>
        public int GetLatestLevel()
        {
            var highestLevelCleared = _levelManager.GetTotalLevelsClearedForNormalChallengee();
            return _bonusLevelConfigDataManager.GetNextBonusLevel(highestLevelCleared);
        }

        private bool IsFeatureUnlocked()
        {
            return _variant == 1 && IsInitialized();
        }
   
        #endregion

        private bool IsInitialized()
        {
            return _isInitialized;
        }

        /// <summary>
        /// On each win after unlock, looks up the index of the latest bonus level; an index of -1
        /// (not found) or 2 and above calls LoadNextLevel, while 0 and 1 skip loading.
        /// </summary>
        private void OnLevelWin(SignalLevelWon signalLevelWon)
        {
            if (!IsFeatureUnlocked())
                return;
            
            var currentBonusLevel = GetLatestLevel();
            var bonusLevelIndex = _bonusLevelConfigDataManager.GetIndexOfBonusLevel(currentBonusLevel);
            
            if(bonusLevelIndex == -1 || bonusLevelIndex > 1)
                _bonusLevelConfigDataManager.LoadNextLevel(null);
        }

        /// <summary>
        /// Removes only the level-won listener added in the constructor.
        /// </summary>
        public void Dispose()
        {
            _signalBus.Unregister<SignalLevelWon>(OnLevelWin);
        }
    }
}
