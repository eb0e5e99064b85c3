/*
 * Adapts bonus levels to the shared game-mode data interface as one group, number 1, holding every
 * level. Progress queries and updates go to the BonusLevelProgressionManager singleton and drop
 * the group argument. Level counts and the latest level come from the BonusLevelUtilities passed
 * in. Reward granting, group rewards and reloads do nothing, and group locks always report
 * unlocked and collected.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Data.ConfigData.BaseClasses;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using TripleRoyale.BonusLevels;
using TripleRoyale.Reward;

namespace Data.ConfigData.BonusLevelsConfigData
{
    public class BonusLevelsGameDataManager: IGameModeDataManager
    {
        private readonly BonusLevelProgressionManager _progressionManager;
        private readonly BonusLevelUtilities _bonusLevelUtilities;
        
        public BonusLevelsGameDataManager(BonusLevelUtilities bonusLevelUtilities)
        {
            _bonusLevelUtilities = bonusLevelUtilities;
            // The progression manager is resolved once at construction, so it must be registered
            // with DependencyProvider before this manager is built.
            _progressionManager = DependencyProvider.GetInstanceAsSingle<BonusLevelProgressionManager>();
        }

        public Task Initialize()
        {
            return Task.CompletedTask;
        }

        #region Level/Chapter Wise Handling

        /// <summary>
        /// The latest reachable level comes from the utilities, while the currently selected level
        /// below comes from stored progression.
        /// </summary>
        public int GetLatestLevel()
        {
            return _bonusLevelUtilities.GetLatestLevel();
        }

        public int GetCurrentLevel()
        {
            return _progressionManager.GetCurrentLevel();
        }

        #endregion

        #region Group Wise Handling

        // Group Wise handling
        public int GetCurrentGroup()
        {
            // Group numbering is fixed at 1, so group-wise callers always see a single group.
            return 1;  
        }

        public int GetLatestGroup()
        {
            return 1;
        }

        public void SetCurrentGroup(int groupNum)
        {
            // Not supported in bonus levels
        }

        public int GetEndOfContentLevel()
        {
            // End of content is the last bonus level, the total count of the single group.
            return GetTotalLevels(1);
        }

        public int GetTotalLevelsCleared()
        {
            return _progressionManager.GetTotalLevelsCleared();
        }
        
        public int GetAttemptNumberForLevel(int groupNum, int level)
        {
            // The group argument is ignored by this and every progression call below, because
            // bonus progress is keyed by level alone.
            return _progressionManager.GetAttemptNumberForLevel(level);
        }

        public int GetAttemptNumberForFirstWin(int groupNum, int level)
        {
            return _progressionManager.GetAttemptNumberForFirstWin(level);
        }

        public int GetLevelClearsForLevel(int groupNum, int level)
        {
            return _progressionManager.GetLevelClearsForLevel(level);
        }
        
        public void SetSelectedLevelIndex(int groupNum, int level)
        {
            _progressionManager.SetSelectedLevelIndex(level);
        }

        public void IncreaseLevelPlayCount(int groupNum, int level)
        {
            _progressionManager.IncreaseLevelPlayCount(level);
        }

        public void IncreaseTotalCountFail(int groupNum, int level)
        {
            _progressionManager.IncreaseTotalCountFail(level);
        }
        
        public void SetLevelAttemptsToFirstWin(int groupNum, int level)
        {
            _progressionManager.SetLevelAttemptsToFirstWin(level);
        }
        #endregion

        public int GetStartLevelForGroup(int groupNum)
        {
            return 1;
        }

        public int GetEndLevelForGroup(int groupNum)
        {
            return GetTotalLevels(groupNum);
        }

        /// <summary>
        /// The group is ignored, so GetTotalLevels, GetEndLevelForGroup and GetTotalLevelInGroup
        /// all return the same count from the utilities.
        /// </summary>
        public int GetTotalLevels(int groupNum)
        {
            return _bonusLevelUtilities.GetTotalLevels();
        }

        public int GetTotalLevelInGroup(int groupNum)
        {
            return GetTotalLevels(groupNum);
        }

        public int GetTotalGroups()
        {
            return 1;
        }

        public bool IsGroupUnlocked(int groupNum)
        {
            return true;
        }

        public bool IsGroupRewardCollected(int groupNum)
        {
            return true;
        }

        public bool IsLevelWon(int groupNum, int level)
        {
            // A level counts as won once a first-win attempt number above zero has been recorded
            // for it.
            return GetAttemptNumberForFirstWin(groupNum, level) > 0;
        }

        public int GetGroupForLevel(int levelNumber)
        {
            return 1;
        }

        /// <summary>
        /// Returns without effect, so completing a bonus level grants nothing through this manager.
        /// </summary>
        public void TryGrantRewardOnLevelComplete(int groupNum, int levelNum)
        {
            //Reward Granting not supported for bonus levels
            return;
        }

        public void TryGrantRewardOnGroupComplete(int groupNum)
        {
            //Reward Granting not supported for bonus levels
            return;
        }

        public List<GameReward> GetRewardsOnGroupCompletion(int groupNum)
        {
            return new List<GameReward>();
        }
        
        public List<GameReward> GetRewardsOnLevelCompletion(int groupNum, int level)
        {
            return new List<GameReward>();
        }

        public Task ReloadAllGroupData()
        {
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }
}
