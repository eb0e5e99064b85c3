/*
 * Level config for one daily-challenge day, adding the level's total time under JSON key "tv".
 */
using Data.ConfigData.BaseClasses;
using Newtonsoft.Json;

namespace Data.ConfigData.DailyChallengeConfigData
{
    public class DailyChallengeLevelConfigData : BaseLevelConfigData
    {
        //Total time for the level.
        [JsonProperty("tv")]
        public int TimeValue;
        
    }
}
