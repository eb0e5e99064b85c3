/*
 * Defines the contract for game mode progress data, where levels are addressed by group number and
 * level number. The manager answers progress queries, records plays, fails and attempts to first
 * win, and grants level and group rewards. Initialize and ReloadAllGroupData return tasks, so
 * callers can await loading before they query.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TripleRoyale.Reward;

namespace Data.ConfigData.BaseClasses
{
    public interface IGameModeDataManager : IDisposable
    {
        Task Initialize();
        int GetLatestLevel();
        int GetCurrentLevel();
        int GetCurrentGroup();
        int GetLatestGroup();
        void SetCurrentGroup(int groupNum);
        int GetEndOfContentLevel();
        int GetTotalLevelsCleared();
        int GetAttemptNumberForLevel(int groupNum, int level);
        int GetAttemptNumberForFirstWin(int groupNum, int level);
        int GetLevelClearsForLevel(int groupNum, int level);
        void SetSelectedLevelIndex(int groupNum, int level);
        void IncreaseLevelPlayCount(int groupNum, int level);
        void IncreaseTotalCountFail(int groupNum, int level);
        void SetLevelAttemptsToFirstWin(int groupNum, int level);
        int GetStartLevelForGroup(int groupNum);
        int GetEndLevelForGroup(int groupNum);
        int GetTotalLevels(int groupNum);
        int GetTotalLevelInGroup(int groupNum);
        int GetTotalGroups();
        bool IsGroupUnlocked(int groupNum);
        bool IsGroupRewardCollected(int groupNum);
        bool IsLevelWon(int groupNum, int level);
        int GetGroupForLevel(int levelNumber);
        void TryGrantRewardOnLevelComplete(int groupNum, int levelNum);
        void TryGrantRewardOnGroupComplete(int groupNum);
        List<GameReward> GetRewardsOnGroupCompletion(int groupNum);
        List<GameReward> GetRewardsOnLevelCompletion(int groupNum, int level);
        Task ReloadAllGroupData();
        /// <summary>
        /// The new modifier hides the inherited IDisposable.Dispose, and one public Dispose on an
        /// implementing class satisfies both declarations.
        /// </summary>
        new void Dispose();
    }
}
