/*
 * Tracks daily-challenge progress in seven-day weeks, counted from the stored day the player first
 * opened the mode. Initialize loads the week config through WeekConfigDataManager, binds a
 * DailyChallengeUtilities singleton, selects the latest week and day, then grants any level
 * rewards already earned. Reward and group queries depend on that loaded config and the bound
 * utilities, so Initialize must run first. Counters and selections are stored by the
 * DailyChallengeProgressionManager singleton, and several setters also push the new won status or
 * attempt count to Core.TrackingUtils. Rewards go through GameRewardsManager and are marked
 * collected per week and level, which keeps them from being granted twice.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Data.ConfigData.BaseClasses;
using Data.Persistence.PersistenceManagers;
using ObsaRio.DependencyManagement;
using TripleRoyale.DailyChallenge.Utilities;
using TripleRoyale.Reward;

namespace Data.ConfigData.DailyChallengeConfigData
{
    public class DailyChallengeDataManager: IGameModeDataManager
    {
        private WeekConfigDataManager _weekConfigDataManager;
        private DailyChallengeProgressionManager _progressionBlobManager;
        private GameRewardsManager _gameRewardsManager;

        private DailyChallengeUtilities _dailyChallengeUtilities;

        public DailyChallengeDataManager()
        {
            // Week config is owned by this manager, while progression and rewards are shared
            // singletons from DependencyProvider.
            _weekConfigDataManager = new WeekConfigDataManager();
            _progressionBlobManager = DependencyProvider.GetInstanceAsSingle<DailyChallengeProgressionManager>();
            _gameRewardsManager = DependencyProvider.GetInstanceAsSingle<GameRewardsManager>();
        }
        
        public async Task Initialize()
        {
            // Week infos must load first: GetLatestGroup caps by GetTotalGroups, which counts
            // loaded weeks, and the reward loop reads them.
            await _weekConfigDataManager.LoadWeekInfos();
            // The utilities instance is created and registered here, so AutoClaimChapterEndRewards
            // and TryGrantRewardOnLevelComplete can only run after this line.
            _dailyChallengeUtilities = DependencyProvider.BindInstanceAsSingle(new DailyChallengeUtilities());
            SetCurrentGroup(GetLatestGroup());
            SetSelectedLevelIndex(GetLatestGroup(), GetLatestLevel());
            AutoClaimChapterEndRewards();
        }

        private void AutoClaimChapterEndRewards()
        {
            // A zero first-opened day means the challenge has never been opened, so nothing can
            // have been cleared and no rewards are claimed.
            if (_dailyChallengeUtilities.GetDailyChallengeFirstOpened() == 0)
            {
                return;
            }

            int latestChapter = GetLatestGroup();
            for (int chapterToLoop = 1; chapterToLoop <= latestChapter; chapterToLoop++)
            {
                // GetLatestGroup can return one past the last configured week, which has no config
                // and is skipped here.
                var data = _weekConfigDataManager.GetWeekConfigDataForWeek(chapterToLoop);
                if (data == null)
                {
                    continue;
                }
                
                // Auto collection of all levels reward.
                var rewardDic = data.Rewards;
                foreach (int levelNum in rewardDic.Keys)
                {
                    // Every configured reward level is offered, and TryGrantRewardOnLevelComplete
                    // itself skips rewards already collected or levels not yet cleared.
                    TryGrantRewardOnLevelComplete(chapterToLoop, levelNum);
                }
            }
        }

        // Group Wise Handling
        public void SetCurrentGroup(int groupNum)
        {
            _progressionBlobManager.SetLastSelectedWeek(groupNum);
        }

        public int GetLatestLevel()
        {
            // Until the first open is recorded, day 1 is reported.
            if (_progressionBlobManager.GetDailyChallengeFirstOpened() == 0)
            {
                return 1;
            }

            long latestDayOfCalendar = PSUtil.GetDaysDiffBetweenTimestamps(PSUtil.GetCurrentTimestamp(), 0, true);
            // The day count minus the first-opened day is taken modulo 7, plus 1, giving day 1 to
            // 7 of the current week. For example, first opened on day 100 and today day 109: 9 % 7
            // + 1 = 3. A negative difference can give a value below 1, which is clamped to 1.
            int weekday = (int)(latestDayOfCalendar - _progressionBlobManager.GetDailyChallengeFirstOpened()) % 7 + 1;
            if (weekday < 1)
            {
                weekday = 1;
            }

            return weekday;
        }

        public int GetCurrentLevel()
        {
            // The stored selection for the current week is 0 until a day has been chosen.
            int lastSelectedLevelIndex = _progressionBlobManager.GetLastSelectedLevel(GetCurrentGroup());
            // Day 1
            if (lastSelectedLevelIndex == 0)
            {
                // This getter writes to storage, selecting day 1 and updating tracking the first
                // time a week is read.
                SetSelectedLevelIndex(GetCurrentGroup(), 1);
                return 1;
            }

            return lastSelectedLevelIndex;
        }

        public int GetCurrentGroup()
        {
            return _progressionBlobManager.GetLastSelectedWeek();
        }

        public int GetLatestGroup()
        {
            if (_progressionBlobManager.GetDailyChallengeFirstOpened() == 0)
            {
                return 1;
            }

            long latestDayOfCalendar = PSUtil.GetDaysDiffBetweenTimestamps(PSUtil.GetCurrentTimestamp(), 0, true);
            // Whole weeks elapsed plus one gives the week number. For first opened on day 100 and
            // today day 109: 9 / 7 + 1 = 2.
            int weeksDiffFromFirstTimeOpened = (int)(latestDayOfCalendar - _progressionBlobManager.GetDailyChallengeFirstOpened()) / 7 + 1;
            if (weeksDiffFromFirstTimeOpened > GetTotalGroups())
            {
                // Past the last configured week the result is total weeks + 1, which
                // IsGroupUnlocked treats as having every configured week unlocked.
                return GetTotalGroups() + 1;
            }

            if (weeksDiffFromFirstTimeOpened < 1)
            {
                // A current day earlier than the first-opened day would give week 0 or less, so it
                // is clamped to week 1.
                weeksDiffFromFirstTimeOpened = 1;
            }
            return weeksDiffFromFirstTimeOpened;
        }

        public int GetEndOfContentLevel()
        {
            //Day 7
            return 7;
        }

        public int GetTotalLevelsCleared()
        {
            return _progressionBlobManager.GetTotalLevelsCleared();
        }
        
        public int GetAttemptNumberForLevel(int groupNum, int level)
        {
            return _progressionBlobManager.GetLevelAttempts(groupNum, level);
        }

        public int GetAttemptNumberForFirstWin(int groupNum, int level)
        {
            return _progressionBlobManager.GetLevelAttemptsToFirstWin(groupNum, level);
        }

        public int GetLevelClearsForLevel(int groupNum, int level)
        {
            return _progressionBlobManager.GetLevelClears(groupNum, level);
        }
        
        public void SetSelectedLevelIndex(int groupNum,int level)
        {
            _progressionBlobManager.SetLastSelectedLevel(groupNum, level);
            // Tracking is told whether the newly selected level is already won, after the
            // selection is stored.
            Core.TrackingUtils.ResetPuzzleClearedStatus(IsLevelWon(groupNum, level));
        }

        public void IncreaseLevelPlayCount(int groupNum,int level)
        {
            _progressionBlobManager.IncreaseLevelPlayCount(groupNum, level);
            // The attempt count is read back after the increment, so tracking receives the updated
            // number.
            Core.TrackingUtils.ResetAttemptNumberForLevel(_progressionBlobManager.GetLevelAttempts(groupNum, level));
        }

        public void IncreaseTotalCountFail(int groupNum,int level)
        {
            _progressionBlobManager.IncreaseTotalCountFail(groupNum, level);
        }
        
        public void SetLevelAttemptsToFirstWin(int groupNum, int level)
        {
            _progressionBlobManager.SetLevelAttemptsToFirstWin(groupNum, level);
            Core.TrackingUtils.ResetPuzzleClearedStatus(IsLevelWon(groupNum, level));
        }

        public bool IsLevelWon(int groupNum, int level)
        {
            return _progressionBlobManager.IsLevelWon(groupNum, level);
        }

        public void IncreaseTotalCountFail(int level)
        {
            // Overloads without a week apply to the current week from GetCurrentGroup.
            _progressionBlobManager.IncreaseTotalCountFail(GetCurrentGroup(), level);
        }

        public void SetLevelAttemptsToFirstWin(int level)
        {
            _progressionBlobManager.SetLevelAttemptsToFirstWin(GetCurrentGroup(), level);
            Core.TrackingUtils.ResetPuzzleClearedStatus(IsLevelWon(GetCurrentGroup(), level));
        }

        public int GetGroupForLevel(int levelNumber)
        {
            // Levels repeat each week, so the level number cannot identify a week and the current
            // week is returned.
            return GetCurrentGroup();
        }

        public void TryGrantRewardOnLevelComplete(int groupNum, int levelNum)
        {
            // A reward is granted only if it is not yet marked collected and the week's
            // cleared-level count has reached this day. With 3 days cleared, day 4 is skipped.
            if (_progressionBlobManager.GetGroupRewardCollected(groupNum, levelNum)
                || _dailyChallengeUtilities.GetTotalLevelsClearedForWeek(groupNum) < levelNum)
            {
                return;
            }

            var rewards = GetRewardsOnLevelCompletion(groupNum, levelNum);
            foreach (var reward in rewards)
            {
                _gameRewardsManager.GrantReward(reward, "earn", "daily_challenge");
            }

            // Marking the reward collected after granting stops a second call from granting it
            // again.
            _progressionBlobManager.UpdateLevelRewardCollected(groupNum, levelNum);
        }

        //this is for per group completion which is unused in the current implementation of the daily challenge.
        public void TryGrantRewardOnGroupComplete(int groupNum)
        {
        }

        public List<GameReward> GetRewardsOnGroupCompletion(int groupNum)
        {
            return new List<GameReward>();
        }

        public int GetStartLevelForGroup(int currentChapter)
        {
            // Start and end come from WeekConfigDataManager, which currently gives 1 and 7 for
            // every week.
            return _weekConfigDataManager.GetStartLevelForWeek(currentChapter);
        }

        public int GetEndLevelForGroup(int currentChapter)
        {
            return _weekConfigDataManager.GetEndLevelForWeek(currentChapter);
        }

        public int GetTotalLevels(int chapterIndex)
        {
            // Sums the level count of weeks 1 through chapterIndex. With days 1 to 7 per week,
            // GetTotalLevels(3) = 3 × (7 − 0) = 21, and any chapterIndex below 1 gives 0.
            int totalLevels = 0;
            for (int loopChapter = 1; loopChapter <= chapterIndex; loopChapter++)
            {
                int startLevle = GetStartLevelForGroup(loopChapter);
                int endLevel = GetEndLevelForGroup(loopChapter);
                totalLevels += endLevel - (startLevle - 1);
            }

            return totalLevels;
        }

        public int GetTotalLevelInGroup(int chapterIndex)
        {
            int startLevel = GetStartLevelForGroup(chapterIndex);
            int endLevel = GetEndLevelForGroup(chapterIndex);
            // Inclusive range size: end 7 and start 1 give 7 − 0 = 7 days.
            return endLevel - (startLevel - 1);
        }

        public int GetTotalGroups()
        {
            return _weekConfigDataManager.GetChapterCount();
        }

        public bool IsGroupUnlocked(int weekIndex)
        {
            // A week is unlocked once the elapsed-week count reaches it, so week 1 is always
            // unlocked.
            return GetLatestGroup() >= weekIndex;
        }

        public bool IsGroupRewardCollected(int weekIndex)
        {
            return _progressionBlobManager.GetWeekRewardCollected(weekIndex);
        }

        public List<GameReward> GetRewardsOnLevelCompletion(int chapterIndex, int levelIndex)
        {
            return _weekConfigDataManager.GetRewardsForLevelCompletion(chapterIndex, levelIndex);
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
