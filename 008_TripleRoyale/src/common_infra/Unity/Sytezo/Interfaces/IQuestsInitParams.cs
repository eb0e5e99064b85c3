/*
 * Setup values for the quest system: identity and ad-tracking ids, device and region, build and
 * quest versions, coin limits and rounding, and the base quest file. Structured data comes as a
 * JObject of user info, a list of per-type quest parameters, and milestone values as doubles.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace common_infra.Unity.Sytezo.Interfaces
{
    public interface IQuestsInitParams
    {
        string GetEnvironment();
        int GetGameId();
        int GetClientId();
        string GetRefId();
        string GetAdvertiserOrAdjustId();
        string GetAdvertiserId();
        bool IsLimitAdTracking();
        bool IsLimitAdTrackingWithoutAdjust();
        bool IsTablet();
        string GetCountry();
        int GetBuildNumber();
        int GetMaxCoinLimit();
        int GetMinimumCoinPayout();
        int GetCoinPayoutRoundOff();
        string GetBaseQuestFile();
        int GetGenericMetric();
        int GetQuestVersion();
        int GetQuestExperimentVariant();
        int GetCustomizableUIVariant();
        JObject GetUserInfoParams();
        List<SytezoQuestTypeParams> GetQuestTypeParams();
        /// <summary>
        /// Milestones are doubles; the threshold below is an int.
        /// </summary>
        List<double> GetMilestones();
        int GetMilestoneMinimumThreshold();
        bool IsCustomToastHandlerEnabled();
    }
}
