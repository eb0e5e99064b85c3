/*
 * Root JSON shape for the daily-challenge week list, read from key "wcd".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Data.ConfigData.DailyChallengeConfigData
{
    public class AllDailyChallengeConfigData
    {
        [JsonProperty("wcd")]
        public List<WeekConfigData> WeeksConfigData;

        /// <summary>
        /// The list starts empty so a missing key yields an empty list. Json.NET can still call
        /// this private constructor, since it falls back to a non-public default constructor.
        /// </summary>
        private AllDailyChallengeConfigData()
        {
            WeeksConfigData = new List<WeekConfigData>();
        }
    }
}
