/*
 * Supplies simple implementations of four quest-system interfaces for test runs.
 * TestQuestGameProgressParams and TestQuestsInitParams return mostly constant values, with a few
 * read from UserWrapper, RuntimeWrapper and ExperimentWrapper. TestQuestsGameStateParams takes the
 * user level from a LevelManager that it resolves once in its constructor. TestQuestsCallbacks
 * performs no game action for any callback and only writes its arguments to the Unity log, so
 * quest flows can be followed without UI. None of the classes share state, and
 * TestQuestsGameStateParams is the only one that resolves a dependency when constructed.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using common_infra.Unity.Sytezo;
using common_infra.Unity.Sytezo.Interfaces;
using common_infra.Unity.Sytezo.DataModels;
using TripleRoyale.DailyChallenge.Utilities;
using Ads;

namespace Core.Tests
{
    public class TestQuestGameProgressParams : IQuestsGameProgressParams
    {
        /// <summary>
        /// Builds a new dictionary on each call whose only entry sets userLevel to 1, independent
        /// of the level that TestQuestsGameStateParams.GetUserLevel reports.
        /// </summary>
        public Dictionary<string, int> GetGameProgress()
        {
            return new Dictionary<string, int>() { {"userLevel", 1} };
        }

        /// <summary>
        /// Returns an empty map, so no quest type is given an unlock state here.
        /// </summary>
        public Dictionary<string, bool> GetQuestUnlockStateByType()
        {
            return new Dictionary<string, bool>();
        }

        /// <summary>
        /// Returns null rather than an empty map; the reward-override lookup below does the same.
        /// </summary>
        public Dictionary<string, string> GetQuestDescOverridesByType()
        {
            return null;
        }
        
        public Dictionary<string, int> GetQuestRewardOverridesByType()
        {
            return null;
        }
    }

    public class TestQuestsCallbacks : IQuestsCallbacks
    {
        public void UpdateQuestViewList(List<QuestViewData> listOfQuests)
        {
            // A null listOfQuests throws here, because foreach dereferences it; an empty list logs
            // nothing.
            foreach(QuestViewData questViewData in listOfQuests)
            {
                UnityEngine.Debug.Log("UpdateQuestViewList : questViewData " + questViewData.description + " " + questViewData.isDailyQuest);
            }
        }
        public void AddCash(int cash, string questId)
        {
            UnityEngine.Debug.Log("AddCash: " + cash + " " + questId);
        }
        public void ResetDailyQuests()
        {
            UnityEngine.Debug.Log("ResetDailyQuests");
        }
        public void UpdateQuestCounts(QuestStatusCountsData statusCountsData)
        {
            // string.Join throws if any of the three id collections is null. An empty collection
            // joins to an empty string and leaves two spaces side by side in the logged line.
            UnityEngine.Debug.Log("UpdateQuestCounts: " + statusCountsData.completed + " " + statusCountsData.active + " " + statusCountsData.claimed + " " + string.Join(",", statusCountsData.completedIds) + " " + string.Join(",", statusCountsData.activeIds) + " " + string.Join(",", statusCountsData.claimedIds));
        }
        public void UpdateNewTag()
        {
            UnityEngine.Debug.Log("UpdateNewTagCallback");
        }
        public void NotifyQuestComplete(QuestUpdateData questUpdateData)
        {
            // Unlike NotifyQuestMilestone, this also logs the milestone value.
            UnityEngine.Debug.Log("QuestCompleteAnimation: " + questUpdateData.questId + " " + questUpdateData.description + " " + questUpdateData.milestone);
        }
        public void NotifyQuestMilestone(QuestUpdateData questUpdateData)
        {
            UnityEngine.Debug.Log("NotifyQuestMilestone: " + questUpdateData.questId + " " + questUpdateData.description);
        }
        public void NotifyQuestClaim(string questId)
        {
            UnityEngine.Debug.Log("RemoveQuestAnimation: " + questId);
        }
        public void UpdateQuestClaim(List<QuestViewData> updatedQuests)
        {
            foreach(QuestViewData questViewData in updatedQuests)
            {
                UnityEngine.Debug.Log("UpdateQuestClaim : updatedQuests " + questViewData.questId + " " + questViewData.bucket + " " + questViewData.description);
            }
        }
        public void ToastMessage(string msg)
        {
            UnityEngine.Debug.Log("ToastMessage: " + msg);
        }

        public void NotifyLoadComplete()
        {
            UnityEngine.Debug.Log("NotifyLoadComplete");
        }
    }

    public class TestQuestsGameStateParams : IQuestsGameStateParams
    {
        private readonly Managers.LevelManager _levelManager;
        /// <summary>
        /// LevelManager is resolved only once, so GetUserLevel keeps using that same instance for
        /// the life of this object.
        /// </summary>
        public TestQuestsGameStateParams() {
            _levelManager = ObsaRio.DependencyManagement.DependencyProvider.GetInstanceAsSingle<Managers.LevelManager>();
        }

        public int GetUserLevel()
        {
            // The one state value here that is read live: the latest level comes from
            // LevelManager.GetLatestLevel.
            return _levelManager.GetLatestLevel();
        }

        public int GetConsecutiveLoginCount()
        {
            return 1;
        }

        public int GetAppVersion()
        {
            return 0;
        }

        public int GetRatedVersion()
        {
            return 0;
        }

        /// <summary>
        /// int.TryParse leaves the out value at 0 when Created is null, empty or not a whole number
        /// that fits in an int. For example, "abc" or "12.5" returns 0, while "12345" returns
        /// 12345.
        /// </summary>
        public int GetUserCreatedTimestamp()
        {
            int.TryParse(UserWrapper.Instance.Created, out var userCreatedTimestamp);
            return userCreatedTimestamp;
        }

        public bool IsFbConnected()
        {
            return false;
        }

        public bool IsNotificationPermissionGranted()
        {
            return false;
        }

        public bool IsOnline()
        {
            return true;
        }

        public bool IsPayer()
        {
            return false;
        }

        public bool AreQuestsUnlocked()
        {
            return true;
        }

        /// <summary>
        /// Coins are fixed at 1000 and are not read from any wallet, just as the dollar override
        /// below is fixed at 5000.
        /// </summary>
        public int GetCurrentCoins()
        {
            return 1000;
        }

        public string GetTrackingPhylum()
        {
            return "";
        }

        public string GetTrackingClass()
        {
            return "";
        }

        public int GetFbConnectCoinReward()
        {
            return 0;
        }
        
        public int GetInviteCoinReward()
        {
            return 0;
        }

        public int GetDollarOverride()
        {
            return 5000;
        }

        public int GetSubscriptionStatus()
        {
            return 0;
        }
    }

    public class TestQuestsInitParams : IQuestsInitParams
    {
        public string GetEnvironment()
        {
            // The environment name, game id 26 and client id 0 are constants, so every run reports
            // the same setup.
            return "staging";
        }

        public int GetGameId()
        {
            return 26;
        }

        public int GetClientId()
        {
            return 0;
        }

        public string GetRefId()
        {
            return UserWrapper.Instance.RefId;
        }
        
        /// <summary>
        /// Always returns the advertiser id from UserWrapper; no other id source is consulted.
        /// </summary>
        public string GetAdvertiserOrAdjustId()
        {
            return GetAdvertiserId();
        }

        public string GetAdvertiserId()
        {
            return UserWrapper.Instance.AdvertiserId;
        }

        public bool IsLimitAdTracking()
        {
            return false;
        }

        public bool IsLimitAdTrackingWithoutAdjust()
        {
            return false;
        }

        public bool IsTablet()
        {
            return false; //hard coded as of now
        }

        public string GetCountry()
        {
            return UserWrapper.Instance.ChosenCountry;
        }

        public int GetBuildNumber()
        {
            // The build number, coin cap, minimum payout of -1 and round-off of 5 are all
            // constants and do not vary by device or user.
            return 500;
        }

        public int GetMaxCoinLimit()
        {
            return 100000; //Hardcoded
        }

        public int GetMinimumCoinPayout()
        {
            return -1;
        }

        public int GetCoinPayoutRoundOff()
        {
            return 5; // Hardcoded
        }

        public string GetBaseQuestFile()
        {
            return "tilescapes_quests.json";
        }

        public int GetQuestVersion()
        {
            // The runtime key is built from the client id, so with GetClientId returning 0 the key
            // becomes "sytezo_qc_ab_0"; 1 is passed as the default value.
            return RuntimeWrapper.GetRuntimeValue("sytezo_qc_ab_" + GetClientId(), 1);
        }

        public int GetQuestExperimentVariant()
        {
            // The variant comes from the experiment wrapper under the same "qc_ab" name that
            // appears in the runtime key above.
            return ExperimentWrapper.Instance.GetChosenVariant("qc_ab");
        }

        public int GetCustomizableUIVariant()
        {
            return 0;
        }

        /// <summary>
        /// Builds a new single-item list on each call, holding one SytezoQuestTypeParams created
        /// with the type name "installGame".
        /// </summary>
        public List<SytezoQuestTypeParams> GetQuestTypeParams()
        {
            var resultQuestTypeParams = new List<SytezoQuestTypeParams>();
            var dailyRewardQuestTypeParams = new SytezoQuestTypeParams("installGame");
            resultQuestTypeParams.Add(dailyRewardQuestTypeParams);

            return resultQuestTypeParams;
        }

        public JObject GetUserInfoParams()
        {
            // Returns a fresh, empty JObject, so no user-info fields are supplied.
            var resultUserInfoParams = new JObject();
            return resultUserInfoParams;
        }

        /// <summary>
        /// Returns a new list on each call with the two values in ascending order, 33.33 and then
        /// 66.66.
        /// </summary>
        public List<double> GetMilestones()
        {
            var resultMilestones = new List<double>();

            resultMilestones.Add(33.33); //Hardcoded for quests
            resultMilestones.Add(66.66); //Hardcoded for quests

            return resultMilestones;
        }

        public int GetMilestoneMinimumThreshold()
        {
            return 3; //Hardcoded for quests
        }

        public int GetGenericMetric()
        {
            return -1; // Hardcoded for now
        }

        /// <summary>
        /// Returns true, so the custom toast handler is reported as enabled; on this test side,
        /// TestQuestsCallbacks.ToastMessage only logs the message.
        /// </summary>
        public bool IsCustomToastHandlerEnabled()
        {
            return true;
        }
    }
}
