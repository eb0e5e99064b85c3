/*
 * Display data for one quest: text, icon, progress, reward, expiry, and flags marking daily or
 * cross-promo quests.
 */
namespace common_infra.Unity.Sytezo.DataModels
{
    public class QuestViewData
    {
        public string questId;
        public string description;
        public string iconUrl;
        public int status;
        public int bucket;
        public int reqProgress;
        public int curProgress;
        public int coinReward;
        public string questType;
        public string custom;
        public int expiry;
        public bool isDailyQuest;
        public bool isXpromoQuest;
    }
}
