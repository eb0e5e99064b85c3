/*
 * Routes level progression, config lookup and seed choice to whichever game mode is active.
 * Initialize builds and binds the normal and daily challenge data managers, the bonus level
 * utilities and the level 1 config source, then selects the latest level. HandleGameModeChange
 * swaps the shared pair of _gameModeDataManager and _levelConfigDataManager. Most queries and
 * updates afterwards forward to that pair, so their results depend on the mode set last. The
 * preset and seed for the current level are kept in fields. SetDifficultyPresetAndSeed picks them
 * from config, cheat keys may override them, and GetSelectedLevelChosenSeed fills the seed lazily
 * while it is still 0.
 */
using Core;
using Data.ConfigData.BaseClasses;
using Data.ConfigData.DailyChallengeConfigData;
using Data.ConfigData.NormalChallengeConfigData;
using Data.Persistence.PersistenceManagers;
using System;
using Data.Download;
using ObsaRio.DependencyManagement;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using TripleRoyale.BonusLevels;
using TripleRoyale.ContentProvider;
using TripleRoyale.GameBoard;
using TripleRoyale.Reward;
using UnityEngine;

namespace Managers
{
    public class LevelManager : IDisposable
    {
        private NormalChallengeDataManager _normalGameModeDataManager;
        private LevelConfigDataManager _normalLevelConfigDataManager;
        private DailyChallengeDataManager _dailyChallengeGameModeDataManager;
        private DailyChallengeLevelConfigDataManager _dailyChallengeConfigDataManager;
        /// <summary>
        /// Active mode's progression data; assigned only in HandleGameModeChange and read by most
        /// methods below.
        /// </summary>
        private IGameModeDataManager _gameModeDataManager;
        /// <summary>
        /// Active mode's config source, always switched together with _gameModeDataManager.
        /// </summary>
        private ILevelConfigDataManager _levelConfigDataManager;
        private ProgressionBlobManager _progressionBlobManager;
        private ContentProvider _contentProvider;
        private GameModeManager _gameModeManager;
        /// <summary>
        /// Preset for the level being played; values are keys of the config's preset-to-seeds
        /// dictionary.
        /// </summary>
        private int _chosenDifficultyPresetForCurrentLevel;
        /// <summary>
        /// Seed for the level being played; 0 means none is chosen yet, which
        /// GetSelectedLevelChosenSeed treats as a cue to look one up.
        /// </summary>
        private int _chosenSeedForCurrentLevel;
        private Level1ConfigDataManager _level1ConfigDataManager;
        private BonusLevelUtilities _bonusLevelUtilities;
        /// <summary>
        /// Returned by GetSettingsTutorialLevel and not read elsewhere here.
        /// </summary>
        private int TUTORIAL_LEVEL = 1;

        public async System.Threading.Tasks.Task Initialize()
        {
            // Clears any earlier seed so the next GetSelectedLevelChosenSeed call picks a fresh
            // one.
            _chosenSeedForCurrentLevel = 0;
            _progressionBlobManager = DependencyProvider.GetInstanceAsSingle<ProgressionBlobManager>();
            _gameModeManager = DependencyProvider.GetInstanceAsSingle<GameModeManager>();

            // Each data manager is bound as a singleton before it is initialized, and its config
            // manager is built only after that Initialize has completed.
            _normalGameModeDataManager = DependencyProvider.BindInstanceAsSingle(new NormalChallengeDataManager());
            await _normalGameModeDataManager.Initialize();

            _normalLevelConfigDataManager = new LevelConfigDataManager(_normalGameModeDataManager);

            _dailyChallengeGameModeDataManager = DependencyProvider.BindInstanceAsSingle(new DailyChallengeDataManager());
            await _dailyChallengeGameModeDataManager.Initialize();

            _dailyChallengeConfigDataManager = new DailyChallengeLevelConfigDataManager(_dailyChallengeGameModeDataManager);
            // The daily content downloader is bound with both daily managers so other code can
            // fetch it through the provider.
            DependencyProvider.BindInstanceAsSingle(new DailyChallengeContentDownloader(_dailyChallengeGameModeDataManager, _dailyChallengeConfigDataManager));

            await BindBonusLevelsConfigDependencies();

            _gameModeManager.ChangeGameMode(GameplayModes.NormalGamePlay);
            _level1ConfigDataManager = new Level1ConfigDataManager();
            _contentProvider = new ContentProvider();
            // _levelConfigDataManager is assigned only in HandleGameModeChange, so that method
            // must already have run for the normal mode set just above.
            _levelConfigDataManager.LoadCurrentGroupLevelData(null);

            // Starts on the furthest unlocked level of the active mode, stored under its current
            // group.
            SetSelectedLevelIndex(GetLatestLevel());
        }

        private async Task BindBonusLevelsConfigDependencies()
        {
            _bonusLevelUtilities = DependencyProvider.BindInstanceAsSingle(new BonusLevelUtilities());
            await _bonusLevelUtilities.InitializeAsync();
        }

        /// <summary>
        /// Swaps both active managers together so progression and configs always come from the same
        /// mode. Bonus levels take their pair from _bonusLevelUtilities, while Tutorial and any
        /// unlisted mode fall through to the normal pair.
        /// </summary>
        public void HandleGameModeChange()
        {
            switch (_gameModeManager.GetGameMode())
            {
                case GameplayModes.NormalGamePlay:
                    _gameModeDataManager = _normalGameModeDataManager;
                    _levelConfigDataManager = _normalLevelConfigDataManager;
                    break;

                case GameplayModes.DailyChallenge:
                    _gameModeDataManager = _dailyChallengeGameModeDataManager;
                    _levelConfigDataManager = _dailyChallengeConfigDataManager;
                    break;
                case GameplayModes.BonusLevel:
                    _gameModeDataManager = _bonusLevelUtilities.GetBonusLevelGameDataManager();
                    _levelConfigDataManager = _bonusLevelUtilities.GetBonusLevelsLevelConfigDataManager();
                    break;
                default:
                    _gameModeDataManager = _normalGameModeDataManager;
                    _levelConfigDataManager = _normalLevelConfigDataManager;
                    break;
            }
        }

        /// <summary>
        /// Reloading a chapter breaks the existing level config data which causes game to crash
        /// This is a temporary measure to force refresh configs in levelConfigDataManager
        /// </summary>
        public void ForceReloadChapterData(int levelNum)
        {
            // Forcing all level tuning data to reload
            _levelConfigDataManager.LoadGroupData(levelNum, GetChapterForLevel(levelNum), null);
        }

        public int GetLevelsWonInCurrentSession()
        {
            return _progressionBlobManager.GetLevelsWonInCurrentSession();
        }

        /// <summary>
        /// Compares against the last level of the level's own chapter; for a chapter covering 11 to
        /// 20, only 20 gives true.
        /// </summary>
        public bool IsLevelLastLevelOfChapter(int currentLevel)
        {
            int chapter = GetChapterForLevel(currentLevel);
            return GetEndLevelForGroup(chapter) == currentLevel;
        }
        
        /// <summary>
        /// True while the current level is its chapter's last and its attempt count still equals
        /// the attempt of its first win.
        /// </summary>
        public bool IsCurrentChapterMilestoneLevelCompleted()
        {
            int level = GetCurrentLevel();
            return IsLevelLastLevelOfChapter(level) && IsFirstClearForLevel(level);
        }

        /// <summary>
        /// Attempts are read from the current group, not the level's own chapter. Example: a first
        /// win on attempt 3 with 3 attempts so far gives true. A replay raises the count to 4 and
        /// gives false, and 0 attempts always gives false.
        /// </summary>
        public bool IsFirstClearForLevel(int level)
        {
            int attempts = GetAttemptNumberForLevel(GetCurrentGroup(), level);
            return attempts != 0 && attempts == GetAttemptNumberForFirstWin(GetCurrentGroup(), level);
        }

        public bool IsLevelWon(int groupNum, int level)
        {
            return _gameModeDataManager.IsLevelWon(groupNum, level);
        }

        /// <summary>
        /// Levels up to and including the latest level count as unlocked.
        /// </summary>
        public bool IsLevelUnlocked(int level)
        {
            return level <= GetLatestLevel();
        }

        public int GetCurrentLevel()
        {
            return _gameModeDataManager.GetCurrentLevel();
        }

        public int GetLatestLevel()
        {
            return _gameModeDataManager.GetLatestLevel();
        }

        public int GetTotalLevelsCleared()
        {
            return _gameModeDataManager.GetTotalLevelsCleared();
        }
        
        public int GetEndOfContentLevel()
        {
            return _gameModeDataManager.GetEndOfContentLevel();
        }

        public bool IsEndOfContentReached()
        {
            int group = GetCurrentGroup();
            int level = GetCurrentLevel();
            int endLevel = GetEndOfContentLevel();

            // At the end level, the end counts as reached only once that level is won; past it
            // always, before it never. With end level 500: level 499 gives false, 500 unwon false,
            // 500 won true and 501 true.
            return level == endLevel ? IsLevelWon(group, endLevel) : level > endLevel;
        }

        // not using on get because this requires async storage reading operation and
        // we need data synchronously for most of the stuff.
        public void GetLevelConfig(int level, Action<BaseLevelConfigData> callback)
        {
            var gameplayModes = _gameModeManager.GetGameMode();
            // Level 1 of normal play or of Tutorial mode uses its own config source instead of the
            // mode's chapter configs.
            if (level == 1 && (gameplayModes == GameplayModes.NormalGamePlay || gameplayModes == GameplayModes.Tutorial))
            {
                GetConfigForLevel1(callback);
            }
            else
            {
                GetConfigForLevelExcept1(level, callback);
            }
        }

        private void GetConfigForLevelExcept1(int level, Action<BaseLevelConfigData> callback)
        {
            _levelConfigDataManager.GetConfigDataForLevel(level, GetChapterForLevel(level), callback);
        }

        /// <summary>
        /// Takes Action&lt;LevelConfigData&gt;; GetLevelConfig passes its
        /// Action&lt;BaseLevelConfigData&gt;, which delegate contravariance accepts because
        /// LevelConfigData is a BaseLevelConfigData.
        /// </summary>
        private void GetConfigForLevel1(Action<LevelConfigData> callback)
        {
            _level1ConfigDataManager.GetLevel1Config(callback);
        }

        /// <summary>
        /// Decides whether the level uses the easy seed set and writes a tracking family to trackF
        /// only when it returns true. Checks run in order. Variant 0 of first_level_easy always
        /// says no, and a retry within levels 1 to 10 says yes even for ineligible users. Next,
        /// ineligible users and users with a puzzle cleared today get no. Finally, cohort days 1 to
        /// 14 with a prior attempt, or 4 or more attempts, get yes.
        /// </summary>
        private bool ShouldChooseEasySeedPreset(bool isEligibleForEasySeed, out string trackF)
        {
            trackF = string.Empty;

            int group = GetCurrentGroup();
            int level = GetCurrentLevel();

            if (ExperimentWrapper.Instance.GetChosenVariant("first_level_easy") == 0)
            {
                return false; 
            }

            // Set easy preset if user is in the first chapter and has existing level attempts
            int existingAttempts = GetAttemptNumberForLevel(group, level);
            // Example: level 7 with 1 earlier attempt returns true here before eligibility is
            // checked.
            if (level <= 10 && existingAttempts > 0)
            {
                trackF = "chapter1_retry";
                Debug.Log($"DYNAMICDIFFICULTY: Easy preset chosen since user in first chapter and existing level attempts {existingAttempts}");
                return true;
            }

            // If user is not eligible for easy seed, don't choose easy preset
            if (!isEligibleForEasySeed)
            {
                // isEligibleForEasySeed is false on this path, so this returns false.
                return isEligibleForEasySeed;
            }

            var gameStateManager = DependencyProvider.GetInstanceAsSingle<GameStateManager>();
            var attributesManager = DependencyProvider.GetInstanceAsSingle<AttributesManager>();

            // If puzzle played today is > 0 don't choose easy preset
            if (attributesManager.GetPuzzleClearsPerDay() > 0)
            {
                return false;
            }

            // Choose easy preset if user is in the early cohort days and attempted the level at least once before
            long currentCohortDay = gameStateManager.GetCohortDay();
            // Day 0 is excluded; day 14 with 1 attempt qualifies, day 15 does not.
            if (currentCohortDay > 0 && currentCohortDay < 15 && existingAttempts > 0)
            {
                trackF = "first_level";
                Debug.Log($"DYNAMICDIFFICULTY: Easy preset chosen since user is D{currentCohortDay} and existing level attempts {existingAttempts}");
                return true;
            }

            // If attempts are greater than 3, choose easy preset
            // If people delete the app and play for first time after level 10, starting on a real easy level isn't any different from 
            // the auto easing that happens naturally
            if (existingAttempts >= 4)
            {
                Debug.Log($"DYNAMICDIFFICULTY: Easy preset chosen since user is D{currentCohortDay} and existing level attempts {existingAttempts}");
                trackF = "first_level";
                return true;
            }

            return false;
        }

        public void TrackFirstLevelOfDay()
        {
            AttributesManager attributesManager = DependencyProvider.GetInstanceAsSingle<AttributesManager>();
            // Audience for this event is only user specific. So track event only to the first level started
            if (attributesManager.GetPuzzleStartsPerDay() > 1)
            {
                return;
            }

            Track.TrackCounter(
                "puzzle",
                TrackingUtils.GetPackPuzzleId(),
                TrackingUtils.GetSeedIdAttemptNumber(),
                "first_level",
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty);
        }

        public void TrackEasyPresetChosen(GameplayStateCacheManager gameplayStateCacheManager)
        {
            // Reports level_easing with the family and preset cached when the easy set was picked;
            // nothing is sent while the normal set is in use.
            if (gameplayStateCacheManager.IsEasyDifficultySetChosenForLevel)
            {
                Track.TrackCounter("puzzle", TrackingUtils.GetPackPuzzleId(), 
                    TrackingUtils.GetSeedIdAttemptNumber(), 
                    "level_easing", gameplayStateCacheManager.EasyDifficultySetChosenTrackFamily,
                    _chosenDifficultyPresetForCurrentLevel.ToString(), string.Empty, string.Empty, string.Empty,
                    string.Empty);
            }
        }
        
        /// <summary>
        /// Picks uniformly across every seed of every preset, so a preset with more seeds is chosen
        /// more often. Only normal play can switch to the easy dictionary; other modes clear the
        /// easy flag and keep PresetToSeedsDict.
        /// </summary>
        public void SetDifficultyPresetAndSeed(BaseLevelConfigData levelConfigData)
        {
            int totalSeeds = 0;

            // default to existing presets with all seeds
            var presetToSeedsDict = levelConfigData.PresetToSeedsDict;
            var gameplayStateCacheManager = DependencyProvider.GetInstanceAsSingle<GameplayStateCacheManager>();

            if (_gameModeManager.GetGameMode() == GameplayModes.NormalGamePlay)
            {
                // The cast is reached only in normal play.
                var normalGameLevelConfigData = (LevelConfigData)levelConfigData;

                // When easy seed config is missing, don't apply easy preset.
                if (normalGameLevelConfigData.EasyPresetToSeedsDict != null && normalGameLevelConfigData.EasyPresetToSeedsDict.Keys.Count > 0)
                {
                    string trackF = string.Empty;
                    // If user is eligible for easy seed, choose easy preset seeds
                    gameplayStateCacheManager.IsEasyDifficultySetChosenForLevel = ShouldChooseEasySeedPreset(gameplayStateCacheManager.IsEasyDifficultySetChosenForLevel, out trackF);
                    if (gameplayStateCacheManager.IsEasyDifficultySetChosenForLevel)
                    {
                        presetToSeedsDict = normalGameLevelConfigData.EasyPresetToSeedsDict;
                        // The family changes only when easy is chosen; otherwise the earlier value
                        // stays.
                        gameplayStateCacheManager.EasyDifficultySetChosenTrackFamily = trackF;
                    }
                }
                else
                {
                    gameplayStateCacheManager.IsEasyDifficultySetChosenForLevel = false;
                }
            }
            else
            {
                gameplayStateCacheManager.IsEasyDifficultySetChosenForLevel = false;
            }

            
            // Without any dictionary the previous preset and seed stay, and no cheats or tracking
            // are applied.
            if (presetToSeedsDict == null) return;

            foreach (var diffPreset in presetToSeedsDict.Keys)
                totalSeeds += presetToSeedsDict[diffPreset].Count;

            // index is a flat position across all seed lists, which the loop below maps back to a
            // preset.
            int index = new common_infra.Unity.lib.PSRandom().GetNextInt(0, totalSeeds);
            
            Debug.Log($"Total seeds: {totalSeeds} chosen index: {index}");

            // Walks presets in dictionary order, subtracting each list's length until index falls
            // inside one. Example: {0: [a, b, c], 1: [d, e]} with index 4 skips preset 0 (4 - 3 =
            // 1) and then picks preset 1, seed e. If every list is empty, no preset matches and
            // the previous choice stays.
            foreach (var diffPreset in presetToSeedsDict.Keys)
            {
                if (index >= presetToSeedsDict[diffPreset].Count)
                {
                    index -= presetToSeedsDict[diffPreset].Count;
                }
                else
                {
                    _chosenDifficultyPresetForCurrentLevel = diffPreset;
                    _chosenSeedForCurrentLevel = presetToSeedsDict[diffPreset][index];
                    break;
                }
            }

            // Cheat values are applied after the random pick so they override it.
            UpdateLevelTuningParamsFromCheats();
            StringBuilder sb = new StringBuilder();
            sb.Append("Chosen difficulty: ");
            sb.Append(_chosenDifficultyPresetForCurrentLevel);
            sb.Append(" Chosen seed: ");
            sb.Append(_chosenSeedForCurrentLevel);
            Debug.Log(sb.ToString());
            
            // Tracking gets the final values, including any cheat overrides.
            TrackingUtils.ResetChosenSeed(_chosenSeedForCurrentLevel);
            TrackingUtils.ResetDifficultyPreset(_chosenDifficultyPresetForCurrentLevel);
        }

        /// <summary>
        /// Sets only the preset; the seed is left as is.
        /// </summary>
        public void SetDifficultyPreset(int difficultyPreset)
        {
            _chosenDifficultyPresetForCurrentLevel = difficultyPreset;
        }
        
        private void UpdateLevelTuningParamsFromCheats()
        {
            UpdateDifficultyPresetFromCheats();
            SettingChosenSeedForPlayerPrefs();
        }

        private void UpdateDifficultyPresetFromCheats()
        {
            // A non-negative Diff_Seed overrides the preset. The key is deleted and saved either
            // way, so each value affects one level only.
            if (PlayerPrefs.HasKey("Diff_Seed"))
            {
                int chosenDifficultyPreset = PlayerPrefs.GetInt("Diff_Seed");
                if (chosenDifficultyPreset >= 0)
                {
                    _chosenDifficultyPresetForCurrentLevel = chosenDifficultyPreset;
                }

                PlayerPrefs.DeleteKey("Diff_Seed");
                PlayerPrefs.Save();
            }
        }

        private void SettingChosenSeedForPlayerPrefs()
        {
            // Same one-shot pattern with Cheat_Seed for the seed; a negative value is dropped with
            // no effect.
            if (PlayerPrefs.HasKey("Cheat_Seed"))
            {
                int chosenSeed = PlayerPrefs.GetInt("Cheat_Seed");
                if (chosenSeed >= 0)
                {
                    _chosenSeedForCurrentLevel = chosenSeed;
                }

                PlayerPrefs.DeleteKey("Cheat_Seed");
                PlayerPrefs.Save();
            }
        }
        
        public int GetDifficultyPreset()
        {
            return _chosenDifficultyPresetForCurrentLevel;
        }

        public int GetSelectedLevelChosenSeed()
        {
            // If the config callback runs after this call returns, the value returned is still 0
            // and the field is filled afterwards.
            if (_chosenSeedForCurrentLevel == 0)
            {
                SetChosenSeedForCurrentLevel();
            }
            return _chosenSeedForCurrentLevel;
        }

        private void SetChosenSeedForCurrentLevel()
        {
            GetLevelConfig(GetCurrentLevel(), (levelConfigData) =>
            {
                // Uses the preset already held, which is 0 until a preset has been set.
                _chosenSeedForCurrentLevel = levelConfigData.GetSeedForLevel(_chosenDifficultyPresetForCurrentLevel);
                // Tracking takes the seed once the config has given it, even when the config
                // loads later.
                TrackingUtils.ResetChosenSeed(_chosenSeedForCurrentLevel);
                TrackingUtils.ResetDifficultyPreset(_chosenDifficultyPresetForCurrentLevel);
            });
        }

        public int GetAttemptNumberForLevel(int groupNum, int level)
        {
            return _gameModeDataManager.GetAttemptNumberForLevel(groupNum, level);
        }

        public int GetAttemptNumberForFirstWin(int group, int level)
        {
            return _gameModeDataManager.GetAttemptNumberForFirstWin(group, level);
        }

        public int GetLevelClearsForLevel(int group, int level)
        {
            return _gameModeDataManager.GetLevelClearsForLevel(group, level);
        }

        public bool IsNewUser()
        {
            // Always reads normal play progress, whatever mode is active; 0 cleared levels means a
            // new user.
            return _normalGameModeDataManager.GetTotalLevelsCleared() <= 0;
        }

        public void SetSelectedLevelIndex(int level)
        {
            // Writes the level into the active mode's current group and records group and level as
            // custom keys.
            _gameModeDataManager.SetSelectedLevelIndex(GetCurrentGroup(), level);
            GameEvents.TrackCustomKey("current_group", GetCurrentGroup().ToString());
            GameEvents.TrackCustomKey("current_level", level.ToString());
        }

        public void SetCurrentGroup(int groupNum)
        {
            _gameModeDataManager.SetCurrentGroup(groupNum);
        }

        public void IncrementLevelsWonInCurrentSession()
        {
            _progressionBlobManager.IncrementLevelsWonInCurrentSession();
        }

        public void ResetChosenSeed()
        {
            // Setting 0 makes the next GetSelectedLevelChosenSeed look the seed up again.
            _chosenSeedForCurrentLevel = 0;
        }

        public void IncrementSelectedLevelIndex()
        {
            // Advances from the current level, not from the latest one.
            SetSelectedLevelIndex(GetCurrentLevel() + 1);
        }

        public void TryCreateLevelData(int level)
        {
            // Chapter data is ensured before level data, both through the progression blob.
            var group = GetChapterForLevel(level);
            _progressionBlobManager.TryCreateChapterData(group);
            _progressionBlobManager.TryCreateLevelData(level);
        }

        public void IncreaseLevelPlayCount(int groupNum, int level)
        {
            _gameModeDataManager.IncreaseLevelPlayCount(groupNum, level);
        }
        
        public void IncreaseTotalCountFail(int groupNum, int level)
        {
            _gameModeDataManager.IncreaseTotalCountFail(groupNum, level);
        }

        public void SetLevelAttemptsToFirstWin(int groupNum, int level)
        {
            _gameModeDataManager.SetLevelAttemptsToFirstWin(groupNum, level);
        }

        public int GetSettingsTutorialLevel()
        {
            return TUTORIAL_LEVEL;
        }

        public int GetCurrentGroup()
        {
            return _gameModeDataManager.GetCurrentGroup();
        }

        public int GetPreviousGroup()
        {
            // No lower bound: current group 1 gives 0.
            return GetCurrentGroup() - 1;
        }

        public int GetChapterForLevel(int levelNumber)
        {
            return _gameModeDataManager.GetGroupForLevel(levelNumber);
        }

        public int GetLatestGroup()
        {
            return _gameModeDataManager.GetLatestGroup();
        }
        
        public int GetStartLevelForGroup(int currentChapter)
        {
            return _gameModeDataManager.GetStartLevelForGroup(currentChapter);
        }

        public int GetEndLevelForGroup(int currentChapter)
        {
            return _gameModeDataManager.GetEndLevelForGroup(currentChapter);
        }

        public int GetTotalLevels(int chapterIndex)
        {
            return _gameModeDataManager.GetTotalLevels(chapterIndex);
        }

        public int GetTotalLevelInGroup(int chapterIndex)
        {
            return _gameModeDataManager.GetTotalLevelInGroup(chapterIndex);
        }

        public int GetTotalGroups()
        {
            return _gameModeDataManager.GetTotalGroups();
        }

        public int GetTotalGroupsForDailyChallenge()
        {
            return _dailyChallengeGameModeDataManager.GetTotalGroups();
        }

        public bool IsGroupUnlocked(int chapterIndex)
        {
            return _gameModeDataManager.IsGroupUnlocked(chapterIndex);
        }

        public bool IsChapterRewardCollected(int chapterIndex)
        {
            return _gameModeDataManager.IsGroupRewardCollected(chapterIndex);
        }

        public List<GameReward> GetRewardsOnLevelCompletion(int chapterIndex, int level)
        {
            return _gameModeDataManager.GetRewardsOnLevelCompletion(chapterIndex, level);
        }

        public List<GameReward> GetRewardsOnGroupCompletion(int groupNum)
        {
            return _gameModeDataManager.GetRewardsOnGroupCompletion(groupNum);
        }

        public void TryGrantRewardOnLevelComplete(int groupNum, int level)
        {
            _gameModeDataManager.TryGrantRewardOnLevelComplete(groupNum, level);
        }

        public void TryGrantRewardOnGroupComplete(int groupNum)
        {
            _gameModeDataManager.TryGrantRewardOnGroupComplete(groupNum);
        }

        public void CheckForContentIdChange()
        {
            _contentProvider.CheckForContentChange();
        }

        public void Dispose()
        {
        }

        public int GetCurrentContentId()
        {
            return _levelConfigDataManager.GetCurrentContentIdLoaded();
        }

        /// <summary>
        /// Marks every level from the latest up to, but not including, the target as played and
        /// first-won, each under the current group. It then selects the target and grants
        /// completion rewards for groups 1 up to, not including, the latest group. Example: latest
        /// 5 and target 8 marks 5, 6 and 7 and selects 8.
        /// </summary>
        public void GameCheatLevelToJump(int targetLevel)
        {
            for (int level = GetLatestLevel(); level < targetLevel; ++level)
            {
                TryCreateLevelData(level);
                IncreaseLevelPlayCount(GetCurrentGroup(), level);
                SetLevelAttemptsToFirstWin(GetCurrentGroup(), level);
            }

            SetSelectedLevelIndex(targetLevel);
            TryCreateLevelData(targetLevel); // create data for setting play count in the game only

            for (int group = 1; group < GetLatestGroup(); ++group) TryGrantRewardOnGroupComplete(group);   
        }

        public bool GetIsTodaysDailyChallengeCompleted()
        {
            // Always uses the daily manager: today's challenge counts as completed when the latest
            // level of its latest group is won.
            return _dailyChallengeGameModeDataManager.IsLevelWon(_dailyChallengeGameModeDataManager.GetLatestGroup(), _dailyChallengeGameModeDataManager.GetLatestLevel());
        }

        public int GetLatestLevelForNormalChallenge()
        {
            return _normalGameModeDataManager.GetLatestLevel();
        }

        public int GetLatestChapterForNormalChallenge()
        {
            return _normalGameModeDataManager.GetLatestGroup();
        }

        public int GetTotalLevelsClearedForNormalChallengee()
        {
            return _normalGameModeDataManager.GetTotalLevelsCleared();
        }

        public int GetLatestLevelForDailyChallenge()
        {
            return _dailyChallengeGameModeDataManager.GetLatestLevel();
        }

        public int GetLatestGroupForDailyChallenge()
        {
            return _dailyChallengeGameModeDataManager.GetLatestGroup();
        }

        public int GetCurrentGroupForNormalChallenge()
        {
            return _normalGameModeDataManager.GetCurrentGroup();
        }

        public int GetTotalGroupsForNormalChallenge()
        {
            return _normalGameModeDataManager.GetTotalGroups();
        }

        public async Task ReloadAllGroupData()
        {
            await _gameModeDataManager.ReloadAllGroupData();
        }

        public bool IsLevelReplayed(int currentLevel)
        {
            // Compares with the active mode's cleared count; with 10 cleared, level 5 gives true
            // and level 10 gives false.
            int lastLevel = GetTotalLevelsCleared();
            if (currentLevel < lastLevel)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Daily challenges never count as already cleared; in Tutorial mode the level is treated
        /// as cleared.
        /// </summary>
        public bool IsLevelAlreadyCleared()
        {
            if (_gameModeManager.GetGameMode() == GameplayModes.DailyChallenge)
            {
                return false;
            }

            if (_gameModeManager.GetGameMode() == GameplayModes.Tutorial)
            {
                return true;
            }

            return IsLevelWon(GetCurrentGroup(), GetCurrentLevel());
        }
    }
}
