/*
 * Callbacks into the game from the quest system: quest lists, counts, claims, completion and
 * milestone notices, cash grants, daily resets, toasts and load completion.
 */
using System.Collections.Generic;
using common_infra.Unity.Sytezo.DataModels;
using UnityEngine;

namespace common_infra.Unity.Sytezo.Interfaces
{
    public interface IQuestsCallbacks
    {
        void UpdateQuestViewList(List<QuestViewData> listOfQuests);
        /// <summary>
        /// Cash arrives as an int paired with the id of the quest that grants it.
        /// </summary>
        void AddCash(int cash, string questId);
        void ResetDailyQuests();
        void UpdateQuestCounts(QuestStatusCountsData questStatusCounts);
        void UpdateNewTag();
        void NotifyQuestComplete(QuestUpdateData questUpdateData);
        void NotifyQuestMilestone(QuestUpdateData questUpdateData);
        void NotifyQuestClaim(string questId);
        /// <summary>
        /// Receives only the quests whose claim state changed.
        /// </summary>
        void UpdateQuestClaim(List<QuestViewData> updatedQuests);
        void ToastMessage(string msg);
        void NotifyLoadComplete();
    }
}
