/*
 * JSON shape for one week's daily-challenge levels, listed in day order under key "cd".
 */
using System.Collections.Generic;
using Data.ConfigData.BaseClasses;
using Newtonsoft.Json;

namespace Data.ConfigData.DailyChallengeConfigData
{
    public class WeekWiseDailyChallengeLevelData : BaseGroupLevelData
    {
        [JsonProperty("cd")]
        public List<DailyChallengeLevelConfigData> WeeklyDailyChallengeData;

        /// <summary>
        /// An empty default list lets a file without "cd" parse to a week with no levels.
        /// </summary>
        public WeekWiseDailyChallengeLevelData()
        {
            WeeklyDailyChallengeData = new List<DailyChallengeLevelConfigData>();
        }
    }
}
