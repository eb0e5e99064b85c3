/*
 * Serves as the normal-mode progression facade behind IGameModeDataManager. It combines the
 * chapter table from ChapterConfigDataManager with saved progress from ProgressionBlobManager, and
 * it updates analytics attributes and rewards. A "group" in the interface is a chapter.
 * Separately, levels are grouped in fixed sets of 50 for downloads, and these sets do not depend
 * on chapter bounds. Initialize must finish before any chapter query. It loads the chapter table
 * and then grants unclaimed rewards for every chapter before the latest one. Several methods take
 * a groupNum but look up by level alone, or recompute the group from the level.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Data.ConfigData.BaseClasses;
using Data.Persistence.PersistenceManagers;
using Managers;
using Newtonsoft.Json;
using ObsaRio.AssetManagement;
using ObsaRio.DependencyManagement;
using TripleRoyale.Reward;
using UnityEngine;

namespace Data.ConfigData.NormalChallengeConfigData
{
    public class NormalChallengeDataManager : IGameModeDataManager, IDisposable
    {
        private ChapterConfigDataManager _chapterConfigDataManager;
        private readonly ProgressionBlobManager _progressionBlobManager;
        private readonly AttributesManager _attributesManager;
        private readonly GameRewardsManager _gameRewardsManager;
        
        public NormalChallengeDataManager()
        {
            _chapterConfigDataManager = new ChapterConfigDataManager();
            _progressionBlobManager = DependencyProvider.GetInstanceAsSingle<ProgressionBlobManager>();
            _attributesManager = DependencyProvider.GetInstanceAsSingle<AttributesManager>();
            _gameRewardsManager = DependencyProvider.GetInstanceAsSingle<GameRewardsManager>();
        }

        public async Task Initialize()
        {
            _chapterConfigDataManager.Initialize();
            await _chapterConfigDataManager.LoadChapterInfos();
            // This runs after loading because it needs chapter ranges to find the latest chapter.
            AutoClaimChapterEndRewards();
        }

        private void AutoClaimChapterEndRewards()
        {
            var latestLevel = GetLatestLevel();
            var latestChapter = GetGroupForLevel(latestLevel);
            // Covers chapters strictly before the latest, so a latest level of 75 in chapter 2
            // grants only chapter 1. If the level maps to no chapter, the result is -1 and nothing
            // is granted.
            for (var chapterNum = 1; chapterNum < latestChapter; chapterNum++)
            {
                TryGrantRewardOnGroupComplete(chapterNum);
            }
        }

        public int GetLatestLevel()
        {
            // Example: 40 levels cleared with content ending at 300 gives 41, and 300 cleared
            // gives 300.
            return Math.Min(GetTotalLevelsCleared() + 1, GetEndOfContentLevel());
        }
        
        public int GetCurrentLevel()
        {
            var lastSelectedLevel = _progressionBlobManager.GetLastSelectedLevel();
            // Zero means no selection has been stored. The first call stores level 1 as the
            // selection, which also updates attributes and tracking, so this getter has side
            // effects.
            if (lastSelectedLevel == 0)
            {
                SetSelectedLevelIndex(1, 1);
                return 1; //For new user
            }

            return lastSelectedLevel;
        }
        
        public int GetCurrentGroup()
        {
            return _chapterConfigDataManager.GetChapterForLevel(GetCurrentLevel());
        }

        public int GetLatestGroup()
        {
            return _chapterConfigDataManager.GetChapterForLevel(GetLatestLevel());
        }

        public void SetCurrentGroup(int groupNum)
        {
        }

        public int GetEndOfContentLevel()
        {
            var chapterCount = _chapterConfigDataManager.GetChapterCount();
            // The chapter count is used as the last chapter's number, which holds when chapters
            // are numbered 1 through count. Otherwise the lookup gives -1.
            return _chapterConfigDataManager.GetEndLevelForChapter(chapterCount);
        }

        public int GetTotalLevelsCleared()
        {
            return _progressionBlobManager.GetTotalLevelsCleared();
        }

        public int GetAttemptNumberForLevel(int groupNum, int level)
        {
            return _progressionBlobManager.GetLevelAttempts(level);
        }

        public int GetAttemptNumberForFirstWin(int groupNum, int level)
        {
            return _progressionBlobManager.GetLevelAttemptsToFirstWin(level);
        }

        public int GetLevelClearsForLevel(int groupNum, int level)
        {
            return _progressionBlobManager.GetLevelClears(level);
        }

        public void SetSelectedLevelIndex(int groupNum, int level)
        {
            _progressionBlobManager.SetLastSelectedLevel(level);
            // The groupNum argument is replaced by the chapter looked up for the level.
            groupNum = GetGroupForLevel(level);
            _attributesManager.CurrentLevel = level;
            _attributesManager.CurrentChapter = groupNum;
            
            Core.TrackingUtils.ResetCurrentLevelAndChapter(level, groupNum);
            Core.TrackingUtils.ResetPuzzleClearedStatus(IsLevelWon(groupNum, level));
            Core.TrackingUtils.ResetAttemptNumberForLevel(_progressionBlobManager.GetLevelAttempts(level));
        }

        public void IncreaseLevelPlayCount(int groupNum, int level)
        {
            _progressionBlobManager.IncreaseLevelPlayCount(level);
            _attributesManager.IncrementPuzzleStartsPerDay();
            Core.TrackingUtils.ResetAttemptNumberForLevel(_progressionBlobManager.GetLevelAttempts(level));
        }

        public void IncreaseTotalCountFail(int groupNum, int level)
        {
            _progressionBlobManager.IncreaseTotalCountFail(level);
        }

        public void SetLevelAttemptsToFirstWin(int groupNum, int level)
        {
            groupNum = GetGroupForLevel(level);
            _progressionBlobManager.SetLevelAttemptsToFirstWin(level);
            _attributesManager.IncrementPuzzleClearsPerDay();
            Core.TrackingUtils.ResetPuzzleClearedStatus(IsLevelWon(groupNum, level));
        }
        
        public bool IsLevelWon(int groupNum, int level)
        {
            return _progressionBlobManager.IsLevelWon(level);
        }

        public int GetStartLevelForGroup(int currentChapter)
        {
            return _chapterConfigDataManager.GetStartLevelForChapter(currentChapter);
        }

        public int GetEndLevelForGroup(int currentChapter)
        {
            return _chapterConfigDataManager.GetEndLevelForChapter(currentChapter);
        }

        public int GetTotalLevels(int chapterIndex)
        {
            var levelCount = 0;
            for (var i = 1; i <= chapterIndex; i++)
            {
                var startLevel = GetStartLevelForGroup(i);
                var endLevel = GetEndLevelForGroup(i);
                // Adds each chapter's inclusive size. Chapters spanning 1-30 and 31-80 give 30 +
                // 50 = 80. A missing chapter returns -1 for both bounds and adds 1.
                levelCount = levelCount + (endLevel - (startLevel - 1));
            }

            return levelCount;
        }

        public int GetTotalLevelInGroup(int chapterIndex)
        {
            var startLevel = GetStartLevelForGroup(chapterIndex);
            var endLevel = GetEndLevelForGroup(chapterIndex);
            return endLevel - (startLevel - 1);
        }

        public int GetTotalGroups()
        {
            return _chapterConfigDataManager.GetChapterCount();
        }

        public bool IsGroupUnlocked(int chapterIndex)
        {
            // A chapter counts as unlocked once the latest playable level's chapter has reached
            // it.
            return GetLatestGroup() >= chapterIndex;
        }

        public bool IsGroupRewardCollected(int chapterIndex)
        {
            return _progressionBlobManager.GetGroupRewardCollected(chapterIndex);
        }

        public List<GameReward> GetRewardsOnLevelCompletion(int chapterIndex, int level)
        {
            Debug.LogError("trying to fetch level reward for normal challenge, which donot exist");
            return new List<GameReward>();
        }

        public async Task ReloadAllGroupData()
        {
            // Rerunning Initialize reloads the chapter table and re-checks chapter rewards, and
            // for a new user it writes the experiment variant again.
            await Initialize();
        }

        public List<GameReward> GetRewardsOnGroupCompletion(int chapterIndex, int level)
        {
            return _chapterConfigDataManager.GetRewardsForChapterCompletion(chapterIndex);
        }

        public void Dispose()
        {
            
        }
        
        public int GetLevelSetForLevel(int levelNum)
        {
            // Each set holds 50 levels: levels 1-50 map to set 1, 51 maps to 2 and 100 maps to 2.
            // This must match the 50 used in LevelConfigDataManager.ParseLevelData.
            return (levelNum - 1) / 50 + 1;
        }
        
        public int GetCurrentSet()
        {
            return GetLevelSetForLevel(GetCurrentLevel());
        }
        
        public int GetTotalSets()
        {
            // The set that contains the last content level, for example set 6 when content ends at
            // level 300.
            return GetLevelSetForLevel(GetEndOfContentLevel());
        }

        public int GetGroupForLevel(int levelNumber)
        {
            return _chapterConfigDataManager.GetChapterForLevel(levelNumber);
        }

        public void TryGrantRewardOnLevelComplete(int groupNum, int levelNum)
        {
            Debug.LogError("trying to grant level reward for normal challenge, which donot exist");
        }

        public void TryGrantRewardOnGroupComplete(int groupNum)
        {
            // The collected flag is checked first and written only after granting, so each chapter
            // pays out once.
            if (_progressionBlobManager.GetGroupRewardCollected(groupNum))
            {
                return;
            }
            var rewardsList = GetRewardsOnGroupCompletion(groupNum);
            
            // For an unknown chapter, the rewards list is null and this loop throws before the
            // chapter is marked as collected.
            foreach (var reward in rewardsList)
            {
                _gameRewardsManager.GrantReward(reward, "earn", "chapter_complete");
            }
            
            _progressionBlobManager.UpdateGroupRewardCollected(groupNum);
        }

        public List<GameReward> GetRewardsOnGroupCompletion(int groupNum)
        {
            return _chapterConfigDataManager.GetRewardsForChapterCompletion(groupNum);
        }
    }
}
